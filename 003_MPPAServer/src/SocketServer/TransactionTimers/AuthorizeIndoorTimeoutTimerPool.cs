/*
 * Keeps one AuthorizeIndoorTimeoutTimer per user ID in a thread-safe dictionary, so starting,
 * re-timing and cancelling a user's countdown all go through one key. Expired timers take
 * themselves out through RemoveElement.
 */
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public static  class AuthorizeIndoorTimeoutTimerPool
    {
        public static ConcurrentDictionary<string, AuthorizeIndoorTimeoutTimer> _timerPool =
            new ConcurrentDictionary<string, AuthorizeIndoorTimeoutTimer>();

        public static void AddElement(string userID, int timeout)
        {

            // The timer is built before it is known whether the key is free. If TryAdd fails, this
            // one is discarded unstarted and the existing timer gets the new interval.
            AuthorizeIndoorTimeoutTimer timer = new AuthorizeIndoorTimeoutTimer(userID);

            if (_timerPool.TryAdd(userID, timer))
            {
                timer.Start(timeout);
            }
            else
            {
                Assets.Log.Socket.Debug($"There aready is an existing timer in the pool for transaction of User: {userID}");
                UpdateTimer(userID, timeout);
            }
        }

        public static void UpdateTimer(string userID, int timeout)
        {
            AuthorizeIndoorTimeoutTimer timer;
            // An unknown user is only logged; no timer is created.
            if (_timerPool.TryGetValue(userID, out timer))
            {
                timer.Update(timeout);
            }
            else
                Assets.Log.Socket.Debug($"No timer could be found in the pool for transaction  of User: {userID}");
        }

        public static bool RemoveElement(string userID)
        {
            AuthorizeIndoorTimeoutTimer timer;
            if (_timerPool.TryGetValue(userID, out timer))
            {
                timer.Stop();
                // Stop disables the timer before its entry is removed. The method returns false if
                // another thread removed the entry between the lookup and TryRemove.
                return _timerPool.TryRemove(userID, out timer);

            }

            return false;

        }
    }
}
