/*
 * Keeps WEAT web sockets alive for stations that have logged-in terminals. schedulerTask reads the
 * reconnect interval from the first mandator linked to the WEAT function and starts a repeating
 * timer, or only logs when no interval is found. On each tick every station with a WEATStationID
 * is checked, and a station with a logged-in terminal whose pooled socket is absent or neither
 * open nor connecting is removed from the pool and connected again. Connect is started without
 * waiting, so a tick does not block on the handshake.
 */
using com.selvenex.services.mppa.datamodel;
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Timers;

namespace com.selvenex.services.mppa.core.Assets.WEAT
{
    /// <summary>
    /// Reconnects to WEAT, every Mandator.WEATInterval milliseconds (the mandator with the WEAT function),
    /// the stations with logged in terminals whose WEAT web socket is not open
    /// </summary>
    public class WEATReconnectScheduler
    {
        private static WEATReconnectScheduler _instance;

        /// <summary>
        /// The timer for reconnecting the WEAT web sockets
        /// </summary>
        public Timer timerForReconnectingWS;

        public static WEATReconnectScheduler Instance
        {
            get { return _instance ?? (_instance = new WEATReconnectScheduler()); }
        }

        /// <summary>
        /// Starts the timer with the WEATInterval of the mandator that has the WEAT function
        /// </summary>
        public void schedulerTask()
        {
            MPPAEntities db = new MPPAEntities();
            // If no WEAT function exists, functionId is null, no MandatorFunction matches, and the
            // interval stays null.
            int? functionId = db.Functions.FirstOrDefault(f => f.FunctionName == "WEAT")?.Id;
            // Only the first mandator linked to the function supplies the interval, even if
            // several are linked.
            MandatorFunction mandatorFunction = db.MandatorFunctions.FirstOrDefault(fm => fm.FunctionId == functionId);
            int? interval = mandatorFunction != null ? db.Mandators.FirstOrDefault(m => m.Guid == mandatorFunction.MandatorGuid)?.WEATInterval : null;

            if (interval != null)
            {
                // The interval is in milliseconds; e.g. a WEATInterval of 30000 fires every 30
                // seconds, repeating because AutoReset is true.
                timerForReconnectingWS = new Timer(interval.Value);
                timerForReconnectingWS.AutoReset = true;
                timerForReconnectingWS.Elapsed += timer_ElapsedForReconnectingWS;
                timerForReconnectingWS.Start();

                Log.Socket.Info("WEAT - The WEAT stations are reconnected every " + interval + " milliseconds");
            }
            else
            {
                Log.Socket.Info("WEAT - The WEATInterval is null");
            }
        }

        /// <summary>
        /// Connects again the WEAT stations with logged in terminals whose web socket is missing or not open
        /// </summary>
        private void timer_ElapsedForReconnectingWS(object sender, ElapsedEventArgs e)
        {
            try
            {
                MPPAEntities db = new MPPAEntities();
                var stations = db.Stations.Where(s => s.WEATStationID != null && s.WEATStationID != "").ToList();

                foreach (var station in stations)
                {
                    var terminals = db.Terminals.Where(t => t.StationGuid == station.Guid && t.IsLoggedIn == true);
                    if (terminals.Any())
                    {
                        WEATWebSocket webSocket = WEATWebSocketPool.Get(station.WEATStationID);
                        // A socket in the Connecting state is left alone so a connection already
                        // in progress is not replaced; Closed, Aborted and the other states lead
                        // to a new connection.
                        if (webSocket == null || (webSocket.webSocket.State != WebSocketState.Open && webSocket.webSocket.State != WebSocketState.Connecting))
                        {
                            try
                            {
                                Log.Socket.Info("WEAT - Reconnect the station with WEATSiteId = " + station.WEATStationID);
                                // The old entry is removed from the pool before a new socket is
                                // created for the same station id.
                                WEATWebSocketPool.Remove(station.WEATStationID);

                                WEATWebSocket weatWebSocket = new WEATWebSocket();
                                // The new socket is identified by the WEAT station id, stored in
                                // its CardAcceptorID field.
                                weatWebSocket.CardAcceptorID = station.WEATStationID;
                                // The returned task is not awaited, so the loop moves to the next
                                // station at once and the catch below does not observe failures
                                // reported through that task.
                                weatWebSocket.Connect().ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                Log.Socket.Error("WEAT - Error at reconnecting the WebSocket for the station with Guid = " + station.Guid + " : " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Socket.Error("WEAT - Error at reconnecting the WEAT stations: " + ex.Message);
            }
        }
    }
}
