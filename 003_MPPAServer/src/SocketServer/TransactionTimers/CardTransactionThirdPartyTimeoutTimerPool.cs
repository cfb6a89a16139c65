/*
 * Holds one CardTransactionThirdPartyTimeoutTimer per card acceptor ID in a thread-safe
 * dictionary. The third party travels into the timer for its database lookup but is not part of
 * the key. Expired timers remove themselves through RemoveElement.
 */
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class CardTransactionThirdPartyTimeoutTimerPool
    {
        public static ConcurrentDictionary<string, CardTransactionThirdPartyTimeoutTimer> _timerPool =
            new ConcurrentDictionary<string, CardTransactionThirdPartyTimeoutTimer>();

        public static void AddElement(string cardAcceptorId, string thirdParty, int timeout)
        {

            // A new timer is built on every call. It is started only if the acceptor has no entry
            // yet; otherwise it is discarded.
            CardTransactionThirdPartyTimeoutTimer timer = new CardTransactionThirdPartyTimeoutTimer(cardAcceptorId, thirdParty);

            // The key is the card acceptor ID alone, so a second add for the same acceptor
            // re-times the existing timer even when a different third party is passed.
            if (_timerPool.TryAdd(cardAcceptorId, timer))
            {
                timer.Start(timeout);
            }
            else
            {
                businessLayer.Assets.Log.Socket.Debug($"There aready is an existing timer in the pool for transaction with CardAcceptorId: {cardAcceptorId}");
                // If the entry vanished between TryAdd and this lookup, nothing is started or
                // updated.
                if (_timerPool.TryGetValue(cardAcceptorId, out timer))
                {
                    timer.Update(timeout);
                }
            }
        }

        public static void UpdateTimer(string cardAcceptorId, string thirdParty, int timeout)
        {
            CardTransactionThirdPartyTimeoutTimer timer;
            // The lookup uses only the card acceptor ID, and a missing entry is just logged.
            if (_timerPool.TryGetValue(cardAcceptorId, out timer))
            {
                timer.Update(timeout);
            }
            else
                businessLayer.Assets.Log.Socket.Debug($"No timer could be found in the pool for transaction with CardAcceptorId: {cardAcceptorId}");
        }

        public static bool RemoveElement(string cardAcceptorId, string thirdParty)
        {
            CardTransactionThirdPartyTimeoutTimer timer;
            if (_timerPool.TryGetValue(cardAcceptorId, out timer))
            {
                // The timer is disabled before removal. The method returns false when the entry is
                // already gone, as on the second call made after a timeout.
                timer.Stop();
                return _timerPool.TryRemove(cardAcceptorId, out timer);

            }

            return false;

        }
    }
}
