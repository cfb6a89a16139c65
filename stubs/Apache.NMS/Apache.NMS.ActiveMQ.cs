// Replacement for Apache.NMS.ActiveMQ (not served on NuGet), holding only what this program calls:
// ConnectionFactory(Uri) and the connection, session, consumer and (for the CarEWallet stand-in) text
// message producer behind the Apache.NMS interfaces.
// It speaks STOMP 1.2 (not OpenWire) to the broker's STOMP transport connector, over TCP for
// tcp:// URIs and over TLS for ssl:// URIs (an "activemq:" prefix is allowed, as in NMS). For ssl://
// it takes the NMS SSL transport options transport.acceptInvalidBrokerCert,
// transport.clientCertFileName, transport.clientCertPassword and transport.serverName; other
// options are ignored. Sessions acknowledge automatically. A MESSAGE frame without content-length
// is a text message (that is how ActiveMQ sends JMS text messages over STOMP), one with it a bytes message;
// a text message is sent without content-length, so that ActiveMQ keeps it a text message.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Apache.NMS.ActiveMQ
{
    public class ConnectionFactory : IConnectionFactory
    {
        private readonly Uri brokerUri;

        public ConnectionFactory(Uri brokerUri)
        {
            const string prefix = "activemq:";
            string uri = brokerUri.OriginalString;
            this.brokerUri = uri.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? new Uri(uri.Substring(prefix.Length)) : brokerUri;
        }

        public IConnection CreateConnection()
        {
            return new Connection(brokerUri);
        }
    }

    internal sealed class Connection : IConnection
    {
        private readonly TcpClient client;
        private readonly Stream input;
        private readonly Stream output;
        private readonly object writeLock = new object();
        private readonly ConcurrentDictionary<string, MessageConsumer> consumers = new ConcurrentDictionary<string, MessageConsumer>();
        private readonly ManualResetEventSlim disconnectReceipt = new ManualResetEventSlim(false);
        private readonly Thread reader;
        private int nextConsumerId;
        private volatile bool started;
        private volatile bool closed;

        internal Connection(Uri uri)
        {
            bool ssl;
            switch (uri.Scheme.ToLowerInvariant())
            {
                case "tcp": ssl = false; break;
                case "ssl": ssl = true; break;
                default: throw new NotSupportedException("Unsupported transport scheme '" + uri.Scheme + "' (tcp:// or ssl://).");
            }

            client = new TcpClient(uri.Host, uri.Port);
            Stream network = client.GetStream();
            if (ssl)
            {
                Dictionary<string, string> options = ParseQuery(uri.Query);
                bool acceptInvalidBrokerCert = options.TryGetValue("transport.acceptInvalidBrokerCert", out string accept) && bool.Parse(accept);
                options.TryGetValue("transport.clientCertFileName", out string certFile);
                options.TryGetValue("transport.clientCertPassword", out string certPassword);
                if (!options.TryGetValue("transport.serverName", out string serverName) || serverName.Length == 0)
                {
                    serverName = uri.Host;
                }

                var clientCertificates = new X509CertificateCollection();
                if (!string.IsNullOrEmpty(certFile))
                {
                    clientCertificates.Add(new X509Certificate2(certFile, certPassword));
                }
                var sslStream = new SslStream(network, false, (sender, certificate, chain, errors) => acceptInvalidBrokerCert || errors == SslPolicyErrors.None);
                sslStream.AuthenticateAsClient(serverName, clientCertificates, SslProtocols.Tls12, false);
                network = sslStream;
            }
            // one reader thread reads through a buffer; writes go straight to the socket stream
            input = new BufferedStream(network);
            output = network;

            WriteFrame("CONNECT", new[] { "accept-version", "1.2", "host", uri.Host, "heart-beat", "0,0" });
            StompFrame connected = StompFrame.Read(input);
            if (connected == null || connected.Command != "CONNECTED")
            {
                string reason = connected == null ? "connection closed" : connected.Header("message") + " " + connected.BodyText;
                client.Close();
                throw new IOException("The broker refused the STOMP connection: " + reason);
            }

            reader = new Thread(ReadLoop) { IsBackground = true, Name = "STOMP reader" };
            reader.Start();
        }

        internal Exception Failure { get; private set; }

        public bool IsStarted => started && !closed;

        public ISession CreateSession()
        {
            return new Session(this);
        }

        public void Start()
        {
            started = true;
        }

        internal MessageConsumer Subscribe(string destination)
        {
            string id = Interlocked.Increment(ref nextConsumerId).ToString();
            var consumer = new MessageConsumer(this, id);
            consumers[id] = consumer;
            WriteFrame("SUBSCRIBE", new[] { "id", id, "destination", destination, "ack", "auto" });
            return consumer;
        }

        internal void Unsubscribe(string id)
        {
            consumers.TryRemove(id, out MessageConsumer removed);
            if (!closed && Failure == null)
            {
                WriteFrame("UNSUBSCRIBE", new[] { "id", id });
            }
        }

        internal void Send(string destination, string text)
        {
            WriteFrame("SEND", new[] { "destination", destination, "content-type", "text/plain" }, text);
        }

        private void WriteFrame(string command, string[] headers, string body = "")
        {
            lock (writeLock)
            {
                StompFrame.Write(output, command, headers, body);
            }
        }

        private void ReadLoop()
        {
            try
            {
                StompFrame frame;
                while ((frame = StompFrame.Read(input)) != null)
                {
                    switch (frame.Command)
                    {
                        case "MESSAGE":
                            if (consumers.TryGetValue(frame.Header("subscription") ?? string.Empty, out MessageConsumer consumer))
                            {
                                consumer.Deliver(frame.Header("content-length") == null
                                    ? (IMessage)new TextMessage { Text = frame.BodyText }
                                    : new BytesMessage { Content = frame.Body });
                            }
                            break;
                        case "RECEIPT":
                            disconnectReceipt.Set();
                            break;
                        case "ERROR":
                            throw new IOException("Broker error: " + frame.Header("message") + " " + frame.BodyText);
                    }
                }
                throw new IOException("The broker closed the connection.");
            }
            catch (Exception e)
            {
                if (!closed)
                {
                    Failure = e;
                }
            }
        }

        /// <summary>
        /// Closing here only disconnects and closes the socket; it does not close the sessions and
        /// consumers, as the NMS connection does. Because closed is set, a consumer still in use
        /// gets no Failure afterwards. Its Receive sleeps for the whole timeout and returns null,
        /// whereas NMS would throw on the closed consumer.
        /// </summary>
        public void Dispose()
        {
            if (closed)
            {
                return;
            }
            try
            {
                if (Failure == null)
                {
                    WriteFrame("DISCONNECT", new[] { "receipt", "disconnect" });
                    disconnectReceipt.Wait(TimeSpan.FromSeconds(5));
                }
            }
            catch (IOException)
            {
                // the broker is gone already
            }
            finally
            {
                closed = true;
                client.Close();
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                options[key] = equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
            return options;
        }
    }

    internal sealed class Session : ISession
    {
        private readonly Connection connection;
        private readonly List<MessageConsumer> consumers = new List<MessageConsumer>();

        internal Session(Connection connection)
        {
            this.connection = connection;
        }

        public IQueue GetQueue(string name)
        {
            return new Queue(name);
        }

        public ITopic GetTopic(string name)
        {
            return new Topic(name);
        }

        public IMessageConsumer CreateConsumer(IDestination destination)
        {
            MessageConsumer consumer = connection.Subscribe(StompDestination(destination));
            consumers.Add(consumer);
            return consumer;
        }

        public IMessageProducer CreateProducer(IDestination destination)
        {
            return new MessageProducer(connection, StompDestination(destination));
        }

        public ITextMessage CreateTextMessage(string text)
        {
            return new TextMessage { Text = text };
        }

        private static string StompDestination(IDestination destination)
        {
            return destination is ITopic topic ? "/topic/" + topic.TopicName : "/queue/" + ((IQueue)destination).QueueName;
        }

        public void Dispose()
        {
            foreach (MessageConsumer consumer in consumers)
            {
                consumer.Dispose();
            }
            consumers.Clear();
        }
    }

    internal sealed class MessageConsumer : IMessageConsumer
    {
        private readonly Connection connection;
        private readonly string id;
        private readonly BlockingCollection<IMessage> messages = new BlockingCollection<IMessage>();
        private bool closed;

        internal MessageConsumer(Connection connection, string id)
        {
            this.connection = connection;
            this.id = id;
        }

        internal void Deliver(IMessage message)
        {
            messages.Add(message);
        }

        public IMessage Receive(TimeSpan timeout)
        {
            if (closed)
            {
                throw new InvalidOperationException("The Consumer has been Closed");
            }
            if (!connection.IsStarted)
            {
                // messages are dispatched only once the connection is started
                Thread.Sleep(timeout);
                return null;
            }
            if (messages.TryTake(out IMessage message, timeout))
            {
                return message;
            }
            if (connection.Failure != null)
            {
                throw new IOException("The connection to the broker failed: " + connection.Failure.Message, connection.Failure);
            }
            return null;
        }

        public void Dispose()
        {
            if (!closed)
            {
                closed = true;
                connection.Unsubscribe(id);
            }
        }
    }

    internal sealed class MessageProducer : IMessageProducer
    {
        private readonly Connection connection;
        private readonly string destination;

        internal MessageProducer(Connection connection, string destination)
        {
            this.connection = connection;
            this.destination = destination;
        }

        public void Send(IMessage message)
        {
            // Only text messages can be sent. Any other IMessage fails this cast with
            // InvalidCastException, whereas the NMS producer also sends bytes, map and other
            // message types.
            connection.Send(destination, ((ITextMessage)message).Text);
        }

        /// <summary>
        /// Disposing does nothing here, unlike the NMS producer, which closes itself on the broker.
        /// </summary>
        public void Dispose()
        {
        }
    }

    internal sealed class Queue : IQueue
    {
        internal Queue(string name)
        {
            QueueName = name;
        }

        public string QueueName { get; }
    }

    internal sealed class Topic : ITopic
    {
        internal Topic(string name)
        {
            TopicName = name;
        }

        public string TopicName { get; }
    }

    internal sealed class TextMessage : ITextMessage
    {
        public string Text { get; set; }
    }

    internal sealed class BytesMessage : IBytesMessage
    {
        public byte[] Content { get; set; }
    }

    /// <summary>A STOMP 1.2 frame: command, headers (first occurrence wins), body.</summary>
    internal sealed class StompFrame
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        private StompFrame(string command)
        {
            Command = command;
        }

        internal string Command { get; }

        internal byte[] Body { get; private set; }

        internal string BodyText => Encoding.UTF8.GetString(Body);

        internal string Header(string name)
        {
            return headers.TryGetValue(name, out string value) ? value : null;
        }

        internal static void Write(Stream stream, string command, string[] headerPairs, string body)
        {
            // STOMP 1.2 escapes header text in every frame but CONNECT
            bool escape = command != "CONNECT";
            var text = new StringBuilder(command).Append('\n');
            for (int i = 0; i < headerPairs.Length; i += 2)
            {
                text.Append(escape ? Escape(headerPairs[i]) : headerPairs[i]).Append(':').Append(escape ? Escape(headerPairs[i + 1]) : headerPairs[i + 1]).Append('\n');
            }
            text.Append('\n').Append(body).Append('\0');
            byte[] bytes = Encoding.UTF8.GetBytes(text.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>Reads the next frame, skipping heart-beat end-of-lines; null at the end of the stream.</summary>
        internal static StompFrame Read(Stream stream)
        {
            string line;
            do
            {
                line = ReadLine(stream);
                if (line == null)
                {
                    return null;
                }
            }
            while (line.Length == 0);

            var frame = new StompFrame(line);
            while ((line = ReadLine(stream)) != null && line.Length > 0)
            {
                int colon = line.IndexOf(':');
                string name = Unescape(colon < 0 ? line : line.Substring(0, colon));
                if (!frame.headers.ContainsKey(name))
                {
                    frame.headers[name] = colon < 0 ? string.Empty : Unescape(line.Substring(colon + 1));
                }
            }
            if (line == null)
            {
                throw new EndOfStreamException("The STOMP frame was cut off.");
            }

            var body = new MemoryStream();
            string contentLength = frame.Header("content-length");
            if (contentLength != null)
            {
                int remaining = int.Parse(contentLength);
                var buffer = new byte[4096];
                while (remaining > 0)
                {
                    int read = stream.Read(buffer, 0, Math.Min(buffer.Length, remaining));
                    if (read <= 0)
                    {
                        throw new EndOfStreamException("The STOMP frame was cut off.");
                    }
                    body.Write(buffer, 0, read);
                    remaining -= read;
                }
                if (stream.ReadByte() != 0)
                {
                    throw new IOException("The STOMP frame does not end with NUL.");
                }
            }
            else
            {
                int b;
                while ((b = stream.ReadByte()) != 0)
                {
                    if (b < 0)
                    {
                        throw new EndOfStreamException("The STOMP frame was cut off.");
                    }
                    body.WriteByte((byte)b);
                }
            }
            frame.Body = body.ToArray();
            return frame;
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0)
                {
                    return null;
                }
                bytes.WriteByte((byte)b);
            }
            string line = Encoding.UTF8.GetString(bytes.ToArray());
            return line.EndsWith("\r") ? line.Substring(0, line.Length - 1) : line;
        }

        private static string Escape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace(":", "\\c");
        }

        private static string Unescape(string value)
        {
            var text = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    text.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next == 'c' ? ':' : next);
                }
                else
                {
                    text.Append(value[i]);
                }
            }
            return text.ToString();
        }
    }
}
