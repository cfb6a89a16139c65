/*
 * Keeps at most one CarEWalletAuthorizeCardTimeoutTimer per user id in a shared thread-safe
 * dictionary. Timers are started, extended or stopped by that key, and expiring timers remove
 * themselves through RemoveElement.
 */
using com.selvenex.services.mppa.businessLayer.Assets;
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class CarEWalletAuthorizeCardTimeoutTimerPool
    {
        /// <summary>
        /// Public and static, so all threads share this one map, keyed by user id.
        /// </summary>
        public static ConcurrentDictionary<string, CarEWalletAuthorizeCardTimeoutTimer> _timerPool = new ConcurrentDictionary<string, CarEWalletAuthorizeCardTimeoutTimer>();

        public static void AddElement(string userID, int timeout)
        {
            // Built before TryAdd; if the key already exists, this instance is discarded without
            // ever being started.
            CarEWalletAuthorizeCardTimeoutTimer autProcessTimeoutTimer = new CarEWalletAuthorizeCardTimeoutTimer(userID);

            if (_timerPool.TryAdd(userID, autProcessTimeoutTimer))
            {
                autProcessTimeoutTimer.Start(timeout);
            }
            else
            {
                Log.Socket.Debug(string.Format("There aready is an existing timer in the pool for transaction of User: {0}", userID));
                // If another thread removed the entry between TryAdd and here, TryGetValue fails
                // and no timer runs for the user.
                if (_timerPool.TryGetValue(userID, out autProcessTimeoutTimer))
                {
                    autProcessTimeoutTimer.Update(timeout);
                }
            }
        }

        public static void UpdateTimer(string userID, int timeout)
        {
            CarEWalletAuthorizeCardTimeoutTimer autProcessTimeoutTimer;
            bool result = _timerPool.TryGetValue(userID, out autProcessTimeoutTimer);

            if (result)
            {
                autProcessTimeoutTimer.Update(timeout);
            }
            else
            {
                // An unknown user id is only logged; unlike AddElement, no timer is created.
                Log.Socket.Debug(string.Format("No timer could be found in the pool for transaction  of User: {0}", userID));
            }
        }

        public static bool RemoveElement(string userID)
        {
            CarEWalletAuthorizeCardTimeoutTimer autProcessTimeoutTimer;
            bool result = _timerPool.TryGetValue(userID, out autProcessTimeoutTimer);

            if (result)
            {
                // Disabled before removal so the timer raises no further Elapsed once it leaves
                // the pool.
                autProcessTimeoutTimer.Stop();
                // Returns false if another thread removed the entry after TryGetValue.
                return _timerPool.TryRemove(userID, out autProcessTimeoutTimer);
            }
            else
            {
                return false;
            }
        }
    }
}
