using System;
using System.Linq;
using System.Threading.Tasks;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.datamodel;

namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// This class represent the timer used for the SMA to check if it's logged in.
    /// </summary>
    class HeartbeatTimer
    {
        private string _workstationID;
        private string _cardAcceptorID;

        /// <summary>
        /// _timer is the timer's instance that calls the OnTerminalOffline method to log off the terminal
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// Initilizes the timer
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        /// <param name="workstationID"></param>
        public HeartbeatTimer(string cardAcceptorID, string workstationID)
        {
            _workstationID = workstationID;
            _cardAcceptorID = cardAcceptorID;
            // Created disabled. Nothing fires until Start or Update sets an interval. AutoReset
            // stays at its default of true, so Elapsed repeats every interval until the timer is
            // stopped.
            _timer = new System.Timers.Timer();
            _timer.Enabled = false;
            _timer.Elapsed += OnTerminalOffline;
        }

        /// <summary>
        /// This method will start the timer
        /// </summary>
        /// <param name="interval">interval in minutes</param>
        /// <returns></returns>
        public bool Start(int interval)
        {
            // Minutes are converted to milliseconds, so 5 becomes 300000. Zero or a negative value
            // makes Interval throw an ArgumentException. Above 35791 minutes the int
            // multiplication overflows.
            _timer.Interval = interval*60000;
            _timer.Enabled = true;
            return true;
        }

        /// <summary>
        /// This method will stop the timer
        /// </summary>
        public void Stop()
        {
            _timer.Enabled = false;
        }

        /// <summary>
        /// This method it's called when there is activity to reset the timer
        /// </summary>
        /// <returns></returns>
        public bool Reset()
        {
            // Stopping and starting restarts the countdown from the full interval, so every bit of
            // activity postpones the logoff.
            _timer.Stop();
            _timer.Start();

            return true;
        }

        /// <summary>
        /// Updates the HeartBeat interval
        /// </summary>
        /// <param name="interval"></param>
        public void Update(int interval)
        {
            // Setting Interval on a running timer restarts its countdown with the new value.
            _timer.Interval =  interval * 60000;
            _timer.Enabled = true;
            Log.Socket.Debug($"[Heartbeat] The heartbeat has been updated for the SMA at the terminal with workstationID = {_workstationID} and cardAcceptorID = {_cardAcceptorID}. " +
                $"HB interval is {interval} min.");
        }

        /// <summary>
        /// This method will search for a Terminal in database.
        /// </summary>
        /// <returns></returns>
        private Terminal GetTerminal()
        {
            using (var db = new MPPAEntities())
                return db.Terminals.SingleOrDefault(t => t.Station.CardAcceptorID == _cardAcceptorID && t.WorkstationID == _workstationID);
        }

        /// <summary>
        /// When an SMA will be offline ( wont answer to our requests) this method will be called to disconnect it from our server
        /// </summary>
        /// <param name="source"></param>
        /// <param name="elapsedEventArgs"></param>
        private void OnTerminalOffline(object source, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            // Elapsed is raised on a thread-pool thread, so this can run concurrently with Reset
            // or Stop.
            Log.Socket.Debug($"[Heartbeat] ...In OnTerminalOffline event... (workstationID = {_workstationID} and cardAcceptorId = {_cardAcceptorID})");

            LogoffTerminal();
        }

        public void LogoffTerminal()
        {
            using (var db = new MPPAEntities())
            {
                Terminal terminal = db.Terminals.SingleOrDefault(t => t.WorkstationID == _workstationID && t.Station.CardAcceptorID == _cardAcceptorID);
                if (terminal != null)
                {


                    try
                    {
                        terminal.IsLoggedIn = false;
                        terminal.LogOffTimeStamp = DateTime.UtcNow;
                        // The logged-off state is saved first. If SaveChanges throws, the streams
                        // are not disconnected and no WEAT logoff is attempted.
                        db.SaveChanges();

                        Log.Socket.Debug($"LogoffTerminal for CardAcceptorId = {_cardAcceptorID} and WorkstationID = {_workstationID}");

                        //Kill the streams that connect to this terminal
                        SiteMobileApplicationPoolSSL.Disconnect(terminal.Station.CardAcceptorID, terminal.WorkstationID);

                        //LogOff from WEAT Server if its a weat site
                        var atStation = db.Stations.SingleOrDefault(s => s.Guid == terminal.StationGuid);
                        if(atStation != null && !string.IsNullOrEmpty(atStation.WEATStationID))
                        {
                            var atSocket = Assets.WEAT.WEATWebSocketPool.Get(atStation.WEATStationID);
                            if (atSocket != null)
                            {
                                Log.Socket.Info("WEAT - Inside Heartbeat LogOff Terminal - Logging off the station for terminal : " + terminal.Guid + " and station: " + atStation.Guid);
                                try
                                {
                                    // The task is not awaited. This catch sees only exceptions
                                    // thrown before the call returns.
                                    atSocket.WEATLogOff().ConfigureAwait(false);
                                }
                                catch (Exception Ex)
                                {
                                    Log.Socket.Error("WEAT Exception at LogOff: " + Ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Socket.Debug("There was an exception at LogoffTerminal " + ex);
                    }
                }
                else
                {
                    Log.Socket.Debug($"[Heartbeat] The terminal with the workstationID = {_workstationID} does not exist in database.");
                    // Without this stop, the repeating timer would keep querying for a terminal
                    // that does not exist.
                    _timer.Stop();
                }

            }
        }
    }
}
