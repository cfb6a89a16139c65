// A stand-in for the Huth forecourt controller, a device that cannot be had here, speaking only the messages this program sends
// and reads (HuthWebSocket, with the models of HuthRequestModel): a web socket server (RFC 6455, JSON in text frames; Mono's
// HttpListener cannot accept web sockets) on 127.0.0.1 at the port given to the constructor (GeneralSettings.HuthWebSocketUri).
// It keeps stations: a TS number with the authentication token it accepts and its pumps (AddStation), and the fuelings at the
// pumps that are not paid yet (Fuel: a driver has fuelled). For a manual run the same port takes them as plain HTTP requests:
// POST /stations?ts=TS&token=TOKEN&pumps=1,2 and POST /fuelings?ts=TS&pump=1&quantity=20.5&price=1.85&product=Diesel.
// A SessionRequest (TSNummer, AuthToken) of a known station with its token opens a session on the connection: the controller
// sends the station's PumpStatus (each pump with its open fuelings), then a SessionResponse with State OK and a new SessionID.
// An unknown TS number or another token gets a SessionResponse with State ERROR and a Message; the connection stays open.
// A PaymentRequest (Mode, PumpNo, IndexNo, PAN) on a connection with an open session pays the pump's open fueling IndexNo:
// a PaymentResponse with State OK, the request's fields, AuthData (the TS number as terminal, a trace and a receipt number) and
// the fueling as its position; then the station's new PumpStatus goes to each of its sessions. A payment without an open session,
// for a pump the station has not or for a fueling the pump has not open gets a PaymentResponse with State ERROR and a Message.
// A new fueling sends the station's PumpStatus to its sessions. The messages received, each with its answer, are kept in Requests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MPPA.Stubs.Huth
{
    public sealed class HuthServer
    {
        public sealed class Request
        {
            public JObject Message { get; set; }
            public JObject Answer { get; set; }
        }

        private sealed class Station
        {
            public string AuthToken;
            public readonly SortedDictionary<int, List<JObject>> Pumps = new SortedDictionary<int, List<JObject>>();
            public int Receipts;
        }

        private sealed class Connection
        {
            public TcpClient Client;
            public Stream Stream;
            public string TSNumber;
        }

        private readonly TcpListener listener;
        private readonly Dictionary<string, Station> stations = new Dictionary<string, Station>();
        private readonly List<Connection> connections = new List<Connection>();
        private Thread thread;
        private long lastIndex;
        private long lastTrace;

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public HuthServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Accept) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
            thread.Join();
            lock (stations)
            {
                connections.ForEach(c => c.Client.Close());
            }
        }

        public void AddStation(string tsNumber, string authToken, params int[] pumps)
        {
            lock (stations)
            {
                var station = new Station { AuthToken = authToken };
                foreach (var pump in pumps)
                {
                    station.Pumps[pump] = new List<JObject>();
                }
                stations[tsNumber] = station;
            }
        }

        /// <summary>A driver has fuelled at the pump: the new open fueling's IndexNo</summary>
        public string Fuel(string tsNumber, int pump, string product, decimal quantity, decimal unitPrice)
        {
            lock (stations)
            {
                Station station;
                List<JObject> fuelings;
                if (!stations.TryGetValue(tsNumber, out station) || !station.Pumps.TryGetValue(pump, out fuelings))
                {
                    throw new ArgumentException("No pump " + pump + " at TS number " + tsNumber + ".");
                }
                var indexNo = Interlocked.Increment(ref lastIndex).ToString(CultureInfo.InvariantCulture);
                fuelings.Add(new JObject
                {
                    ["IndexNo"] = indexNo,
                    ["Timestamp"] = DateTime.Now,
                    ["HoseNo"] = 1,
                    ["Text"] = product,
                    ["Amount"] = Math.Round(quantity * unitPrice, 2, MidpointRounding.AwayFromZero),
                    ["Quantity"] = quantity,
                    ["UnitPrice"] = unitPrice,
                    ["Unit"] = "L"
                });
                SendPumpStatus(tsNumber, station);
                return indexNo;
            }
        }

        private void Accept()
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
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            var connection = new Connection { Client = client, Stream = client.GetStream() };
            try
            {
                var head = ReadHead(connection.Stream);
                var key = head.Skip(1).Select(h => h.Split(new[] { ':' }, 2)).Where(h => h.Length == 2 && h[0].Trim().Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase)).Select(h => h[1].Trim()).FirstOrDefault();
                if (key == null)
                {
                    AnswerHttp(connection.Stream, head[0]);
                    return;
                }
                string accept;
                using (var sha1 = SHA1.Create())
                {
                    accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                }
                var upgrade = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                connection.Stream.Write(upgrade, 0, upgrade.Length);
                lock (stations)
                {
                    connections.Add(connection);
                }
                string text;
                while ((text = ReadMessage(connection)) != null)
                {
                    Receive(connection, text);
                }
            }
            catch (IOException)
            {
                // the client has gone
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (stations)
                {
                    connections.Remove(connection);
                }
                client.Close();
            }
        }

        private void Receive(Connection connection, string text)
        {
            var request = new Request();
            try
            {
                request.Message = JObject.Parse(text);
            }
            catch (JsonException)
            {
                return;
            }
            Requests.Enqueue(request);
            lock (stations)
            {
                if (request.Message["SessionRequest"] is JObject session)
                {
                    OpenSession(connection, session, request);
                }
                else if (request.Message["PaymentRequest"] is JObject payment)
                {
                    Pay(connection, payment, request);
                }
            }
        }

        // the answer is kept with the request before it is sent: who gets it may look at once
        private void OpenSession(Connection connection, JObject request, Request received)
        {
            var tsNumber = (string)request["TSNummer"];
            Station station;
            string refusal = null;
            if (tsNumber == null || !stations.TryGetValue(tsNumber, out station))
            {
                refusal = "Unknown TS number.";
            }
            else if ((string)request["AuthToken"] != station.AuthToken)
            {
                refusal = "Invalid authentication token.";
            }
            else
            {
                connection.TSNumber = tsNumber;
                Send(connection, PumpStatus(station));
            }
            var answer = new JObject
            {
                ["SessionResponse"] = new JObject
                {
                    ["SessionID"] = refusal == null ? Guid.NewGuid().ToString("N") : null,
                    ["State"] = refusal == null ? "OK" : "ERROR",
                    ["Message"] = refusal
                }
            };
            received.Answer = answer;
            Send(connection, answer);
        }

        private void Pay(Connection connection, JObject request, Request received)
        {
            var pumpNo = (int?)request["PumpNo"] ?? 0;
            var indexNo = (string)request["IndexNo"];
            Station station = null;
            List<JObject> fuelings = null;
            JObject fueling = null;
            string refusal = null;
            if (connection.TSNumber == null || !stations.TryGetValue(connection.TSNumber, out station))
            {
                refusal = "No open session.";
            }
            else if (!station.Pumps.TryGetValue(pumpNo, out fuelings))
            {
                refusal = "Unknown pump " + pumpNo + ".";
            }
            else if ((fueling = fuelings.FirstOrDefault(f => (string)f["IndexNo"] == indexNo)) == null)
            {
                refusal = "No open fueling " + indexNo + " at pump " + pumpNo + ".";
            }

            var response = new JObject
            {
                ["Mode"] = request["Mode"],
                ["PumpNo"] = pumpNo,
                ["IndexNo"] = indexNo,
                ["PAN"] = request["PAN"],
                ["State"] = refusal == null ? "OK" : "ERROR",
                ["Message"] = refusal
            };
            if (refusal == null)
            {
                fuelings.Remove(fueling);
                response["AuthData"] = new JObject
                {
                    ["TerminalID"] = connection.TSNumber,
                    ["Timestamp"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
                    ["TraceNo"] = (++lastTrace).ToString(CultureInfo.InvariantCulture),
                    ["ReceiptNo"] = (++station.Receipts).ToString(CultureInfo.InvariantCulture)
                };
                response["Positions"] = new JArray(new JObject
                {
                    ["Text"] = fueling["Text"],
                    ["Amount"] = fueling["Amount"],
                    ["Quantity"] = ((decimal)fueling["Quantity"]).ToString(CultureInfo.InvariantCulture)
                });
            }
            received.Answer = new JObject { ["PaymentResponse"] = response };
            Send(connection, received.Answer);
            if (refusal == null)
            {
                SendPumpStatus(connection.TSNumber, station);
            }
        }

        private static JObject PumpStatus(Station station)
        {
            return new JObject
            {
                ["PumpStatus"] = new JObject
                {
                    ["Pumps"] = new JArray(station.Pumps.Select(p => new JObject
                    {
                        ["PumpNo"] = p.Key,
                        ["State"] = p.Value.Count == 0 ? "IDLE" : "PAYABLE",
                        ["StateNo"] = p.Value.Count == 0 ? 0 : 1,
                        ["Fuelings"] = new JArray(p.Value.Select(f => f.DeepClone()))
                    })),
                    ["LastChange"] = DateTime.Now
                }
            };
        }

        private void SendPumpStatus(string tsNumber, Station station)
        {
            var status = PumpStatus(station);
            foreach (var connection in connections.Where(c => c.TSNumber == tsNumber).ToList())
            {
                try
                {
                    Send(connection, status);
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        // The plain HTTP requests of a manual run: a station, a fueling
        private void AnswerHttp(Stream stream, string requestLine)
        {
            var parts = requestLine.Split(' ');
            var target = parts.Length > 1 ? parts[1].Split(new[] { '?' }, 2) : new[] { "" };
            var query = (target.Length > 1 ? target[1] : "").Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .GroupBy(p => Uri.UnescapeDataString(p[0])).ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.First()[1].Replace('+', ' ')));
            int status = 200;
            JObject answer;
            try
            {
                if (parts[0] == "POST" && target[0] == "/stations")
                {
                    var pumps = query["pumps"].Split(',').Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                    AddStation(query["ts"], query["token"], pumps);
                    answer = new JObject { ["TSNumber"] = query["ts"], ["Pumps"] = new JArray(pumps) };
                }
                else if (parts[0] == "POST" && target[0] == "/fuelings")
                {
                    answer = new JObject
                    {
                        ["IndexNo"] = Fuel(query["ts"], int.Parse(query["pump"], CultureInfo.InvariantCulture), query.ContainsKey("product") ? query["product"] : "Fuel",
                            decimal.Parse(query["quantity"], CultureInfo.InvariantCulture), decimal.Parse(query["price"], CultureInfo.InvariantCulture))
                    };
                }
                else
                {
                    status = 404;
                    answer = new JObject { ["error"] = "POST /stations or /fuelings" };
                }
            }
            catch (Exception e) when (e is KeyNotFoundException || e is FormatException || e is ArgumentException || e is OverflowException)
            {
                status = 400;
                answer = new JObject { ["error"] = e.Message };
            }
            var body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None) + "\n");
            var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Error") + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: "
                + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        // The request line and the header lines, up to the empty line
        private static List<string> ReadHead(Stream stream)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("The client closed the connection.");
                }
                if (b == '\n')
                {
                    if (line.Length == 0)
                    {
                        return lines;
                    }
                    lines.Add(line.ToString());
                    line.Clear();
                }
                else if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
        }

        private static byte[] Read(Stream stream, long count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buffer, read, (int)count - read);
                if (n == 0)
                {
                    throw new IOException("The client closed the connection.");
                }
            }
            return buffer;
        }

        // The next text message of the client (frames joined, pings answered), or null when it closes
        private string ReadMessage(Connection connection)
        {
            var message = new MemoryStream();
            while (true)
            {
                var head = Read(connection.Stream, 2);
                int opcode = head[0] & 0x0F;
                long length = head[1] & 0x7F;
                if (length >= 126)
                {
                    length = Read(connection.Stream, length == 126 ? 2 : 8).Aggregate(0L, (value, b) => (value << 8) | b);
                }
                var mask = (head[1] & 0x80) != 0 ? Read(connection.Stream, 4) : null;
                var payload = Read(connection.Stream, length);
                for (int i = 0; mask != null && i < payload.Length; i++)
                {
                    payload[i] ^= mask[i % 4];
                }
                if (opcode == 8)
                {
                    Write(connection, 8, payload);
                    return null;
                }
                if (opcode == 9)
                {
                    Write(connection, 10, payload);
                }
                else if (opcode <= 2)
                {
                    message.Write(payload, 0, payload.Length);
                    if ((head[0] & 0x80) != 0)
                    {
                        return Encoding.UTF8.GetString(message.ToArray());
                    }
                }
            }
        }

        private static void Send(Connection connection, JObject message)
        {
            Write(connection, 1, Encoding.UTF8.GetBytes(message.ToString(Formatting.None)));
        }

        // One unmasked frame, as a server sends it
        private static void Write(Connection connection, int opcode, byte[] payload)
        {
            var frame = new MemoryStream();
            frame.WriteByte((byte)(0x80 | opcode));
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                var size = payload.Length <= 0xFFFF ? 2 : 8;
                frame.WriteByte((byte)(size == 2 ? 126 : 127));
                for (int i = size - 1; i >= 0; i--)
                {
                    frame.WriteByte((byte)((long)payload.Length >> (8 * i)));
                }
            }
            frame.Write(payload, 0, payload.Length);
            lock (connection)
            {
                connection.Stream.Write(frame.ToArray(), 0, (int)frame.Length);
            }
        }
    }
}
