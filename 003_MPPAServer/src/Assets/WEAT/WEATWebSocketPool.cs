using System.Collections.Generic;
using System.Linq;

namespace com.selvenex.services.mppa.core.Assets.WEAT
{
    /// <summary>
    /// Holds the WEAT web sockets of the logged in stations, by WEAT station id
    /// </summary>
    public static class WEATWebSocketPool
    {
        /// <summary>
        /// Holds all the WEAT web sockets
        /// </summary>
        private static HashSet<WEATWebSocket> _weatPool = new HashSet<WEATWebSocket>();

        /// <summary>
        /// Insert the web socket of the station with the WEAT station id; an older web socket of the station is replaced
        /// </summary>
        /// <param name="webSocket"></param>
        /// <param name="cardAcceptorID"></param>
        public static void Insert(WEATWebSocket webSocket, string cardAcceptorID)
        {
            // All access locks this private set, so other threads never see the remove and add
            // apart.
            lock (_weatPool)
            {
                // Removing before adding keeps at most one socket per station id, which Get
                // depends on.
                _weatPool.RemoveWhere(e => e.CardAcceptorID == cardAcceptorID);
                _weatPool.Add(webSocket);
            }
        }

        /// <summary>
        /// Remove the web socket of the station with the WEAT station id from the pool
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        public static void Remove(string cardAcceptorID)
        {
            lock (_weatPool)
            {
                _weatPool.RemoveWhere(e => e.CardAcceptorID == cardAcceptorID);
            }
        }

        /// <summary>
        /// Get the web socket of the station by WEAT station id
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        /// <returns></returns>
        public static WEATWebSocket Get(string cardAcceptorID)
        {
            lock (_weatPool)
            {
                // Returns null when the station has no socket and throws if two sockets share the
                // id, so sockets may only enter through Insert.
                WEATWebSocket result = _weatPool.Where(e => e.CardAcceptorID == cardAcceptorID).SingleOrDefault();
                return result;
            }
        }
    }
}
