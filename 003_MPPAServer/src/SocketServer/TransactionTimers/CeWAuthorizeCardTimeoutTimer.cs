/*
 * Counts down for one user id and, on expiry, deletes that user's active transaction row. It
 * cancels the payment when IsPSPSession reports a PSP session and then drops the matching reserved
 * pump request. CeWAuthorizeCardTimeoutTimerPool creates, starts and extends instances. OnTimedOut
 * ends with the pool's RemoveElement, so an expired timer leaves the pool. Intervals are seconds
 * turned into milliseconds, and the expiry work runs on a thread pool thread.
 */
using System;
using System.Timers;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.datamodel;
using System.Linq;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class CeWAuthorizeCardTimeoutTimer
    {
        private string _userId;
        private Timer _timer;
        /// <summary>
        /// Factor from seconds to milliseconds: Start(45) sets Interval to 45000.
        /// </summary>
        private const int CONVERT_HELPER = 1000;

        /// <summary>
        /// Leaves _timer null; only the userId constructor sets up the timer the other members use.
        /// </summary>
        public CeWAuthorizeCardTimeoutTimer()
        {
        }

        public CeWAuthorizeCardTimeoutTimer(string userId)
        {
            _userId = userId;

            _timer = new Timer();
            _timer.Enabled = false;
            // With AutoReset false, each Start or Update leads to at most one Elapsed.
            _timer.AutoReset = false;
            _timer.Elapsed += new ElapsedEventHandler(OnTimedOut);
        }

        private void OnTimedOut(object sender, ElapsedEventArgs e)
        {
            Log.Socket.Debug("[CeWAuthorizeCardTimeoutTimer]Timeout for: Enter PIN waiting for MobileAuth PIN input request.");
            // Runs before the stop and pool removal below; those run only if this call returns.
            AbortTransaction(_userId);
            _timer.Stop();
            // Stops again and removes this user's entry, so the next AddElement creates a fresh
            // timer.
            CeWAuthorizeCardTimeoutTimerPool.RemoveElement(_userId);
        }

        private void AbortTransaction(string userId)
        {
            using (MPPAEntities context = new MPPAEntities())
            {
                // SingleOrDefault yields null for no matching row and throws if the user has more
                // than one.
                TransactionActiveStatu transaction = context.TransactionActiveStatus.Where(t => t.AspNetUser.Id == userId).SingleOrDefault();
                if (transaction != null)
                {
                    // Remove the ticket
                    context.TransactionActiveStatus.Remove(transaction);

                    // Check if is PSPApp, that s what the all the function bellow is for
                    SessionClass sessionClass = new SessionClass(context);
                    if (sessionClass.IsPSPSession(userId))
                    {
                        PaymentClass paymentClass = new PaymentClass();
                        // Blocks until cancellation completes; new Guid throws FormatException for
                        // a non-GUID userId. Either failure happens before SaveChanges, so the row
                        // remains stored.
                        paymentClass.CancelPaymentAsync(new System.Guid(userId)).Wait();
                    }

                    // Commits the row deletion queued above.
                    context.SaveChanges();

                    // Uses the removed entity's fields, still held in memory after the save.
                    ReservePumpRequests.RemoveElement(transaction.UserId, transaction.CardAcceptorID, transaction.WorkstationID, transaction.PumpNumber.ToString());
                    Log.Socket.Debug(String.Format("[CeWAuthorizeCardTimeoutTimer] Transaction aborted: transaction of User {0} was removed from TransactionStatusActive table.", userId));
                }
                else
                {
                    Log.Socket.Error(String.Format("[CeWAuthorizeCardTimeoutTimer] The transaction of User {0} timed out but could not be found TransactionStatusActive table. Timedout for CeWAuthorizeCard waiting for PIN input request.", userId));
                }
            }
        }

        public void Start(int interval)
        {
            // Start(0) or less makes the Interval setter throw ArgumentException.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Assets.Log.Socket.Debug(String.Format("[CeWAuthorizeCardTimeoutTimer] Timer started for CeWAuthorizeCard of User {0}. Interval (sec): {1}.", _userId, interval));
        }

        public void Stop()
        {
            _timer.Enabled = false;
            Assets.Log.Socket.Debug(String.Format("[CeWAuthorizeCardTimeoutTimer] Timer was stopped for CeWAuthorizeCard of User {0}.", _userId));
        }

        public void Reset()
        {
            // Stop then Start restarts the countdown with the current Interval.
            _timer.Stop();
            _timer.Start();
            Assets.Log.Socket.Debug(String.Format("[CeWAuthorizeCardTimeoutTimer] Timer was reset for CeWAuthorizeCard of User {0}", _userId));
        }

        public void Update(int interval)
        {
            // Setting Interval while enabled restarts the count, so Update(30) means expiry 30 s
            // after this call.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Assets.Log.Socket.Debug(String.Format("[CeWAuthorizeCardTimeoutTimer] Timer updated for CeWAuthorizeCard of User {0}. New interval (sec): {1}.", _userId, interval));
        }
    }
}
