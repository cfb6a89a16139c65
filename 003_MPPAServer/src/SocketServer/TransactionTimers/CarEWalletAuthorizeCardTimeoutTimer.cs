/*
 * Runs a one-shot countdown for one user id. When it expires, it deletes the user's active
 * transaction row, cancels the payment if IsPSPSession reports a PSP session for the user, and
 * drops the matching reserved pump request. CarEWalletAuthorizeCardTimeoutTimerPool creates each
 * instance, starts it with Start and extends it with Update. On expiry, OnTimedOut hands the
 * instance back to the pool's RemoveElement. Intervals are passed in seconds and stored in
 * milliseconds. The Elapsed handler runs on a thread pool thread, apart from the threads that call
 * Start, Stop and Update.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Linq;
using System.Timers;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class CarEWalletAuthorizeCardTimeoutTimer
    {
        /// <summary>
        /// Set once by the userId constructor; used both as the pool key and for the transaction
        /// lookup.
        /// </summary>
        private string _userId;
        private Timer _timer;
        /// <summary>
        /// Converts seconds to milliseconds, so Start(30) sets Interval to 30000.
        /// </summary>
        private const int CONVERT_HELPER = 1000;

        /// <summary>
        /// Leaves _timer null; only the userId constructor creates the timer that Start, Stop,
        /// Reset and Update need.
        /// </summary>
        public CarEWalletAuthorizeCardTimeoutTimer()
        {
        }

        public CarEWalletAuthorizeCardTimeoutTimer(string userId)
        {
            _userId = userId;

            _timer = new Timer();
            _timer.Enabled = false;
            // With AutoReset false, Elapsed fires once per Start or Update instead of once every
            // interval.
            _timer.AutoReset = false;
            _timer.Elapsed += new ElapsedEventHandler(OnTimedOut);
        }

        private void OnTimedOut(object sender, ElapsedEventArgs e)
        {
            Assets.Log.Socket.Debug("[CarEWalletAuthorizeCardTimeoutTimer]Timeout");
            // The Stop and pool removal below run only after AbortTransaction returns.
            AbortTransaction(_userId);
            _timer.Stop();
            // RemoveElement stops the timer again and deletes this user's entry, so a later
            // AddElement for the same user builds a fresh timer.
            CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(_userId);
        }

        private void AbortTransaction(string userId)
        {
            using (MPPAEntities context = new MPPAEntities())
            {
                // SingleOrDefault gives null when the user has no active row and throws when there
                // are several.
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
                        // Wait blocks the timer thread until cancellation ends, and new Guid
                        // throws FormatException if userId is not in GUID form. Both happen before
                        // SaveChanges, so a failure here leaves the row in the database.
                        paymentClass.CancelPaymentAsync(new System.Guid(userId)).Wait();
                    }

                    // Persists the row removal queued above in a single save.
                    context.SaveChanges();

                    // Reads fields of the removed entity, which stays usable in memory after
                    // SaveChanges.
                    ReservePumpRequests.RemoveElement(transaction.UserId, transaction.CardAcceptorID, transaction.WorkstationID, transaction.PumpNumber.ToString());
                    Log.Socket.Debug(String.Format("[CarEWalletAuthorizeCardTimeoutTimer] Transaction aborted: transaction of User {0} was removed from TransactionStatusActive table.", userId));
                }
                else
                {
                    Log.Socket.Error(String.Format("[CarEWalletAuthorizeCardTimeoutTimer] The transaction of User {0} timed out but could not be found TransactionStatusActive table. Timedout for AuthorizeCard waiting for PIN input request.", userId));
                }
            }
        }

        public void Start(int interval)
        {
            // Start(0) or a negative value makes the Interval setter of System.Timers.Timer throw
            // ArgumentException.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Assets.Log.Socket.Debug(String.Format("[CarEWalletAuthorizeCardTimeoutTimer] Timer started for AuthorizeCard of User {0}. Interval (sec): {1}.", _userId, interval));
        }

        public void Stop()
        {
            _timer.Enabled = false;
            Assets.Log.Socket.Debug(String.Format("[CarEWalletAuthorizeCardTimeoutTimer] Timer was stopped for AuthorizeCard of User {0}.", _userId));
        }

        public void Reset()
        {
            // Stop followed by Start restarts the countdown with the current Interval.
            _timer.Stop();
            _timer.Start();
            Assets.Log.Socket.Debug(String.Format("[CarEWalletAuthorizeCardTimeoutTimer] Timer was reset for AuthorizeCard of User {0}", _userId));
        }

        public void Update(int interval)
        {
            // Setting Interval on an enabled timer restarts its count, so Update(60) makes it fire
            // 60 s from now rather than 60 s after Start.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Assets.Log.Socket.Debug(String.Format("[CarEWalletAuthorizeCardTimeoutTimer] Timer updated for AuthorizeCard of User {0}. New interval (sec): {1}.", _userId, interval));
        }
    }
}
