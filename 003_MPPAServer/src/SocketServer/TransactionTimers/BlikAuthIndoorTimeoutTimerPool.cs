/*
 * Keeps one BlikAuthIndoorTimeoutTimer per workstation ID in a thread-safe dictionary. Callers
 * start, re-time and cancel a workstation's countdown through it, and expired timers take
 * themselves out.
 */
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class BlikAuthIndoorTimeoutTimerPool
    {
        public static ConcurrentDictionary<string, BlikAuthIndoorTimeoutTimer> _timerPool =
            new ConcurrentDictionary<string, BlikAuthIndoorTimeoutTimer>();

        public static void AddElement(string CardAcceptorId, string WorkstationId, int timeout)
        {

            // The card acceptor ID goes only into the timer, for its database lookup; it is not
            // part of the pool key.
            BlikAuthIndoorTimeoutTimer timer = new BlikAuthIndoorTimeoutTimer(CardAcceptorId, WorkstationId);

            // Because the key is WorkstationId alone, a second add for the same workstation
            // updates the existing timer, whatever acceptor is passed. The new timer is then
            // dropped unstarted.
            if (_timerPool.TryAdd(WorkstationId, timer))
            {
                timer.Start(timeout);
            }
            else
            {
                businessLayer.Assets.Log.Socket.Debug($"There aready is an existing timer in the pool for transaction of WorkstationId: {WorkstationId}");
                UpdateTimer(WorkstationId, timeout);
            }
        }

        public static void UpdateTimer(string WorkstationId, int timeout)
        {
            BlikAuthIndoorTimeoutTimer timer;
            // A missing workstation is only logged.
            if (_timerPool.TryGetValue(WorkstationId, out timer))
            {
                timer.Update(timeout);
            }
            else
                businessLayer.Assets.Log.Socket.Debug($"No timer could be found in the pool for transaction  of WorkstationId: {WorkstationId}");
        }

        public static bool RemoveElement(string WorkstationId)
        {
            BlikAuthIndoorTimeoutTimer timer;
            if (_timerPool.TryGetValue(WorkstationId, out timer))
            {
                // The timer is disabled before its entry is removed. The method returns false if
                // another thread removed the entry first.
                timer.Stop();
                return _timerPool.TryRemove(WorkstationId, out timer);

            }

            return false;

        }
    } 
}
