using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class BlikAuthIndoorTimeoutTimerPool
    {
        public static ConcurrentDictionary<string, BlikAuthIndoorTimeoutTimer> _timerPool =
            new ConcurrentDictionary<string, BlikAuthIndoorTimeoutTimer>();

        public static void AddElement(string CardAcceptorId, string WorkstationId, int timeout)
        {

            BlikAuthIndoorTimeoutTimer profilingTimer = new BlikAuthIndoorTimeoutTimer(CardAcceptorId, WorkstationId);

            if (_timerPool.TryAdd(WorkstationId, profilingTimer))
            {
                profilingTimer.Start(timeout);
            }
            else
            {
                businessLayer.Assets.Log.Socket.Debug($"There aready is an existing timer in the pool for transaction of WorkstationId: {WorkstationId}");
                UpdateTimer(WorkstationId, timeout);
            }
        }

        public static void UpdateTimer(string WorkstationId, int timeout)
        {
            BlikAuthIndoorTimeoutTimer profilingTimer;
            if (_timerPool.TryGetValue(WorkstationId, out profilingTimer))
            {
                profilingTimer.Update(timeout);
            }
            else
                businessLayer.Assets.Log.Socket.Debug($"No timer could be found in the pool for transaction  of WorkstationId: {WorkstationId}");
        }

        public static bool RemoveElement(string WorkstationId)
        {
            BlikAuthIndoorTimeoutTimer profilingTimer;
            if (_timerPool.TryGetValue(WorkstationId, out profilingTimer))
            {
                profilingTimer.Stop();
                return _timerPool.TryRemove(WorkstationId, out profilingTimer);

            }

            return false;

        }
    } 
}
