// A stand-in for the PayLane REST API (Blik payments), which cannot be had here, answering only the requests this program
// sends (BlikPaymentClass.BlikSale and BlikRefunds): a POST of the sale to blik/sale and of a refund to refunds, on 127.0.0.1
// at the port given to the constructor (GeneralSettings.BlikSale and BlikRefunds name it).
// The sale takes sale.amount, sale.currency and sale.description, the customer's name, email and ip, and the Blik code the payer's
// bank app shows; a sale of a positive amount with a six-digit code succeeds: success true and a new id_sale.
// The refund takes id_sale, amount and reason; it succeeds for a sale this stand-in made, up to what is left of the sale's amount
// after its earlier refunds: success true and a new id_refund.
// A request it cannot satisfy gets PayLane's error answer, HTTP 200 with success false and an error (id_error, error_number,
// error_description): a missing field, an amount that is not positive, a currency that is not three letters, a code that is
// not six digits, a sale it does not know, a refund above what is left of the sale. The error numbers are the stand-in's own.
// Every request needs a Basic authorization header (any user name and password; else HTTP 401, as PayLane answers);
// the requests received and the answers given are kept in Requests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MPPA.Stubs.PayLane
{
    public sealed class PayLaneServer : JsonStandInServer
    {
        public sealed class Request
        {
            public string Path { get; set; }
            public string Authorization { get; set; }
            public JObject Body { get; set; }
            public JObject Answer { get; set; }
        }

        private sealed class Failure : Exception
        {
            public readonly int ErrorNumber;

            public Failure(int errorNumber, string message) : base(message)
            {
                ErrorNumber = errorNumber;
            }
        }

        // what is left of each sale's amount after its refunds (the requests are served one at a time)
        private readonly Dictionary<long, decimal> unrefunded = new Dictionary<long, decimal>();
        private long lastSale = 1000;
        private long lastRefund = 5000;
        private long lastError;

        public ConcurrentQueue<Request> Requests { get; } = new ConcurrentQueue<Request>();

        public PayLaneServer(int port) : base(port)
        {
        }

        protected override int Answer(string method, string path, string authorization, string text, out JObject answer)
        {
            var request = new Request { Path = path, Authorization = authorization };
            Requests.Enqueue(request);

            int status = 200;
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.Ordinal))
            {
                status = 401;
                answer = new JObject();
            }
            else if (method != "POST" || (path != "blik/sale" && path != "refunds"))
            {
                status = 404;
                answer = new JObject();
            }
            else
            {
                try
                {
                    try
                    {
                        request.Body = JObject.Parse(text);
                    }
                    catch (JsonException)
                    {
                        throw new Failure(301, "The request is no JSON object.");
                    }
                    answer = path == "refunds" ? Refund(request.Body) : Sale(request.Body);
                }
                catch (Failure failure)
                {
                    answer = new JObject
                    {
                        ["success"] = false,
                        ["error"] = new JObject
                        {
                            ["id_error"] = Interlocked.Increment(ref lastError),
                            ["error_number"] = failure.ErrorNumber,
                            ["error_description"] = failure.Message
                        }
                    };
                }
            }
            request.Answer = answer;
            return status;
        }

        private static string Required(JObject request, string path)
        {
            var value = request.SelectToken(path);
            if (value == null || value.Type == JTokenType.Null || string.IsNullOrEmpty(value.ToString()))
            {
                throw new Failure(302, path + " is missing.");
            }
            return value.ToString();
        }

        private JObject Sale(JObject request)
        {
            var amount = Required(request, "sale.amount");
            var currency = Required(request, "sale.currency");
            Required(request, "sale.description");
            Required(request, "customer.name");
            Required(request, "customer.email");
            Required(request, "customer.ip");
            var code = Required(request, "code");

            var value = Amount(amount);
            if (currency.Length != 3 || !currency.All(c => c >= 'A' && c <= 'Z'))
            {
                throw new Failure(304, "The currency must be a three-letter code.");
            }
            if (code.Length != 6 || !code.All(c => c >= '0' && c <= '9'))
            {
                throw new Failure(305, "The Blik code must be six digits.");
            }

            var sale = Interlocked.Increment(ref lastSale);
            unrefunded[sale] = value;
            return new JObject
            {
                ["success"] = true,
                ["id_sale"] = sale
            };
        }

        private static decimal Amount(string amount)
        {
            decimal value;
            if (!decimal.TryParse(amount, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out value) || value <= 0)
            {
                throw new Failure(303, "The amount must be positive.");
            }
            return value;
        }

        private JObject Refund(JObject request)
        {
            long sale;
            decimal left;
            if (!long.TryParse(Required(request, "id_sale"), out sale) || !unrefunded.TryGetValue(sale, out left))
            {
                throw new Failure(306, "The sale is unknown.");
            }
            var value = Amount(Required(request, "amount"));
            Required(request, "reason");
            if (value > left)
            {
                throw new Failure(307, "The refund is more than is left of the sale.");
            }
            unrefunded[sale] = left - value;
            return new JObject
            {
                ["success"] = true,
                ["id_refund"] = Interlocked.Increment(ref lastRefund)
            };
        }
    }
}
