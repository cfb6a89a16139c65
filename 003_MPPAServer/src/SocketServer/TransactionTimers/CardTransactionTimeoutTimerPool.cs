/*
 * Keeps one CardTransactionTimeoutTimer per reserve pump request id in a static thread-safe
 * dictionary. AddElement calls Start on a new entry, or Update on the existing one when the id is
 * already present. UpdateTimer only extends an existing entry, and RemoveElement stops an entry
 * before deleting it.
 */
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public static class CardTransactionTimeoutTimerPool
    {
        /// <summary>
        /// Public and static, shared by every caller; the key is the reserve pump request id, not a
        /// user id.
        /// </summary>
        public static ConcurrentDictionary<string, CardTransactionTimeoutTimer> _timerPool = new ConcurrentDictionary<string, CardTransactionTimeoutTimer>();

        public static void AddElement(string reservePumpRequestID, int timeout)
        {
            // Built before TryAdd, so on a duplicate id this instance is thrown away unstarted and
            // the existing entry gets Update instead.
            CardTransactionTimeoutTimer cardTransactionTimeoutTimer = new CardTransactionTimeoutTimer(reservePumpRequestID);

            if (_timerPool.TryAdd(reservePumpRequestID, cardTransactionTimeoutTimer))
            {
                cardTransactionTimeoutTimer.Start(timeout);
            }
            else
            {
                Assets.Log.Socket.Debug(string.Format("There aready is an existing timer in the pool for transaction with ReservePumpRequestID: {0}", reservePumpRequestID));
                // If the entry disappears between TryAdd and this lookup, neither timer is started
                // or updated.
                if (_timerPool.TryGetValue(reservePumpRequestID, out cardTransactionTimeoutTimer))
                {
                    cardTransactionTimeoutTimer.Update(timeout);
                }
            }
        }

        public static void UpdateTimer(string reservePumpRequestID, int timeout)
        {
            CardTransactionTimeoutTimer cardTransactionTimeoutTimer;
            bool result = _timerPool.TryGetValue(reservePumpRequestID, out cardTransactionTimeoutTimer);

            if (result)
            {
                cardTransactionTimeoutTimer.Update(timeout);
            }
            else
            {
                // A missing id is only logged; UpdateTimer never adds an entry.
                Assets.Log.Socket.Debug(string.Format("No timer could be found in the pool for transaction with ReservePumpRequestID: {0}", reservePumpRequestID));
            }
        }

        public static bool RemoveElement(string reservePumpRequestID)
        {
            CardTransactionTimeoutTimer cardTransactionTimeoutTimer;
            bool result = _timerPool.TryGetValue(reservePumpRequestID, out cardTransactionTimeoutTimer);

            if (result)
            {
                // Stopped first so the entry is inactive by the time it leaves the dictionary.
                cardTransactionTimeoutTimer.Stop();
                // Can still return false if another thread removed the id after TryGetValue.
                return _timerPool.TryRemove(reservePumpRequestID, out cardTransactionTimeoutTimer);
            }
            else
            {
                // Returns false when the id was never added or is already removed.
                return false;
            }
        }
    }
}
