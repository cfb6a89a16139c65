/*
 * One-shot timeout for a single active transaction, identified by the Guid of its
 * TransactionActiveStatu row. The timer is created disabled with AutoReset false, so it fires at
 * most once per start. On expiry it synchronously aborts the transaction through
 * MPPAServices.AbortTransactionAcq and removes itself from TWINTReservePumpTimeoutTimerPool.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Linq;
using System.Timers;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class TWINTReservePumpTimeoutTimer
    {
        private Guid _activeTransGuid;
        private Timer _timer;
        /// <summary>
        /// Start and Update take seconds; for example, Start(90) sets an interval of 90000 ms.
        /// </summary>
        private const int CONVERT_HELPER = 1000; //helper to convert seconds to miliseconds

        public TWINTReservePumpTimeoutTimer()
        {

        }

        public TWINTReservePumpTimeoutTimer(Guid ActiveTransactionGuid)
        {
            _activeTransGuid = ActiveTransactionGuid;
            _timer = new Timer();
            _timer.Enabled = false;
            _timer.AutoReset = false;
            _timer.Elapsed += OnTimedOut;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the abort runs off the
        /// caller's thread. Removing this timer from the pool also stops it, before the explicit
        /// Stop below.
        /// </summary>
        private void OnTimedOut(Object sender, ElapsedEventArgs e)
        {
            Log.Socket.Debug("[TWINTReservePumpTimeoutTimer]Timeout for TWINTReservePump.");
            AbortTransaction(_activeTransGuid);
            TWINTReservePumpTimeoutTimerPool.RemoveElement(_activeTransGuid);
            _timer.Stop();
        }

        private void AbortTransaction(Guid ActiveTransactionGuid)
        {
            using (MPPAEntities _db = new MPPAEntities())
            {
                // Looks the row up by its own Guid, but passes the row's TransactionGuid to the
                // abort call. PumpNumber.Value throws InvalidOperationException if the pump number
                // is null.
                TransactionActiveStatu activeTransaction = _db.TransactionActiveStatus.Where(t => t.Guid == ActiveTransactionGuid).SingleOrDefault();
                if (activeTransaction != null)
                {
                    MPPAServices MPPAServices = new MPPAServices();
                    // Wait blocks the timer thread until the abort finishes, and any failure of
                    // the task is rethrown as AggregateException.
                    MPPAServices.AbortTransactionAcq(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.Value,
                        activeTransaction.TransactionGuid.ToString(), activeTransaction.ThirdParty, null).Wait();

                    Log.Socket.Debug("[TWINTReservePumpTimeoutTimer] Transaction aborted: transaction was removed from TransactionStatusActive table.");
                }
                else
                {
                    Log.Socket.Error("[TWINTReservePumpTimeoutTimer] The transaction timed out but could not be found TransactionStatusActive table. Timedout for TWINTReservePump.");

                }
            }
        }

        public void Start(int interval)
        {
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug($"[TWINTReservePumpTimeoutTimer] Timer started for TWINTReservePump. Interval (sec): {interval}.");
        }

        public void Stop()
        {
            _timer.Enabled = false;
            Log.Socket.Debug("[TWINTReservePumpTimeoutTimer] Timer was stopped for TWINTReservePump.");
        }

        /// <summary>
        /// Restarts the countdown from zero with the current interval.
        /// </summary>
        public void Reset()
        {
            _timer.Stop();
            _timer.Start();
            Log.Socket.Debug("[TWINTReservePumpTimeoutTimer] Timer was reset for TWINTReservePump.");
        }

        /// <summary>
        /// Like Start, but for a timer that may already be running. Setting Interval on an enabled
        /// System.Timers.Timer restarts its count, so the new interval is measured from this call.
        /// </summary>
        public void Update(int interval)
        {
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug($"[TWINTReservePumpTimeoutTimer] Timer updated for TWINTReservePump. New interval (sec): {interval}.");
        }
    }
}
