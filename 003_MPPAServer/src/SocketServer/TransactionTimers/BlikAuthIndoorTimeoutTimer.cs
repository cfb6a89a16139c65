/*
 * Counts down for one card acceptor and workstation pair and, when the time is up, aborts the
 * transaction active there. BlikAuthIndoorTimeoutTimerPool creates and starts the timer under the
 * workstation ID. OnTimedOut runs AbortTransaction, then removes itself from the pool, which also
 * stops it. The abort marks the stored Transactions row ABORTED with action code 199 and deletes
 * the active row in one save, without messaging any app.
 */
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using datamodel = com.selvenex.services.mppa.datamodel;
using System;
using System.Linq;
using System.Timers;
using System.Data.Entity;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class BlikAuthIndoorTimeoutTimer
    {
        private string _cardAcceptorId;
        private string _workstationId;
        /// <summary>
        /// Only the two-argument constructor creates this timer, and all other members need it.
        /// </summary>
        private Timer _timer;
        private const int CONVERT_HELPER = 1000;

        public BlikAuthIndoorTimeoutTimer()
        {

        }

        public BlikAuthIndoorTimeoutTimer(string CardAcceptorId, string WorkstationId)
        {
            _cardAcceptorId = CardAcceptorId;
            _workstationId = WorkstationId;
            _timer = new Timer();
            _timer.Enabled = false;
            // AutoReset keeps its default of true, so stopping in OnTimedOut and in the pool's
            // RemoveElement is what ends the repeating after the first firing.
            _timer.Elapsed += new ElapsedEventHandler(OnTimedOut);
        }

        private void OnTimedOut(Object sender, ElapsedEventArgs e)
        {
            Assets.Log.Socket.Debug("[AuthorizeIndoorTimeoutTimer]Timeout for AuthorizeCard.");
            AbortTransaction(_cardAcceptorId, _workstationId);
            // The pool is keyed by workstation ID alone, so removal needs nothing else.
            BlikAuthIndoorTimeoutTimerPool.RemoveElement(_workstationId);
            _timer.Stop();
        }

        /// <summary>
        /// Aborts a Sale Authorization transaction.
        /// This sets the transaction status to ABORTED with ActionCode "199"
        /// and removes the active transaction.
        /// </summary>
        /// <param name="CardAcceptorId"></param>
        /// <param name="WorkstationId"></param>
        private void AbortTransaction(string CardAcceptorId, string WorkstationId)
        {
            using (var entity = new datamodel.MPPAEntities())
            {
                //Find the transaction with specified CardAcceptorId and WorkstationId 
                var activeTransaction = entity.TransactionActiveStatus.Where(t => t.CardAcceptorID == _cardAcceptorId && t.WorkstationID == _workstationId).SingleOrDefault();


                // The active row must match both the acceptor and the workstation, and
                // SingleOrDefault throws if more than one does. If none matches, only an error is
                // logged.
                if (activeTransaction != null)
                {
                    // The transaction row is found through the GUID on the active row. If it is
                    // missing, the active row is still deleted.
                    var transaction = entity.Transactions.Where(x => x.Guid == activeTransaction.TransactionGuid).FirstOrDefault();
                    if (transaction != null)
                    {
                        transaction.Status = TransactionStatusEnum.ABORTED.ToString();
                        // Only status and action code change; TotalAmount is left as it is.
                        transaction.ActionCode = "199";
                    }

                    entity.TransactionActiveStatus.Remove(activeTransaction);

                    // One SaveChanges commits both the status update and the deletion.
                    entity.SaveChanges();

                    Assets.Log.Socket.Debug($"[AuthorizeIndoorTimeoutTimer] Transaction aborted: transaction of WorkstationId {WorkstationId} was removed from TransactionStatusActive table.");
                }
                else
                {
                    Assets.Log.Socket.Error($"[AuthorizeIndoorTimeoutTimer] The transaction of WorkstationId {WorkstationId} timed out but could not be found TransactionStatusActive table. Timedout for AuthorizeCard.");
                }

            }
        }

        public void Start(int interval)
        {
            // The argument is in seconds: 60 becomes 60000 ms. A value of zero or less makes the
            // setter throw ArgumentException.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Assets.Log.Socket.Debug($"[AuthorizeIndoorTimeoutTimer] Timer started for AuthorizeCard of WorkstationId {_workstationId}. Interval (sec): {interval}.");
        }

        public void Stop()
        {
            _timer.Enabled = false;
            Assets.Log.Socket.Debug($"[AuthorizeIndoorTimeoutTimer] Timer was stopped for AuthorizeCard of WorkstationId {_workstationId}.");
        }

        public void Reset()
        {
            // Restarts the countdown from the full current interval.
            _timer.Stop();
            _timer.Start();
            Assets.Log.Socket.Debug($"[AuthorizeIndoorTimeoutTimer] Timer was reset for AuthorizeCard of WorkstationId {_workstationId}");
        }

        public void Update(int interval)
        {
            // Setting Interval restarts the count from this call, and Enabled = true re-arms a
            // stopped timer.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Assets.Log.Socket.Debug($"[AuthorizeIndoorTimeoutTimer] Timer updated for AuthorizeCard of WorkstationId {_workstationId}. New interval (sec): {interval}.");
        }
    }
}
