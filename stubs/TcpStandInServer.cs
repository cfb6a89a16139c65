// The shared part of the stand-in servers in stubs/ that speak over a plain TcpListener (the web socket stand-ins, as Mono's
// HttpListener accepts no web sockets, and TWINT's merchant service over TLS): a TcpListener on 127.0.0.1 at the port given to
// the constructor, each client on a thread of its own until Stop, which drops the clients still connected.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MPPA.Stubs
{
    public abstract class TcpStandInServer
    {
        private readonly int port;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;
        private Thread thread;

        protected TcpStandInServer(int port)
        {
            this.port = port;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>Stops listening and drops every connection.</summary>
        public virtual void Stop()
        {
            listener.Stop();
            thread.Join();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
            }
        }

        /// <summary>Serves one client on its own thread; the client is closed afterwards.</summary>
        protected abstract void Handle(TcpClient client);

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    return;
                }
                lock (clients)
                {
                    clients.Add(client);
                }
                new Thread(() =>
                {
                    try
                    {
                        Handle(client);
                    }
                    finally
                    {
                        client.Close();
                        lock (clients)
                        {
                            clients.Remove(client);
                        }
                    }
                }) { IsBackground = true }.Start();
            }
        }

        // The request line and the headers, up to the empty line
        internal static Dictionary<string, string> ReadHead(Stream stream, out string method, out string target)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                int b = stream.ReadByte();
                if (b < 0 || head.Length > 16384)
                {
                    throw new IOException("No request head.");
                }
                head.Append((char)b);
            }
            var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var requestLine = lines[0].Split(' ');
            method = requestLine[0];
            target = requestLine.Length > 1 ? requestLine[1] : "/";
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in lines.Skip(1).Where(l => l.Contains(':')))
            {
                headers[line.Substring(0, line.IndexOf(':')).Trim()] = line.Substring(line.IndexOf(':') + 1).Trim();
            }
            return headers;
        }
    }
}
