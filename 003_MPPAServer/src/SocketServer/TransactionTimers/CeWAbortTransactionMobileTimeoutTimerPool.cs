/*
 * Holds one CeWAbortTransactionMobileTimeoutTimer per user id in a static concurrent dictionary.
 * AddElement starts a new timer, or updates the existing one if the user already has an entry.
 * UpdateTimer extends only existing entries, and RemoveElement stops and deletes them; timers call
 * RemoveElement themselves on expiry.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class CeWAbortTransactionMobileTimeoutTimerPool
    {
        /// <summary>
        /// Public static map shared across threads, keyed by user id.
        /// </summary>
        public static ConcurrentDictionary<string, CeWAbortTransactionMobileTimeoutTimer> _timerPool = new ConcurrentDictionary<string, CeWAbortTransactionMobileTimeoutTimer>();

        public static void AddElement(string userID, int timeout)
        {
            // Created up front; on a duplicate user id TryAdd rejects it and it is dropped without
            // being started.
            CeWAbortTransactionMobileTimeoutTimer abortTransactionMobileTimeoutTimer = new CeWAbortTransactionMobileTimeoutTimer(userID);

            if (_timerPool.TryAdd(userID, abortTransactionMobileTimeoutTimer))
            {
                abortTransactionMobileTimeoutTimer.Start(timeout);
            }
            else
            {
                Log.Socket.Debug(string.Format("There aready is an existing CeWAbortTransactionMobileTimeoutTimer timer in the pool for transaction of User: {0}", userID));
                // Fails, leaving no running timer, if the entry was removed after TryAdd failed.
                if (_timerPool.TryGetValue(userID, out abortTransactionMobileTimeoutTimer))
                {
                    abortTransactionMobileTimeoutTimer.Update(timeout);
                }
            }
        }

        public static void UpdateTimer(string userID, int timeout)
        {
            CeWAbortTransactionMobileTimeoutTimer abortTransactionMobileTimeoutTimer;
            bool result = _timerPool.TryGetValue(userID, out abortTransactionMobileTimeoutTimer);

            if (result)
            {
                abortTransactionMobileTimeoutTimer.Update(timeout);
            }
            else
            {
                // Only logs; a user without an entry gets no timer here.
                Log.Socket.Debug(string.Format("No timer CeWAbortTransactionMobileTimeoutTimer  could be found in the pool for transaction  of User: {0}", userID));
            }
        }

        public static bool RemoveElement(string userID)
        {
            CeWAbortTransactionMobileTimeoutTimer abortTransactionMobileTimeoutTimer;
            bool result = _timerPool.TryGetValue(userID, out abortTransactionMobileTimeoutTimer);

            if (result)
            {
                // Disabled before the entry leaves the map, so no further Elapsed follows.
                abortTransactionMobileTimeoutTimer.Stop();
                // False if a concurrent call removed the entry after the lookup above.
                return _timerPool.TryRemove(userID, out abortTransactionMobileTimeoutTimer);
            }
            else
            {
                return false;
            }
        }
    }
}
