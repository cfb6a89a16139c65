// A stand-in for the Huth forecourt controller, a device that cannot be had here, speaking only the messages this program sends
// and reads (HuthWebSocket, with the models of HuthRequestModel): a web socket server (WebSocketStandInServer, JSON in text
// messages) on 127.0.0.1 at the port given to the constructor (GeneralSettings.HuthWebSocketUri).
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
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MPPA.Stubs.Huth
{
    public sealed class HuthServer : WebSocketStandInServer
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

        private readonly Dictionary<string, Station> stations = new Dictionary<string, Station>();
        // the TS number of each connection's open session
        private readonly Dictionary<WebSocketConnection, string> sessions = new Dictionary<WebSocketConnection, string>();
        private long lastIndex;
        private long lastTrace;

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public HuthServer(int port) : base(port)
        {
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

        protected override void Converse(WebSocketConnection connection)
        {
            try
            {
                string text;
                while ((text = connection.Receive()) != null)
                {
                    Receive(connection, text);
                }
            }
            finally
            {
                lock (stations)
                {
                    sessions.Remove(connection);
                }
            }
        }

        private void Receive(WebSocketConnection connection, string text)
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
        private void OpenSession(WebSocketConnection connection, JObject request, Request received)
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
                sessions[connection] = tsNumber;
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

        private void Pay(WebSocketConnection connection, JObject request, Request received)
        {
            var pumpNo = (int?)request["PumpNo"] ?? 0;
            var indexNo = (string)request["IndexNo"];
            string tsNumber;
            Station station = null;
            List<JObject> fuelings = null;
            JObject fueling = null;
            string refusal = null;
            if (!sessions.TryGetValue(connection, out tsNumber) || !stations.TryGetValue(tsNumber, out station))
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
                    ["TerminalID"] = tsNumber,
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
                SendPumpStatus(tsNumber, station);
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
            foreach (var connection in sessions.Where(c => c.Value == tsNumber).Select(c => c.Key).ToList())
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
        protected override JToken Answer(string method, string path, Dictionary<string, string> query, out int status)
        {
            status = 200;
            JObject answer;
            try
            {
                if (method == "POST" && path == "/stations")
                {
                    var pumps = query["pumps"].Split(',').Select(p => int.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                    AddStation(query["ts"], query["token"], pumps);
                    answer = new JObject { ["TSNumber"] = query["ts"], ["Pumps"] = new JArray(pumps) };
                }
                else if (method == "POST" && path == "/fuelings")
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
            return answer;
        }

        private static void Send(WebSocketConnection connection, JObject message)
        {
            connection.Send(message.ToString(Formatting.None));
        }
    }
}
