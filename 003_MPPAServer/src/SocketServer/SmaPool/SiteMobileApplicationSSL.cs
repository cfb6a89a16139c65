using com.selvenex.services.mppa.core.Assets;
using System;
using System.Net.Sockets;
using com.selvenex.services.mppa.datamodel;
using System.Net.Security;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using System.Security.Cryptography.X509Certificates;

namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Represents a reference of mobile device
    /// </summary>
    public class SiteMobileApplicationSSL
    {
        // Holds device information
        private string _cardAcceptorID;
        private string _workstationID;
        private Socket _socket;
        private SslStream _sslStream;

        // Holds instance of the Heartbeat timer
        private HeartbeatTimer _heartbeatTimer;

        /// <summary>
        /// Initializes a new instance of the SiteMobileApplication class.
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="status"></param>
        public SiteMobileApplicationSSL(Socket socket, SslStream sslStream, string cardAcceptorID, string workstationID)
        {
            TLSCertificateHelper tlsHelper = new TLSCertificateHelper();

            // create the socket with NetworkStream
            TcpClient tcpClient = new TcpClient();
            tcpClient.Client = socket;

            NetworkStream nStream = tcpClient.GetStream();

            // now we convert our stream into again a sslStream
            SslStream sStream = new SslStream(nStream, false, App_CertificateValidation);

            // server certificate
            X509Certificate2 localCert = tlsHelper.OpenCertificate(GeneralSettings.TLSCertificateName);

            try
            {

                // check if the tcp connection is still active
                if (!tcpClient.Client.Connected)
                {
                    throw new Exception("Socket client accepted but not connected.");
                }
                _sslStream = sslStream;
                _socket = socket;

                _cardAcceptorID = cardAcceptorID;
                _workstationID = workstationID;

                _heartbeatTimer = new HeartbeatTimer(cardAcceptorID, workstationID);
            }
            catch (Exception e)
            {
                Log.Socket.Error(e.ToString());
            }
        }

        private static bool App_CertificateValidation(Object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// Get the Workstation Id
        /// </summary>
        public string WorkstationID
        {
            get { return _workstationID; }
        }

        /// <summary>
        /// Get the Card Acceptor Id
        /// </summary>
        public string CardAcceptorID
        {
            get { return _cardAcceptorID; }

        }

        /// <summary>
        /// Gets or sets the mobile device's Socket
        /// </summary>
        public Socket Socket
        {
            get { return _socket; }
            set { _socket = value; }
        }
        public SslStream SSLStream
        {
            get { return _sslStream; }
            set { _sslStream = value; }
        }

        /// <summary>
        /// Reset Heartbeat timer
        /// </summary>
        public void ResetTimer()
        {
            _heartbeatTimer.Reset();
        }

        /// <summary>
        /// Start Heartbeat timer
        /// </summary>
        public bool StartTimer(int heartbeatInterval)
        {
            return _heartbeatTimer.Start(heartbeatInterval);
        }

        /// <summary>
        /// Stop Heartbeat timer
        /// </summary>
        public void StopTimer()
        {
            _heartbeatTimer.Stop();
        }

        /// <summary>
        /// Logoff the device
        /// </summary>
        public void Logoff()
        {
            _heartbeatTimer.LogoffTerminal();
        }
    }
}
