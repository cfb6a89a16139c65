// A stand-in for the SaferPay JSON API (Six Payment Services), which cannot be had here, answering only the requests this
// program sends (PaymentClass): Payment/v1/Transaction/Initialize, Authorize and Capture, Payment/v1/Alias/Insert,
// AssertInsert, Update and Delete, on 127.0.0.1 at the port given to the constructor (the mandator's APIurl names it).
// It keeps a card store, as SaferPay's secure card data does: AddCard puts a card behind an alias.
// The payer's card page is the RedirectUrl a token gets (vt2/api/redirect/<token>): GET shows its form, a POST of the form's
// CardNumber, ExpMonth, ExpYear and HolderName (as a payer sends it; EnterCard for the tests) keeps the card behind a new alias
// and gives it to the token: to the payment of an Initialize without alias, or to the registration of an Alias/Insert.
// Alias/Insert (Type CARD) gives a token and the RedirectUrl; AssertInsert of that token gives the alias and the card entered
// for it; Update sets the expiry of an alias's card, Delete removes the alias.
// Initialize takes the amount, currency, order and the alias of the card, gives a token and a redirect address;
// Authorize takes the token and authorises the payment of the alias's card (status AUTHORIZED, a new transaction id).
// Capture takes the TransactionReference's TransactionId of an authorised payment and an amount up to the authorised one
// (the whole amount when it has none) and captures it: status CAPTURED, a capture id.
// Cancel takes the TransactionReference's TransactionId of an authorised payment not captured yet and cancels it (the
// transaction id and the date); a cancelled payment cannot be captured or cancelled again.
// A request it cannot satisfy gets SaferPay's error answer: HTTP 400 VALIDATION_FAILED for a missing field, HTTP 402 with
// Behavior and ErrorName for an unknown alias, token or transaction, a payment or registration without card, a token authorised
// before, a transaction captured or cancelled before or an amount above the authorised one.
// Every request needs a Basic authorization header (any user name and password); the requests received are kept in Requests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MPPA.Stubs.SaferPay
{
    public sealed class SaferPayServer : JsonStandInServer
    {
        public sealed class Request
        {
            public string Path { get; set; }
            public string Authorization { get; set; }
            public JObject Body { get; set; }
        }

        public sealed class CardData
        {
            public string PaymentMethod { get; set; }
            public string MaskedNumber { get; set; }
            public int ExpMonth { get; set; }
            public int ExpYear { get; set; }
            public string HolderName { get; set; }
            public string CountryCode { get; set; }
        }

        private sealed class Payment
        {
            public string Value;
            public string CurrencyCode;
            public string OrderId;
            public string AliasId;
            public bool Authorized;
            public bool Captured;
            public bool Cancelled;
        }

        private sealed class Failure : Exception
        {
            public readonly int Status;
            public readonly string Behavior;
            public readonly string ErrorName;

            public Failure(int status, string behavior, string errorName, string message) : base(message)
            {
                Status = status;
                Behavior = behavior;
                ErrorName = errorName;
            }
        }

        private readonly ConcurrentDictionary<string, CardData> cards = new ConcurrentDictionary<string, CardData>();
        private readonly ConcurrentDictionary<string, Payment> payments = new ConcurrentDictionary<string, Payment>();
        private readonly ConcurrentDictionary<string, Payment> transactions = new ConcurrentDictionary<string, Payment>();
        // the card registrations of Alias/Insert by token: no amount, the alias of the card the payer entered
        private readonly ConcurrentDictionary<string, Payment> registrations = new ConcurrentDictionary<string, Payment>();
        private const string CardPage = "vt2/api/redirect/";
        private const int DefaultLifetime = 1000;
        private readonly Random random = new Random();

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public SaferPayServer(int port) : base(port)
        {
        }

        public void AddCard(string aliasId, CardData card)
        {
            cards[aliasId] = card;
        }

        protected override int Answer(string method, string path, string authorization, string text, out JObject answer)
        {
            JObject body = null;
            int status = 200;
            try
            {
                try
                {
                    body = JObject.Parse(text);
                }
                catch (JsonException)
                {
                    throw new Failure(400, "ABORT", "VALIDATION_FAILED", "The request body is no JSON object.");
                }
                Requests.Enqueue(new Request { Path = path, Authorization = authorization, Body = body });
                if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.Ordinal))
                {
                    throw new Failure(401, "ABORT", "AUTHENTICATION_FAILED", "Basic authentication is required.");
                }
                if (path == "Payment/v1/Transaction/Initialize")
                {
                    answer = Initialize(body);
                }
                else if (path == "Payment/v1/Transaction/Authorize")
                {
                    answer = Authorize(body);
                }
                else if (path == "Payment/v1/Transaction/Capture")
                {
                    answer = Capture(body);
                }
                else if (path == "Payment/v1/Alias/Insert")
                {
                    answer = AliasInsert(body);
                }
                else if (path == "Payment/v1/Alias/AssertInsert")
                {
                    answer = AliasAssertInsert(body);
                }
                else if (path == "Payment/v1/Alias/Update")
                {
                    answer = AliasUpdate(body);
                }
                else if (path == "Payment/v1/Alias/Delete")
                {
                    answer = AliasDelete(body);
                }
                else if (path == "Payment/v1/Transaction/Cancel")
                {
                    answer = Cancel(body);
                }
                else
                {
                    throw new Failure(404, "ABORT", "NOT_FOUND", "No such service: " + path);
                }
            }
            catch (Failure failure)
            {
                status = failure.Status;
                answer = new JObject
                {
                    ["ResponseHeader"] = ResponseHeader(body),
                    ["Behavior"] = failure.Behavior,
                    ["ErrorName"] = failure.ErrorName,
                    ["ErrorMessage"] = failure.Message
                };
            }
            return status;
        }

        // SaferPay's JSON names are matched without regard to case, as the program writes some in camel case
        private static JToken Field(JToken parent, params string[] names)
        {
            foreach (var name in names)
            {
                parent = (parent as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);
            }
            return parent;
        }

        private static string Required(JToken parent, params string[] names)
        {
            var value = (string)Field(parent, names);
            if (string.IsNullOrEmpty(value))
            {
                throw new Failure(400, "ABORT", "VALIDATION_FAILED", string.Join(".", names) + " is missing.");
            }
            return value;
        }

        private static JObject ResponseHeader(JObject request)
        {
            return new JObject
            {
                ["SpecVersion"] = (string)Field(request, "RequestHeader", "SpecVersion"),
                ["RequestId"] = (string)Field(request, "RequestHeader", "RequestId")
            };
        }

        private string Digits(int count)
        {
            var text = new StringBuilder();
            lock (random)
            {
                for (int i = 0; i < count; i++)
                {
                    text.Append((char)('0' + random.Next(10)));
                }
            }
            return text.ToString();
        }

        private JObject Initialize(JObject request)
        {
            Required(request, "RequestHeader", "RequestId");
            Required(request, "TerminalId");
            var payment = new Payment
            {
                Value = Required(request, "Payment", "Amount", "Value"),
                CurrencyCode = Required(request, "Payment", "Amount", "CurrencyCode"),
                OrderId = (string)Field(request, "Payment", "OrderId"),
                AliasId = (string)Field(request, "PaymentMeans", "Alias", "Id")
            };
            if (!ulong.TryParse(payment.Value, out _))
            {
                throw new Failure(400, "ABORT", "VALIDATION_FAILED", "Payment.Amount.Value must be the amount in minor units.");
            }
            if (payment.AliasId != null && !cards.ContainsKey(payment.AliasId))
            {
                throw new Failure(402, "ABORT", "ALIAS_INVALID", "The alias is unknown.");
            }

            var token = Guid.NewGuid().ToString("N");
            payments[token] = payment;
            return new JObject
            {
                ["ResponseHeader"] = ResponseHeader(request),
                ["Token"] = token,
                ["Expiration"] = DateTime.UtcNow.AddMinutes(30),
                ["RedirectRequired"] = payment.AliasId == null,
                ["Redirect"] = new JObject
                {
                    ["RedirectUrl"] = BaseAddress + CardPage + token,
                    ["PaymentMeansRequired"] = payment.AliasId == null
                }
            };
        }

        private JObject Authorize(JObject request)
        {
            Required(request, "RequestHeader", "RequestId");
            var token = Required(request, "Token");
            Payment payment;
            if (!payments.TryGetValue(token, out payment))
            {
                throw new Failure(402, "ABORT", "TOKEN_INVALID", "The token is unknown or expired.");
            }
            CardData card;
            lock (payment)
            {
                if (payment.AliasId == null || !cards.TryGetValue(payment.AliasId, out card))
                {
                    throw new Failure(402, "RETRY_LATER", "TRANSACTION_NOT_STARTED", "The payer has not entered the card data yet.");
                }
                if (payment.Authorized)
                {
                    throw new Failure(402, "ABORT", "TRANSACTION_IN_WRONG_STATE", "The transaction is authorized already.");
                }
                payment.Authorized = true;
            }
            var transactionId = Guid.NewGuid().ToString("N").ToUpperInvariant().Substring(0, 25);
            transactions[transactionId] = payment;

            return new JObject
            {
                ["ResponseHeader"] = ResponseHeader(request),
                ["Transaction"] = new JObject
                {
                    ["Type"] = "PAYMENT",
                    ["Status"] = "AUTHORIZED",
                    ["Id"] = transactionId,
                    ["Date"] = DateTime.UtcNow,
                    ["Amount"] = new JObject { ["Value"] = payment.Value, ["CurrencyCode"] = payment.CurrencyCode },
                    ["OrderId"] = payment.OrderId,
                    ["AcquirerName"] = card.PaymentMethod + " Saferpay Test",
                    ["AcquirerReference"] = Digits(10),
                    ["SixTransactionReference"] = "0:0:3:" + Guid.NewGuid().ToString("N"),
                    ["ApprovalCode"] = Digits(6)
                },
                ["PaymentMeans"] = PaymentMeans(card)
            };
        }

        private static JObject PaymentMeans(CardData card)
        {
            return new JObject
            {
                ["Brand"] = new JObject { ["PaymentMethod"] = card.PaymentMethod, ["Name"] = card.PaymentMethod },
                ["DisplayText"] = card.MaskedNumber,
                ["Card"] = new JObject
                {
                    ["MaskedNumber"] = card.MaskedNumber,
                    ["ExpYear"] = card.ExpYear,
                    ["ExpMonth"] = card.ExpMonth,
                    ["HolderName"] = card.HolderName,
                    ["CountryCode"] = card.CountryCode
                }
            };
        }

        private JObject Capture(JObject request)
        {
            var value = (string)Field(request, "Amount", "Value");
            ulong captured = 0;
            if (value != null && !ulong.TryParse(value, out captured))
            {
                throw new Failure(400, "ABORT", "VALIDATION_FAILED", "Amount.Value must be the amount in minor units.");
            }
            var transactionId = Settle(request, true, value == null ? (ulong?)null : captured);

            return new JObject
            {
                ["ResponseHeader"] = ResponseHeader(request),
                ["CaptureId"] = transactionId + "_c",
                ["Status"] = "CAPTURED",
                ["Date"] = DateTime.UtcNow
            };
        }

        private JObject Cancel(JObject request)
        {
            var transactionId = Settle(request, false, null);

            return new JObject
            {
                ["ResponseHeader"] = ResponseHeader(request),
                ["TransactionId"] = transactionId,
                ["OrderId"] = transactions[transactionId].OrderId,
                ["Date"] = DateTime.UtcNow
            };
        }

        // Captures (up to the amount, when given) or cancels the authorised payment the request's TransactionReference names, once;
        // gives its transaction id
        private string Settle(JObject request, bool capture, ulong? amount)
        {
            Required(request, "RequestHeader", "RequestId");
            var transactionId = Required(request, "TransactionReference", "TransactionId");
            Payment payment;
            if (!transactions.TryGetValue(transactionId, out payment))
            {
                throw new Failure(402, "ABORT", "TRANSACTION_NOT_FOUND", "The transaction is unknown.");
            }
            lock (payment)
            {
                if (payment.Captured)
                {
                    throw new Failure(402, "ABORT", "TRANSACTION_ALREADY_CAPTURED", "The transaction is captured already.");
                }
                if (payment.Cancelled)
                {
                    throw new Failure(402, "ABORT", "TRANSACTION_IN_WRONG_STATE", "The transaction is cancelled.");
                }
                if (amount > ulong.Parse(payment.Value))
                {
                    throw new Failure(402, "ABORT", "AMOUNT_INVALID", "The amount is above the authorized amount.");
                }
                payment.Captured = capture;
                payment.Cancelled = !capture;
            }
            return transactionId;
        }

        private JObject AliasInsert(JObject request)
        {
            Required(request, "RequestHeader", "RequestId");
            Required(request, "ReturnUrls", "Success");
            if ((string)Field(request, "Type") != "CARD")
            {
                throw new Failure(400, "ABORT", "VALIDATION_FAILED", "Type must be CARD.");
            }

            var token = Guid.NewGuid().ToString("N");
            registrations[token] = new Payment();
            return new JObject
            {
                ["ResponseHeader"] = ResponseHeader(request),
                ["Token"] = token,
                ["Expiration"] = DateTime.UtcNow.AddMinutes(30),
                ["RedirectUrl"] = BaseAddress + CardPage + token
            };
        }

        private JObject AliasAssertInsert(JObject request)
        {
            Required(request, "RequestHeader", "RequestId");
            Payment registration;
            if (!registrations.TryGetValue(Required(request, "Token"), out registration))
            {
                throw new Failure(402, "ABORT", "TOKEN_INVALID", "The token is unknown or expired.");
            }
            lock (registration)
            {
                if (registration.AliasId == null)
                {
                    throw new Failure(402, "RETRY_LATER", "TRANSACTION_NOT_STARTED", "The payer has not entered the card data yet.");
                }
                return AliasAnswer(request, registration.AliasId, DefaultLifetime);
            }
        }

        private JObject AliasUpdate(JObject request)
        {
            Required(request, "RequestHeader", "RequestId");
            var aliasId = Required(request, "UpdateAlias", "Id");
            var card = Card(aliasId);
            lock (card)
            {
                int month = (int?)Field(request, "UpdatePaymentMeans", "Card", "ExpMonth") ?? card.ExpMonth;
                int year = (int?)Field(request, "UpdatePaymentMeans", "Card", "ExpYear") ?? card.ExpYear;
                if (month < 1 || month > 12 || year < 2000)
                {
                    throw new Failure(400, "ABORT", "VALIDATION_FAILED", "The expiry must be a month 1 to 12 and a four-digit year.");
                }
                card.ExpMonth = month;
                card.ExpYear = year;
                return AliasAnswer(request, aliasId, (int?)Field(request, "UpdateAlias", "Lifetime") ?? DefaultLifetime);
            }
        }

        private JObject AliasDelete(JObject request)
        {
            Required(request, "RequestHeader", "RequestId");
            var aliasId = Required(request, "AliasId");
            CardData card;
            if (!cards.TryRemove(aliasId, out card))
            {
                throw new Failure(402, "ABORT", "ALIAS_INVALID", "The alias is unknown.");
            }
            return new JObject { ["ResponseHeader"] = ResponseHeader(request), ["AliasId"] = aliasId };
        }

        private CardData Card(string aliasId)
        {
            CardData card;
            if (!cards.TryGetValue(aliasId, out card))
            {
                throw new Failure(402, "ABORT", "ALIAS_INVALID", "The alias is unknown.");
            }
            return card;
        }

        private JObject AliasAnswer(JObject request, string aliasId, int lifetime)
        {
            return new JObject
            {
                ["ResponseHeader"] = ResponseHeader(request),
                ["Alias"] = new JObject { ["Id"] = aliasId, ["Lifetime"] = lifetime },
                ["PaymentMeans"] = PaymentMeans(Card(aliasId))
            };
        }

        /// <summary>
        /// The payer's entry on the card page of a token, of Alias/Insert or of an Initialize without alias: the card is kept behind
        /// a new alias, the token's. ArgumentException for a card number that is not 12 to 19 digits of a VISA (4), Mastercard (5)
        /// or American Express (3) card, an expiry month not 1 to 12, a token whose card is entered already; KeyNotFoundException
        /// for an unknown token.
        /// </summary>
        public void EnterCard(string token, string cardNumber, int expMonth, int expYear, string holderName)
        {
            var brand = cardNumber == null || cardNumber.Length < 12 || cardNumber.Length > 19 || !cardNumber.All(char.IsDigit) ? -1 : "345".IndexOf(cardNumber[0]);
            if (brand < 0)
            {
                throw new ArgumentException("The card number must be 12 to 19 digits of a VISA, Mastercard or American Express card.");
            }
            if (expMonth < 1 || expMonth > 12 || expYear < 2000)
            {
                throw new ArgumentException("The expiry must be a month 1 to 12 and a four-digit year.");
            }
            var card = new CardData
            {
                PaymentMethod = new[] { "AMEX", "VISA", "MASTERCARD" }[brand],
                MaskedNumber = new string('x', cardNumber.Length - 4) + cardNumber.Substring(cardNumber.Length - 4),
                ExpMonth = expMonth,
                ExpYear = expYear,
                HolderName = holderName
            };

            Payment payment;
            if (!registrations.TryGetValue(token, out payment) && !payments.TryGetValue(token, out payment))
            {
                throw new KeyNotFoundException("The token is unknown.");
            }
            lock (payment)
            {
                if (payment.AliasId != null)
                {
                    throw new ArgumentException("The card of this token is entered already.");
                }
                payment.AliasId = Guid.NewGuid().ToString("N").ToUpperInvariant();
                cards[payment.AliasId] = card;
            }
        }

        // The payer's card page at the RedirectUrl: the form (GET) and its post; every other request is a JSON API call
        protected override void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimStart('/');
            if (!path.StartsWith(CardPage, StringComparison.Ordinal))
            {
                base.Answer(context);
                return;
            }
            var token = path.Substring(CardPage.Length);
            var status = 200;
            var text = "<form method=\"post\"><p>Card number <input name=\"CardNumber\"></p><p>Expiry month <input name=\"ExpMonth\"> year <input name=\"ExpYear\"></p>"
                + "<p>Holder <input name=\"HolderName\"></p><p><input type=\"submit\" value=\"Enter the card\"></p></form>";
            if (!registrations.ContainsKey(token) && !payments.ContainsKey(token))
            {
                status = 404;
                text = "The token is unknown.";
            }
            else if (context.Request.HttpMethod == "POST")
            {
                var form = Body(context.Request).Split('&').Select(field => field.Split(new[] { '=' }, 2))
                    .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "");
                Func<string, string> value = name => form.TryGetValue(name, out var v) ? v : null;
                try
                {
                    int month, year;
                    int.TryParse(value("ExpMonth"), out month);
                    int.TryParse(value("ExpYear"), out year);
                    EnterCard(token, value("CardNumber"), month, year, value("HolderName"));
                    text = "The card is entered; go back to the app.";
                }
                catch (ArgumentException e)
                {
                    status = 400;
                    text = WebUtility.HtmlEncode(e.Message);
                }
            }
            Send(context.Response, status, "text/html; charset=utf-8", "<!DOCTYPE html><html><head><title>SaferPay stand-in: card</title></head><body>" + text + "</body></html>");
        }
    }
}
