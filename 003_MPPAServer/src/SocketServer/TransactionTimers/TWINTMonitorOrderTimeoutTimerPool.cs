/*
 * Holds one TWINTMonitorOrderTimeoutTimer per transaction Guid; the timer calls RemoveElement with
 * its own Guid when it expires.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using System;
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class TWINTMonitorOrderTimeoutTimerPool
    {
        public static ConcurrentDictionary<Guid, TWINTMonitorOrderTimeoutTimer> _timerPool = new ConcurrentDictionary<Guid, TWINTMonitorOrderTimeoutTimer>();

        /// <summary>
        /// Arguments arrive as order id, card acceptor id, then Guid, but the timer constructor
        /// takes the Guid first. On a duplicate Guid only the interval of the stored timer changes,
        /// so its original order id and card acceptor id are kept.
        /// </summary>
        public static void AddElement(string OrderId, string CardAcceptorId, Guid TransactionGuid, int timeout)
        {
            TWINTMonitorOrderTimeoutTimer timer = new TWINTMonitorOrderTimeoutTimer(TransactionGuid, OrderId, CardAcceptorId);

            if (_timerPool.TryAdd(TransactionGuid, timer))
                timer.Start(timeout);
            else
            {
                Log.Socket.Debug("There aready is an existing timer in the pool for transaction.");
                UpdateTimer(TransactionGuid, timeout);
            }
        }

        public static void UpdateTimer(Guid TransactionGuid, int timeout)
        {
            TWINTMonitorOrderTimeoutTimer timer;

            if (_timerPool.TryGetValue(TransactionGuid, out timer))
            {
                timer.Update(timeout);
            }
            else
                Log.Socket.Debug("No timer could be found in the pool for transaction.");
        }

        public static bool RemoveElement(Guid TransactionGuid)
        {
            TWINTMonitorOrderTimeoutTimer timer;

            // Stops the timer before removing it and returns false when no timer is stored for the
            // Guid.
            if (_timerPool.TryGetValue(TransactionGuid, out timer))
            {
                timer.Stop();
                return _timerPool.TryRemove(TransactionGuid, out timer);
            }
            else
                return false;
        }
    }
}
