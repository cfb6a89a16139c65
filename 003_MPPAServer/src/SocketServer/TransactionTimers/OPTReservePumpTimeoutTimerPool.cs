/*
 * Tracks one OPTReservePumpTimeoutTimer per key string in a shared concurrent map. The key is
 * handed to the timer as its user id, which the timer matches against AspNetUser.Id when it
 * expires and then uses to remove itself here.
 */
using com.selvenex.services.mppa.core.Assets;
using System.Collections.Concurrent;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{

    public static class OPTReservePumpTimeoutTimerPool
    {

        #region Public members

        /// <summary>
        /// Collection of pairs of reserve pump request id and timer.
        /// </summary>
        public static ConcurrentDictionary<string, OPTReservePumpTimeoutTimer> _timerPool = new ConcurrentDictionary<string, OPTReservePumpTimeoutTimer>();

        #endregion
        #region Public methods

        public static void AddElement(string reservePumpRequestID, int timeout)
        {
            OPTReservePumpTimeoutTimer reservePumpTimer = new OPTReservePumpTimeoutTimer(reservePumpRequestID);

            // A second add for the same key discards the new, never-started timer and re-arms the
            // stored one with the new timeout, so two timers are never stacked for one key.
            if (_timerPool.TryAdd(reservePumpRequestID, reservePumpTimer))
                reservePumpTimer.Start(timeout);
            else
            {
                Log.Socket.Debug(string.Format("There aready is an existing timer in the pool for transaction with ReservePumpRequestID: {0}", reservePumpRequestID));
                UpdateTimer(reservePumpRequestID, timeout);
            }
        }

        public static void UpdateTimer(string reservePumpRequestID, int timeout)
        {
            OPTReservePumpTimeoutTimer reservePumpTimer;

            if (_timerPool.TryGetValue(reservePumpRequestID, out reservePumpTimer))
            {
                // Update sets the interval in seconds and enables the timer, so it also restarts a
                // timer that has already fired once and stopped.
                reservePumpTimer.Update(timeout);
            }
            else
                Log.Socket.Debug(string.Format("No timer could be found in the pool for transaction with ReservePumpRequestID: {0}", reservePumpRequestID));
        }

        public static bool RemoveElement(string reservePumpRequestID)
        {
            OPTReservePumpTimeoutTimer reservePumpTimer;

            // Returns false if the key is absent; otherwise it stops the timer first, so a removed
            // timer is no longer counting.
            if (_timerPool.TryGetValue(reservePumpRequestID, out reservePumpTimer))
            {
                reservePumpTimer.Stop();
                return _timerPool.TryRemove(reservePumpRequestID, out reservePumpTimer);
            }
            else
                return false;
        }

        #endregion
    }
}
