/*
 * Keeps at most one CeWWaitingToStartAuthorizationTimeoutTimer per user id in a static thread-safe
 * dictionary. AddElement starts a new timer, or updates the existing one for a repeated user.
 * UpdateTimer only extends timers already present, and RemoveElement stops and deletes an entry,
 * which the timer itself calls on expiry.
 */
using com.selvenex.services.mppa.core.Assets;
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class CeWWaitingToStartAuthorizationTimeoutTimerPool
    {
        /// <summary>
        /// Public static map shared by all threads, keyed by user id.
        /// </summary>
        public static ConcurrentDictionary<string, CeWWaitingToStartAuthorizationTimeoutTimer> _timerPool = new ConcurrentDictionary<string, CeWWaitingToStartAuthorizationTimeoutTimer>();

        public static void AddElement(string userID, int timeout)
        {
            // Created before TryAdd; if the user is already present, this instance is discarded
            // without being started.
            CeWWaitingToStartAuthorizationTimeoutTimer waitingToStartAuthorizationTimeoutTimer = new CeWWaitingToStartAuthorizationTimeoutTimer(userID);

            if (_timerPool.TryAdd(userID, waitingToStartAuthorizationTimeoutTimer))
            {
                waitingToStartAuthorizationTimeoutTimer.Start(timeout);
            }
            else
            {
                Log.Socket.Debug(string.Format("There aready is an existing CeWWaitingToStartAuthorizationTimeoutTimer timer in the pool for transaction of User: {0}", userID));
                // If the entry was removed after TryAdd failed, TryGetValue fails and nothing is
                // started or updated.
                if (_timerPool.TryGetValue(userID, out waitingToStartAuthorizationTimeoutTimer))
                {
                    waitingToStartAuthorizationTimeoutTimer.Update(timeout);
                }
            }
        }

        public static void UpdateTimer(string userID, int timeout)
        {
            CeWWaitingToStartAuthorizationTimeoutTimer waitingToStartAuthorizationTimeoutTimer;
            bool result = _timerPool.TryGetValue(userID, out waitingToStartAuthorizationTimeoutTimer);

            if (result)
            {
                waitingToStartAuthorizationTimeoutTimer.Update(timeout);
            }
            else
            {
                // Only logs; UpdateTimer never adds an entry for an unknown user.
                Log.Socket.Debug(string.Format("No timer CeWWaitingToStartAuthorizationTimeoutTimer  could be found in the pool for transaction  of User: {0}", userID));
            }
        }

        public static bool RemoveElement(string userID)
        {
            CeWWaitingToStartAuthorizationTimeoutTimer waitingToStartAuthorizationTimeoutTimer;
            bool result = _timerPool.TryGetValue(userID, out waitingToStartAuthorizationTimeoutTimer);

            if (result)
            {
                // Disabled before leaving the map so the timer raises no further Elapsed.
                waitingToStartAuthorizationTimeoutTimer.Stop();
                // False when another thread removed the entry after the lookup.
                return _timerPool.TryRemove(userID, out waitingToStartAuthorizationTimeoutTimer);
            }
            else
            {
                // Returns false for a user with no entry, including after the timer has already
                // expired.
                return false;
            }
        }
    }
}
