// A stand-in for Selvenex's FleetNetHandler service (contract IFleetNetHandlerServices), the WCF service that authorises FleetNet
// cards at the FleetNet host, which cannot be had here. A SOAP 1.1 server (basicHttpBinding, data contracts of namespace
// FleetNetModels) at http://127.0.0.1:<port>/FleetNetHandlerServices, the address of App.config's client endpoint, answering only
// the operations this program calls, from what it receives and keeps:
// - the hosts it reaches (AddHost: host guid, merchant id) and the FleetNet card of each user (AddCard: its host, the amount the host
//   authorises for it and the PIN block it expects, null for a card without PIN);
// - ConnectionTestToHost: success for a host it reaches, failure 908 for another;
// - AuthRequestToHost: authorises the user's card for the card's amount at the terminal: a STAN of the terminal's own count, a
//   six-digit approval code, the day's batch, the amount in minor units, the host's merchant id and the time; declined (Status
//   failure) with 114 for a user without card, 117 for a PIN block other than the card's and 907 for a host it does not reach;
// - FinancialRequestToHost: with a STAN, the financial request of that authorisation; without, an authorisation and its financial
//   request at once (the card, PIN and the amount up to the card's are checked as above);
// - FinancialAdviceRequestToHost and ReversallAdviceRequestToHost: the final amount or the reversal of an authorisation, each with a
//   STAN of its own. A financial request or advice or a reversal is refused (Status failure) with 914 for an authorisation it did
//   not give (the terminal, STAN and user of an authorisation) and with 121 for an amount above the authorised one (a reversal's
//   answer, AbortResponseStatus, has no code).
// The codes are ISO 8583 action codes (117, an incorrect PIN, is the one the program tells apart). The requests received and the
// answers given are kept in Requests. For a manual run AddHost and AddCard are also plain HTTP requests:
// POST /FleetNetHandlerServices/hosts?guid=<host guid>&merchant=<merchant id> and
// POST /FleetNetHandlerServices/cards?user=<user id>&host=<host guid>&amount=<amount>[&pin=<PIN block>].
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace MPPA.Stubs.FleetNetHandler
{
    public sealed class FleetNetHandlerServer : StandInServer
    {
        public const string ServicePath = "FleetNetHandlerServices";

        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Service = "http://tempuri.org/";
        private static readonly XNamespace Models = "http://schemas.datacontract.org/2004/07/FleetNetModels";
        private static readonly XNamespace Instance = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>One operation called: its parameters by name (a model's members as "model.Member"; null for nil) and the answer's members.</summary>
        public sealed class Request
        {
            public string Operation { get; set; }
            public IDictionary<string, string> Parameters { get; set; }
            public IDictionary<string, string> Answer { get; set; }
        }

        private sealed class Card
        {
            public Guid Host;
            public decimal Amount;
            public string PinBlock;
        }

        private sealed class Authorisation
        {
            public string UserId;
            public string Stan;
            public string ApprovalCode;
            public decimal Amount;
        }

        private sealed class Declined : Exception
        {
            public readonly string Code;

            public Declined(string code)
            {
                Code = code;
            }
        }

        private readonly ConcurrentDictionary<Guid, string> merchants = new ConcurrentDictionary<Guid, string>();
        private readonly ConcurrentDictionary<string, Card> cards = new ConcurrentDictionary<string, Card>();
        private readonly Dictionary<string, Authorisation> authorisations = new Dictionary<string, Authorisation>();
        private readonly Dictionary<string, int> stans = new Dictionary<string, int>();
        private readonly Random random = new Random();

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public FleetNetHandlerServer(int port) : base(port)
        {
        }

        public void AddHost(Guid host, string merchantId)
        {
            merchants[host] = merchantId;
        }

        public void AddCard(string userId, Guid host, decimal amount, string pinBlock)
        {
            cards[userId] = new Card { Host = host, Amount = amount, PinBlock = pinBlock };
        }

        protected override void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            var query = context.Request.QueryString;
            try
            {
                if (context.Request.HttpMethod != "POST")
                {
                    Send(context.Response, 405, "text/plain", "POST only");
                }
                else if (path == ServicePath + "/hosts")
                {
                    AddHost(Guid.Parse(query["guid"]), query["merchant"]);
                    Send(context.Response, 200, "text/plain", "host " + query["guid"] + " added");
                }
                else if (path == ServicePath + "/cards")
                {
                    AddCard(query["user"] ?? throw new FormatException(), Guid.Parse(query["host"]), decimal.Parse(query["amount"], CultureInfo.InvariantCulture), query["pin"]);
                    Send(context.Response, 200, "text/plain", "card of user " + query["user"] + " added");
                }
                else if (path == ServicePath)
                {
                    AnswerSoap(context);
                }
                else
                {
                    Send(context.Response, 404, "text/plain", "no such service: " + path);
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentNullException)
            {
                Send(context.Response, 400, "text/plain", "guid, merchant, user, host and amount are needed: " + e.Message);
            }
        }

        private void AnswerSoap(HttpListenerContext context)
        {
            XElement operation;
            try
            {
                operation = XDocument.Parse(Body(context.Request)).Root.Element(Soap + "Body").Elements().First();
            }
            catch (Exception e) when (e is XmlException || e is NullReferenceException || e is InvalidOperationException)
            {
                SendFault(context, "The request is no SOAP envelope.");
                return;
            }
            var request = new Request { Operation = operation.Name.LocalName, Parameters = new Dictionary<string, string>() };
            foreach (var parameter in operation.Elements())
            {
                if (parameter.HasElements)
                {
                    foreach (var member in parameter.Elements())
                    {
                        request.Parameters[parameter.Name.LocalName + "." + member.Name.LocalName] = Value(member);
                    }
                }
                else
                {
                    request.Parameters[parameter.Name.LocalName] = Value(parameter);
                }
            }
            Requests.Enqueue(request);

            lock (authorisations)
            {
                try
                {
                    request.Answer = Answer(request.Operation, request.Parameters);
                }
                catch (Declined declined)
                {
                    request.Answer = new Dictionary<string, string> { ["Status"] = "failure", ["Code"] = declined.Code };
                }
                catch (Exception e) when (e is KeyNotFoundException || e is FormatException)
                {
                    SendFault(context, "A parameter of " + request.Operation + " is missing or malformed.");
                    return;
                }
            }
            if (request.Answer == null)
            {
                SendFault(context, "The service has no operation " + request.Operation + ".");
                return;
            }
            if (request.Operation == "ReversallAdviceRequestToHost")
            {
                // AbortResponseStatus has no code
                request.Answer.Remove("Code");
            }
            // the data contract's members in their order (by name, ordinal)
            var result = new XElement(Service + request.Operation + "Result",
                new XAttribute(XNamespace.Xmlns + "a", Models), new XAttribute(XNamespace.Xmlns + "i", Instance),
                request.Answer.OrderBy(member => member.Key, StringComparer.Ordinal).Select(member => new XElement(Models + member.Key, member.Value)));
            Send(context.Response, 200, "text/xml; charset=utf-8",
                new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Service + request.Operation + "Response", result))).ToString(SaveOptions.DisableFormatting));
        }

        private static string Value(XElement element)
        {
            return (string)element.Attribute(Instance + "nil") == "true" ? null : element.Value;
        }

        private static void SendFault(HttpListenerContext context, string message)
        {
            Send(context.Response, 500, "text/xml; charset=utf-8", new XElement(Soap + "Envelope", new XElement(Soap + "Body",
                new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", message)))).ToString(SaveOptions.DisableFormatting));
        }

        private Dictionary<string, string> Answer(string operation, IDictionary<string, string> p)
        {
            var terminalId = p["terminalId"];
            switch (operation)
            {
                case "ConnectionTestToHost":
                    Guid host;
                    if (!Guid.TryParse(p["hostGuid"], out host) || !merchants.ContainsKey(host))
                    {
                        return new Dictionary<string, string> { ["Status"] = "failure", ["Code"] = "908", ["Message"] = "The host " + p["hostGuid"] + " is unknown." };
                    }
                    return new Dictionary<string, string> { ["Status"] = "success", ["Code"] = "000", ["Message"] = "The host " + host + " answered terminal " + terminalId + "." };

                case "AuthRequestToHost":
                    var card = CardOf(p["userId"], p["encryptedPIN"]);
                    string merchantId;
                    if (!merchants.TryGetValue(card.Host, out merchantId))
                    {
                        throw new Declined("907");
                    }
                    var authorisation = Authorise(p["userId"], terminalId, card.Amount);
                    return Approved(authorisation.Stan, terminalId, "TerminalId", new Dictionary<string, string>
                    {
                        ["ApprovalCode"] = authorisation.ApprovalCode,
                        ["TotalAmount"] = decimal.ToInt64(card.Amount * 100).ToString(CultureInfo.InvariantCulture),
                        ["MerchantId"] = merchantId,
                        ["TimeStamp"] = DateTime.Now.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture)
                    });

                case "FinancialRequestToHost":
                    var amount = Amount(p["model.TotalAmount"]);
                    if (!string.IsNullOrEmpty(p["model.STAN"]))
                    {
                        return Approved(Known(p, terminalId, amount).Stan, terminalId, "TerminalID", new Dictionary<string, string>());
                    }
                    if (amount > CardOf(p["userId"], p["encryptedPIN"]).Amount)
                    {
                        throw new Declined("121");
                    }
                    return Approved(Authorise(p["userId"], terminalId, amount).Stan, terminalId, "TerminalID", new Dictionary<string, string>());

                case "FinancialAdviceRequestToHost":
                    Known(p, terminalId, Amount(p["model.TotalAmount"]));
                    return Approved(NextStan(terminalId), terminalId, "TerminalID", new Dictionary<string, string>());

                case "ReversallAdviceRequestToHost":
                    Known(p, terminalId, Amount(p["model.TransactionAmount"]));
                    return Approved(NextStan(terminalId), terminalId, "TerminalID", new Dictionary<string, string>());
            }
            return null;
        }

        private Card CardOf(string userId, string pinBlock)
        {
            Card card;
            if (userId == null || !cards.TryGetValue(userId, out card))
            {
                throw new Declined("114");
            }
            if (card.PinBlock != null && card.PinBlock != pinBlock)
            {
                throw new Declined("117");
            }
            return card;
        }

        private Authorisation Authorise(string userId, string terminalId, decimal amount)
        {
            var authorisation = new Authorisation
            {
                UserId = userId, Stan = NextStan(terminalId), ApprovalCode = random.Next(1000000).ToString("000000", CultureInfo.InvariantCulture), Amount = amount
            };
            authorisations[terminalId + "/" + authorisation.Stan] = authorisation;
            return authorisation;
        }

        // The authorisation the model's STAN (and approval code, if any) names for the terminal and user; the amount must not pass the authorised one
        private Authorisation Known(IDictionary<string, string> p, string terminalId, decimal amount)
        {
            Authorisation authorisation;
            string approvalCode = p["model.ApprovalCode"];
            if (!authorisations.TryGetValue(terminalId + "/" + p["model.STAN"], out authorisation) || authorisation.UserId != p["userId"]
                || (!string.IsNullOrEmpty(approvalCode) && approvalCode != authorisation.ApprovalCode))
            {
                throw new Declined("914");
            }
            if (amount > authorisation.Amount)
            {
                throw new Declined("121");
            }
            return authorisation;
        }

        private string NextStan(string terminalId)
        {
            int stan;
            stans.TryGetValue(terminalId ?? "", out stan);
            stans[terminalId ?? ""] = ++stan;
            return stan.ToString("000000", CultureInfo.InvariantCulture);
        }

        // A success answer: its STAN, the terminal (terminalMember names the member) and the day's batch, added to the operation's members
        private static Dictionary<string, string> Approved(string stan, string terminalId, string terminalMember, Dictionary<string, string> answer)
        {
            answer["Status"] = "success";
            answer["Code"] = "000";
            answer["STAN"] = stan;
            answer[terminalMember] = terminalId;
            answer["TerminalBatch"] = DateTime.Now.ToString("yyMMdd", CultureInfo.InvariantCulture);
            return answer;
        }

        // An amount of a model (major units, as the program writes a decimal); none is 0
        private static decimal Amount(string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : decimal.Parse(text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture);
        }
    }
}
