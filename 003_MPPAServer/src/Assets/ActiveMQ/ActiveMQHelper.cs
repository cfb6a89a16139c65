/*
 * Bridges a remote fueling-wallet service with the local pump and card logic. AMQStart listens on
 * an ActiveMQ queue for JSON status messages. For each STARTED or STOPPED message it drives
 * MPPAServices (reserve pump, authorize card, abort transaction) and the database through
 * UnitOfWork. Every outbound REST call first fetches a client-credentials token through GetToken,
 * then sends JSON built from anonymous objects with RestSharp. Local outcomes go back to the
 * remote side through the ConfirmStart and ConfirmStop helpers, and to waiting app-side requests
 * through the SetResult calls of StartTransactionCeWRequest, CeWCardAuthorizationRequests and
 * CeWAbortTransactionMobileRequests. The static flags carEWalletSimulator and carEWalletError are
 * shared by all instances and written both by the REST helpers and by the queue loop.
 */
using com.selvenex.services.mppa.businessLayer;
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.ActiveMQModels.StartTransaction;
using com.selvenex.services.mppa.businessLayer.Models.ActiveMQModels.StopTransaction;
using com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels;
using com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels.GetTransactionDetails;
using com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels.StartTransaction;
using com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels.StopTransaction;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.datamodel.UnitOfWork;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using ResponseStatus = com.selvenex.services.mppa.core.WCFServices.ResponseStatus;
using System;
using System.Diagnostics;
using System.Linq;
using Apache.NMS;
using Apache.NMS.Util;
using Apache.NMS.ActiveMQ;
using System.Threading.Tasks;
using System.Threading;

namespace com.selvenex.services.mppa.core.Assets.ActiveMQ
{
    /// <summary>
    /// Instances carry no fields of their own. Apart from the three statics, every member works
    /// only from its arguments and GeneralSettings, so a fresh instance per call behaves the same
    /// as a shared one.
    /// </summary>
    public class ActiveMQHelper
    {
        /// <summary>
        /// Static and shared by every instance and thread; it starts as true.
        /// CarEWalletStartTransaction clears it before checking the reply and sets it again on a
        /// FAILURE status. AMQStart sets it to true on its error paths, in the app-waiting start
        /// branch and when the loop ends.
        /// </summary>
        public static bool carEWalletSimulator = true;
        /// <summary>
        /// Becomes true only when AMQStart's receive loop ends through its outer catch. Nothing in
        /// this class sets it back to false.
        /// </summary>
        public static bool carEWalletError = false;
        /// <summary>
        /// Recreated unsignaled by every AMQStart call. Nothing in this class calls Set on it, so
        /// each WaitOne in the loop runs until its timeout and acts as the pause between polls.
        /// </summary>
        private static AutoResetEvent _AREvt;

