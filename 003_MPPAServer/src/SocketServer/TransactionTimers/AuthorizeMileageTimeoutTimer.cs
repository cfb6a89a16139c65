/*
 * Counts down for each user and, on expiry, deletes that user's active transaction row for a
 * mileage authorization. It sends nothing to the app and writes no transaction status.
 * AuthorizeMileageTimeoutTimerPool creates and starts the timer; OnTimedOut aborts, then stops the
 * timer, then removes it from the pool.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Linq;
using System.Timers;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{

    public class AuthorizeMileageTimeoutTimer
    {
        private string _userID;
        private Timer _timer;
        private const int CONVERT_HELPER = 1000;

        public AuthorizeMileageTimeoutTimer()
        {

        }

        public AuthorizeMileageTimeoutTimer(string userID)
        {
            _userID = userID;
            _timer = new System.Timers.Timer();
            _timer.Enabled = false;
            // AutoReset is left at its default of true, so Elapsed would repeat every interval.
            // The Stop calls in OnTimedOut and in the pool's RemoveElement are what end it after
            // the first firing.
            _timer.Elapsed += new ElapsedEventHandler(OnTimedOut);
        }

        private void OnTimedOut(Object sender, ElapsedEventArgs e)
        {
            Log.Socket.Debug("[AuthorizeMileageTimeoutTimer] Timeout for: Mileage waiting for MobileAuth request.");
            AbortTransaction(_userID);
            _timer.Stop();
            AuthorizeMileageTimeoutTimerPool.RemoveElement(_userID);
        }

        /// <summary>
        /// Aborts a Mileage Authorization transaction.
        /// This removes the active transaction of the user from the TransactionActiveStatus table.
        /// </summary>
        /// <param name="userId"></param>
        private void AbortTransaction(string userId)
        {
            using (var entity = new MPPAEntities())
            {
                //Find the active transaction of the specified user
                var activeTransaction = entity.TransactionActiveStatus.Where(t => t.AspNetUser.Id == userId).SingleOrDefault();

                // SingleOrDefault assumes at most one active row per user. If none is found, an
                // error is logged and nothing is changed.
                if (activeTransaction != null)
                {
                    // Only the active row is deleted; no Transactions row is updated here.
                    entity.TransactionActiveStatus.Remove(activeTransaction);

                    entity.SaveChanges();
                    Log.Socket.Debug($"[AuthorizeMileageTimeoutTimer] Transaction aborted: transaction of User {userId} was removed from TransactionStatusActive table.");
                }
                else
                {
                    Log.Socket.Error($"[AuthorizeMileageTimeoutTimer] The transaction of User = {userId} timed out but could not be found TransactionStatusActive table. Timedout for ReservePump waiting for MobileAuth request.");
                }
            }
        }

        public void Start(int interval)
        {
            // The argument is in seconds: 45 gives 45000 ms. A value of zero or less makes the
            // Interval setter throw.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug($"[AuthorizeMileageTimeoutTimer] Timer started for AuthorizeMileageRequest of User {_userID}. Interval (sec): {interval}.");
        }

        public void Stop()
        {
            _timer.Enabled = false;
            Log.Socket.Debug($"[AuthorizeMileageTimeoutTimer] Timer was stopped for AuthorizeMileageRequest of User {_userID}.");
        }

        public void Reset()
        {
            // Restarts the countdown from the full current interval.
            _timer.Stop();
            _timer.Start();
            Log.Socket.Debug($"[AuthorizeMileageTimeoutTimer] Timer was reset for AuthorizeMileageRequest of User {_userID}");
        }

        public void Update(int interval)
        {
            // Changing Interval restarts the count from this call, and Enabled = true re-arms a
            // stopped timer.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug($"[AuthorizeMileageTimeoutTimer] Timer updated for AuthorizeMileageRequest of User {_userID}. New interval (sec): {interval}.");
        }

    }
}
