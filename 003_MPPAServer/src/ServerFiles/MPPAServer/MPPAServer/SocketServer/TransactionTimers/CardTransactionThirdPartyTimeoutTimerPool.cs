using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class CardTransactionThirdPartyTimeoutTimerPool
    {
        public static ConcurrentDictionary<string, CardTransactionThirdPartyTimeoutTimer> _timerPool =
            new ConcurrentDictionary<string, CardTransactionThirdPartyTimeoutTimer>();

        public static void AddElement(string cardAcceptorId, string thirdParty, int timeout)
        {

            CardTransactionThirdPartyTimeoutTimer profilingTimer = new CardTransactionThirdPartyTimeoutTimer(cardAcceptorId, thirdParty);

            if (_timerPool.TryAdd(cardAcceptorId, profilingTimer))
            {
                profilingTimer.Start(timeout);
            }
            else
            {
                businessLayer.Assets.Log.Socket.Debug($"There aready is an existing timer in the pool for transaction with CardAcceptorId: {cardAcceptorId}");
                if (_timerPool.TryGetValue(cardAcceptorId, out profilingTimer))
                {
                    profilingTimer.Update(timeout);
                }
            }
        }

        public static void UpdateTimer(string cardAcceptorId, string thirdParty, int timeout)
        {
            CardTransactionThirdPartyTimeoutTimer profilingTimer;
            if (_timerPool.TryGetValue(cardAcceptorId, out profilingTimer))
            {
                profilingTimer.Update(timeout);
            }
            else
                businessLayer.Assets.Log.Socket.Debug($"No timer could be found in the pool for transaction with CardAcceptorId: {cardAcceptorId}");
        }

        public static bool RemoveElement(string cardAcceptorId, string thirdParty)
        {
            CardTransactionThirdPartyTimeoutTimer profilingTimer;
            if (_timerPool.TryGetValue(cardAcceptorId, out profilingTimer))
            {
                profilingTimer.Stop();
                return _timerPool.TryRemove(cardAcceptorId, out profilingTimer);

            }

            return false;

        }
    }
}