        /// <summary>
        /// Requests an access token with the client-credentials grant, sending client id, secret
        /// and scope from GeneralSettings as form fields to CeWTokenURL. It is called afresh by
        /// every request helper below, so each remote call costs two round trips. A null result
        /// leaves the callers' Authorization header as just "Bearer ".
        /// </summary>
        public string GetToken()
        {
            var client = new RestClient(GeneralSettings.CeWTokenURL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            // This header value is sent verbatim on every token request, whereas all other values
            // of the request come from GeneralSettings.
            request.AddHeader("Cookie", "stsservicecookie=estsfd; fpc=ArqOFEsZjBFOvUBGdTHdbFGv6g4XAQAAAG906tYOAAAAy2stmAEAAADGdOrWDgAAAPyOTuYBAAAAXXXq1g4AAAA; x-ms-gateway-slice=prod");
            request.AddParameter("client_id", GeneralSettings.CeWClientID);
            request.AddParameter("client_secret", GeneralSettings.CeWClientSecret);
            request.AddParameter("scope", GeneralSettings.CeWScope);
            request.AddParameter("grant_type", "client_credentials");
            IRestResponse response = client.Execute(request);
            // A non-200 status or an empty body gives null instead of an exception, so callers
            // only see the problem in the later call's response.
            if (response.StatusCode != System.Net.HttpStatusCode.OK || string.IsNullOrEmpty(response.Content))
                return null;
            var token = JsonConvert.DeserializeObject<CarEWalletToken>(response.Content);
            // The ?. also covers a body that deserializes to null, for example the JSON literal
            // null.
            return token?.access_token;
        }
        /// <summary>
        /// Starts a remote transaction for a vehicle at a pump and returns the deserialized reply.
        /// It also records in the static carEWalletSimulator whether the remote side reported
        /// FAILURE.
        /// </summary>
        public CarEWalletStartStopTransactionResponse CarEWalletStartTransaction(CarEWalletStartTransactionModel model)
        {
            // A new token is fetched for this call; nothing is cached between calls.
            string token = GetToken();
            var client = new RestClient(GeneralSettings.CeWStartURL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Content-Type", "application/json");
            // Every field goes through string interpolation, so numbers are sent as JSON strings
            // and a null field becomes an empty string. For example, a pump number of 3 is sent as
            // "3".
            string body = JsonConvert.SerializeObject(new
            {
                provider_id = $"{model.provider_id}",
                ppoi_id = $"{model.ppoi_id}",
                vehicle_id = $"{model.vehicle_id}",
                pump_nr = $"{model.pump_nr}"
            }, Formatting.Indented);
            // With ParameterType.RequestBody, RestSharp uses the first argument as the content
            // type. The serialized text is therefore sent as the raw JSON body, not as a form
            // field.
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            Log.Socket.Info($"CarEWallet start transaction result : {response.Content}");

            // The reply is deserialized whatever its HTTP status. The flag is cleared first and
            // set back to true only when status is exactly "FAILURE", so any other status value
            // leaves it false.
            var returnContent = JsonConvert.DeserializeObject<CarEWalletStartStopTransactionResponse>(response.Content);
            carEWalletSimulator = false;
            if (returnContent.status == "FAILURE")
            {
                Log.Socket.Info("The CarEWalletStart returned FAILURE");
                carEWalletSimulator = true;
            }
            return returnContent;
        }
        /// <summary>
        /// Same token-then-post pattern as the start call, but the body carries only the business
        /// transaction id. Unlike the start call, it neither logs the reply nor changes
        /// carEWalletSimulator.
        /// </summary>
        public CarEWalletStartStopTransactionResponse CarEWalletStopTransaction(CarEWalletStopTransactionModel model)
        {
            string token = GetToken();
            var client = new RestClient(GeneralSettings.CeWStopURL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Content-Type", "application/json");
            string body = JsonConvert.SerializeObject(new
            {
                business_transaction_id = $"{model.business_transaction_id}"
            }, Formatting.Indented);
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            // No status check is made here: the caller receives whatever fields the reply body
            // carried, deserialized without regard to the HTTP code.
            var returnResponse = JsonConvert.DeserializeObject<CarEWalletStartStopTransactionResponse>(response.Content);
            return returnResponse;
        }

        /// <summary>
        /// Reports the outcome of a start to the given URL. AMQStart passes "ACCEPTED" after a
        /// successful card authorization. The raw response is returned so the caller can compare
        /// StatusCode itself.
        /// </summary>
        public IRestResponse ConfirmStartPostMethod(string URL, string businessTransactionID, string status)
        {

            var client = new RestClient(URL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            string token = GetToken();
            request.AddHeader("Authorization", $"Bearer {token}");
            request.AddHeader("Content-Type", "application/json");
            // Null arguments become empty strings, so both keys are always present in the body.
            string body = JsonConvert.SerializeObject(new
            {
                business_transaction_id = businessTransactionID ?? string.Empty,
                status = status ?? string.Empty
            }, Formatting.Indented);
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            return response;
        }
        /// <summary>
        /// Like ConfirmStartPostMethod, but adds a nested reason object with code and description.
        /// AMQStart uses it with "DENIED" and either the service's result code plus its enum name,
        /// or "500" and "InternalServerError" when the start handling threw.
        /// </summary>
        public IRestResponse ConfirmStartDeniedPostMethod(string URL, string businessTransactionID, string status, string code, string description)
        {

            var client = new RestClient(URL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            string token = GetToken();
            request.AddHeader("Authorization", $"Bearer {token}");
            request.AddHeader("Content-Type", "application/json");
            // Nulls again become empty strings, including inside reason, so the body shape never
            // changes with the input.
            string body = JsonConvert.SerializeObject(new
            {
                business_transaction_id = businessTransactionID ?? string.Empty,
                status = status ?? string.Empty,
                reason = new
                {
                    code = code ?? string.Empty,
                    description = description ?? string.Empty
                }
            }, Formatting.Indented);
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            return response;

        }
        /// <summary>
        /// Posts the final fueling figures: the quantity under fuel_amount, and under price the
        /// unit price, subtotal, a discount list, total and currency. Null strings become empty
        /// strings, while null decimals serialize as JSON null.
        /// </summary>
        public IRestResponse ConfirmStopPostMethod(string URL, string businessTransactionID, string fuel_type_refuelled, string fuelAmountUnit, decimal? fuelAmountValue, decimal? productUnitPrice, decimal? fuelingAmountSubtotal, string discountName, string discountType, decimal? discountValue, decimal? fuelingAmountTotal, string currency)
        {

            var client = new RestClient(URL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            string token = GetToken();
            request.AddHeader("Authorization", $"Bearer {token}");
            request.AddHeader("Content-Type", "application/json");
            // No arithmetic is done here. A caller passing subtotal 60.00, discount value 2.00 and
            // total 58.00 gets exactly those numbers in the body, and nothing checks that total
            // equals subtotal minus the discount.
            string body = JsonConvert.SerializeObject(new
            {
                business_transaction_id = businessTransactionID ?? string.Empty,
                fuel_type_refuelled = fuel_type_refuelled ?? string.Empty,
                fuel_amount = new
                {
                    unit = fuelAmountUnit ?? string.Empty,
                    value = fuelAmountValue
                },
                price = new
                {
                    unit_price = productUnitPrice,
                    subtotal = fuelingAmountSubtotal,
                    price_factors = new[]
                    {
                        new
                        {
                            name = discountName ?? string.Empty,
                            type = discountType ?? string.Empty,
                            value = discountValue
                        }
                    },
                    total = fuelingAmountTotal,
                    unit = currency ?? string.Empty
                }
            }, Formatting.Indented);
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            return response;
        }

        /// <summary>
        /// Same body as ConfirmStopPostMethod without subtotal and price_factors. AMQStart's
        /// STOPPED handler calls it with empty strings and zero amounts to close a remote
        /// transaction that has no matching local active transaction.
        /// </summary>
        public IRestResponse ConfirmStopNoDiscountPostMethod(string URL, string businessTransactionID, string fuel_type_refuelled, string fuelAmountUnit, decimal? fuelAmountValue, decimal? productUnitPrice, decimal? fuelingAmountTotal, string currency)
        {

            var client = new RestClient(URL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            string token = GetToken();
            request.AddHeader("Authorization", $"Bearer {token}");
            request.AddHeader("Content-Type", "application/json");
            string body = JsonConvert.SerializeObject(new
            {
                business_transaction_id = businessTransactionID ?? string.Empty,
                fuel_type_refuelled = fuel_type_refuelled ?? string.Empty,
                fuel_amount = new
                {
                    unit = fuelAmountUnit ?? string.Empty,
                    value = fuelAmountValue
                },
                price = new
                {
                    unit_price = productUnitPrice,
                    total = fuelingAmountTotal,
                    unit = currency ?? string.Empty
                }
            }, Formatting.Indented);
            // Sent as the raw JSON request body, the same way as in the other helpers.
            request.AddParameter("application/json", body
            , ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            return response;
        }
        /// <summary>
        /// Reads the remote record of one transaction by appending service_type and the id as path
        /// segments. For example, base URL, "fueling" and "abc" give base/fueling/abc. The segments
        /// are not encoded, and a base URL ending in a slash would produce a double slash. AMQStart
        /// deserializes the reply into CarEWalletTransactionDetails and tests actions.stop or
        /// actions.confirm_stop.
        /// </summary>
        public IRestResponse GetTransactionDetails(string URL, string service_type, string business_transaction_id)
        {
            string token = GetToken();
            var completeUrl = URL + "/" + service_type + "/" + business_transaction_id;
            var client = new RestClient(completeUrl);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", $"Bearer {token}");
            // The GET carries an empty text/plain body; everything that identifies the transaction
            // is in the path.
            request.AddParameter("text/plain", "", ParameterType.RequestBody);

            IRestResponse response = client.Execute(request);

            return response;

        }
        /// <summary>
        /// Normalizes a number string toward a dot decimal separator. Spaces are removed, and
        /// whichever of dot or comma comes first is taken as the thousands separator and dropped.
        /// For five named cultures, remaining commas become dots. A string with neither separator
        /// gets ".00" appended. The input is not checked to be numeric, and a null argument throws
        /// at the first Replace.
        /// </summary>
        public string ConvertionToDotDecimal(string number)
        {
            number = number.Replace(" ", string.Empty);
            // A dot before a comma marks dots as thousands separators: "1.234,56" has its dot at
            // index 1 and comma at index 5, so it becomes "1234,56". IndexOf gives -1 for a
            // missing character, so "12,5" (-1 < 2) also enters here and has no dots to remove.
            // "12.5" does not enter, because its comma index -1 is not greater.
            if (number.IndexOf(".") < number.IndexOf(","))
            {
                number = number.Replace(".", string.Empty);
            }
            else if (number.Contains(',') && number.Contains('.') && number.IndexOf(',') < number.IndexOf('.'))
            {
                number = number.Replace(",", string.Empty);
            }

            // CultureInfo.ToString returns the culture name, so only these exact names match.
            // Under any other culture, such as the invariant one, a remaining comma stays:
            // "1234,56" would be returned unchanged.
            if (System.Globalization.CultureInfo.CurrentCulture.ToString().Equals("en-US") ||
            System.Globalization.CultureInfo.CurrentCulture.ToString().Equals("en-GB"))
            {
                number = number.Replace(',', '.');
            }
            else if (System.Globalization.CultureInfo.CurrentCulture.ToString().Equals("de-DE") ||
            System.Globalization.CultureInfo.CurrentCulture.ToString().Equals("fr-FR") ||
            System.Globalization.CultureInfo.CurrentCulture.ToString().Equals("de-AT"))
            {
                number = number.Replace(',', '.');
            }

            // Whole numbers gain two decimals: "12" passes both earlier tests untouched, because
            // both indexes are -1, and comes out as "12.00". "0.0", as used in AMQStart, already
            // contains a dot and is returned as is.
            if (!number.Contains(".") && !number.Contains(","))
            {
                number = number + ".00";
            }

            return number;
        }
        /// <summary>
        /// Runs the queue consumer on the calling thread and blocks it until an exception escapes
        /// the loop. Each pass polls without waiting, handles at most one text message, then
        /// pauses. Text messages are dispatched by status: STARTED reserves, authorizes and
        /// confirms or denies remotely; STOPPED aborts or closes the transaction. Any other status
        /// is ignored.
        /// </summary>
        public void AMQStart()
        {
            try
            {
                // A fresh event is made per call, so a restarted consumer does not inherit a
                // signal from an earlier run.
                _AREvt = new AutoResetEvent(false);
                // Transport options are appended to the broker address: load a client certificate
                // from CeWKeyStore with its password, and reject invalid broker certificates. The
                // values are concatenated without URL encoding, so the path and password must not
                // contain characters such as & or # that change how the query is read.
                string initial = $"{GeneralSettings.CeWConnectionQueue}?transport.acceptInvalidBrokerCert=false&transport.clientcertfilename={GeneralSettings.CeWKeyStore}&transport.ClientCertPassword={GeneralSettings.CeWCertificatePassword}";
                Uri myuri = new Uri(initial);
                IConnectionFactory factory = new ConnectionFactory(myuri);
                // The using blocks close consumer, session and connection when the loop is left,
                // including when an exception is on its way to the outer catch.
                using (IConnection connection = factory.CreateConnection())
                using (ISession session = connection.CreateSession())
                {
                    IDestination destination = SessionUtil.GetDestination(session, GeneralSettings.CeWQueueName);
                    using (IMessageConsumer consumer = session.CreateConsumer(destination))
                    {
                        connection.Start();
                        // Nothing in this method stops the connection, so the loop runs until an
                        // exception leaves it.
                        while (connection.IsStarted)
                        {
                            // Receive with TimeSpan.Zero returns immediately, with null when the
                            // queue is empty. The pattern match skips both null and non-text
                            // messages.
                            if (consumer.Receive(TimeSpan.Zero) is ITextMessage textMessage)
                            {
                                // Nested objects arrive as quoted JSON strings. Dropping the
                                // quotes around braces and unescaping the inner quotes turns
                                // "additional_data":"{\"pin\":\"1\"}" into
                                // "additional_data":{"pin":"1"}, so it parses as a real object.
                                // The replacements apply to the whole text, including ordinary
                                // string values that contain those character pairs.
                                string messageText = textMessage.Text.Replace("\"{", "{").Replace("}\"", "}").Replace("\\\"", "\"");

                                // Text that is not a JSON object makes JObject.Parse throw. This
                                // line is outside the inner try, so the exception ends the whole
                                // receive loop through the outer catch.
                                JObject items = JObject.Parse(messageText);

                                // Only status is needed to choose a branch, so every message is
                                // first read as a start payload. The STOPPED branch re-reads the
                                // same JObject as a stop payload.
                                StartTransactionPayloadItem items1 = JsonConvert.DeserializeObject<StartTransactionPayloadItem>(items.ToString());
                                // The comparison is exact and case-sensitive. Messages with any
                                // other status fall through to the pause at the end of the pass.
                                if (items1.status == "STARTED")
                                {
                                    StartTransactionPayloadItem JsonFile = new StartTransactionPayloadItem();
                                    JsonFile.business_transaction_id = items1.business_transaction_id;
                                    JsonFile.fleet_id = items1.fleet_id;
                                    JsonFile.provider_id = items1.provider_id;
                                    JsonFile.site_id = items1.site_id;
                                    JsonFile.vehicle_id = items1.vehicle_id;
                                    JsonFile.status = items1.status;
                                    JsonFile.fuel_type = items1.fuel_type;
                                    JsonFile.pump_nr = items1.pump_nr;

                                    // additional_data must be present. Its card id and pin are
                                    // read here, outside the inner try, so a missing object ends
                                    // the receive loop rather than producing a DENIED reply.
                                    StartTransactionCustomerSpecificData additionalData = new StartTransactionCustomerSpecificData();
                                    additionalData.fueling_card_id = items1.additional_data.fueling_card_id;
                                    additionalData.pin = items1.additional_data.pin;

                                    JsonFile.additional_data = additionalData;

                                    Log.Socket.Info("CarEWallet message received");
                                    Log.Socket.Info($"Status:{JsonFile.status}");
                                    Log.Socket.Info($"TransactionId:{JsonFile.business_transaction_id}");
                                    Log.Socket.Info($"VehicleId:{JsonFile.vehicle_id}");
                                    Log.Socket.Info($"Username:{JsonFile.additional_data.fueling_card_id}");
                                    Log.Socket.Info($"StationId:{JsonFile.site_id}");
                                    Log.Socket.Info($"Pump:{JsonFile.pump_nr}");
                                    string productResult = ConvertionToDotDecimal("0.0");
                                    decimal productValue = decimal.Parse(productResult);

                                    #region StartTransactionBody
                                    // Everything from the user lookup to the remote confirmation
                                    // runs inside this try. A missing user, a non-numeric pump
                                    // number, an absent transaction record or a non-numeric result
                                    // code all end in the catch below, which answers DENIED with
                                    // code 500.
                                    try
                                    {
                                        MPPAServices mppaServices = new MPPAServices();

                                        Task<ResponseStatus> responseStatus = null;

                                        MPPAEntities context = new MPPAEntities();

                                        UnitOfWork unitOfWork = new UnitOfWork(context);

                                        // The fueling card id is matched exactly against
                                        // AspNetUser.UserName. If nothing matches, user is null
                                        // and the first use of user.Id throws into the catch
                                        // below.
                                        AspNetUser user = unitOfWork.UserRepository.GetAll().Where(x => x.UserName.Equals(additionalData.fueling_card_id)).FirstOrDefault();

                                        TerminalClass terminalClass = new TerminalClass(context);

                                        // The pump number and the site id, used as card acceptor
                                        // id, are mapped to the workstation id that the local
                                        // services expect alongside them.
                                        int pump = int.Parse(JsonFile.pump_nr);
                                        string cardAcceptorId = JsonFile.site_id;
                                        string workStationID = terminalClass.GetTerminalFromStationPump(cardAcceptorId, pump);

                                        // The remote record is checked before anything is
                                        // reserved. A start proceeds only when the reply is 200
                                        // and no stop action is recorded, so a stop that arrived
                                        // ahead of this message prevents the reservation.
                                        IRestResponse transactionDetailsResponse = GetTransactionDetails(GeneralSettings.CeWGetTransactionDetails, "fueling", JsonFile.business_transaction_id);
                                        // HttpStatusCode.OK converts to the string "OK", which is
                                        // what the comparisons in this method test. Every other
                                        // code, including other 2xx values, counts as not OK.
                                        string transactionDetailsResponseStatus = transactionDetailsResponse.StatusCode.ToString();
                                        CarEWalletTransactionDetails transactionDetails = JsonConvert.DeserializeObject<CarEWalletTransactionDetails>(transactionDetailsResponse.Content);
                                        if (transactionDetailsResponseStatus == "OK" && transactionDetails.actions.stop == null)
                                        {
                                            Log.Socket.Info("A CarEWallet START Transaction CAN START ");
                                            // Awaited synchronously with Wait, so the receive loop
                                            // is held until the reservation completes. The remote
                                            // transaction id, vehicle id and fuel type are passed
                                            // along with user, station, workstation and pump.
                                            Task<ResponseStatus> reservePumpResponse = mppaServices.ReservePump(user.Id, cardAcceptorId, workStationID, pump, "0",
                                                JsonFile.business_transaction_id, JsonFile.vehicle_id, JsonFile.fuel_type);
                                            reservePumpResponse.Wait();
                                            // Only Code and Status are copied into the object
                                            // handed to the waiting start request. The match key
                                            // for that request uses ppoi_id from the remote
                                            // details, not a field of the message.
                                            ResponseStatus pushReservation = new ResponseStatus();
                                            pushReservation.Code = reservePumpResponse.Result.Code;
                                            pushReservation.Status = reservePumpResponse.Result.Status;

                                            // a start that no StartCarEWalletTransaction of the app waits for was made at the car
                                            bool startedAtTheCar = !StartTransactionCeWRequest.SetResult(JsonFile.provider_id, transactionDetails.site.ppoi_id, JsonFile.vehicle_id, JsonFile.pump_nr, pushReservation);



                                            // Three cases follow: reservation succeeded and no app
                                            // request was waiting; reservation succeeded and one
                                            // was waiting; or reservation failed. Each ends with
                                            // an ACCEPTED or DENIED confirmation, or with just a
                                            // log line when the flow stops early.
                                            if (reservePumpResponse.Result.Status == ResponseStatusEnum.success &&
                                                startedAtTheCar)
                                            {
                                                Log.Socket.Debug($"CarEWallet: reserveRequest was {reservePumpResponse.Result.Status.ToString()}" + "CASE 1");
                                                Log.Socket.Debug($"CarEWallet : reserveRequest was {reservePumpResponse.Result.Status}carEWalletSimulator = {startedAtTheCar}");

                                                Station station = context.Stations.Where(s => s.CardAcceptorID == cardAcceptorId).FirstOrDefault();
                                                CardClass cardclass = new CardClass(context);
                                                Card cardForUser = cardclass.GetCardForUser(user.Id);
                                                Product product = new Product();

                                                Log.Socket.Debug("CarEwallet : before mobileAuth");
                                                #region mobileflow

                                                Log.Socket.Debug("CarEwallet : CASE 5");
                                                // The remote record is read again because time has
                                                // passed during the reservation. If a stop has been
                                                // recorded meanwhile, authorization is skipped and
                                                // no confirmation is sent.
                                                IRestResponse transactionDetailsResponse1 = GetTransactionDetails(GeneralSettings.CeWGetTransactionDetails, "fueling", JsonFile.business_transaction_id);
                                                string transactionDetailsResponseStatus1 = transactionDetailsResponse1.StatusCode.ToString();
                                                CarEWalletTransactionDetails transactionDetails1 = JsonConvert.DeserializeObject<CarEWalletTransactionDetails>(transactionDetailsResponse1.Content);
                                                if (transactionDetailsResponseStatus1 == "OK" && transactionDetails1.actions.stop == null)
                                                {
                                                    Log.Socket.Debug("CarEWallet : CASE 20");
                                                    // Mileage comes from the start action's vehicle
                                                    // state when present. Decimal.ToInt32 truncates
                                                    // toward zero, so 12345.9 becomes 12345. A value
                                                    // outside the int range keeps the default -1, the
                                                    // same value sent when no mileage is reported.
                                                    if (transactionDetails1.actions.start.payload.vehicle_state != null && transactionDetails1.actions.start.payload.vehicle_state.mileage != null)
                                                    {
                                                        int mileage = -1;
                                                        try
                                                        {
                                                            mileage = Decimal.ToInt32((decimal)transactionDetails1.actions.start.payload.vehicle_state.mileage.value);
                                                        }
                                                        catch (System.OverflowException ex) { Log.Socket.Debug("CarEWallet Unable to Parse the Mileage to Int32 " + ex); }
                                                        // Awaited synchronously; the PIN is the one carried
                                                        // in the message.
                                                        responseStatus = mppaServices.AuthorizCard(user.Id, additionalData.pin, mileage, null);
                                                        responseStatus.Wait();
                                                    }
                                                    else
                                                    {
                                                        responseStatus = mppaServices.AuthorizCard(user.Id, additionalData.pin, -1, null);

                                                        responseStatus.Wait();
                                                    }

                                                    // On success, the local transaction is tagged as
                                                    // CarEWallet and saved before the remote side is
                                                    // told ACCEPTED, so the tag stays in place even when
                                                    // the confirm call fails.
                                                    if (responseStatus != null && responseStatus.Result.Status == ResponseStatusEnum.success)
                                                    {
                                                        Log.Socket.Debug("CarEwallet : CASE 6");
                                                        Log.Socket.Debug($"CarEWallet : MobileAuth was {responseStatus.Result.Status} isSimulator = {carEWalletSimulator}");


                                                        // The active transaction is found by user id, then
                                                        // its Transaction row by Guid. If either lookup
                                                        // finds nothing, the null dereference goes to the
                                                        // catch, which sends DENIED with code 500 although
                                                        // authorization succeeded.
                                                        ActiveTransactionClass atc = new ActiveTransactionClass();
                                                        TransactionActiveStatu activeTransaction = atc.GetActiveTransactionByUserId(user.Id);
                                                        Transaction dbTransaction = unitOfWork.TransactionRepository.GetAll().Where(x => x.Guid == activeTransaction.TransactionGuid).FirstOrDefault();
                                                        dbTransaction.ExternalCustomer = "CarEWallet";
                                                        unitOfWork.Save();
                                                        // Only a 200 reply is logged as accepted. Any other
                                                        // reply is logged with its body and not retried.
                                                        IRestResponse ConfirmStartPostMethod1 = ConfirmStartPostMethod(GeneralSettings.CeWConfirmStartURL, JsonFile.business_transaction_id, "ACCEPTED");
                                                        string ConfirmStartPostMethodStatus = ConfirmStartPostMethod1.StatusCode.ToString();
                                                        if (ConfirmStartPostMethodStatus == "OK")
                                                        {

                                                            Log.Socket.Info("A CarEWallet START Transaction was ACCEPTED: ");
                                                            Log.Socket.Info($"Pump:{pump}");
                                                            Log.Socket.Info($"CardAcceptorId:{cardAcceptorId}");
                                                            Log.Socket.Info($"WorkStationId:{workStationID}");
                                                            Log.Socket.Info($"UserId:{user.Id}");
                                                            Log.Socket.Info($"TransactionId:{JsonFile.business_transaction_id}");
                                                        }
                                                        else
                                                        {
                                                            Log.Socket.Debug("CarEWallet ConfirmStart Call Error: " + ConfirmStartPostMethod1.Content);
                                                        }


                                                    }
                                                    else
                                                    {
                                                        Log.Socket.Debug("CarEwallet : CASE 7");
                                                        Log.Socket.Debug($"CarEWallet : MobileAuth was {responseStatus.Result.Status} isSimulator = {carEWalletSimulator}");

                                                        // The result code becomes a readable reason. It is
                                                        // parsed as an int and looked up first in
                                                        // FailureAppCodes, then in ServerErrorCodes, so the
                                                        // ServerErrorCodes name wins when both define the
                                                        // number. An unknown number keeps "No description",
                                                        // and a non-numeric code throws into the catch.
                                                        string status2 = "No description";
                                                        var codes1 = Enum.GetValues(typeof(FailureAppCodes));
                                                        // Iterating Enum.GetValues with an int loop variable
                                                        // unboxes each member, which requires both enums to
                                                        // have int as their underlying type.
                                                        foreach (int codee in codes1)
                                                        {
                                                            if (codee == int.Parse(responseStatus.Result.Code))
                                                            {
                                                                status2 = ((FailureAppCodes)codee).ToString();
                                                                break;
                                                            }

                                                        }
                                                        var codes = Enum.GetValues(typeof(ServerErrorCodes));
                                                        foreach (int codee in codes)
                                                        {
                                                            if (codee == int.Parse(responseStatus.Result.Code))
                                                            {
                                                                status2 = ((ServerErrorCodes)codee).ToString();
                                                                break;
                                                            }
                                                        }

                                                        // The original code string is sent unchanged as the
                                                        // reason code, with the enum name or "No
                                                        // description" as its description.
                                                        IRestResponse ConfirmStartDeniedPostMethod1 = ConfirmStartDeniedPostMethod(GeneralSettings.CeWConfirmStartURL, JsonFile.business_transaction_id, "DENIED", responseStatus.Result.Code.ToString(), status2);
                                                        string ConfirmStartDeniedPostMethodStatus = ConfirmStartDeniedPostMethod1.StatusCode.ToString();
                                                        if (ConfirmStartDeniedPostMethodStatus == "OK")
                                                        {

                                                            Log.Socket.Info("A CarEWallet START Transaction was DENIED");
                                                            Log.Socket.Info("Mobile Auth Response");
                                                            Log.Socket.Info($"Status:{status2}");
                                                            Log.Socket.Info($"Code:{responseStatus.Result.Code.ToString()}");
                                                            Log.Socket.Info($"Pump:{pump}");
                                                            Log.Socket.Info($"CardAcceptorId:{cardAcceptorId}");
                                                            Log.Socket.Info($"WorkStationId:{workStationID}");
                                                            Log.Socket.Info($"UserId:{user.Id}");
                                                            Log.Socket.Info($"TransactionId:{JsonFile.business_transaction_id}");

                                                        }
                                                        else
                                                        {
                                                            Log.Socket.Debug("CarEWallet ConfirmStart Call Denied Transaction - MobileAuthCase Error: " + ConfirmStartDeniedPostMethod1.Content);
                                                        }
                                                    }

                                                }
                                                else
                                                {
                                                    // A stop recorded between reservation and
                                                    // authorization leaves only this log line; the
                                                    // remote side gets no start confirmation.
                                                    Log.Socket.Debug("CarEWallet The STOP was called before Mobile Auth: " + transactionDetailsResponse1.Content);
                                                }


                                                #endregion
                                            }



                                            else if (reservePumpResponse.Result.Status == ResponseStatusEnum.success &&
                                              !startedAtTheCar)
                                            {
                                                // In this branch an app request was waiting for the
                                                // start, and the reservation result has already been
                                                // handed to it through SetResult above.
                                                Log.Socket.Debug("CarEwallet : CASE 8");
                                                Log.Socket.Debug($"CarEWallet : reserveRequest was {reservePumpResponse.Result.Status} isSimulator = {startedAtTheCar}");
                                                #region mobileflow

                                                // The service is first told that the start is
                                                // waiting for authorization, and the card
                                                // authorization runs only if that call succeeds.
                                                // Otherwise only a log line is written and the
                                                // remote side gets no confirmation.
                                                Task<ResponseStatus> waitingToStartMobileAuthResponse = mppaServices.CeWWaitingToStartAuthorization(user.Id);
                                                waitingToStartMobileAuthResponse.Wait();
                                                Log.Socket.Debug($"CarEWallet waitingToStartMobileAuth was = {waitingToStartMobileAuthResponse.Result.Status}");
                                                carEWalletSimulator = true;
                                                if (waitingToStartMobileAuthResponse.Result.Status == ResponseStatusEnum.success)
                                                {
                                                    Log.Socket.Debug("CarEwallet : CASE 9");
                                                    Log.Socket.Debug($"CarEWallet : WaitingToStartMobileAuth was {waitingToStartMobileAuthResponse.Result.Status} isSimulator = {carEWalletSimulator}");


                                                    carEWalletSimulator = true;
                                                    IRestResponse transactionDetailsResponse1 = GetTransactionDetails(GeneralSettings.CeWGetTransactionDetails, "fueling", JsonFile.business_transaction_id);
                                                    string transactionDetailsResponseStatus1 = transactionDetailsResponse1.StatusCode.ToString();
                                                    System.Console.WriteLine("Get Tr details " + transactionDetailsResponse1.Content);
                                                    CarEWalletTransactionDetails transactionDetails1 = JsonConvert.DeserializeObject<CarEWalletTransactionDetails>(transactionDetailsResponse1.Content);
                                                    // Same re-check as in the car-started branch: a stop
                                                    // recorded since the message arrived skips
                                                    // authorization.
                                                    if (transactionDetailsResponseStatus1 == "OK" && transactionDetails1.actions.stop == null)
                                                    {

                                                        ResponseStatus pushmobileAuth;

                                                        // Same mileage rule as in the car-started branch:
                                                        // truncated to int, or -1 when absent or out of
                                                        // range.
                                                        if (transactionDetails1.actions.start.payload.vehicle_state != null && transactionDetails1.actions.start.payload.vehicle_state.mileage != null)
                                                        {
                                                            int mileage = -1;
                                                            try
                                                            {
                                                                mileage = (int)Decimal.ToInt32((decimal)transactionDetails1.actions.start.payload.vehicle_state.mileage.value);
                                                            }
                                                            catch (System.OverflowException ex) { Log.Socket.Debug("CarEWallet Unable to Parse the Mileage to Int32 " + ex); }
                                                            responseStatus = mppaServices.AuthorizCard(user.Id, additionalData.pin, mileage, null);
                                                            responseStatus.Wait();
                                                        }
                                                        else
                                                        {
                                                            responseStatus = mppaServices.AuthorizCard(user.Id, additionalData.pin, -1, null);

                                                            responseStatus.Wait();
                                                        }

                                                        pushmobileAuth = new ResponseStatus();
                                                        pushmobileAuth.Code = responseStatus.Result.Code;
                                                        pushmobileAuth.Status = responseStatus.Result.Status;
                                                        // The authorization outcome, Code and Status only,
                                                        // is handed to the waiting authorization request for
                                                        // this user. This happens before the database tag
                                                        // and the remote confirmation, so it is delivered
                                                        // even if those later steps throw.
                                                        CeWCardAuthorizationRequests.SetResult(user.Id, null, -1, null, pushmobileAuth);

                                                        carEWalletSimulator = true;
                                                        if (responseStatus != null && responseStatus.Result.Status == ResponseStatusEnum.success)
                                                        {
                                                            Log.Socket.Debug("CarEwallet : CASE 10");
                                                            Log.Socket.Debug($"CarEWallet : MobileAuth was {responseStatus.Result.Status}, isSimulator ={carEWalletSimulator}");


                                                            // Same tagging as in the car-started branch: the
                                                            // Transaction row behind the user's active
                                                            // transaction is marked CarEWallet and saved before
                                                            // the ACCEPTED call.
                                                            ActiveTransactionClass atc = new ActiveTransactionClass();
                                                            TransactionActiveStatu activeTransaction = atc.GetActiveTransactionByUserId(user.Id);
                                                            Transaction dbTransaction = unitOfWork.TransactionRepository.GetAll().Where(x => x.Guid == activeTransaction.TransactionGuid).FirstOrDefault();
                                                            dbTransaction.ExternalCustomer = "CarEWallet";
                                                            unitOfWork.Save();
                                                            carEWalletSimulator = true;
                                                            IRestResponse ConfirmStartPostMethod1 = ConfirmStartPostMethod(GeneralSettings.CeWConfirmStartURL, JsonFile.business_transaction_id, "ACCEPTED");
                                                            string ConfirmStartPostMethodStatus = ConfirmStartPostMethod1.StatusCode.ToString();
                                                            if (ConfirmStartPostMethodStatus == "OK")
                                                            {

                                                                Log.Socket.Info("A CarEWallet START Transaction was ACCEPTED: ");
                                                                Log.Socket.Info($"Pump:{pump}");
                                                                Log.Socket.Info($"CardAcceptorId:{cardAcceptorId}");
                                                                Log.Socket.Info($"WorkStationId:{workStationID}");
                                                                Log.Socket.Info($"UserId:{user.Id}");
                                                                Log.Socket.Info($"TransactionId:{JsonFile.business_transaction_id}");
                                                            }
                                                            else
                                                            {
                                                                carEWalletSimulator = true;
                                                                Log.Socket.Debug("CarEWallet ConfirmStart Call Error: " + ConfirmStartPostMethod1.Content);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Log.Socket.Debug("CarEwallet : CASE 11");
                                                            Log.Socket.Debug($"CarEWallet : MobileAuth was {responseStatus.Result.Status}, isSimulator ={carEWalletSimulator}");
                                                            carEWalletSimulator = true;
                                                            // Same code-to-name mapping as in the car-started
                                                            // branch, with ServerErrorCodes taking precedence
                                                            // and "No description" as the fallback.
                                                            string status = "No description";
                                                            var codes1 = Enum.GetValues(typeof(FailureAppCodes));
                                                            foreach (int codee in codes1)
                                                            {
                                                                if (codee == int.Parse(responseStatus.Result.Code))
                                                                {
                                                                    status = ((FailureAppCodes)codee).ToString();
                                                                    break;
                                                                }

                                                            }
                                                            var codes = Enum.GetValues(typeof(ServerErrorCodes));
                                                            foreach (int codee in codes)
                                                            {
                                                                if (codee == int.Parse(responseStatus.Result.Code))
                                                                {
                                                                    status = ((ServerErrorCodes)codee).ToString();
                                                                    break;
                                                                }
                                                            }

                                                            // The authorization code and its resolved name go to
                                                            // the remote side as the denial reason.
                                                            IRestResponse ConfirmStartDeniedPostMethod1 = ConfirmStartDeniedPostMethod(GeneralSettings.CeWConfirmStartURL, JsonFile.business_transaction_id, "DENIED", responseStatus.Result.Code.ToString(), status);
                                                            string ConfirmStartDeniedPostMethodStatus = ConfirmStartDeniedPostMethod1.StatusCode.ToString();
                                                            if (ConfirmStartDeniedPostMethodStatus == "OK")
                                                            {

                                                                Log.Socket.Info("A CarEWallet START Transaction was DENIED");
                                                                Log.Socket.Info("Mobile Auth Response");
                                                                Log.Socket.Info($"Status:{status}");
                                                                Log.Socket.Info($"Code:{responseStatus.Result.Code.ToString()}");
                                                                Log.Socket.Info($"Pump:{pump}");
                                                                Log.Socket.Info($"CardAcceptorId:{cardAcceptorId}");
                                                                Log.Socket.Info($"WorkStationId:{workStationID}");
                                                                Log.Socket.Info($"UserId:{user.Id}");
                                                                Log.Socket.Info($"TransactionId:{JsonFile.business_transaction_id}");

                                                            }
                                                            else
                                                            {
                                                                carEWalletSimulator = true;
                                                                Log.Socket.Debug("CarEWallet ConfirmStart Call Denied Transaction - MobileAuthCase Error: " + ConfirmStartDeniedPostMethod1.Content);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        carEWalletSimulator = true;
                                                        // As in the car-started branch, a stop already
                                                        // recorded here ends the handling with a log line
                                                        // and no confirmation.
                                                        Log.Socket.Debug("CarEWallet Mobile Flow The STOP was called before Mobile Auth: " + transactionDetailsResponse1.Content);
                                                    }
                                                }
                                                else
                                                {
                                                    carEWalletSimulator = true;
                                                    Log.Socket.Debug($"CarEwallet : CASE 12 " + waitingToStartMobileAuthResponse.Result.Status.ToString());

                                                }


                                                #endregion
                                            }

                                            else if (reservePumpResponse.Result.Status != ResponseStatusEnum.success)
                                            {
                                                // A failed reservation is denied directly with the
                                                // reservation's own code; no card authorization is
                                                // attempted.
                                                Log.Socket.Debug("CarEwallet : CASE 13");
                                                Log.Socket.Debug($"CarEWallet : reserveRequest was {reservePumpResponse.Result.Status} isSimulator = {carEWalletSimulator}");
                                                carEWalletSimulator = true;
                                                string status = "No description";
                                                // Same two-step lookup as for authorization codes,
                                                // here applied to the reservation's code; a
                                                // non-numeric code throws into the catch.
                                                var codes = Enum.GetValues(typeof(FailureAppCodes));
                                                foreach (int code in codes)
                                                {
                                                    if (code == int.Parse(reservePumpResponse.Result.Code))
                                                    {
                                                        status = ((FailureAppCodes)code).ToString();
                                                        break;
                                                    }

                                                }
                                                var codes1 = Enum.GetValues(typeof(ServerErrorCodes));
                                                foreach (int code in codes1)
                                                {
                                                    if (code == int.Parse(reservePumpResponse.Result.Code))
                                                    {
                                                        status = ((ServerErrorCodes)code).ToString();
                                                        break;
                                                    }
                                                }

                                                // The remote side receives the reservation code and
                                                // its resolved name as the denial reason.
                                                IRestResponse ConfirmStartDeniedPostMethod1 = ConfirmStartDeniedPostMethod(GeneralSettings.CeWConfirmStartURL, JsonFile.business_transaction_id, "DENIED", reservePumpResponse.Result.Code.ToString(), status);
                                                string ConfirmStartDeniedPostMethodStatus = ConfirmStartDeniedPostMethod1.StatusCode.ToString();
                                                if (ConfirmStartDeniedPostMethodStatus == "OK")
                                                {

                                                    Log.Socket.Info("A CarEWallet START Transaction was DENIED");
                                                    Log.Socket.Info("Reserve Pump Response");
                                                    Log.Socket.Info($"Code:{reservePumpResponse.Result.Code.ToString()}");
                                                    Log.Socket.Info($"Status:{status}");
                                                    Log.Socket.Info($"Pump:{pump}");
                                                    Log.Socket.Info($"CardAcceptorId:{cardAcceptorId}");
                                                    Log.Socket.Info($"WorkStationId:{workStationID}");
                                                    Log.Socket.Info($"UserId:{user.Id}");
                                                    Log.Socket.Info($"TransactionId:{JsonFile.business_transaction_id}");
                                                }
                                                else
                                                {
                                                    Log.Socket.Debug("CarEWallet ConfirmStart Call Denied Transaction - ReservePumpCase Error: " + ConfirmStartDeniedPostMethod1.Content);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When the details cannot be read or a stop is already
                                            // recorded, nothing is reserved and the remote side
                                            // receives no confirmation at all.
                                            carEWalletSimulator = true;
                                            Log.Socket.Debug("A CarEWallet START Transaction CAN NOT START " + transactionDetailsResponse.Content);
                                        }


                                    }
                                    catch (Exception ex)
                                    {
                                        // Any exception in the start handling is answered with
                                        // DENIED, code "500" and description
                                        // "InternalServerError". JsonFile and additionalData were
                                        // filled before the try, so their identifiers are
                                        // available here. If this confirm call itself throws, the
                                        // exception ends the receive loop through the outer catch.
                                        Log.Socket.Debug("CarEwallet : CASE 14");
                                        carEWalletSimulator = true;
                                        IRestResponse ConfirmStartDeniedPostMethod1 = ConfirmStartDeniedPostMethod(GeneralSettings.CeWConfirmStartURL, JsonFile.business_transaction_id, "DENIED", "500", "InternalServerError");
                                        string ConfirmStartDeniedPostMethodStatus = ConfirmStartDeniedPostMethod1.StatusCode.ToString();
                                        if (ConfirmStartDeniedPostMethodStatus == "OK")
                                        {
                                            {

                                                Log.Socket.Info("A CarEWallet START Transaction was DENIED: " + ex.Message);
                                                Log.Socket.Info($"Response Status:{ex.Message}");
                                                Log.Socket.Info($"Pump:{JsonFile.pump_nr}");
                                                Log.Socket.Info($"CardAcceptorId:{JsonFile.site_id}");
                                                Log.Socket.Info($"UserName:{additionalData.fueling_card_id}");
                                                Log.Socket.Info($"TransactionId:{JsonFile.business_transaction_id}");
                                            }
                                        }
                                        else
                                        {
                                            Log.Socket.Debug("CarEWallet ConfirmStart Call Denied Transaction - ExceptionCase Error: " + ConfirmStartDeniedPostMethod1.Content);
                                        }
                                    }
                                    #endregion
                                }
                                else if (items1.status == "STOPPED")
                                {
                                    // The already unescaped object is read again as a stop
                                    // payload, which also carries transaction_type.
                                    StopTransactionPayloadItem stopObject = JsonConvert.DeserializeObject<StopTransactionPayloadItem>(items.ToString());

                                    Log.Socket.Info($"CarEWallet:Stop message received for transaction:{stopObject.business_transaction_id}");
                                    MPPAEntities context = new MPPAEntities();

                                    UnitOfWork unitOfWork = new UnitOfWork(context);

                                    // The stop handling has no try of its own. A missing
                                    // additional_data, a non-numeric pump number or any other
                                    // exception here ends the whole receive loop through the outer
                                    // catch.
                                    AspNetUser user = unitOfWork.UserRepository.GetAll().Where(x => x.UserName.Equals(stopObject.additional_data.fueling_card_id)).FirstOrDefault();

                                    MPPAServices mppaServices = new MPPAServices();

                                    TerminalClass terminalClass = new TerminalClass(context);

                                    int pump = int.Parse(stopObject.pump_nr);
                                    string cardAcceptorId = stopObject.site_id;
                                    // The workstation id is needed by AbortTransaction further
                                    // down.
                                    string workstationId = terminalClass.GetTerminalFromStationPump(cardAcceptorId, pump);

                                    StopTransactionPayloadItem payload = new StopTransactionPayloadItem();

                                    payload.business_transaction_id = stopObject.business_transaction_id;
                                    payload.provider_id = stopObject.provider_id;
                                    payload.fleet_id = stopObject.fleet_id;
                                    payload.site_id = stopObject.site_id;
                                    payload.vehicle_id = stopObject.vehicle_id;
                                    payload.status = stopObject.status;
                                    payload.fuel_type = stopObject.fuel_type;
                                    payload.transaction_type = stopObject.transaction_type;
                                    payload.pump_nr = stopObject.pump_nr;

                                    StopTransactionCustomerSpecificData additionalData1 = new StopTransactionCustomerSpecificData();
                                    additionalData1.fueling_card_id = stopObject.additional_data.fueling_card_id;
                                    additionalData1.pin = stopObject.additional_data.pin;

                                    payload.additional_data = additionalData1;
                                    // "0.0" passes through ConvertionToDotDecimal unchanged and is
                                    // then parsed under the current culture. The resulting value
                                    // is used for every amount in the zero confirmation below.
                                    string productResult = ConvertionToDotDecimal("0.0");
                                    decimal productValue = decimal.Parse(productResult);

                                    // When no local user matches the card id, the stop message is
                                    // dropped without any reply to either side.
                                    if (user != null)
                                    {
                                        // The active transaction must match both the user and the
                                        // remote transaction id. A stop for another transaction of
                                        // the same user finds nothing and takes the
                                        // zero-confirmation path.
                                        TransactionActiveStatu activeTransaction = unitOfWork.ActiveTransactionStatus.GetAll().Where(x => x.UserId == user.Id && x.CeWTransactionID == payload.business_transaction_id).FirstOrDefault();

                                        if (activeTransaction == null)
                                        {
                                            // With no matching active transaction, the remote
                                            // transaction is closed with empty fuel type, unit and
                                            // currency and the zero value as quantity, unit price
                                            // and total.
                                            Log.Socket.Debug("CarEWallet : CASE 30");
                                            IRestResponse ConfirmStopPostMethod1 = ConfirmStopNoDiscountPostMethod(GeneralSettings.CeWConfirmStopURL, payload.business_transaction_id, "", "", productValue, productValue, productValue, "");

                                            string ConfirmStopPostMethodStatus = ConfirmStopPostMethod1.StatusCode.ToString();
                                            if (ConfirmStopPostMethodStatus == "OK")
                                            {
                                                Log.Socket.Debug("CarEWallet : CASE 31");
                                                Log.Socket.Info("A CarEWallet transaction couldn`t be aborted - The ActiveTransaction wasn`t find- Confirm Stop with '0' was called with success");
                                                Log.Socket.Info($"TransactionId:{payload.business_transaction_id}");
                                                Log.Socket.Info($"Pump:{payload.pump_nr}");
                                                Log.Socket.Info($"UserId:{user.Id}");
                                                Log.Socket.Info($"FuelingAmount: ");
                                                Log.Socket.Info($"Quantity:");
                                                Log.Socket.Info($"Fuel type:");
                                                // The waiting abort request for this user is told
                                                // success with code "000" only after the remote side
                                                // answered the zero confirmation with 200.
                                                ResponseStatus abortTransAfterconfirmStart = new ResponseStatus();
                                                abortTransAfterconfirmStart.Code = "000";
                                                abortTransAfterconfirmStart.Status = ResponseStatusEnum.success;
                                                CeWAbortTransactionMobileRequests.SetResult(user.Id, abortTransAfterconfirmStart);
                                            }
                                            else
                                            {
                                                // On a non-200 reply the waiting abort request
                                                // receives no result from this branch; only the body
                                                // is logged.
                                                Log.Socket.Debug("CarEWallet : CASE 32");
                                                Log.Socket.Debug("A CarEWallet transactioncouldn`t be aborted - The ActiveTransaction wasn`t find - Confirm Stop with '0' was called with failure " + ConfirmStopPostMethod1.Content);
                                            }
                                        }
                                        else if (activeTransaction.Status != TransactionStatusEnum.TRIGGER_PULLED.ToString() &&
                                            activeTransaction.Status != TransactionStatusEnum.COMPLETED.ToString() && activeTransaction.Status != TransactionStatusEnum.RECEIPT_RECEIVED.ToString())
                                        {
                                            // An abort is attempted only while fueling has neither
                                            // started nor finished. For TRIGGER_PULLED, COMPLETED
                                            // and RECEIPT_RECEIVED this handler sends nothing.
                                            Log.Socket.Debug("CarEWallet : CASE 33");
                                            IRestResponse transactionDetailsResponse1 = GetTransactionDetails(GeneralSettings.CeWGetTransactionDetails, "fueling", stopObject.business_transaction_id);
                                            string transactionDetailsResponseStatus = transactionDetailsResponse1.StatusCode.ToString();
                                            CarEWalletTransactionDetails transactionDetails = JsonConvert.DeserializeObject<CarEWalletTransactionDetails>(transactionDetailsResponse1.Content);
                                            // The abort runs only when the remote record is
                                            // readable and has no confirm_stop yet; otherwise
                                            // nothing happens in this branch.
                                            if (transactionDetailsResponseStatus == "OK" && transactionDetails.actions.confirm_stop == null)
                                            {
                                                Log.Socket.Debug("CarEWallet : CASE 34");
                                                // Awaited synchronously; the pump number is parsed
                                                // again from the copied payload.
                                                Task<ResponseStatus> AbortResponse = mppaServices.AbortTransaction(user.Id, cardAcceptorId, workstationId, int.Parse(payload.pump_nr));
                                                AbortResponse.Wait();
                                                ResponseStatus abortTransAfterconfirmStart = new ResponseStatus();
                                                abortTransAfterconfirmStart.Code = AbortResponse.Result.Code;
                                                abortTransAfterconfirmStart.Status = AbortResponse.Result.Status;
                                                // Success and failure both forward the abort's Code
                                                // and Status to the waiting request; the two
                                                // branches differ only in their log lines.
                                                if (AbortResponse != null && AbortResponse.Result.Status == ResponseStatusEnum.success)
                                                {
                                                    Log.Socket.Debug("CarEWallet : CASE 34B");
                                                    CeWAbortTransactionMobileRequests.SetResult(user.Id, abortTransAfterconfirmStart);
                                                    Log.Socket.Debug("CarEWallet : The Successfull Abort for CeW was set");
                                                }
                                                else
                                                {
                                                    Log.Socket.Debug("CarEWallet : CASE 36");
                                                    CeWAbortTransactionMobileRequests.SetResult(user.Id, abortTransAfterconfirmStart);
                                                    Log.Socket.Debug("CarEWallet : The Failed Abort for CeW was set");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Each pass, with or without a message, ends with this wait of up to
                            // 10 ms. An empty queue is therefore polled at most about a hundred
                            // times a second.
                            _AREvt.WaitOne(10, true);
                        }
                    }
                }
            }
            catch (Exception p)
            {
                // Reached on connection failures and on any exception not caught by the start
                // handler's try. The method then returns, the queue is no longer consumed, and
                // carEWalletError records that.
                carEWalletSimulator = true;
                Log.Socket.Error("Catch CarEWallet:" + p.Message);
                carEWalletError = true;
            }
        }
        /// <summary>
        /// Runs the jar named by GeneralSettings.CeWFacade with java.exe, with no window and both
        /// output streams redirected, and waits for it to exit. parameter is appended directly
        /// after the jar path, so it needs its own leading space to become a separate argument: "
        /// start" gives the jar path followed by start.
        /// </summary>
        public static void ExecuteCommand(string parameter)
        {
            int ExitCode;
            ProcessStartInfo ProcessInfo;
            Process process;

            ProcessInfo = new ProcessStartInfo("java.exe", " -jar " + GeneralSettings.CeWFacade + parameter);
            ProcessInfo.CreateNoWindow = true;
            ProcessInfo.UseShellExecute = false;
            ProcessInfo.RedirectStandardError = true;
            ProcessInfo.RedirectStandardOutput = true;

            process = Process.Start(ProcessInfo);
            // Standard error is drained asynchronously while standard output is read to its end. A
            // child that fills one pipe while the other is being read then cannot block both
            // processes.
            Task<string> errorTask = process.StandardError.ReadToEndAsync();
            string result = process.StandardOutput.ReadToEnd();
            // The stderr task's Result is read only after the process has exited and stdout has
            // reached its end.
            process.WaitForExit();
            string error = errorTask.Result;

            ExitCode = process.ExitCode;

            // Close releases the Process resources; the child has already exited at this point.
            process.Close();
        }
    }
}
