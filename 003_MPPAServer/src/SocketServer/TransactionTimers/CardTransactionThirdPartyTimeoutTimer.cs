/*
 * Counts down for one card acceptor and third party and, on expiry, marks their active transaction
 * row ABORTED without deleting it. CardTransactionThirdPartyTimeoutTimerPool creates and starts
 * the timer. OnTimedOut calls AbortTransaction, which saves the status, takes this timer out of
 * the pool and drops the user's pending ReserveIndoor request. OnTimedOut then stops the timer and
 * calls pool removal again, which finds no entry and returns false.
 */
using datamodel = com.selvenex.services.mppa.datamodel;
using System;
using System.Linq;
using System.Timers;
using System.Data.Entity;
using businessLayer = com.selvenex.services.mppa.businessLayer;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class CardTransactionThirdPartyTimeoutTimer
    {
        private string _cardAcceptorId;
        private string _thirdParty;
        /// <summary>
        /// Only the two-argument constructor creates this timer, and all other members need it.
        /// </summary>
        private Timer _timer;
        private const int CONVERT_HELPER = 1000;

        public CardTransactionThirdPartyTimeoutTimer()
        {

        }

        public CardTransactionThirdPartyTimeoutTimer(string cardAcceptorId, string thirdParty)
        {
            _cardAcceptorId = cardAcceptorId;
            _thirdParty = thirdParty;
            _timer = new Timer();
            _timer.Enabled = false;
            // AutoReset stays at its default of true, so the Stop calls after expiry are what end
            // the repeating.
            _timer.Elapsed += new ElapsedEventHandler(OnTimedOut);
        }

        private void OnTimedOut(Object sender, ElapsedEventArgs e)
        {
            businessLayer.Assets.Log.Socket.Debug("Timeout for: ReserveIndoor waiting for CardTransaction request.");
            AbortTransaction(_cardAcceptorId, _thirdParty);
            _timer.Stop();
            CardTransactionThirdPartyTimeoutTimerPool.RemoveElement(_cardAcceptorId, _thirdParty);
        }
        private void AbortTransaction(string cardAcceptorId, string thirdParty)
        {
            using (var entity = new datamodel.MPPAEntities())
            {
                //Find the transaction with specified CardAcceptorId and ThirdParty 
                var activeTransaction = entity.TransactionActiveStatus.Where(t => t.CardAcceptorID == cardAcceptorId && t.ThirdParty == thirdParty).SingleOrDefault();


                // SingleOrDefault above throws if several active rows match the acceptor and third
                // party.
                if (activeTransaction != null)
                {
                    // The active row is kept; only its Status changes to ABORTED, and it is saved
                    // at once.
                    activeTransaction.Status = SmaPool.TransactionStatusEnum.ABORTED.ToString();
                    entity.SaveChanges();
                    // Removing the pool entry here means the RemoveElement call in OnTimedOut
                    // later returns false.
                    CardTransactionThirdPartyTimeoutTimerPool.RemoveElement(_cardAcceptorId, _thirdParty);
                    // The pending ReserveIndoor request is keyed by the user stored on the active
                    // row, not by the third party.
                    WCFServices.ClientRequestsHelpers.ReserveIndoorRequests.RemoveElement(activeTransaction.UserId);
                    businessLayer.Assets.Log.Socket.Debug($"Transaction aborted: transaction of ThirdParty {thirdParty} was removed from TransactionStatusActive table.");
                }
                else
                {
                    // The pool entry is dropped even when no row is found, so the timer is not
                    // kept after expiry.
                    CardTransactionThirdPartyTimeoutTimerPool.RemoveElement(_cardAcceptorId, _thirdParty);
                    businessLayer.Assets.Log.Socket.Error($"The transaction of ThirdParty {thirdParty} timed out but could not be found TransactionStatusActive table. Timedout for ReserveIndoor waiting for CardTransaction request.");
                }

            }
        }

        public void Start(int interval)
        {
            // The argument is in seconds: 20 becomes 20000 ms. A value of zero or less makes the
            // setter throw ArgumentException.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            businessLayer.Assets.Log.Socket.Debug($"[CardTransactionTimeoutTimer] Timer started for ReserveIndoorRequest of ThirdParty {_thirdParty}. Interval (sec): {interval}.");
        }

        public void Stop()
        {
            _timer.Enabled = false;
            businessLayer.Assets.Log.Socket.Debug($"[CardTransactionTimeoutTimer] Timer was stopped for ReserveIndoorRequest of ThirdParty {_thirdParty}.");
        }

        public void Reset()
        {
            // Restarts the countdown from the full current interval.
            _timer.Stop();
            _timer.Start();
            businessLayer.Assets.Log.Socket.Debug($"[CardTransactionTimeoutTimer] Timer was reset for ReserveIndoorRequest of ThirdParty {_thirdParty}");
        }

        public void Update(int interval)
        {
            // Setting Interval restarts the count from this call, and Enabled = true re-arms a
            // stopped timer.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            businessLayer.Assets.Log.Socket.Debug($"[CardTransactionTimeoutTimer] Timer updated for ReserveIndoorRequest of ThirdParty {_thirdParty}. New interval (sec): {interval}.");
        }
    }
}
