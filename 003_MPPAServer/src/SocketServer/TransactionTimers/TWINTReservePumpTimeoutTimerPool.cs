/*
 * Process-wide map from an active transaction Guid to its TWINT reserve-pump timeout timer.
 * AddElement creates and starts a timer; if one already exists for that Guid, the new timer is
 * discarded and the existing one gets the new timeout. RemoveElement stops and removes a timer and
 * returns false when none is found. An expiring timer calls RemoveElement itself.
 */
using System;
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{

    public class TWINTReservePumpTimeoutTimerPool
    {
        public static ConcurrentDictionary<Guid, TWINTReservePumpTimeoutTimer> _timerPool = new ConcurrentDictionary<Guid, TWINTReservePumpTimeoutTimer>();

        public static void AddElement(Guid ActiveTransactionGuid, int timeout)
        {
            TWINTReservePumpTimeoutTimer timer = new TWINTReservePumpTimeoutTimer(ActiveTransactionGuid);

            // TryAdd is atomic, so only one timer per Guid is ever started. On a collision the
            // newly created timer is never started.
            if (_timerPool.TryAdd(ActiveTransactionGuid, timer))
            {
                timer.Start(timeout);
            }
            else
            {
                businessLayer.Assets.Log.Socket.Debug("There aready is an existing timer in the pool for transaction.");
                UpdateTimer(ActiveTransactionGuid, timeout);
            }
        }

        public static void UpdateTimer(Guid ActiveTransactionGuid, int timeout)
        {
            if (_timerPool.TryGetValue(ActiveTransactionGuid, out TWINTReservePumpTimeoutTimer timer))
            {
                timer.Update(timeout);
            }
            else businessLayer.Assets.Log.Socket.Debug("No timer could be found in the pool for transaction.");
        }

        public static bool RemoveElement(Guid ActiveTransactionGuid)
        {
            if (_timerPool.TryGetValue(ActiveTransactionGuid, out TWINTReservePumpTimeoutTimer timer))
            {
                timer.Stop();
                // Another thread may remove the entry between TryGetValue and TryRemove; in that
                // case this returns false after stopping the timer.
                return _timerPool.TryRemove(ActiveTransactionGuid, out timer);
            }
            else return false;
        }
    }
}
