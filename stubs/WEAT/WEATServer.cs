// A stand-in for the WEAT server (the payment system that reaches the stations through this program), which cannot be had here,
// answering only what WEATWebSocket sends, on 127.0.0.1 at the port given to the constructor (GeneralSettings.WEATWebSocketUri
// and WEATHost name it). One port serves:
// - the keep-alive request the station sends before it connects (a plain GET without web socket key): 200, counted in KeepAlives;
// - the station's web socket (WebSocketStandInServer; the sub-protocol "site" must be asked for), carrying JSON messages wrapped in
//   MOBILE_PAYMENT_REQUEST (a request) or MOBILE_PAYMENT_RESPONSE (an answer). The station's requests are answered from what the
//   server keeps: LOGIN checks the site's password (the password word followed by the last digits of the site id, as WEAT gives
//   them out) and logs the site in; SITE-INFORMATION keeps the site's pumps and products and answers the server's wallets;
//   DIAGNOSIS answers when the next one is expected (DiagnosisInterval); LOGOFF logs the site off; PAYMENT-SETTLEMENT settles a
//   session the server reserved (its payment token and currency, at most the reserved amount) and answers the card, the
//   authorisation and receipt lines (the same again for a repeated settlement); RECONCILIATION answers the number and total of
//   the site's payments settled since the last one; RECEIPT takes the receipt of a settled session. A request of a site that is
//   not logged in on this connection, or that cannot be satisfied, gets overallResult FAILURE with the stand-in's own actionCode.
// What a person at WEAT does is a call: SendDeviceStatus and SendReservePump for the tests, and for a manual run the plain
// HTTP requests GET /device-status?site=&condition=ONCE|ON-EVENT|STOP[&pump=] and
// GET /reserve-pump?site=&pump=&amount=&currency=[&wallet=][&fiscalReceipt=true][&goods=095,098]; GET /messages?site= lists
// what the station sent. Silence makes the server leave the next requests of a type unanswered. Every message the station sends
// is kept in order (Next waits for one).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MPPA.Stubs.WEAT
{
    public sealed class WEATServer : WebSocketStandInServer
    {
        public sealed class Message
        {
            public string SiteId { get; set; }
            public string Type { get; set; }
            /// <summary>True for the station's answer to a request of the server (MOBILE_PAYMENT_RESPONSE).</summary>
            public bool IsAnswer { get; set; }
            public JObject Body { get; set; }
            /// <summary>The server's answer to the station's request; null when it was silenced.</summary>
            public JObject Answer { get; set; }
            internal bool Taken;
        }

        public sealed class Wallet
        {
            public string Identifier { get; set; }
            public string Name { get; set; }
            public string ApplicationLabel { get; set; }
            public string CardProductId { get; set; }
        }

        private sealed class Site
        {
            public WebSocketConnection Connection;
            public string Version;
            public JObject Information;
        }

        private sealed class Session
        {
            public string Id, SiteId, Token, Currency, CardNumber;
            public int Pump;
            public decimal Amount;
            public Wallet Wallet;
            public string ReceiptNumber, TraceNumber;
            public decimal Settled;
            public bool Reconciled;
        }

        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.fffzzz";

        private readonly string passwordWord;
        private readonly int passwordDigits;
        private readonly List<Message> messages = new List<Message>();
        private readonly Dictionary<string, Site> sites = new Dictionary<string, Site>();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, int> silenced = new Dictionary<string, int>();
        private int keepAlives, lastReceipt, lastCard;

        public WEATServer(int port, string passwordWord, int passwordDigits) : base(port, "site")
        {
            this.passwordWord = passwordWord;
            this.passwordDigits = passwordDigits;
        }

        /// <summary>Seconds until the next DIAGNOSIS the server expects, given in the LOGIN and DIAGNOSIS answers.</summary>
        public int DiagnosisInterval { get; set; } = 60;

        public List<Wallet> Wallets { get; } = new List<Wallet> { new Wallet { Identifier = "WEATPAY", Name = "Weat Pay", ApplicationLabel = "WEATPAY", CardProductId = "11" } };

        public int KeepAlives => keepAlives;

        /// <summary>Stops listening and drops every connection: the sites are logged off.</summary>
        public override void Stop()
        {
            base.Stop();
            lock (sites)
            {
                sites.Clear();
            }
        }

        /// <summary>The next request of the type the stations sent (or answer, with answer true) not taken before; null after the timeout.</summary>
        public Message Next(string type, bool answer = false, int timeoutMilliseconds = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            lock (messages)
            {
                while (true)
                {
                    var message = messages.FirstOrDefault(m => !m.Taken && m.Type == type && m.IsAnswer == answer);
                    if (message != null)
                    {
                        message.Taken = true;
                        return message;
                    }
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return null;
                    }
                    Monitor.Wait(messages, left);
                }
            }
        }

        /// <summary>The next count requests of the type get no answer.</summary>
        public void Silence(string type, int count)
        {
            lock (silenced)
            {
                silenced[type] = count;
            }
        }

        /// <summary>Asks the logged-in site for its pumps' status (condition ONCE, ON-EVENT or STOP; a pump for ON-EVENT and STOP, in the
        /// session last reserved on it); returns the request id.</summary>
        public string SendDeviceStatus(string siteId, string condition, int? pump)
        {
            if (condition != "ONCE" && condition != "ON-EVENT" && condition != "STOP")
            {
                throw new ArgumentException("The condition is ONCE, ON-EVENT or STOP.");
            }
            Session session;
            lock (sites)
            {
                session = sessions.Values.LastOrDefault(s => s.SiteId == siteId && s.Pump == pump);
            }
            var status = new JObject();
            if (pump != null)
            {
                status["pumpNumber"] = pump.ToString();
            }
            status["responseConditionType"] = condition;
            return (string)Send(siteId, "DEVICE-STATUS", session?.Id ?? Guid.NewGuid().ToString(), new JObject { ["PumpStatus"] = status })["requestId"];
        }

        /// <summary>Asks the logged-in site to reserve the pump for a payer of the wallet who authorised the amount; returns the new session's id.</summary>
        public string SendReservePump(string siteId, int pump, decimal amount, string currency, string walletIdentifier, bool fiscalReceipt = false, params string[] goodsGroupCodes)
        {
            var wallet = Wallets.FirstOrDefault(w => w.Identifier == walletIdentifier);
            if (wallet == null || amount <= 0 || currency == null)
            {
                throw new ArgumentException("A wallet of the server, a positive amount and a currency are needed.");
            }
            var session = new Session
            {
                Id = Guid.NewGuid().ToString(), SiteId = siteId, Pump = pump, Amount = amount, Currency = currency, Wallet = wallet,
                Token = Guid.NewGuid().ToString("N"), CardNumber = "XXXXXXXXXXXX" + Interlocked.Increment(ref lastCard).ToString("D4")
            };
            var content = new JObject { ["unlockPumpNumber"] = pump.ToString() };
            if (goodsGroupCodes.Length > 0)
            {
                content["GoodsGroupRestrictions"] = new JObject { ["allowedGoodsGroupCode"] = new JArray(goodsGroupCodes) };
            }
            content["CardValues"] = CardValues(session);
            content["TotalAmount"] = new JObject { ["amount"] = Amount(amount), ["currency"] = currency, ["fiscalReceipt"] = fiscalReceipt ? "true" : "false" };
            lock (sites)
            {
                sessions[session.Id] = session;
            }
            Send(siteId, "RESERVE-PUMP", session.Id, content);
            return session.Id;
        }

        private JObject Send(string siteId, string type, string sessionId, JObject content)
        {
            Site site;
            lock (sites)
            {
                if (!sites.TryGetValue(siteId ?? "", out site))
                {
                    throw new InvalidOperationException("The site " + siteId + " is not logged in.");
                }
            }
            var request = new JObject
            {
                ["requestType"] = type, ["version"] = site.Version, ["sender"] = "WEAT", ["requestId"] = Guid.NewGuid().ToString(), ["sessionId"] = sessionId,
                ["timeStamp"] = DateTimeOffset.UtcNow.ToString(TimeFormat, CultureInfo.InvariantCulture), ["siteId"] = siteId, ["Content"] = content
            };
            site.Connection.Send(new JObject { ["MOBILE_PAYMENT_REQUEST"] = request }.ToString(Formatting.None));
            return request;
        }

        // The plain HTTP requests: the station's keep-alive, and a person's actions at WEAT
        protected override JToken Answer(string method, string path, Dictionary<string, string> query, out int status)
        {
            Func<string, string> get = name => query.ContainsKey(name) ? query[name] : null;
            status = 200;
            try
            {
                switch (path)
                {
                    case "/device-status":
                        return new JObject { ["requestId"] = SendDeviceStatus(get("site"), get("condition"), get("pump") == null ? (int?)null : int.Parse(get("pump"))) };
                    case "/reserve-pump":
                        return new JObject
                        {
                            ["sessionId"] = SendReservePump(get("site"), int.Parse(get("pump") ?? ""), decimal.Parse(get("amount") ?? "", CultureInfo.InvariantCulture), get("currency"),
                                get("wallet") ?? Wallets[0].Identifier, get("fiscalReceipt") == "true", (get("goods") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        };
                    case "/messages":
                        lock (messages)
                        {
                            return new JArray(messages.Where(m => m.SiteId == get("site")).Select(m => new JObject { [m.IsAnswer ? "answer" : "request"] = m.Body, ["serverAnswer"] = m.Answer }));
                        }
                    default:
                        if (method != "GET")
                        {
                            status = 404;
                            return new JObject();
                        }
                        return new JObject { ["keepAlive"] = Interlocked.Increment(ref keepAlives) };
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException)
            {
                status = 400;
                return new JObject { ["error"] = e.Message };
            }
        }

        protected override void Converse(WebSocketConnection connection)
        {
            try
            {
                string text;
                while ((text = connection.Receive()) != null)
                {
                    JObject wrapper;
                    try
                    {
                        wrapper = JObject.Parse(text);
                    }
                    catch (JsonException)
                    {
                        continue;
                    }
                    var body = (wrapper["MOBILE_PAYMENT_REQUEST"] ?? wrapper["MOBILE_PAYMENT_RESPONSE"]) as JObject;
                    if (body == null)
                    {
                        continue;
                    }
                    var message = new Message { SiteId = (string)body["siteId"], Type = (string)body["requestType"], IsAnswer = wrapper["MOBILE_PAYMENT_RESPONSE"] != null, Body = body };
                    if (!message.IsAnswer && !Silenced(message.Type))
                    {
                        message.Answer = Answer(connection, body);
                    }
                    lock (messages)
                    {
                        messages.Add(message);
                        Monitor.PulseAll(messages);
                    }
                    if (message.Answer != null)
                    {
                        connection.Send(new JObject { ["MOBILE_PAYMENT_RESPONSE"] = message.Answer }.ToString(Formatting.None));
                    }
                }
            }
            finally
            {
                lock (sites)
                {
                    foreach (var siteId in sites.Where(s => s.Value.Connection == connection).Select(s => s.Key).ToList())
                    {
                        sites.Remove(siteId);
                    }
                }
            }
        }

        private bool Silenced(string type)
        {
            lock (silenced)
            {
                int count;
                if (type == null || !silenced.TryGetValue(type, out count) || count == 0)
                {
                    return false;
                }
                silenced[type] = count - 1;
                return true;
            }
        }

        // The server's answer to a request of the station: the request's ids, the result, then an actionCode or the content
        private JObject Answer(WebSocketConnection connection, JObject request)
        {
            var type = (string)request["requestType"];
            var siteId = (string)request["siteId"] ?? "";
            var answer = new JObject { ["requestType"] = type, ["version"] = request["version"], ["sender"] = "WEAT", ["requestId"] = request["requestId"] };
            if (request["sessionId"] != null)
            {
                answer["sessionId"] = request["sessionId"];
            }
            answer["siteId"] = siteId;

            string refusal = null;
            JObject content = null;
            lock (sites)
            {
                Site site;
                sites.TryGetValue(siteId, out site);
                if (type == "LOGIN")
                {
                    if ((string)request.SelectToken("Content.Login.password") == passwordWord + siteId.Substring(Math.Max(0, siteId.Length - passwordDigits)))
                    {
                        sites[siteId] = new Site { Connection = connection, Version = (string)request["version"] };
                        content = Diagnosis();
                    }
                    else
                    {
                        refusal = "401";
                    }
                }
                else if (site == null || site.Connection != connection)
                {
                    refusal = "402";
                }
                else
                {
                    switch (type)
                    {
                        case "SITE-INFORMATION":
                            site.Information = request["Content"] as JObject;
                            content = new JObject { ["SupportedPaymentApps"] = new JArray(Wallets.Select(w => new JObject
                            {
                                ["walletIdentifier"] = w.Identifier, ["walletName"] = w.Name, ["applicationLabel"] = w.ApplicationLabel, ["weatCardProductId"] = w.CardProductId
                            })) };
                            break;
                        case "DIAGNOSIS":
                            content = Diagnosis();
                            break;
                        case "LOGOFF":
                            sites.Remove(siteId);
                            break;
                        case "PAYMENT-SETTLEMENT":
                            content = Settle(siteId, request, out refusal);
                            break;
                        case "RECONCILIATION":
                            var settled = sessions.Values.Where(s => s.SiteId == siteId && s.ReceiptNumber != null && !s.Reconciled).ToList();
                            settled.ForEach(s => s.Reconciled = true);
                            content = new JObject { ["Reconciliation"] = new JObject { ["numberOfPayments"] = settled.Count.ToString(), ["totalAmount"] = Amount(settled.Sum(s => s.Settled)) } };
                            break;
                        case "RECEIPT":
                            Session session;
                            refusal = sessions.TryGetValue((string)request["sessionId"] ?? "", out session) && session.SiteId == siteId && session.ReceiptNumber != null ? null : "404";
                            break;
                        default:
                            refusal = "400";
                            break;
                    }
                }
            }

            answer["overallResult"] = refusal == null ? "SUCCESS" : "FAILURE";
            if (refusal != null)
            {
                answer["actionCode"] = refusal;
            }
            else if (content != null)
            {
                answer["Content"] = content;
            }
            return answer;
        }

        private JObject Diagnosis()
        {
            return new JObject { ["Diagnosis"] = new JObject { ["nextExpectedDiagnosisReq"] = DiagnosisInterval.ToString(CultureInfo.InvariantCulture) } };
        }

        // Settles a reserved session: its token and currency, at most its amount; a repeated settlement of the same amount gets the same answer
        private JObject Settle(string siteId, JObject request, out string refusal)
        {
            Session session;
            decimal amount;
            refusal = null;
            if (!sessions.TryGetValue((string)request["sessionId"] ?? "", out session) || session.SiteId != siteId)
            {
                refusal = "404";
            }
            else if ((string)request.SelectToken("Content.CardValues.paymentToken") != session.Token)
            {
                refusal = "403";
            }
            else if (!decimal.TryParse((string)request.SelectToken("Content.TotalAmount.amount"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount)
                || amount > session.Amount || (session.ReceiptNumber != null && amount != session.Settled))
            {
                refusal = "405";
            }
            else if ((string)request.SelectToken("Content.TotalAmount.currency") != session.Currency)
            {
                refusal = "406";
            }
            else
            {
                if (session.ReceiptNumber == null)
                {
                    session.ReceiptNumber = (++lastReceipt).ToString("D6");
                    session.TraceNumber = (lastReceipt + 5000).ToString("D6");
                    session.Settled = amount;
                }
                return new JObject
                {
                    ["CardValues"] = CardValues(session),
                    ["AuthorisationDetails"] = new JObject
                    {
                        ["terminalId"] = "WEAT-" + siteId, ["receiptNumber"] = session.ReceiptNumber, ["traceNumber"] = session.TraceNumber,
                        ["approvalCode"] = session.Token.Substring(0, 6).ToUpperInvariant(), ["acquirerTimestamp"] = DateTimeOffset.UtcNow.ToString(TimeFormat, CultureInfo.InvariantCulture)
                    },
                    ["TransactionReceipt"] = new JObject
                    {
                        ["Textline"] = new JArray(new[] { session.Wallet.Name, session.CardNumber, session.Currency + " " + Amount(amount), "Receipt " + session.ReceiptNumber }
                            .Select(text => new JObject { ["alignment"] = "LEFT", ["text"] = text }))
                    }
                };
            }
            return null;
        }

        private static JObject CardValues(Session session)
        {
            return new JObject
            {
                ["paymentToken"] = session.Token, ["walletIdentifier"] = session.Wallet.Identifier, ["walletName"] = session.Wallet.Name,
                ["applicationLabel"] = session.Wallet.ApplicationLabel, ["weatCardProductId"] = session.Wallet.CardProductId, ["cardNumber"] = session.CardNumber
            };
        }

        private static string Amount(decimal amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
