using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public static class AuthorizeMileageTimeoutTimerPool
    {
        public static ConcurrentDictionary<string, AuthorizeMileageTimeoutTimer> _timerPool =
            new ConcurrentDictionary<string, AuthorizeMileageTimeoutTimer>();

        public static void AddElement(string userID, int timeout)
        {

            AuthorizeMileageTimeoutTimer profilingTimer = new AuthorizeMileageTimeoutTimer(userID);

            if (_timerPool.TryAdd(userID, profilingTimer))
            {
                profilingTimer.Start(timeout);
            }
            else
            {
                Assets.Log.Socket.Debug($"There aready is an existing timer in the pool for transaction of User {userID}");
                UpdateTimer(userID, timeout);
            }
        }

        public static void UpdateTimer(string userID, int timeout)
        {
            AuthorizeMileageTimeoutTimer profilingTimer;
            if (_timerPool.TryGetValue(userID, out profilingTimer))
            {
                profilingTimer.Update(timeout);
            }
            else
                Assets.Log.Socket.Debug($"No timer could be found in the pool for transaction of User {userID}");
        }

        public static bool RemoveElement(string userID)
        {
            AuthorizeMileageTimeoutTimer profilingTimer;
            if (_timerPool.TryGetValue(userID, out profilingTimer))
            {
                profilingTimer.Stop();
                return _timerPool.TryRemove(userID, out profilingTimer);

            }

            return false;

        }
    }
}
