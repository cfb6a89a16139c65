using com.selvenex.services.mppa.core.SocketServer.Helpers;

namespace com.selvenex.services.mppa.core.SocketServer
{
    /// <summary>
    /// Starts and stops the socket server the sites connect to
    /// </summary>
    public class SocketServiceController
    {
        private bool _isRunning;

        /// <summary>
        /// The running listener; sends the messages to the sites
        /// </summary>
        public static ServerListenerAsync Listener { get; private set; }

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        /// <summary>
        /// Restores the timers of the active transactions from the database, then starts listening
        /// </summary>
        public void Start()
        {
            new TransactionStatusManager().CleanupTransactionActiveStatus();
            RefreshConnection();
        }

        /// <summary>
        /// Starts a new listener
        /// </summary>
        public void RefreshConnection()
        {
            Listener = new ServerListenerAsync();
            Listener.Start();
            _isRunning = true;
        }

        public void Stop()
        {
            Listener.Stop();
            _isRunning = false;
        }
    }
}
