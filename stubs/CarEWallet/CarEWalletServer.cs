// A stand-in for the CarEWallet (in-car payment) REST backend and its OAuth token endpoint, which cannot be had here, answering
// only the requests this program sends (ActiveMQHelper and its copies): the token, start, stop, confirmStart, confirmStop and
// transactionDetails/fueling/{id}, on 127.0.0.1 at the port given to the constructor (the CeW*URL settings name it).
// As the backend does, it puts a STARTED message on the broker's queue when a fuelling starts and a STOPPED message when it
// stops (through the Apache.NMS replacement, over STOMP, to the broker and queue given to the constructor).
// It keeps the vehicles it knows: a vehicle's fleet, the fuelling card (the user name of the driver's MPPA account), PIN,
// fuel type and mileage. AddVehicle (tests) or a POST of the vehicle to vehicles (manual run) registers one.
// token: the client credentials grant (form fields client_id, client_secret, grant_type client_credentials) of the client given
// to the constructor gives a new bearer token; other credentials get HTTP 401 invalid_client, another grant HTTP 400.
// Every other request needs a bearer token it gave, else HTTP 401.
// start (provider_id, ppoi_id, vehicle_id, pump_nr) of a known vehicle starts a fuelling transaction: a new
// business_transaction_id (the answer's value), at the site of the ppoi (the ppoi id is the site id: the program takes it for
// the station's card acceptor id). stop (business_transaction_id) stops one. The driver at the car starts and stops the same way
// (StartFuelling and StopFuelling for the tests, a POST to start or stop for a manual run).
// confirmStart (ACCEPTED, or DENIED with a reason) and confirmStop (fuel, amount and price) record the program's confirmations,
// once each; transactionDetails answers all it keeps of a transaction (its actions and status).
// What it cannot satisfy (an unknown vehicle or transaction, a missing field, a second stop or confirmation) gets the
// backend's failure answer: status FAILURE with a description, and HTTP 400, 404 or 409.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MPPA.Stubs.CarEWallet
{
    public sealed class CarEWalletServer : JsonStandInServer
    {
        private sealed class Failure : Exception
        {
            public readonly int Status;

            public Failure(int status, string message) : base(message)
            {
                Status = status;
            }
        }

        private readonly Uri brokerUri;
        private readonly string queueName;
        private readonly string clientId;
        private readonly string clientSecret;
        private readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, JObject> vehicles = new ConcurrentDictionary<string, JObject>();
        private long lastTransaction;

        // The fuelling transactions by business_transaction_id, as transactionDetails answers them
        public ConcurrentDictionary<string, JObject> Transactions { get; } = new ConcurrentDictionary<string, JObject>();

        public CarEWalletServer(int port, string brokerUri, string queueName, string clientId, string clientSecret) : base(port)
        {
            this.brokerUri = new Uri(brokerUri);
            this.queueName = queueName;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
        }

        public void AddVehicle(string vehicleId, string fleetId, string fuelingCardId, string pin, string fuelType, decimal? mileage)
        {
            vehicles[vehicleId] = new JObject { ["fleet_id"] = fleetId, ["fueling_card_id"] = fuelingCardId, ["pin"] = pin, ["fuel_type"] = fuelType, ["mileage"] = mileage };
        }

        // The driver starts fuelling at the car: the business_transaction_id
        public string StartFuelling(string providerId, string ppoiId, string vehicleId, string pumpNr)
        {
            return (string)Start(new JObject { ["provider_id"] = providerId, ["ppoi_id"] = ppoiId, ["vehicle_id"] = vehicleId, ["pump_nr"] = pumpNr }, vehicleId)["value"];
        }

        // The driver stops fuelling at the car
        public void StopFuelling(string businessTransactionId)
        {
            var transaction = Known(businessTransactionId);
            Stop(new JObject { ["business_transaction_id"] = businessTransactionId }, (string)transaction["vehicle_id"]);
        }

        protected override int Answer(string method, string path, string authorization, string body, out JObject answer)
        {
            try
            {
                if (method == "POST" && path == "token")
                {
                    return Token(body, out answer);
                }
                string client;
                if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.Ordinal) || !tokens.TryGetValue(authorization.Substring(7), out client))
                {
                    throw new Failure(401, "A valid bearer token is required.");
                }
                if (method == "GET" && path.StartsWith("transactionDetails/fueling/", StringComparison.Ordinal))
                {
                    answer = Known(path.Substring("transactionDetails/fueling/".Length));
                    return 200;
                }
                if (method != "POST")
                {
                    throw new Failure(404, "No such service: " + method + " " + path);
                }
                JObject request;
                try
                {
                    request = JObject.Parse(body);
                }
                catch (JsonException)
                {
                    throw new Failure(400, "The request is no JSON object.");
                }
                try
                {
                    answer = Answer(path, request, client);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException)
                {
                    // a field of another JSON type than the backend takes
                    throw new Failure(400, e.Message);
                }
                return 200;
            }
            catch (Failure failure)
            {
                answer = new JObject { ["correlation_id"] = Guid.NewGuid().ToString(), ["status"] = "FAILURE", ["description"] = failure.Message, ["execution_time"] = Now() };
                return failure.Status;
            }
        }

        private JObject Answer(string path, JObject request, string client)
        {
            switch (path)
            {
                case "vehicles":
                    AddVehicle(Required(request, "vehicle_id"), Required(request, "fleet_id"), Required(request, "fueling_card_id"), (string)request["pin"], Required(request, "fuel_type"), (decimal?)request["mileage"]);
                    return Success(request["vehicle_id"], "vehicle_id", "Vehicle registered");
                case "start":
                    return Start(request, client);
                case "stop":
                    return Stop(request, client);
                case "confirmStart":
                    return Confirm(request, client, "confirm_start", ConfirmStart);
                case "confirmStop":
                    return Confirm(request, client, "confirm_stop", ConfirmStop);
                default:
                    throw new Failure(404, "No such service: " + path);
            }
        }

        private int Token(string body, out JObject answer)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split('&').Select(field => field.Split(new[] { '=' }, 2)))
            {
                form[Uri.UnescapeDataString(pair[0].Replace('+', ' '))] = pair.Length < 2 ? "" : Uri.UnescapeDataString(pair[1].Replace('+', ' '));
            }
            string value;
            if (!form.TryGetValue("grant_type", out value) || value != "client_credentials")
            {
                answer = new JObject { ["error"] = "unsupported_grant_type", ["error_description"] = "Only the client credentials grant is supported." };
                return 400;
            }
            if (!form.TryGetValue("client_id", out value) || value != clientId || !form.TryGetValue("client_secret", out value) || value != clientSecret)
            {
                answer = new JObject { ["error"] = "invalid_client", ["error_description"] = "The client id or secret is wrong." };
                return 401;
            }
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = clientId;
            answer = new JObject { ["token_type"] = "Bearer", ["expires_in"] = 3599, ["ext_expires_in"] = 3599, ["access_token"] = token };
            return 200;
        }

        private static string Required(JObject request, string name)
        {
            var value = (string)request[name];
            if (string.IsNullOrEmpty(value))
            {
                throw new Failure(400, name + " is missing.");
            }
            return value;
        }

        private static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }

        private static JObject Success(JToken value, string valueType, string description)
        {
            return new JObject { ["correlation_id"] = Guid.NewGuid().ToString(), ["status"] = "SUCCESS", ["value"] = value, ["value_type"] = valueType, ["description"] = description, ["execution_time"] = Now() };
        }

        private static JObject Executed(string executedBy, JObject payload)
        {
            var action = new JObject { ["executed_by"] = executedBy, ["execution_time"] = Now() };
            if (payload != null)
            {
                action["payload"] = payload;
            }
            return action;
        }

        private JObject Known(string businessTransactionId)
        {
            JObject transaction;
            if (businessTransactionId == null || !Transactions.TryGetValue(businessTransactionId, out transaction))
            {
                throw new Failure(404, "Unknown transaction " + businessTransactionId + ".");
            }
            return transaction;
        }

        private JObject Start(JObject request, string executedBy)
        {
            var providerId = Required(request, "provider_id");
            var ppoiId = Required(request, "ppoi_id");
            var vehicleId = Required(request, "vehicle_id");
            var pumpNr = Required(request, "pump_nr");
            JObject vehicle;
            if (!vehicles.TryGetValue(vehicleId, out vehicle))
            {
                throw new Failure(404, "Unknown vehicle " + vehicleId + ".");
            }
            var id = "CEW-" + Interlocked.Increment(ref lastTransaction);
            var mileage = (decimal?)vehicle["mileage"];
            var transaction = new JObject
            {
                ["business_transaction_id"] = id,
                ["provider_id"] = providerId,
                ["fleet_id"] = vehicle["fleet_id"],
                ["site_id"] = ppoiId,
                ["site"] = new JObject { ["ppoi_id"] = ppoiId, ["site_id"] = ppoiId },
                ["vehicle_id"] = vehicleId,
                ["threshold"] = 0,
                ["status"] = "STARTED",
                ["service_type"] = "fueling",
                ["actions"] = new JObject
                {
                    ["start"] = Executed(executedBy, new JObject
                    {
                        ["pump_nr"] = pumpNr,
                        ["fuel_type"] = vehicle["fuel_type"],
                        ["vehicle_state"] = mileage == null ? null : new JObject { ["mileage"] = new JObject { ["unit"] = "km", ["value"] = mileage, ["event_time"] = Now() } }
                    })
                }
            };
            Transactions[id] = transaction;
            try
            {
                Publish(transaction, vehicle, "STARTED");
            }
            catch (Failure)
            {
                Transactions.TryRemove(id, out transaction);
                throw;
            }
            return Success(id, "business_transaction_id", "Fuelling started");
        }

        private JObject Stop(JObject request, string executedBy)
        {
            var transaction = Known(Required(request, "business_transaction_id"));
            lock (transaction)
            {
                if (transaction["actions"]["stop"] != null)
                {
                    throw new Failure(409, "The transaction is stopped already.");
                }
                Publish(transaction, vehicles[(string)transaction["vehicle_id"]], "STOPPED");
                transaction["actions"]["stop"] = Executed(executedBy, null);
                transaction["status"] = "STOPPED";
            }
            return Success(transaction["business_transaction_id"], "business_transaction_id", "Fuelling stopped");
        }

        private static void ConfirmStart(JObject request, JObject transaction, JObject payload)
        {
            var status = Required(request, "status");
            if (status != "ACCEPTED" && status != "DENIED")
            {
                throw new Failure(400, "The status must be ACCEPTED or DENIED.");
            }
            payload["status"] = status;
            if (status == "DENIED")
            {
                payload["additional_data"] = new JObject { ["error_code"] = request.SelectToken("reason.code"), ["error_short_description"] = request.SelectToken("reason.description") };
            }
            transaction["status"] = status;
        }

        private static void ConfirmStop(JObject request, JObject transaction, JObject payload)
        {
            if (request["price"] == null || request["fuel_amount"] == null)
            {
                throw new Failure(400, "The price and the fuel amount are missing.");
            }
            payload["fuel_type_refuelled"] = request["fuel_type_refuelled"];
            payload["fuel_amount"] = request["fuel_amount"];
            payload["price"] = request["price"];
            transaction["status"] = "COMPLETED";
        }

        // Records the confirmation of the given action once for a known transaction
        private JObject Confirm(JObject request, string executedBy, string action, Action<JObject, JObject, JObject> record)
        {
            var transaction = Known(Required(request, "business_transaction_id"));
            lock (transaction)
            {
                if (transaction["actions"][action] != null)
                {
                    throw new Failure(409, "The transaction has its " + action + " already.");
                }
                var payload = new JObject();
                record(request, transaction, payload);
                transaction["actions"][action] = Executed(executedBy, payload);
            }
            return Success(transaction["business_transaction_id"], "business_transaction_id", action + " recorded");
        }

        // The message the backend puts on the queue for the program: the transaction's site, vehicle and pump, and the vehicle's fuelling card
        private void Publish(JObject transaction, JObject vehicle, string status)
        {
            var message = new JObject
            {
                ["business_transaction_id"] = transaction["business_transaction_id"],
                ["provider_id"] = transaction["provider_id"],
                ["fleet_id"] = transaction["fleet_id"],
                ["site_id"] = transaction["site_id"],
                ["vehicle_id"] = transaction["vehicle_id"],
                ["status"] = status,
                ["fuel_type"] = transaction.SelectToken("actions.start.payload.fuel_type"),
                ["transaction_type"] = "fueling",
                ["pump_nr"] = transaction.SelectToken("actions.start.payload.pump_nr"),
                ["additional_data"] = new JObject { ["fueling_card_id"] = vehicle["fueling_card_id"], ["pin"] = vehicle["pin"] }
            };
            try
            {
                using (IConnection connection = new ConnectionFactory(brokerUri).CreateConnection())
                using (ISession session = connection.CreateSession())
                using (IMessageProducer producer = session.CreateProducer(SessionUtil.GetDestination(session, queueName)))
                {
                    producer.Send(session.CreateTextMessage(message.ToString(Formatting.None)));
                }
            }
            catch (Exception e)
            {
                throw new Failure(503, "The queue cannot be reached: " + e.Message);
            }
        }
    }
}
