using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.Helpers;

namespace com.selvenex.services.mppa.core.SocketServer.SocketMessenger
{
    /// <summary>
    /// TLS socket server: accepts the sites on GeneralSettings.SocketServerPort and hands each authenticated client to ListeningForMessagesSSL
    /// </summary>
    public abstract class ServerAsync
    {
        private TcpListener _listener;
        private volatile bool _isRunning;

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        /// <summary>
        /// Opens the server certificate (made when there is none), starts listening and accepts clients in the background
        /// </summary>
        public void Start()
        {
            new TLSCertificateHelper().OpenCertificate(GeneralSettings.TLSCertificateName);

            _listener = new TcpListener(IPAddress.Any, GeneralSettings.SocketServerPort);
            _listener.Start();
            _isRunning = true;

            Log.Socket.Info(string.Format("Socket server is listening on port {0}.", GeneralSettings.SocketServerPort));

            Task.Run(() => AcceptClientsAsync());
        }

        /// <summary>
        /// Stops accepting clients
        /// </summary>
        public void Stop()
        {
            _isRunning = false;
            _listener.Stop();

            Log.Socket.Info("Socket server stopped listening.");
        }

        private async Task AcceptClientsAsync()
        {
            while (_isRunning)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception ex)
                {
                    if (_isRunning)
                        Log.Socket.Error("Error when accepting a socket client: " + ex);
                    continue;
                }

                Log.Socket.Debug("Socket client accepted: " + client.Client.RemoteEndPoint);
                _ = Task.Run(() => HandleClientSSL(client));
            }
        }

        private async Task HandleClientSSL(TcpClient client)
        {
            SslStream ssl = new SslStream(client.GetStream(), false, ClientCertificateValidation);
            try
            {
                // the certificate installed now: a renewed one serves the clients that connect after the renewal
                await ssl.AuthenticateAsServerAsync(new TLSCertificateHelper().OpenCertificate(GeneralSettings.TLSCertificateName), true, SslProtocols.Tls12, false);
            }
            catch (Exception ex)
            {
                Log.Socket.Error("TLS authentication with the socket client failed: " + ex);
                ssl.Dispose();
                client.Close();
                return;
            }

            try
            {
                await ListeningForMessagesSSL(client, ssl);
            }
            finally
            {
                // a logged-in site's socket stays with the SMA pool, which shuts it down at the site's next login or logoff
                if (SmaPool.SiteMobileApplicationPoolSSL.Get(client.Client) == null)
                {
                    ssl.Dispose();
                    client.Close();
                }
            }
        }

        /// <summary>
        /// The site must present a certificate; it is checked against the terminal's thumbprint at login
        /// </summary>
        private static bool ClientCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return certificate != null && (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == 0;
        }

        /// <summary>
        /// Reads and handles the messages of one client until it disconnects
        /// </summary>
        protected abstract Task ListeningForMessagesSSL(TcpClient client, SslStream ssl);
    }
}
