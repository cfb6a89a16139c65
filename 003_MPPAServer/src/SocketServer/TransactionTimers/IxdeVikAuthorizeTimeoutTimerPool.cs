/*
 * Keeps at most one IxdeVikAuthorizeTimeoutTimer per active-transaction Guid in a process-wide
 * concurrent map. A repeated add only re-arms the existing timer, and a timer that expires removes
 * its own entry through RemoveElement.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using System;
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class IxdeVikAuthorizeTimeoutTimerPool
    {
        public static ConcurrentDictionary<Guid, IxdeVikAuthorizeTimeoutTimer> _timerPool = new ConcurrentDictionary<Guid, IxdeVikAuthorizeTimeoutTimer>();

        public static void AddElement(Guid ActiveTransactionGuid, int timeout)
        {
            IxdeVikAuthorizeTimeoutTimer timer = new IxdeVikAuthorizeTimeoutTimer(ActiveTransactionGuid);

            // TryAdd fails when the Guid is already present. The newly built timer is then dropped
            // without being started, and the stored timer takes the new timeout instead; for
            // example, 20 seconds becomes a 20000 ms interval.
            if (_timerPool.TryAdd(ActiveTransactionGuid, timer))
                timer.Start(timeout);
            else
            {
                Log.Socket.Debug("There aready is an existing timer in the pool for transaction.");
                UpdateTimer(ActiveTransactionGuid, timeout);
            }
        }

        public static void UpdateTimer(Guid ActiveTransactionGuid, int timeout)
        {
            IxdeVikAuthorizeTimeoutTimer timer;

            if (_timerPool.TryGetValue(ActiveTransactionGuid, out timer))
            {
                timer.Update(timeout);
            }
            else
                Log.Socket.Debug("No timer could be found in the pool for transaction.");
        }

        public static bool RemoveElement(Guid ActiveTransactionGuid)
        {
            IxdeVikAuthorizeTimeoutTimer timer;

            // Stops the timer before taking it out of the map, so a removed timer is no longer
            // counting; returns false when no timer is stored for the Guid.
            if (_timerPool.TryGetValue(ActiveTransactionGuid, out timer))
            {
                timer.Stop();
                return _timerPool.TryRemove(ActiveTransactionGuid, out timer);
            }
            else
                return false;
        }
    }
}
