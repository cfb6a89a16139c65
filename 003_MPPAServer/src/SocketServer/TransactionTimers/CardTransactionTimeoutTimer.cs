/*
 * Counts down for each user and, on expiry, marks that user's active transaction row ABORTED
 * instead of deleting it. CardTransactionTimeoutTimerPool creates and starts the timer. OnTimedOut
 * calls AbortTransaction, which saves the status, removes this timer from the pool and drops the
 * user's pending ReserveIndoor request. OnTimedOut then stops the timer and calls pool removal
 * again, which returns false because the entry is already gone.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using datamodel = com.selvenex.services.mppa.datamodel;
using System;
using System.Linq;
using System.Timers;
using System.Data.Entity;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class CardTransactionTimeoutTimer
    {
        private string _userId;
        /// <summary>
        /// Only the userId constructor creates this timer, and all other members need it.
        /// </summary>
        private Timer _timer;
        private const int CONVERT_HELPER = 1000;

        public CardTransactionTimeoutTimer()
        {

        }

        public CardTransactionTimeoutTimer(string userId)
        {
            _userId = userId;
            _timer = new Timer();
            _timer.Enabled = false;
            // AutoReset keeps its default of true, so the Stop calls after expiry are what end the
            // repeating.
            _timer.Elapsed += new ElapsedEventHandler(OnTimedOut);
        }

        private void OnTimedOut(Object sender, ElapsedEventArgs e)
        {
            Log.Socket.Debug("Timeout for: ReserveIndoor waiting for CardTransaction request.");
            AbortTransaction(_userId);
            _timer.Stop();
            CardTransactionTimeoutTimerPool.RemoveElement(_userId);
        }

        private void AbortTransaction(string userId)
        {
            using (var entity = new datamodel.MPPAEntities())
            {
                //Find the active transaction of the specified user
                var activeTransaction = entity.TransactionActiveStatus.Where(t => t.AspNetUser.Id == userId).SingleOrDefault();


                // SingleOrDefault above throws if the user has more than one active row.
                if (activeTransaction != null)
                {
                    // The active row stays in the table; only its Status becomes ABORTED, and it
                    // is saved at once.
                    activeTransaction.Status = TransactionStatusEnum.ABORTED.ToString();
                    entity.SaveChanges();
                    // The pool entry is removed here, so the later RemoveElement in OnTimedOut
                    // finds nothing.
                    CardTransactionTimeoutTimerPool.RemoveElement(_userId);
                    WCFServices.ClientRequestsHelpers.ReserveIndoorRequests.RemoveElement(activeTransaction.UserId);
                    Log.Socket.Debug($"Transaction aborted: transaction of User {userId} was removed from TransactionStatusActive table.");
                }
                else
                {
                    // The pool entry is dropped even when no active row exists, so the timer does
                    // not linger.
                    CardTransactionTimeoutTimerPool.RemoveElement(_userId);
                    Log.Socket.Error($"The transaction of User {userId} timed out but could not be found TransactionStatusActive table. Timedout for ReserveIndoor waiting for CardTransaction request.");
                }

            }
        }

        public void Start(int interval)
        {
            // The argument is in seconds: 90 becomes 90000 ms. A value of zero or less makes the
            // setter throw ArgumentException.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug($"[CardTransactionTimeoutTimer] Timer started for ReserveIndoorRequest of User {_userId}. Interval (sec): {interval}.");
        }

        public void Stop()
        {
            _timer.Enabled = false;
            Log.Socket.Debug($"[CardTransactionTimeoutTimer] Timer was stopped for ReserveIndoorRequest of User {_userId}.");
        }

        public void Reset()
        {
            // Restarts the countdown from the full current interval.
            _timer.Stop();
            _timer.Start();
            Log.Socket.Debug($"[CardTransactionTimeoutTimer] Timer was reset for ReserveIndoorRequest of User {_userId}");
        }

        public void Update(int interval)
        {
            // Setting Interval restarts the count from this call, and Enabled = true re-arms a
            // stopped timer.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug($"[CardTransactionTimeoutTimer] Timer updated for ReserveIndoorRequest of User {_userId}. New interval (sec): {interval}.");
        }
    }
}
