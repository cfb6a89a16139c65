/*
 * Maps each transaction Guid to one TransactionTimeoutTimer. When a timer expires, it moves its
 * transaction to the not-finalized table and then calls RemoveElement with its own Guid.
 */
using com.selvenex.services.mppa.core.Assets;
using System;
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{

    public static class TransactionTimeoutTimerPool
    {
        #region Public members

        /// <summary>
        /// Collection of pairs of transaction guid and timer.
        /// </summary>
        public static ConcurrentDictionary<Guid, TransactionTimeoutTimer> _timerPool = new ConcurrentDictionary<Guid, TransactionTimeoutTimer>();

        #endregion Public members

        #region Public methods

        public static void AddElement(Guid transactionGuid, int timeout, TransactionMessages message)
        {
            TransactionTimeoutTimer timer = new TransactionTimeoutTimer(transactionGuid, message);

            // If a timer already exists for the Guid, the new one is dropped unstarted.
            // UpdateTimer then re-arms the existing timer and replaces its stored message, so the
            // log on expiry names the latest message.
            if (_timerPool.TryAdd(transactionGuid, timer))
                timer.Start(timeout);
            else
            {
                Log.Socket.Debug(string.Format("There aready is an existing timer in the pool for transaction: {0}", transactionGuid.ToString()));
                UpdateTimer(transactionGuid, timeout, message);
            }
        }

        public static void UpdateTimer(Guid transactionGuid, int timeout, TransactionMessages message)
        {
            TransactionTimeoutTimer timer;

            // A missing Guid is only logged; no timer is created here.
            if (_timerPool.TryGetValue(transactionGuid, out timer))
            {
                timer.Update(timeout, message);
            }
            else
                Log.Socket.Debug(String.Format("No timer could be found in the pool for transaction: {0}", transactionGuid));
        }

        public static bool RemoveElement(Guid transactionGuid)
        {
            TransactionTimeoutTimer timer;

            // Stops the timer, then removes the entry; false means the Guid was not present.
            if (_timerPool.TryGetValue(transactionGuid, out timer))
            {
                timer.Stop();
                return _timerPool.TryRemove(transactionGuid, out timer);
            }
            else
                return false;
        }

        #endregion Public methods
    }
}
