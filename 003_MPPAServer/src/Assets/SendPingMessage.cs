/*
 * Runs an endless loop that sends an event-type DeviceRequest to each pooled SSL client whose
 * terminal record has pinging enabled and is logged in, then sleeps for the configured number of
 * seconds. Each message is a four-byte length prefix, passed through XmlTools.ConvertToHostOrder,
 * followed by the UTF-8 XML body. A write that throws is treated as a dead client:
 * DisconnectTerminal marks the terminal logged off in the database, removes it from the SSL pool
 * and, for stations with a WEAT ID, asks the pooled WEAT socket to log off. NoUserIndoorRequests
 * keeps a process-wide static list that pairs card service requests with transaction GUIDs.
 */
using System.Linq;
using System.Net.Security;
using System.Text;
using System.Threading;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using System;
using System.Threading.Tasks;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using System.Collections.Generic;

namespace com.selvenex.services.mppa.core.Assets
{
    public class SendPingMessage
    {
        /// <summary>
        /// Sends a ping request to the client at an configured interval time.
        /// This is done to detect inactive clients  
        /// </summary>
        public async Task SendPingMessageMethod()
        {
            // The loop never ends by itself; an exception that escapes SendMessageToClients stops
            // it and faults the returned task.
            while (true)
            {
                await SendMessageToClients();
                Thread.Sleep(TimeSpan.FromSeconds(GeneralSettings.SendPingToClientsTimer));
            }
        }

