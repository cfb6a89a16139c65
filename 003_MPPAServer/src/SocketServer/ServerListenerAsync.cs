/*
 * Carries XML messages over client sockets, both TLS streams and plain sockets. Each message is
 * framed as a four-byte length header followed by that many bytes of UTF-8 XML. The TLS listening
 * loop reads one frame at a time with ReadMessageSSL and passes it to HandleNewMessageSSL. That
 * method routes the message by its root element to the service, device, card-service and
 * unsolicited handlers, and writes any reply with SendMessageSSL. Read failures call Logoff for
 * the socket's pooled entry before throwing, and the listener stops on those errors; blocking and
 * callback-based readers and a plain-socket sender cover the non-TLS path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using com.selvenex.services.mppa.core.Assets.WEAT;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.CustomExceptions;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.CardServiceMessages;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.DeviceMessages;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.ServiceMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.SocketMessenger;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;

namespace com.selvenex.services.mppa.core.SocketServer
{
    #region Async communication technics oversoccet

    /// <summary>
    /// Derives from ServerAsync and overrides its SSL listening step; the remaining members are
    /// public helpers that read and write frames on a raw Socket or an SslStream, plus the private
    /// dispatcher and byte reader.
    /// </summary>
    public class ServerListenerAsync : ServerAsync
    {
        /// <summary>
        /// The longest message (in bytes) that a header may announce
        /// </summary>
        private const int MaxMessageLength = 16 * 1024 * 1024;

        /// <summary>
        /// Serves one accepted TLS client: each pass reads a whole frame and handles it before the
        /// next read begins. The loop ends when the socket reports not connected, or when a read
        /// ends in RemoteHostDisconnectedException or ReadingAsyncException, after ReadMessageSSL
        /// has already called Logoff. Any other exception, such as a header shorter than four
        /// bytes, is logged and the loop reads again.
        /// </summary>
        protected override async Task ListeningForMessagesSSL(TcpClient client, SslStream ssl)
        {
            while (true)
            {
                // Socket.Connected reflects the state as of the last I/O, so a peer that has gone
                // away is usually noticed by the next read returning zero rather than here.
                if (client.Client.Connected)
                {
                    // handle all messages in separate tasks
                    try 
                    {
                        var message = await ReadMessageSSL(client.Client, ssl);
                        HandleNewMessageSSL(client.Client, ssl, message);
                    }
                    catch (RemoteHostDisconnectedException ex)
                    {
                        Log.Socket.Debug(ex);
                        break;
                    }
                    catch(ReadingAsyncException ex)
                    {
                    Log.Socket.Debug(ex);
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Neither rethrown nor followed by break: the connection stays open and
                        // the next iteration tries to read another frame.
                        Log.Socket.Debug("Error when receiving all data: " + ex);
                    }
                }
                else
                {
                    Log.Socket.Debug("Socket client not connected.");
                    break;
                }
                
            }
        }

        /// <summary>
        /// Dispatches one XML frame by the local name of its root element. Each request branch
        /// validates the XML, deserializes it, picks a subtype through MessageTypeHandler, calls
        /// HandleRequestOperation before CreateResponse, then serializes and writes the response.
        /// The two response branches validate, deserialize and hand the object on without replying.
        /// Every exception inside is logged at debug level and not rethrown, so one bad message
        /// does not stop the listening loop.
        /// </summary>
        private void HandleNewMessageSSL(Socket socket, SslStream ssl, string xmlMessage)
        {
            try
            {
                // Database context used only by the ServiceRequest branch, for station lookups
                // after the response has been written.
                var entityMPPA = new MPPAEntities();

                // XElement.Parse throws on malformed XML; that lands in the outer catch, so such a
                // frame gets no reply.
                var xmlMessageRootElement = XElement.Parse(xmlMessage);

                var rootElementName = xmlMessageRootElement.Name.LocalName;
                // The root's local name, without any namespace, is resolved with Type.GetType and
                // compared against the message classes below.
                var type = System.Type.GetType(rootElementName);

                var operationObject = new OperationObject(socket);
              
                if (type == typeof(ServiceRequest))
                {
                    // XML that fails validation is logged and dropped with no reply, while XML
                    // that validates but fails to deserialize does get an error response.
                    if (!ServiceMessageHandler.XMLValidation(xmlMessage))
                    {
                        Log.Socket.Error("Request xml not valid");
                        return;
                    }

                    ServiceRequest serviceRequest = null;

                    try
                    {
                        serviceRequest = XmlTools.DeserializeToObject<ServiceRequest>(xmlMessage);
                    }
                    catch (Exception e)
                    {
                        Log.Socket.Debug(string.Format("Deserialization failed: {0}", e));
                        // No request object exists at this point, so the error response is built
                        // from the raw XML text.
                        var errorResponse = ServiceMessageHandler.CreateDeserializationErrorResponse(xmlMessage);
                        string serializedErrorResponse = XmlTools.SerializeToXML(errorResponse);
                        SendMessageSSL(ssl, serializedErrorResponse, false);
                        return;
                    }

                    var serviceRequestSubtype = MessageTypeHandler.GetServiceRequestSubtype(serviceRequest);

                    
                    // In this branch only Login request text is written to the debug log.
                    if (serviceRequestSubtype.ServiceRequest.RequestType == ServiceRequestType.Login)
                    {
                            

                        Log.Socket.Debug("Message read: " + xmlMessage);
                        
                    }
                    
                    // The handler receives the thumbprint of the client's TLS certificate,
                    // computed by TLSCertificateHelper from ssl.RemoteCertificate, so the request
                    // is tied to the certificate presented in the handshake.
                    var t = new TLSCertificateHelper();
                    serviceRequestSubtype.HandleRequestOperation(operationObject.Socket, ssl, t.CalculateCertificateThumbprint(
                    new X509Certificate2(ssl.RemoteCertificate)));
                            
                    ServiceResponse serviceResponse = serviceRequestSubtype.CreateResponse();
                    string serializedResponse = XmlTools.SerializeToXML(serviceResponse);
                    // The write of the response is started before the WEAT follow-up below, so the
                    // reply does not depend on those calls.
                    SendMessageSSL(ssl, serializedResponse, false);

                    // For SiteInformation the station with the response's CardAcceptorID is looked
                    // up; if it has a WEATStationID and the pool holds a connection under that ID,
                    // that connection is asked for site information without waiting for the
                    // result.
                    if (serviceResponse.RequestType == ServiceRequestType.SiteInformation)
                    {
                        var station = entityMPPA.Stations.FirstOrDefault(s => s.CardAcceptorID == serviceResponse.CardAcceptorID);
                        if (station != null && !string.IsNullOrEmpty(station.WEATStationID))
                        {
                            WEATWebSocket weat = WEATWebSocketPool.Get(station.WEATStationID);
                            if (weat != null)
                            {
                                weat.WEATSiteInformation().ConfigureAwait(continueOnCapturedContext: false);
                            }
                        }
                    }
                    if (serviceResponse.RequestType == ServiceRequestType.Logoff)
                    {
                        // Logoff first runs DisconnectTerminal for the CardAcceptorID and
                        // WorkstationID pair, then notifies the station's pooled WEAT connection
                        // if one exists.
                        DisconnectTerminal disconnect = new DisconnectTerminal(serviceResponse.CardAcceptorID, serviceResponse.WorkstationID);
                        disconnect.LogoffTerminal();

                        var station = entityMPPA.Stations.FirstOrDefault(s => s.CardAcceptorID == serviceResponse.CardAcceptorID);
                        if (station != null && !string.IsNullOrEmpty(station.WEATStationID))
                        {
                            WEATWebSocket weat = WEATWebSocketPool.Get(station.WEATStationID);
                            if (weat != null)
                            {
                                try
                                {
                                    weat.WEATLogOff().ConfigureAwait(continueOnCapturedContext: false);
                                }
                                catch (Exception ex)
                                {
                                    Log.Socket.Error("WEAT Exception at LogOff: " + ex);
                                }
                                
                            }
                        }
                    }
                    // After a successful login a new WEAT connection is started only when the pool
                    // has none under the station's WEATStationID; an existing pooled connection is
                    // left as it is.
                    if (serviceResponse.RequestType == ServiceRequestType.Login
                        && serviceResponse.OverallResult == RequestResultType.Success)
                    {
                        var station = entityMPPA.Stations.FirstOrDefault(s => s.CardAcceptorID == serviceResponse.CardAcceptorID);
                        if (station != null && !string.IsNullOrEmpty(station.WEATStationID))
                        {
                            WEATWebSocket weat = WEATWebSocketPool.Get(station.WEATStationID);
                            if (weat == null)
                            {
                            if (!String.IsNullOrEmpty(station.WEATStationID))
                            {
                                try
                                {
                                    WEATWebSocket weatt = new WEATWebSocket();
                                    // The new connection's CardAcceptorID is set to the station's
                                    // WEATStationID, the same value used as the pool key in the
                                    // lookup above.
                                    weatt.CardAcceptorID = station.WEATStationID;
                                    weatt.Connect().ConfigureAwait(continueOnCapturedContext: false);
                                }
                                catch (Exception e)
                                {
                                    Log.Socket.Error("WEAT - Exception at Connect: " + e);

                                }
                            
                                }
                            }
                        Console.WriteLine("After cofigure await false");
                        }
                    }

                }
                else if (type == typeof(DeviceRequest))
                {
                    
                    // Follows the same validate, deserialize, handle and respond sequence as
                    // service requests, without the certificate thumbprint or any follow-up work.
                    if (!DeviceMessageHandler.XMLValidation(xmlMessage))
                    {
                        Log.Socket.Error("Request xml not valid");
                        return;
                    }
                    

                    DeviceRequest deviceRequest = null;
                    try
                    {
                        deviceRequest = XmlTools.DeserializeToObject<DeviceRequest>(xmlMessage);
                    }
                    catch (Exception e)
                    {
                        Log.Socket.Debug(string.Format("Deserialization failed: {0}", e));
                        var errorResponse = DeviceMessageHandler.CreateDeserializationErrorResponse(xmlMessage);
                        string serializedErrorResponse = XmlTools.SerializeToXML(errorResponse);
                        SendMessageSSL(ssl, serializedErrorResponse, false);
                        return;
                    }

                    var deviceRequestSubtype = MessageTypeHandler.GetDeviceRequestSubtype(deviceRequest);


                    // Event requests are kept out of the debug log; every other device request
                    // type is logged.
                    if (deviceRequestSubtype.DeviceRequest.RequestType != DeviceRequestType.Event)
                    {
                        Log.Socket.Debug("Message read: " + xmlMessage);
                    }
                             
                    deviceRequestSubtype.HandleRequestOperation(operationObject.Socket);
                    
                    DeviceResponse response = deviceRequestSubtype.CreateResponse();
                    string serializedResponse = XmlTools.SerializeToXML(response);
                    SendMessageSSL(ssl, serializedResponse, false);

                }
                else if (type == typeof(CardServiceRequest))
                {
                    // Unlike the service and device branches, card service requests are logged
                    // before validation, so invalid ones appear in the log too.
                    Log.Socket.Debug("Message read: " + xmlMessage);
                    
                    if (!CardServiceMessageHandler.XMLValidation(xmlMessage))
                    {
                        Log.Socket.Error("Request xml not valid");
                        return;
                    }
                    

                    CardServiceRequest cardServiceRequest = null; 
                    try
                    {
                        cardServiceRequest = XmlTools.DeserializeToObject<CardServiceRequest>(xmlMessage);
                    }
                    catch (Exception e)
                    {
                        Log.Socket.Debug(string.Format("Deserialization failed: {0}", e));
                        var errorResponse = CardServiceMessageHandler.CreateDeserializationErrorResponse(xmlMessage);
                        var serializedErrorResponse = XmlTools.SerializeToXML(errorResponse);
                        Log.Socket.Debug("Sending message to client. \n" + serializedErrorResponse);
                        SendMessageSSL(ssl, serializedErrorResponse, false);
                        return;
                    }
                    
                    var cardServiceRequestSubtype = MessageTypeHandler.GetCardServiceRequestSubtype(cardServiceRequest);

                    cardServiceRequestSubtype.HandleRequestOperation(operationObject.Socket);

                    // For CardTransaction a null from CreateResponse means nothing is sent; other
                    // card request types serialize and send the response without a null check.
                    if (cardServiceRequestSubtype.CardServiceRequest.RequestType == CardRequestType.CardTransaction)
                    {
                        CardServiceResponse cardServiceResponse = cardServiceRequestSubtype.CreateResponse();
                        if (cardServiceResponse != null)
                        {
                            string serializedResponse = XmlTools.SerializeToXML(cardServiceResponse);
                            Log.Socket.Debug("Sending message to client. \n" + serializedResponse);
                            SendMessageSSL(ssl, serializedResponse, false);
                        }
                        
                    }
                    else
                    {
                        CardServiceResponse cardServiceResponse = cardServiceRequestSubtype.CreateResponse();
                        string serializedResponse = XmlTools.SerializeToXML(cardServiceResponse);
                        Log.Socket.Debug("Sending message to client. \n" + serializedResponse);
                        SendMessageSSL(ssl, serializedResponse, false);
                    }
                }
                else if (type == typeof(UnsolicitedResponse))
                {
                    // Messages the client sends in answer to the server's own earlier messages:
                    // they are validated and deserialized, and on failure nothing is sent back.
                    Log.Socket.Debug("Message read: " + xmlMessage);
                    if (!UnsolicitedMessageHandler.XMLValidation(xmlMessage))
                    {
                        Log.Socket.Error("Response xml not valid");
                        return;
                    }

                    UnsolicitedResponse unsolicitedResponse = null; 
                    try
                    {
                        unsolicitedResponse = XmlTools.DeserializeToObject<UnsolicitedResponse>(xmlMessage);
                    }
                    catch (Exception e)
                    {
                        Log.Socket.Debug(string.Format("Deserialization failed: {0}", e));
                        return;
                    }

                    var unsolicitedResponseSubtype = MessageTypeHandler.GetUnsolicitedResponseSubtype(unsolicitedResponse);

                    // The subtype handler receives the raw socket; no reply is written on this
                    // path.
                    unsolicitedResponseSubtype.HandleResponseOperation(socket);
                }
                else if (type == typeof(CardServiceResponse))
                {
                    
                    // Handled like the unsolicited response branch: validated, deserialized and
                    // passed with the socket to a subtype handler, with no reply to the client.
                    Log.Socket.Debug("Message read: " + xmlMessage);
                    if (!CardServiceMessageHandler.XMLValidation(xmlMessage))
                    {
                        Log.Socket.Error("Response xml not valid");
                        return;
                    }

                    CardServiceResponse cardServiceResponse = null; 
                    try
                    {
                        cardServiceResponse = XmlTools.DeserializeToObject<CardServiceResponse>(xmlMessage);
                    }
                    catch (Exception e)
                    {
                        Log.Socket.Debug(string.Format("Deserialization failed: {0}", e));
                        return;
                    }

                    var cardServiceResponseSubtype = MessageTypeHandler.GetCardServiceResponseSubtype(cardServiceResponse);

                    cardServiceResponseSubtype.HandleResponseOperation(socket);
                }
                else if (type != typeof(ServiceResponse))
                {
                    // A ServiceResponse root falls through without action; any other unmatched
                    // root type raises this exception, which the catch below logs.
                    throw new Exception("There is no class that handles the type: " + type.Name);
                }
            }
            catch (Exception e)
            {
                Log.Socket.Debug(e);
            }
        }

        /// <summary>
        /// Looks up the entry registered for this socket in SiteMobileApplicationPoolSSL and logs
        /// it off; a socket with no entry is ignored.
        /// </summary>
        public void Logoff(Socket socket)
        {
            var sma = SiteMobileApplicationPoolSSL.Get(socket);
            if(sma != null)
            {
                sma.Logoff();
            }
            
        }

        /// <summary>
        /// Reads one frame from a plain socket, a four-byte length header and then that many
        /// payload bytes, and returns the payload decoded as UTF-8. Every failure except a short
        /// header calls Logoff before throwing, so the socket's pooled entry is logged off when the
        /// connection breaks.
        /// </summary>
        public async Task<string> ReadMessage(Socket socket)
        {
            byte[] header = new byte[4];
            int totalBytesRead = 0;

            try
            {
                totalBytesRead = await socket.ReadAsync(header);
            }
            catch (Exception ex)
            {
                Logoff(socket);
                throw new ReadingAsyncException ("Error reading from socket: " + ex);
            }

            // Check for remote disconnect
            if (totalBytesRead == 0)
            {
                Logoff(socket);
                throw new RemoteHostDisconnectedException("Remote host disconnected");
            }

            // A partial header throws a plain Exception without calling Logoff, which the
            // listening loop treats as recoverable.
            if (totalBytesRead != 4)
                throw (new Exception("Failed to receive the header."));

            // SendMessage applies the same conversion to the length it writes, so this reader and
            // that writer agree on byte order.
            XmlTools.ConvertToHostOrder(header);

            int contentLength = BitConverter.ToInt32(header, 0);
            // Checked before allocation: a negative length or one above MaxMessageLength ends the
            // read with ReadingAsyncException, which stops the listener.
            if (contentLength < 0 || contentLength > MaxMessageLength)
            {
                Logoff(socket);
                throw new ReadingAsyncException("The header announces a message of " + contentLength + " bytes.");
            }

            // A length of 0 gives an empty array; the loop below is then skipped and an empty
            // string is returned.
            var message = new byte[contentLength];
            try
            {
                // read until messeage is completed
                totalBytesRead = 0;
                // Each pass asks only for the bytes still missing. With contentLength 1000, a
                // first read of 600 is copied to offset 0 and totalBytesRead becomes 600; the next
                // pass reads into a 400-byte buffer and copies those bytes to offset 600, ending
                // at 1000.
                while (totalBytesRead < contentLength)
                {
                    var intermediateMessage = new byte[contentLength - totalBytesRead];

                    int bytesRead = await socket.ReadAsync(intermediateMessage);

                    if (bytesRead == 0)
                    {
                        Logoff(socket);
                        // Thrown inside the try, so the catch below turns it into
                        // ReadingAsyncException; both types end the listening loop.
                        throw new RemoteHostDisconnectedException("Remote host disconnected");
                    }
                    // Only a first read that returns the whole payload can equal contentLength,
                    // since later buffers are smaller, so that buffer is taken as is instead of
                    // copied.
                    if (bytesRead == contentLength)
                    {
                        message = intermediateMessage;
                    }
                    else
                    {
                        // create byte array with actual bytes read (smaller then intermediate)
                        var actualBytesRead = new byte[bytesRead];
                        Array.Copy(intermediateMessage, actualBytesRead, bytesRead);

                        actualBytesRead.CopyTo(message, totalBytesRead);
                    }
                    totalBytesRead += bytesRead;
                }
            }
            catch (Exception ex)
            {
                Logoff(socket);
                throw new ReadingAsyncException("Error reading from socket: " + ex);
            }

            return Encoding.UTF8.GetString(message);
        }

        /// <summary>
        /// Uses the same framing, checks and loop as ReadMessage, but reads through the SslStream
        /// with ReadSSLAsync; the Socket is used only for Logoff.
        /// </summary>
        public async Task<string> ReadMessageSSL(Socket socket, SslStream ssl)
        {
            byte[] header = new byte[4];
            int totalBytesRead = 0;

            try
            {
                // If the stream cannot read, nothing is read, totalBytesRead stays 0 and the check
                // below reports a remote disconnect.
                if (ssl.CanRead)
                {
                    totalBytesRead = await ssl.ReadSSLAsync(header);
                }
                else
                {
                    Log.Socket.Debug("You cannot read data from client");
                }
            }
            catch (Exception ex)
            {
                Logoff(socket);
                throw new ReadingAsyncException("Error reading from socket: " + ex);
            }

            // Check for remote disconnect
            if (totalBytesRead == 0)
            {
                Logoff(socket);
                throw new RemoteHostDisconnectedException("Remote host disconnected");
            }

            if (totalBytesRead != 4)
            {
                throw (new Exception("Failed to receive the header."));
            }

            XmlTools.ConvertToHostOrder(header);

            int contentLength = BitConverter.ToInt32(header, 0);
            if (contentLength < 0 || contentLength > MaxMessageLength)
            {
                Logoff(socket);
                throw new ReadingAsyncException("The header announces a message of " + contentLength + " bytes.");
            }

            var message = new byte[contentLength];
            try
            {
                // read until messeage is completed
                totalBytesRead = 0;
                while (totalBytesRead < contentLength)
                {
                    var intermediateMessage = new byte[contentLength - totalBytesRead];

                    if (ssl.CanRead)
                    {
                        int bytesRead = await ssl.ReadSSLAsync(intermediateMessage);

                        if (bytesRead == 0)
                        {
                            Logoff(socket);
                            throw new RemoteHostDisconnectedException("Remote host disconnected");
                        }
                        if (bytesRead == contentLength)
                        {
                            message = intermediateMessage;
                        }
                        else
                        {
                            // create byte array with actual bytes read (smaller then intermediate)
                            var actualBytesRead = new byte[bytesRead];
                            Array.Copy(intermediateMessage, actualBytesRead, bytesRead);

                            actualBytesRead.CopyTo(message, totalBytesRead);
                        }
                        totalBytesRead += bytesRead;
                    }
                    else
                    {
                        Log.Socket.Debug("You cannot read data from client");
                    }
                        
                }
            }
            catch (Exception ex)
            {
                Logoff(socket);
                throw new ReadingAsyncException("Error reading from socket: " + ex);
            }

            return Encoding.UTF8.GetString(message);
        }

        /// <summary>
        /// Writes one frame synchronously on a plain socket: the UTF-8 byte count as a four-byte
        /// header, then the bytes. The header counts bytes, not characters, so "é" counts as 2. A
        /// short send is only logged and not retried.
        /// </summary>
        public void SendMessage(Socket socket, string messageAsXML)
        {
            var messageBytesArray = Encoding.UTF8.GetBytes(messageAsXML);
            var messageLengthBytesArray = BitConverter.GetBytes(messageBytesArray.Length);
            XmlTools.ConvertToHostOrder(messageLengthBytesArray);

            var bytesArrayToSend = messageLengthBytesArray.Concat(messageBytesArray).ToArray();

            int bytesSend = socket.Send(bytesArrayToSend, SocketFlags.None);

            if (bytesSend != bytesArrayToSend.Length)
                Log.Socket.Error("Failed to send the message to the client. Not all bytes sent.");
            else
                Log.Socket.Debug("The message was sent to the client.");
            
        }

        /// <summary>
        /// Builds the same frame as SendMessage and writes it to the SslStream. isMobileAuth
        /// selects MobileAuthToOPTTimeoutInSeconds instead of RequestToOPTTimeoutInSeconds as the
        /// limit on waiting; every call in this file passes false.
        /// </summary>
        public async Task SendMessageSSL(SslStream socket, string messageAsXML, bool isMobileAuth)
        {
            var messageBytesArray = Encoding.UTF8.GetBytes(messageAsXML);
            var messageLengthBytesArray = BitConverter.GetBytes(messageBytesArray.Length);
            XmlTools.ConvertToHostOrder(messageLengthBytesArray);

            var bytesArrayToSend = messageLengthBytesArray.Concat(messageBytesArray).ToArray();

            // SSL Read/write
            
            if (isMobileAuth)
            {
                if (socket.CanWrite)
                {
                    // Task.WhenAny completes at the earlier of the write and the delay; if the
                    // delay wins, the method returns while the write may still be pending, and
                    // WhenAny does not rethrow a fault from the write.
                    await Task.WhenAny(socket.WriteAsync(bytesArrayToSend, 0, bytesArrayToSend.Length), Task.Delay(TimeSpan.FromSeconds(GeneralSettings.MobileAuthToOPTTimeoutInSeconds)));
                    
                }
                else
                {
                    Log.Socket.Debug("You cannot write data to client");
                }
            }
            else
            { 
                if (socket.CanWrite)
                {
                    await Task.WhenAny(socket.WriteAsync(bytesArrayToSend, 0, bytesArrayToSend.Length), Task.Delay(TimeSpan.FromSeconds(GeneralSettings.RequestToOPTTimeoutInSeconds)));
                    
                }
                else
                {
                    Log.Socket.Debug("You cannot write data to client");
                }
            }

        }

        #endregion

        #region Async method: Send/Receive with delegate

        /// <summary>
        /// Completion callback for an asynchronous receive whose state is an OperationObject.
        /// MessageLength 0 marks the header phase: the received bytes are decoded as the length and
        /// Buffer is replaced by one of that size. Later calls append each chunk, decoded as UTF-8,
        /// to StringBuilder until BytesRead reaches MessageLength or a zero-byte receive shows the
        /// peer closed, and then Message is set. No further receive is started here.
        /// </summary>
        public void ReadCallback(IAsyncResult ar)
        {
            OperationObject operationObject = (OperationObject)ar.AsyncState;

            try
            {
                int bytesReceived = operationObject.Socket.EndReceive(ar);
                bool messageCompleted = false;

                if (bytesReceived > 0)
                {
                    // read header
                    if (operationObject.MessageLength == 0)
                    {

                        // convert byte order
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(operationObject.Buffer);

                        // The header is big-endian: on a little-endian host the reversal turns 00
                        // 00 01 2C into 2C 01 00 00, which ToInt32 reads as 300. The reversal
                        // covers the whole Buffer, so it must hold only the four header bytes.
                        operationObject.MessageLength = BitConverter.ToInt32(operationObject.Buffer, 0);
                        if (operationObject.MessageLength < 0 || operationObject.MessageLength > MaxMessageLength)
                            throw new ReadingAsyncException("The header announces a message of " + operationObject.MessageLength + " bytes.");
                        operationObject.Buffer = new byte[operationObject.MessageLength];
                    }
                    // read message
                    else
                    {
                        operationObject.BytesRead += bytesReceived;
                        operationObject.StringBuilder.Append(Encoding.UTF8.GetString(operationObject.Buffer, 0, bytesReceived));
                        // Completion needs an exact match, and BytesRead counts received bytes,
                        // not decoded characters.
                        if (operationObject.BytesRead == operationObject.MessageLength)
                            messageCompleted = true;
                    }
                }
                else
                    messageCompleted = true;


                if (messageCompleted == true)
                {
                    operationObject.Message = operationObject.StringBuilder.ToString();
                    Log.Socket.Debug("Reading completed (" + operationObject.Socket.RemoteEndPoint.ToString() + ")");
                    Console.WriteLine("Message: " + operationObject.Message);
                }

            }

            catch (Exception ex)
            {
                // Errors, including a header above MaxMessageLength, are logged and not rethrown.
                Log.Socket.Debug("Error when reading from clinet: " + ex.ToString());
            }
           
         }

        /// <summary>
        /// Receives the completion of an asynchronous send; it only reads the OperationObject state
        /// and does no further work.
        /// </summary>
        public void SendCallback(IAsyncResult ar)
        {
            // empty so far, but needed for Begin Send

            OperationObject operationObject = (OperationObject)ar.AsyncState;
                
        }

        /// <summary>
        /// Sends a frame synchronously through SendMessage; the OperationObject built here only
        /// wraps the socket.
        /// </summary>
        public void SendRequestToSMA(Socket socket, string messageRespose)
        {
           
            OperationObject operationObject = new OperationObject(socket);
            SendMessage(operationObject.Socket, messageRespose);
        }

        /// <summary>
        /// Blocking variant of the framed read: ReadBytes fills the four header bytes, the same
        /// host-order conversion and length check as the async readers follow, and the payload is
        /// then read and stored in Message. Unlike ReadMessage, failures here do not call Logoff.
        /// </summary>
        public void ReadMessage(OperationObject operationObject)
        {
            // read header
            operationObject.Buffer = ReadBytes(4, operationObject);
            XmlTools.ConvertToHostOrder(operationObject.Buffer);
            operationObject.MessageLength = BitConverter.ToInt32(operationObject.Buffer, 0);
            if (operationObject.MessageLength < 0 || operationObject.MessageLength > MaxMessageLength)
                throw new ReadingAsyncException("The header announces a message of " + operationObject.MessageLength + " bytes.");

            // read message
            operationObject.Buffer = ReadBytes(operationObject.MessageLength, operationObject);
            operationObject.Message = Encoding.UTF8.GetString(operationObject.Buffer);
        }

        /// <summary>
        /// Blocks until exactly size bytes have arrived, passing the current offset and the
        /// remaining count to each Receive so partial reads fill the buffer in order. A zero return
        /// means the peer shut down, and the exception names its endpoint.
        /// </summary>
        private byte[] ReadBytes(int size, OperationObject operationObject)
        {
            var buffer = new byte[size];
            int totalBytesRead = 0;

            do
            {
                int bytesRead = operationObject.Socket.Receive(buffer, totalBytesRead, size - totalBytesRead, SocketFlags.None);
                if (bytesRead == 0)
                {
                    EndPoint remoteEndPoint = operationObject.Socket.RemoteEndPoint;
                    throw new Exception(string.Format("The remote host {0} has shut down.", remoteEndPoint));
                }
                totalBytesRead += bytesRead;
            }
            while (totalBytesRead != size);

            return buffer;
        }
        #endregion
    }

}
