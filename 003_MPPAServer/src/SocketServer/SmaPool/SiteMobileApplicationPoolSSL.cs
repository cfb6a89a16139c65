using com.selvenex.services.mppa.core.Assets;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Sockets;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.businessLayer;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace com.selvenex.services.mppa.core.SocketServer.SmaPool
{
    /// <summary>
    /// Holds the list of currently connected mobile devices
    /// </summary>
    internal static class SiteMobileApplicationPoolSSL
    {
        // List of currently connected mobile devices
        private static HashSet<SiteMobileApplicationSSL> _smaPool = new HashSet<SiteMobileApplicationSSL>(new SiteMobileApplicationComparerSSL());

        private static HashSet<SiteMobileApplicationSSL> Pool
        {
            get { return _smaPool; }
            set { _smaPool = value; }
        }

        /// <summary>
        /// Insert mobile device reference with its Card Acceptor and Workstation ID
        /// </summary>
        /// <param name="socket"></param>
        public static void Insert(Socket socket, SslStream sslStream, string cardAcceptorID, string workstationID, int heartbeatInterval)
        {
            SiteMobileApplicationSSL sma = new SiteMobileApplicationSSL(socket, sslStream, cardAcceptorID, workstationID);

            // Every access to the pool locks on the set itself, because HashSet is not thread-safe
            // and sockets come and go from several threads.
            lock (_smaPool)
            {
                _smaPool.Add(sma);
            }

            //upate terminal availability
            sma.StartTimer(heartbeatInterval);

        }

        /// <summary>
        /// Remove mobile device reference with its Card Acceptor and Workstation ID from the pool
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        /// <param name="workstationID"></param>
        public static void Disconnect(string cardAcceptorID, string workstationID)
        {
            lock (_smaPool)
            {
                // SingleOrDefault returns null when nothing matches and throws
                // InvalidOperationException if two entries share this acceptor and workstation
                // pair.
                SiteMobileApplicationSSL client = _smaPool.Where(e => e.WorkstationID == workstationID && e.CardAcceptorID == cardAcceptorID).SingleOrDefault();

                if (client != null)
                {
                    // Shutdown is only called on a connected socket; either way the timer is
                    // stopped and the entry is dropped.
                    if (client.Socket.Connected)
                    {
                        client.Socket.Shutdown(SocketShutdown.Both);
                        client.Socket.Dispose();

                        client.StopTimer();

                        _smaPool.Remove(client);
                    }
                    else
                    {
                        client.StopTimer();
                        _smaPool.Remove(client);
                    }
                }
            }
            
            // The email goes out on a pool thread outside the lock, even when no entry matched, so
            // the caller does not wait on it and never sees its exceptions.
            Task.Run(() => EmailSender.Instance.SendEmail(cardAcceptorID, workstationID));

        }

        /// <summary>
        /// Unlike Disconnect, this leaves the socket open and sends no email; it only stops the
        /// timer and drops the entry.
        /// </summary>
        public static void Remove(string cardAcceptorID, string workstationID)
        {
            lock (_smaPool)
            {
                SiteMobileApplicationSSL client = _smaPool.Where(e => e.WorkstationID == workstationID && e.CardAcceptorID == cardAcceptorID).SingleOrDefault();

                if (client != null)
                {
                    client.StopTimer();
                    _smaPool.Remove(client);
                }
            }       
        }

        /// <summary>
        /// Clear all currently connected devices
        /// </summary>
        public static void Clear()
        {
            lock (_smaPool)
            {
                // Sockets are closed during the loop and the set is emptied only afterwards, since
                // changing a HashSet while enumerating it throws.
                foreach (var item in _smaPool)
                {
                    item.Socket.Shutdown(SocketShutdown.Both);
                    item.Socket.Disconnect(false);
                    item.Socket.Dispose();

                    
                }

                _smaPool.Clear();
            }
        }

        /// <summary>
        /// Get a reference of mobile device
        /// </summary>
        /// <param name="cardAcceptorID"></param>
        /// <param name="workstationID"></param>
        /// <returns></returns>
        public static SiteMobileApplicationSSL Get(string cardAcceptorID, string workstationID)
        {
            SiteMobileApplicationSSL client;
            lock (_smaPool)
            {
                client = _smaPool.Where(e => e.WorkstationID == workstationID && e.CardAcceptorID == cardAcceptorID).SingleOrDefault();
            }

            // A null result means no matching entry, and callers must handle it.
            if (client == null)
            {
                Log.Socket.Debug(string.Format("Socket client with WorkstationId = {0} and CardAcceptorId = {1} is disconnected",workstationID, cardAcceptorID) );
            }

            return client;
        }

        /// <summary>
        /// Get a reference of mobile device by it's socket
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        public static SiteMobileApplicationSSL Get(Socket socket)
        {
            lock (_smaPool)
            {
                // Sockets are matched by reference.
                SiteMobileApplicationSSL client = _smaPool.Where(e => e.Socket == socket).SingleOrDefault();

                return client;
            }
        }

        /// <summary>
        /// Get all mobile device instances as list
        /// </summary>
        /// <returns></returns>
        public static List<SiteMobileApplicationSSL> GetAll()
        {
            lock (_smaPool)
            {
                // Returns a copy, so callers can iterate it without holding the lock.
                return _smaPool.ToList();
            }
        }
    }
}