        /// <summary>
        /// Sending the ping request to all the logged in terminals 
        /// </summary>
        public async Task SendMessageToClients()
        {
            // A new UnitOfWork is built on every pass, so terminal state is read fresh each time.
            UnitOfWork unitOfWork = new UnitOfWork(new datamodel.MPPAEntities());
            var smaList = SiteMobileApplicationPoolSSL.GetAll();
            foreach (var sma in smaList)
            {
                // SingleOrDefault returns null when no terminal matches, but it throws if more
                // than one does, and that aborts the rest of the pass.
                var terminal = unitOfWork.TerminalRepository.GetAll().Where(t => t.WorkstationID == sma.WorkstationID && t.Station.CardAcceptorID == sma.CardAcceptorID).SingleOrDefault();
                // Pool entries whose terminal is missing, has pinging switched off or is not
                // logged in are skipped without any log entry.
                if (terminal != null && terminal.SendPingMessage == true && terminal.IsLoggedIn) // send ping only towards connected terminals
                {
                    System.Net.Security.SslStream socket = sma.SSLStream;
                    // Every ping carries the same RequestID of "0"; the client is identified by
                    // the pool entry's workstation and card acceptor IDs.
                    DeviceRequest request = new DeviceRequest
                    {
                        RequestType = Sockets.MessageTypes.CommonMessages.DeviceRequestType.Event,
                        WorkstationID = sma.WorkstationID,
                        CardAcceptorID = sma.CardAcceptorID,
                        RequestID = "0"
                    };
                    String xmlMessage = XmlTools.SerializeToXML(request);
                    var messageBytesArray = System.Text.Encoding.UTF8.GetBytes(xmlMessage);
                    // BitConverter turns the int length into four bytes in the machine's byte
                    // order, and the array then goes through ConvertToHostOrder before it becomes
                    // the prefix; for example, 200 becomes four bytes placed ahead of the body.
                    var messageLengthBytesArray = BitConverter.GetBytes(xmlMessage.Length);
                    XmlTools.ConvertToHostOrder(messageLengthBytesArray);
                    byte[] bytesArrayToSend = messageLengthBytesArray.Concat(messageBytesArray).ToArray();
                    try
                    {
                        // When CanWrite is false the write is skipped quietly and no disconnect
                        // follows; only an exception from the write leads to logoff.
                        if (socket.CanWrite)
                        {
                            await socket.WriteAsync(bytesArrayToSend, 0, bytesArrayToSend.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Socket.Debug("There was an error when sending ping message to the client with WorkStationId " + terminal.WorkstationID + " and CardAcceptorId " + terminal.Station.CardAcceptorID + "\n" + ex.Message);
                        // Logoff errors are caught on their own, so one failing client does not
                        // stop pings to the rest of the list.
                        try
                        {
                            DisconnectTerminal terminalClass = new DisconnectTerminal(sma.CardAcceptorID, sma.WorkstationID);
                            terminalClass.LogoffTerminal();
                        }
                        catch (Exception exceptionDisconnect)
                        {
                            Log.Socket.Error(exceptionDisconnect.Message);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Captures the two IDs at construction; LogoffTerminal then opens its own short-lived
    /// MPPAEntities context, separate from the UnitOfWork used by the ping pass.
    /// </summary>
    class DisconnectTerminal
    {
        private string _cardAcceptorId;
        private string _workstationID;

        public DisconnectTerminal(string cardAcceptorId, string workstationId)
        {
            _cardAcceptorId = cardAcceptorId;
            _workstationID = workstationId;
        }
        public void LogoffTerminal()
        {
            using (datamodel.MPPAEntities context = new datamodel.MPPAEntities())
            {
                // FirstOrDefault, unlike the SingleOrDefault used in the ping pass, accepts
                // duplicate matches and takes the first one.
                datamodel.Terminal terminal = context.Terminals
                                   .Where(s => s.WorkstationID == _workstationID &&
                                   s.Station.CardAcceptorID == _cardAcceptorId).FirstOrDefault();
                if (terminal != null)
                {
                    try
                    {
                        terminal.IsLoggedIn = false;
                        terminal.LogOffTimeStamp = DateTime.UtcNow;
                        // Marking the entity Modified makes SaveChanges write the logoff flag and
                        // UTC timestamp. The pool disconnect runs only after the save succeeds, so
                        // a failed save leaves the socket in the pool and is logged only at debug
                        // level.
                        context.Entry(terminal).State = System.Data.Entity.EntityState.Modified;
                        context.SaveChanges();
                        SiteMobileApplicationPoolSSL.Disconnect(terminal.Station.CardAcceptorID, terminal.WorkstationID);
                        Log.Socket.Debug(String.Format("The machine with workstationID = {0} and cardAcceptorId = {1} has been logged off", _workstationID, _cardAcceptorId));

                        // The station is looked up again by the terminal's StationGuid; a missing
                        // station or an empty WEATStationID skips the WEAT step.
                        datamodel.Station station = context.Stations.Where(s => s.Guid == terminal.StationGuid).SingleOrDefault();
                        if (station != null && !string.IsNullOrEmpty(station.WEATStationID))
                        {
                            WEAT.WEATWebSocket weatSocket = WEAT.WEATWebSocketPool.Get(station.WEATStationID);
                            if (weatSocket != null)
                            {
                                Log.Socket.Info("WEAT - Inside Disconnect Terminal - Logging off the station for terminal : " + terminal.Guid + " and station: " + station.Guid);
                                try
                                {
                                    // The returned task is not awaited, so LogoffTerminal returns
                                    // without waiting for the WEAT logoff to finish.
                                    weatSocket.WEATLogOff().ConfigureAwait(false);
                                }
                                catch (Exception ex)
                                {
                                    Log.Socket.Error("WEAT Exception at LogOff: " + ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Socket.Debug(ex.ToString());
                    }
                }
                else
                {
                    Log.Socket.Debug(String.Format("The terminal with the workstationID = {0} and cardAcceptoId = {1} does not exist in database.", _workstationID, _cardAcceptorId));
                }
            }
        }
    }

    /// <summary>
    /// The list is public, static and mutable, shared by the whole process; List&lt;T&gt; does no
    /// locking of its own, so concurrent users must coordinate their access.
    /// </summary>
    class NoUserIndoorRequests
    {
        public static List<ResponseModelAuthNoUser> responseListGlobalNoUser = new List<ResponseModelAuthNoUser>();
        /// <summary>
        /// Pairs a CardServiceRequest with the transaction GUID string it belongs to; both
        /// properties can be set freely.
        /// </summary>
        public class ResponseModelAuthNoUser
        {
            public CardServiceRequest request { get; set; }
            public string TransactionGuid { get; set; }
        }
    }
}
