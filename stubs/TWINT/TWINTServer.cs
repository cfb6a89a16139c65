// A stand-in for the TWINT Merchant-Service v8.4 (TWINT AG's SOAP service for merchants), which cannot be had here, answering only
// the operations this program calls (TWINTClass): EnrollCashRegister, StartOrder, MonitorOrder, ConfirmOrder, CancelOrder and
// RequestCheckIn. It serves SOAP 1.1 over HTTPS on 127.0.0.1 at the port given to the constructor (the address of the client
// endpoint TWINTMerchantIntPort), with the server certificate given, and asks for the merchant's client certificate: a connection
// without one is refused.
// A cash register (merchant uuid and cash register id) is enrolled by EnrollCashRegister, which gives it a beacon (the same on a
// second enrolment); only an enrolled cash register starts orders and check-ins. StartOrder keeps the order with its requested
// amount and gives a new order uuid and a token for the payer: IN_PROGRESS, ORDER_RECEIVED.
// The payer's part in the TWINT app is a call: Confirm(token) authorises the requested amount (IN_PROGRESS,
// ORDER_CONFIRMATION_PENDING for an order that waits for the merchant's confirmation, else SUCCESS, ORDER_OK), Decline(token)
// refuses the order (FAILURE, CLIENT_ABORT); for a manual run the same as plain HTTP requests on the app port given to the
// constructor: POST http://127.0.0.1:<app port>/orders/<token>/confirm or .../decline, answered with the order as JSON.
// MonitorOrder answers the order's state; ConfirmOrder confirms an amount up to the authorised one (SUCCESS, ORDER_OK, the amount
// paid); CancelOrder cancels an order that is not completed (FAILURE, MERCHANT_ABORT). RequestCheckIn pairs the customer relation
// given with the cash register (PAIRING_ACTIVE, the same pairing on a second check-in) and answers its loyalty data and a token.
// A request it cannot satisfy gets TWINT's SOAP fault (HTTP 500, the faultstring led by the fault's name; no detail element, as
// Mono's WCF client reads a fault's detail only as its own ExceptionDetail and would lose the faultstring): InvalidCashRegister
// for a cash register not enrolled, InvalidOrder for an unknown order or one whose state does not allow the call (a second
// confirmation: "... has already been completed"), InvalidAmount for an amount that is not positive or above the authorised one.
// The requests received are kept in Requests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace MPPA.Stubs.TWINT
{
    public sealed class TWINTServer
    {
        public sealed class Request
        {
            public string Operation { get; set; }
            public string ClientCertificate { get; set; }
            public XElement Body { get; set; }
        }

        public sealed class Order
        {
            public string Uuid { get; internal set; }
            public int Token { get; internal set; }
            public string MerchantUuid { get; internal set; }
            public string CashRegisterId { get; internal set; }
            public string ServiceAgentUuid { get; internal set; }
            public string Reference { get; internal set; }
            public decimal RequestedAmount { get; internal set; }
            public string Currency { get; internal set; }
            public bool ConfirmationNeeded { get; internal set; }
            public decimal AuthorizedAmount { get; internal set; }
            public decimal? PaidAmount { get; internal set; }
            public string Status { get; internal set; }
            public string Reason { get; internal set; }
            public DateTime Created { get; internal set; }
        }

        private sealed class Fault : Exception
        {
            public readonly string Name;

            public Fault(string name, string message) : base(message)
            {
                Name = name;
            }
        }

        // The payer's TWINT app: the plain HTTP requests of a manual run
        // The merchant service's listener: each connection goes to Connection
        private sealed class MerchantService : TcpStandInServer
        {
            private readonly TWINTServer twint;

            public MerchantService(TWINTServer twint, int port) : base(port)
            {
                this.twint = twint;
            }

            protected override void Handle(TcpClient client)
            {
                twint.Connection(client);
            }
        }

        private sealed class App : JsonStandInServer
        {
            private readonly TWINTServer twint;

            public App(TWINTServer twint, int port) : base(port)
            {
                this.twint = twint;
            }

            protected override int Answer(string method, string path, string authorization, string body, out JObject answer)
            {
                var parts = path.Split('/');
                int token;
                if (method != "POST" || parts.Length != 3 || parts[0] != "orders" || !int.TryParse(parts[1], out token) || (parts[2] != "confirm" && parts[2] != "decline"))
                {
                    answer = new JObject { ["error"] = "POST orders/<token>/confirm or orders/<token>/decline" };
                    return 404;
                }
                try
                {
                    var order = parts[2] == "confirm" ? twint.Confirm(token) : twint.Decline(token);
                    answer = JObject.FromObject(order);
                    return 200;
                }
                catch (InvalidOperationException e)
                {
                    answer = new JObject { ["error"] = e.Message };
                    return 409;
                }
            }
        }

        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Types = "http://service.twint.ch/merchant/types/v8_4";
        private static readonly XNamespace Base = "http://service.twint.ch/base/types/v8_4";

        private readonly int port;
        private readonly X509Certificate2 certificate;
        private readonly App app;
        private readonly Dictionary<string, XElement> beacons = new Dictionary<string, XElement>();
        private readonly Dictionary<string, string> pairings = new Dictionary<string, string>();
        private readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();
        private readonly Random random = new Random();
        private readonly MerchantService service;

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public TWINTServer(int port, X509Certificate2 certificate, int appPort)
        {
            this.certificate = certificate;
            service = new MerchantService(this, port);
            app = new App(this, appPort);
        }

        // Starts the merchant service and the payer's app; Stop and Start again keep the orders (TWINT unreachable for a while)
        public void Start()
        {
            StartService();
            app.Start();
        }

        public void Stop()
        {
            StopService();
            app.Stop();
        }

        public void StartService()
        {
            service.Start();
        }

        // Stops listening: TWINT cannot be reached
        public void StopService()
        {
            service.Stop();
        }

        // The beacon of an enrolled cash register, null for one not enrolled
        public string BeaconInitString(string merchantUuid, string cashRegisterId)
        {
            lock (orders)
            {
                XElement beacon;
                return beacons.TryGetValue(merchantUuid + "/" + cashRegisterId, out beacon) ? (string)beacon.Element(Types + "BeaconInitString") : null;
            }
        }

        public Order FindOrder(string uuid)
        {
            lock (orders)
            {
                Order order;
                return orders.TryGetValue(uuid, out order) ? order : null;
            }
        }

        // The payer confirms the order of the token in the TWINT app: the requested amount is authorised
        public Order Confirm(int token)
        {
            lock (orders)
            {
                var order = Received(token);
                order.AuthorizedAmount = order.RequestedAmount;
                if (order.ConfirmationNeeded)
                {
                    order.Reason = "ORDER_CONFIRMATION_PENDING";
                }
                else
                {
                    Complete(order, order.RequestedAmount);
                }
                return order;
            }
        }

        // The payer refuses the order of the token in the TWINT app
        public Order Decline(int token)
        {
            lock (orders)
            {
                var order = Received(token);
                order.Status = "FAILURE";
                order.Reason = "CLIENT_ABORT";
                return order;
            }
        }

        private Order Received(int token)
        {
            var order = orders.Values.SingleOrDefault(o => o.Token == token && o.Reason == "ORDER_RECEIVED");
            if (order == null)
            {
                throw new InvalidOperationException("No order waits for the payer with the token " + token + ".");
            }
            return order;
        }

        private static void Complete(Order order, decimal amount)
        {
            order.PaidAmount = amount;
            order.Status = "SUCCESS";
            order.Reason = "ORDER_OK";
        }

        // One TLS connection with the merchant's client certificate and one HTTP request on it: the answer closes the connection
        private void Connection(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream(), false, (sender, cert, chain, errors) => cert != null))
            {
                try
                {
                    ssl.AuthenticateAsServer(certificate, true, SslProtocols.Tls12, false);
                    int status;
                    var answer = Answer(ssl.RemoteCertificate.Subject, ReadRequest(ssl), out status);
                    var bytes = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Internal Server Error")
                        + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    ssl.Write(head, 0, head.Length);
                    ssl.Write(bytes, 0, bytes.Length);
                    ssl.Flush();
                }
                catch (AuthenticationException)
                {
                    // no client certificate: refused
                }
                catch (IOException)
                {
                    // the client has gone
                }
            }
        }

        // The body of the HTTP request
        private static string ReadRequest(Stream stream)
        {
            string method, target;
            var headers = TcpStandInServer.ReadHead(stream, out method, out target);
            Func<string, string> header = name => headers.TryGetValue(name, out var value) ? value : null;
            if (string.Equals(header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
            {
                var proceed = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(proceed, 0, proceed.Length);
            }
            var body = new MemoryStream();
            if (string.Equals(header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
            {
                for (int size; (size = int.Parse(ReadLine(stream).Split(';')[0], NumberStyles.HexNumber)) > 0; ReadLine(stream))
                {
                    Copy(stream, body, size);
                }
                ReadLine(stream);
            }
            else
            {
                Copy(stream, body, int.Parse(header("Content-Length") ?? "0"));
            }
            return Encoding.UTF8.GetString(body.ToArray());
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b; (b = stream.ReadByte()) != '\n'; )
            {
                if (b < 0)
                {
                    throw new IOException("The client closed the connection.");
                }
                line.Append((char)b);
            }
            return line.ToString().TrimEnd('\r');
        }

        private static void Copy(Stream from, Stream to, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = from.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new IOException("The client closed the connection.");
                }
            }
            to.Write(buffer, 0, count);
        }

        private XElement Answer(string subject, string text, out int status)
        {
            status = 200;
            try
            {
                XElement body;
                try
                {
                    body = XDocument.Parse(text).Root.Element(Soap + "Body").Elements().Single();
                }
                catch (Exception e) when (e is XmlException || e is NullReferenceException || e is InvalidOperationException)
                {
                    throw new Fault("InvalidParameter", "The request is no SOAP 1.1 envelope with one body element.");
                }
                var operation = body.Name.LocalName.Replace("RequestElement", "");
                Requests.Enqueue(new Request { Operation = operation, ClientCertificate = subject, Body = body });
                object[] answer;
                lock (orders)
                {
                    switch (operation)
                    {
                        case "EnrollCashRegister":
                            answer = EnrollCashRegister(body);
                            break;
                        case "StartOrder":
                            answer = StartOrder(body);
                            break;
                        case "MonitorOrder":
                            answer = OrderAnswer(true, KnownOrder(body));
                            break;
                        case "ConfirmOrder":
                            answer = OrderAnswer(false, ConfirmOrder(body));
                            break;
                        case "CancelOrder":
                            answer = new object[] { new XElement(Types + "Order", OrderContent(CancelOrder(body))) };
                            break;
                        case "RequestCheckIn":
                            answer = RequestCheckIn(body);
                            break;
                        default:
                            // TWINT's merchant service has more operations than these; this stub
                            // answers any other one with an InvalidParameter fault.
                            throw new Fault("InvalidParameter", "The stand-in does not serve " + operation + ".");
                    }
                }
                return Envelope(new XElement(Types + (operation + "ResponseElement"), answer));
            }
            catch (Fault fault)
            {
                status = 500;
                return Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", fault.Name + ": " + fault.Message)));
            }
        }

        private static XElement Envelope(XElement content)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", content));
        }

        // The text of the first element of that name below parent, whatever its namespace
        private static string Value(XElement parent, string name)
        {
            return parent.Descendants().Where(e => e.Name.LocalName == name).Select(e => e.Value.Trim()).FirstOrDefault();
        }

        private static string Required(XElement parent, string name)
        {
            var value = Value(parent, name);
            if (string.IsNullOrEmpty(value))
            {
                throw new Fault("InvalidParameter", name + " is missing.");
            }
            return value;
        }

        private static XElement MerchantInformation(string merchantUuid, string cashRegisterId, string serviceAgentUuid)
        {
            return new XElement(Types + "MerchantInformation",
                new XElement(Base + "MerchantUuid", merchantUuid),
                new XElement(Base + "CashRegisterId", cashRegisterId),
                serviceAgentUuid == null ? null : new XElement(Base + "ServiceAgentUuid", serviceAgentUuid));
        }

        private static XElement Amount(string name, decimal amount, string currency)
        {
            return new XElement(Types + name, new XElement(Base + "Amount", amount.ToString(CultureInfo.InvariantCulture)), new XElement(Base + "Currency", currency));
        }

        private static string CashRegister(XElement body)
        {
            return Required(body, "MerchantUuid") + "/" + Required(body, "CashRegisterId");
        }

        private void Enrolled(XElement body)
        {
            if (!beacons.ContainsKey(CashRegister(body)))
            {
                throw new Fault("InvalidCashRegister", "The cash register " + Value(body, "CashRegisterId") + " is not enrolled.");
            }
        }

        private int NewToken()
        {
            int token;
            do
            {
                token = random.Next(10000, 100000);
            }
            while (orders.Values.Any(o => o.Token == token && o.Reason == "ORDER_RECEIVED"));
            return token;
        }

        private object[] EnrollCashRegister(XElement body)
        {
            XElement beacon;
            if (!beacons.TryGetValue(CashRegister(body), out beacon))
            {
                var uuid = Guid.NewGuid().ToString();
                int major = beacons.Count + 1, minor = random.Next(1, 65536);
                beacon = new XElement(Types + "BeaconSecurity",
                    new XElement(Types + "BeaconUuid", uuid),
                    new XElement(Types + "MajorId", major),
                    new XElement(Types + "MinorId", minor),
                    new XElement(Types + "BeaconInitString", uuid + ":" + major + ":" + minor));
                beacons[CashRegister(body)] = beacon;
            }
            return new object[] { beacon };
        }

        private object[] StartOrder(XElement body)
        {
            Enrolled(body);
            var order = body.Elements().Single(e => e.Name.LocalName == "Order");
            var requested = order.Elements().Single(e => e.Name.LocalName == "RequestedAmount");
            decimal amount;
            if (!decimal.TryParse(Required(requested, "Amount"), NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0)
            {
                throw new Fault("InvalidAmount", "The requested amount must be positive.");
            }
            var kept = new Order
            {
                Uuid = Guid.NewGuid().ToString(),
                Token = NewToken(),
                MerchantUuid = Value(body, "MerchantUuid"),
                CashRegisterId = Value(body, "CashRegisterId"),
                ServiceAgentUuid = Value(body, "ServiceAgentUuid"),
                Reference = Value(order, "MerchantTransactionReference"),
                RequestedAmount = amount,
                Currency = Required(requested, "Currency"),
                ConfirmationNeeded = (string)order.Attribute("confirmationNeeded") == "true",
                Status = "IN_PROGRESS",
                Reason = "ORDER_RECEIVED",
                Created = DateTime.UtcNow
            };
            orders[kept.Uuid] = kept;
            return new object[]
            {
                new XElement(Types + "OrderUuid", kept.Uuid),
                OrderStatus("OrderStatus", kept),
                new XElement(Types + "Token", kept.Token),
                new XElement(Types + "PairingStatus", "NO_PAIRING")
            };
        }

        private static XElement OrderStatus(string name, Order order)
        {
            return new XElement(Types + name, new XElement(Types + "Status", order.Status), new XElement(Types + "Reason", order.Reason));
        }

        private Order KnownOrder(XElement body)
        {
            Order order;
            var uuid = Value(body, "OrderUuid");
            if (uuid == null || !orders.TryGetValue(uuid, out order) || order.MerchantUuid != Value(body, "MerchantUuid"))
            {
                throw new Fault("InvalidOrder", "The order " + uuid + " is unknown.");
            }
            return order;
        }

        private Order ConfirmOrder(XElement body)
        {
            var order = KnownOrder(body);
            if (order.Status == "SUCCESS")
            {
                throw new Fault("InvalidOrder", "The order " + order.Uuid + " has already been completed.");
            }
            if (order.Reason != "ORDER_CONFIRMATION_PENDING")
            {
                throw new Fault("InvalidOrder", "The order " + order.Uuid + " is not authorised for confirmation (" + order.Status + ", " + order.Reason + ").");
            }
            decimal amount;
            if (!decimal.TryParse(Required(body, "Amount"), NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0 || amount > order.AuthorizedAmount)
            {
                throw new Fault("InvalidAmount", "The amount " + Value(body, "Amount") + " is not positive or above the authorised " + order.AuthorizedAmount.ToString(CultureInfo.InvariantCulture) + ".");
            }
            Complete(order, amount);
            return order;
        }

        private Order CancelOrder(XElement body)
        {
            var order = KnownOrder(body);
            if (order.Status != "IN_PROGRESS")
            {
                throw new Fault("InvalidOrder", "The order " + order.Uuid + " has already been completed (" + order.Status + ", " + order.Reason + ").");
            }
            order.Status = "FAILURE";
            order.Reason = "MERCHANT_ABORT";
            return order;
        }

        // The answer of MonitorOrder and ConfirmOrder: the merchant, the order (and the pairing for MonitorOrder)
        private static object[] OrderAnswer(bool pairing, Order order)
        {
            return new object[]
            {
                MerchantInformation(order.MerchantUuid, order.CashRegisterId, order.ServiceAgentUuid),
                new XElement(Types + "Order", OrderContent(order)),
                pairing ? new XElement(Types + "PairingStatus", order.AuthorizedAmount > 0 ? "PAIRING_ACTIVE" : "NO_PAIRING") : null
            };
        }

        private static object[] OrderContent(Order order)
        {
            return new object[]
            {
                new XAttribute("type", "PAYMENT_DEFERRED"),
                new XAttribute("confirmationNeeded", order.ConfirmationNeeded ? "true" : "false"),
                new XElement(Types + "PostingType", "GOODS"),
                Amount("RequestedAmount", order.RequestedAmount, order.Currency),
                new XElement(Types + "MerchantTransactionReference", order.Reference),
                new XElement(Types + "Uuid", order.Uuid),
                OrderStatus("Status", order),
                new XElement(Types + "CreationTimestamp", order.Created.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture)),
                Amount("AuthorizedAmount", order.AuthorizedAmount, order.Currency),
                Amount("Fee", 0m, order.Currency),
                new XElement(Types + "PaymentAmount",
                    new XElement(Types + "PaymentMethod", "TWINT"),
                    Amount("Amount", order.PaidAmount ?? order.AuthorizedAmount, order.Currency))
            };
        }

        private object[] RequestCheckIn(XElement body)
        {
            Enrolled(body);
            var relation = Required(body, "CustomerRelationUuid");
            var key = CashRegister(body) + "/" + relation;
            string pairing;
            if (!pairings.TryGetValue(key, out pairing))
            {
                pairing = Guid.NewGuid().ToString();
                pairings[key] = pairing;
            }
            var loyalty = body.Elements().Where(e => e.Name.LocalName == "LoyaltyInformation")
                .Select(l => new XElement(Types + "Loyalty", l.Elements().Select(e => new XElement(Types + e.Name.LocalName, e.Value))));
            return new object[]
            {
                new XElement(Types + "CheckInNotification",
                    MerchantInformation(Value(body, "MerchantUuid"), Value(body, "CashRegisterId"), Value(body, "ServiceAgentUuid")),
                    new XElement(Types + "CustomerInformation", loyalty, new XElement(Types + "CustomerRelationUuid", relation)),
                    new XElement(Types + "PairingUuid", pairing),
                    new XElement(Types + "PairingStatus", "PAIRING_ACTIVE")),
                new XElement(Types + "Token", random.Next(10000, 100000))
            };
        }
    }
}
