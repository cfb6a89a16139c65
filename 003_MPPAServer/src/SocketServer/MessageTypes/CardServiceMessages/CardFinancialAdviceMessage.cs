/*
 * Processes a card-service financial advice that reports the final amount and sale item of a
 * fueling transaction, and builds the reply from the Result that processing leaves behind.
 * HandleRequestOperation validates the request, checks the terminal and the SMA pool, then looks
 * for the transaction in TransactionActiveStatus, then TransactionNotFinalizedStatus, and last in
 * Transactions. Active and not-finalized rows are settled through whichever apply of the FleetNet
 * handler, TWINTClass, a stored WEAT settlement, the CeW confirm-stop calls and, for active rows
 * only, PSP capture or cancel. A row found only in Transactions gets a new active row and the CeW
 * step. CreateResponse needs HandleRequestOperation to have run first.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels;
using com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels.GetTransactionDetails;
using com.selvenex.services.mppa.businessLayer.Models.Models.WEATModels;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.FleetNetHandler;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.CardServiceMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using ClientRequestsHelper = com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using ResponseStatus = com.selvenex.services.mppa.core.WCFServices.ResponseStatus;
using com.selvenex.services.mppa.datamodel;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;


namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.CardServiceMessages
{
    /// <summary>
    /// Each instance handles one CardFinancialAdvice request. HandleRequestOperation fills the
    /// inherited Result, and CreateResponse turns that Result into the CardServiceResponse. The
    /// number conversion and REST helpers feed the WEAT and CeW steps of HandleRequestOperation.
    /// </summary>
    public class CardFinancialAdviceMessage : CardServiceMessageHandler
    {
        /// <summary>
        /// Stores the parsed request in the inherited CardServiceRequest property. Nothing is
        /// validated or processed until HandleRequestOperation is called.
        /// </summary>
        public CardFinancialAdviceMessage(CardServiceRequest cardServiceRequest)
        {
            CardServiceRequest = cardServiceRequest;
        }

        /// <summary>
        /// The override is empty, so this message type does no work on the response side.
        /// </summary>
        public override void HandleResponseOperation(Socket socket)
        {
        }

        /// <summary>
        /// Builds the reply from Result, so HandleRequestOperation must have run first. A success
        /// carries the terminal ID, batch and STAN that a FleetNet call returned. Any other result
        /// carries ActionCode and ActionCodeText in Tender.Authorization instead. The if/else means
        /// the two blocks never appear together in one reply.
        /// </summary>
        public override CardServiceResponse CreateResponse()
        {
            //if message was not processed
            if (Result == null)
            {
                // Result is created at the start of HandleRequestOperation, so a null here means
                // processing has not run yet. The error is logged and then thrown to the caller.
                Log.Socket.Error("Message must pe proccessed first");
                throw new Exception("Message must pe proccessed first");
            }

            //initialize new response
            var response = new CardServiceResponse();

            //copy properties from the original message
            if (CardServiceRequest != null)
            {
                // Echoing RequestType and RequestID lets the sender match this reply to its
                // request. When the request object itself is null, the reply goes out without any
                // of these fields.
                response.RequestType = CardServiceRequest.RequestType;
                response.RequestID = CardServiceRequest.RequestID;
                // Null IDs are skipped rather than copied, so those response properties keep
                // whatever default CardServiceResponse gives them.
                if (CardServiceRequest.CardAcceptorID != null)
                    response.CardAcceptorID = CardServiceRequest.CardAcceptorID;
                if (CardServiceRequest.WorkstationID != null)
                    response.WorkstationID = CardServiceRequest.WorkstationID;
            }

            // OverallResult is decided by the last line of HandleRequestOperation from
            // handleResult. The exception is an early return, which leaves the failure set by that
            // validation step.
            response.OverallResult = Result.OverallResult;

            // The terminal block is copied whenever processing created one. That happens for any
            // non-negative amount on an active or not-finalized row. Its fields are filled only
            // after a successful FleetNet advice or reversal, so otherwise they go out empty.
            if (Result.OverallResult == RequestResultType.Success)
            {
                //add terminal details
                if (Result.CardServiceResponseTerminal != null)
                    response.Terminal = new CardServiceResponseTerminal
                    {
                        TerminalID = Result.CardServiceResponseTerminal.TerminalID,
                        TerminalBatch = Result.CardServiceResponseTerminal.TerminalBatch,
                        STAN = Result.CardServiceResponseTerminal.STAN
                    };
            }
            else
            {
                // Failures carry their code and text in a fresh Tender.Authorization. In this
                // class ActionCode is set by the FleetNet failure branches and by CheckSMA's pool
                // miss. Validation failures set only ActionCodeText, so their ActionCode stays
                // unset.
                response.Tender = new CardServiceResponseTender();
                response.Tender.Authorization = new CardServiceResponseTenderAuthorization();
                response.Tender.Authorization.ActionCode = Result.ActionCode;
                response.Tender.Authorization.ActionCodeText = Result.ActionCodeText;
            }



            // The enum is compared by its name as text, so every value other than Success,
            // including Failure, is logged at debug level.
            if (!response.OverallResult.ToString().Equals("Success"))
                Log.Socket.Debug(string.Format("The OverallResult of the response message is set to '{0}'.",
                    response.OverallResult.ToString()));


            return response;
        }

        /// <summary>
        /// Normalizes an amount string for the WEAT settlement so the decimal separator becomes a
        /// dot. Spaces are dropped, and whichever of '.' and ',' comes first is treated as a
        /// thousands separator and removed. Remaining commas become dots in the listed cultures,
        /// and a value with neither separator gets ".00". For example, "1.234,56" becomes "1234,56"
        /// and then "1234.56" under de-DE, and "12" becomes "12.00".
        /// </summary>
        public string WEATConvertionToDotDecimal(string number)
        {
            // Removing spaces first lets a grouped form such as "1 234,56" reduce to "1234,56"
            // before the separator positions are compared.
            number = number.Replace(" ", string.Empty);

            // IndexOf returns -1 for a missing character. So this branch also runs for a string
            // with a comma and no dot, where removing dots changes nothing. A string with only a
            // dot, such as "12.50", skips both branches and keeps its dot.
            if (number.IndexOf(".") < number.IndexOf(","))
            {
                number = number.Replace(".", string.Empty);
            }
            else if (number.Contains(",") && number.Contains(".") && number.IndexOf(",") < number.IndexOf("."))
            {
                // Reached when a comma comes before a dot, as in "1,234.56", which becomes
                // "1234.56"; the remaining dot then already serves as the decimal separator.
                number = number.Replace(",", string.Empty);
            }



            // Remaining commas are turned into dots only for the five culture names checked here,
            // and both branches do the same replacement. Under any other current culture a value
            // such as "45,50" is returned with its comma.
            if (CultureInfo.CurrentCulture.ToString().Equals("en-US") || CultureInfo.CurrentCulture.ToString().Equals("en-GB"))
            {
                number = number.Replace(',', '.');
            }
            else if (CultureInfo.CurrentCulture.ToString().Equals("de-DE") || CultureInfo.CurrentCulture.ToString().Equals("fr-FR") || CultureInfo.CurrentCulture.ToString().Equals("de-AT"))
            {
                number = number.Replace(',', '.');
            }

            // A whole number gets two decimal places, so "12" returns "12.00". A value still
            // holding a comma is returned as it is.
            if (!number.Contains(".") && !number.Contains(","))
            {
                number += ".00";
            }

            return number;
        }

        /// <summary>
        /// Applies exactly the same steps as WEATConvertionToDotDecimal, here to values in the CeW
        /// flow. The results serve the log lines after a confirm stop and the literal "0.0" used
        /// for a missing sale item. For example, under en-US a quantity printed as "27.5" passes
        /// through unchanged, while "30" becomes "30.00".
        /// </summary>
        public string ConvertionToDotDecimal(string number)
        {

            number = number.Replace(" ", string.Empty);

            if (number.IndexOf(".") < number.IndexOf(","))
            {
                number = number.Replace(".", string.Empty);
            }
            else if (number.Contains(",") && number.Contains(".") && number.IndexOf(",") < number.IndexOf("."))
            {
                number = number.Replace(",", string.Empty);
            }



            if (CultureInfo.CurrentCulture.ToString().Equals("en-US") || CultureInfo.CurrentCulture.ToString().Equals("en-GB"))
            {
                number = number.Replace(',', '.');
            }
            else if (CultureInfo.CurrentCulture.ToString().Equals("de-DE") || CultureInfo.CurrentCulture.ToString().Equals("fr-FR") || CultureInfo.CurrentCulture.ToString().Equals("de-AT"))
            {
                number = number.Replace(',', '.');
            }


            if (!number.Contains(".") && !number.Contains(","))
            {
                number += ".00";
            }

            return number;
        }
        /// <summary>
        /// Requests a bearer token with the OAuth client-credentials grant, posting a form body to
        /// CeWTokenURL. Any status other than 200, or an empty body, yields null; otherwise the
        /// access_token field of the JSON reply is returned. Each REST helper below calls this once
        /// per request, so no token is kept between calls.
        /// </summary>
        public string GetToken()
        {
            var client = new RestClient(GeneralSettings.CeWTokenURL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            // With this content type, RestSharp sends the plain parameters added below as a
            // form-encoded POST body rather than as JSON.
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Cookie", "stsservicecookie=estsfd; fpc=<FPC_COOKIE>; x-ms-gateway-slice=prod");
            // client_id, client_secret and scope come from GeneralSettings. The grant_type is
            // fixed, so the token is issued to the service itself and no user credential is
            // involved.
            request.AddParameter("client_id", GeneralSettings.CeWClientID);
            request.AddParameter("client_secret", GeneralSettings.CeWClientSecret);
            request.AddParameter("scope", GeneralSettings.CeWScope);
            request.AddParameter("grant_type", "client_credentials");
            // Execute reports HTTP errors through the response instead of throwing, so the status
            // code and body are checked explicitly before anything is parsed.
            IRestResponse responseTest = client.Execute(request);
            if (responseTest.StatusCode != System.Net.HttpStatusCode.OK || string.IsNullOrEmpty(responseTest.Content))
                return null;

            // DeserializeObject returns null for a JSON literal null. The null-conditional keeps
            // that from throwing, and the method then returns null too.
            CarEWalletToken responseObject = JsonConvert.DeserializeObject<CarEWalletToken>(responseTest.Content);

            return responseObject?.access_token;
        }
        /// <summary>
        /// Sends the CeW confirm-stop POST with a price breakdown that includes one price factor.
        /// Callers use it when a UniquePrice row exists for the user and product. It fetches a
        /// token first, builds an anonymous object that mirrors the expected JSON, and returns the
        /// raw response so callers can check StatusCode and log Content. Null decimals are
        /// serialized as JSON nulls.
        /// </summary>
        public IRestResponse ConfirmStopPostMethod(string URL, string businessTransactionID, string fuel_type_refuelled, string fuelAmountUnit, decimal? fuelAmountValue, decimal? productUnitPrice, decimal? fuelingAmountSubtotal, string discountName, string discountType, decimal? discountValue, decimal? fuelingAmountTotal, string currency)
        {



            var client = new RestClient(URL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            // If GetToken returns null, the concatenation yields just "Bearer " and the request is
            // still sent with that header.
            string token = GetToken();
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Content-Type", "application/json");
            // The anonymous type's member names become the JSON keys, so renaming a member here
            // changes the wire format. The body holds business_transaction_id and
            // fuel_type_refuelled, plus fuel_amount with unit and value. It also holds price, with
            // unit_price, subtotal, price_factors, total and unit.
            var body = new
            {
                business_transaction_id = businessTransactionID,
                fuel_type_refuelled = fuel_type_refuelled,
                fuel_amount = new
                {
                    unit = fuelAmountUnit,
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
                            // Every call sends exactly one price factor. The callers in this class
                            // pass uniquePrice.Type for both name and type, and uniquePrice.Value
                            // for value.
                            name = discountName,
                            type = discountType,
                            value = discountValue
                        }
                    },
                    total = fuelingAmountTotal,
                    unit = currency
                }
            };
            // The body is serialized once, indented, and attached as the raw request body under
            // the application/json content type.
            request.AddParameter("application/json", JsonConvert.SerializeObject(body, Formatting.Indented), ParameterType.RequestBody);


            // The response is returned without inspection. A transport problem shows up in its
            // status and error fields rather than as an exception, so callers only compare
            // StatusCode with OK.
            IRestResponse response = client.Execute(request);

            return response;

        }


        /// <summary>
        /// Fetches a CeW transaction's details with a GET whose path is
        /// URL/service_type/business_transaction_id. For example, a URL ending in "/transactions"
        /// with "fueling" and "T1" gives ".../transactions/fueling/T1". Callers deserialize Content
        /// into CarEWalletTransactionDetails and go on only when the status is OK and
        /// actions.confirm_stop is null.
        /// </summary>
        public IRestResponse GetTransactionDetails(string URL, string service_type, string business_transaction_id)
        {
            string token = GetToken();
            // GetToken has already run at this point, so one token round trip precedes every
            // detail lookup.
            var client = new RestClient(URL + '/' + service_type + '/' + business_transaction_id);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + token);
            // An empty text/plain body is attached to the GET. Everything the service receives is
            // in the path and the Authorization header.
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);

            return response;

        }

        /// <summary>
        /// Sends the same confirm-stop POST as ConfirmStopPostMethod, but without subtotal or
        /// price_factors. It is used when no UniquePrice row exists for the user and product. When
        /// the request has no sale item, it is called with empty strings and zero amounts.
        /// </summary>
        public IRestResponse ConfirmStopNoDiscountPostMethod(string URL, string businessTransactionID, string fuel_type_refuelled, string fuelAmountUnit, decimal? fuelAmountValue, decimal? productUnitPrice, decimal? fuelingAmountTotal, string currency)
        {



            var client = new RestClient(URL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            string token = GetToken();
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Content-Type", "application/json");
            // The keys match ConfirmStopPostMethod's body minus price.subtotal and
            // price.price_factors.
            var body = new
            {
                business_transaction_id = businessTransactionID,
                fuel_type_refuelled = fuel_type_refuelled,
                fuel_amount = new
                {
                    unit = fuelAmountUnit,
                    value = fuelAmountValue
                },
                price = new
                {
                    unit_price = productUnitPrice,
                    total = fuelingAmountTotal,
                    unit = currency
                }
            };
            request.AddParameter("application/json", JsonConvert.SerializeObject(body, Formatting.Indented), ParameterType.RequestBody);


            IRestResponse response = client.Execute(request);

            return response;

        }

        /// <summary>
        /// Checks, in this order, that the request has at least one SaleItem, a TotalAmount, a
        /// ReferenceNumber and a CardAcceptorID. The first missing one sets Result to Failure with
        /// an explanatory ActionCodeText and returns false; ActionCode is left unset. This runs
        /// before ReferenceNumber is parsed, so a null reference number is reported as missing
        /// rather than as unparsable.
        /// </summary>
        private bool ValidateSubtypeObject()
        {
            //Check if there is a SaleItem element
            if (!CardServiceRequest.SaleItem.Any())
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "No SaleItem found on CardFinancialAdvice request.";

                return false;
            }
            //check if TotalAmount attribute is present
            if (CardServiceRequest.TotalAmount == null)
            {
                // TotalAmount is read directly, both its Value and its Currency, by nearly every
                // later step. A request without it therefore stops here.
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "TotalAmount is missing from CardFinancialAdvice request.";

                return false;
            }

            // Only presence is checked; whether the value parses as an int is checked by the
            // caller right after validation.
            if (CardServiceRequest.ReferenceNumber == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "Reference number is missing.";

                return false;
            }

            if (CardServiceRequest.CardAcceptorID == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "CardAcceptorID is missing.";

                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the request, finds the terminal and station, and confirms the socket holds the
        /// SMA pool entry. It then finalizes whichever transaction row matches ReferenceNumber,
        /// CardAcceptorID and WorkstationID. Every database step shares one context. The closing
        /// line turns handleResult into Result.OverallResult. Returns before the database work skip
        /// that line and keep the failure already written to Result.
        /// </summary>
        public override void HandleRequestOperation(Socket socket)
        {
            Log.Socket.Debug("Started processing CardFinancialAdvice request message.");

            // A fresh Result is created for each call, so nothing from an earlier message can leak
            // into CreateResponse.
            Result = new Result();
            // This status is passed unchanged to each SetResult call below. The outcome placed in
            // the reply is carried separately, by handleResult and Result.
            var status = new ResponseStatus
            {
                Status = ResponseStatusEnum.success
            };

            //check if RequestID is set
            int messageRequestId;
            // RequestID must be a whole int such as "17". A value like "17a", or one beyond the
            // int range, fails TryParse and ends processing with a Failure result before any
            // database access.
            if (!int.TryParse(CardServiceRequest.RequestID, out messageRequestId))
                //log error
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = string.Format("RequestID {0} can not be parsed into int",
                    CardServiceRequest.RequestID);

                Log.Socket.Error(string.Format("RequestID {0} can not be parsed into int",
                    CardServiceRequest.RequestID));
                // Returning here skips the database work and the closing OverallResult assignment,
                // so the Failure set just above stands.
                return;
            }

            // On a validation failure Result already holds the reason, and the early return keeps
            // it.
            if (!ValidateSubtypeObject())
                return;

            int referenceNumber;
            // The reference number is compared with MobileAuthRequestID in every lookup below, so
            // it must parse as an int; "00042" parses to 42.
            if (!int.TryParse(CardServiceRequest.ReferenceNumber, out referenceNumber))
            //log error
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = string.Format("ReferenceNumber {0} can not be parsed into int",
                    CardServiceRequest.ReferenceNumber);

                Log.Socket.Error(string.Format("ReferenceNumber {0} can not be parsed into int",
                    CardServiceRequest.ReferenceNumber));
                return;
            }
            // Starts true. A FleetNet failure, a TWINT decline, a failed save or a caught
            // exception clears it. A successful TWINT confirmation sets it back to true.
            bool handleResult = true;
            // Declared outside the using block because both are filled inside it and read
            // throughout the settlement steps. The station supplies AboveSite, MerchantID and
            // CardAcceptorID.
            Terminal terminal = null;
            Station station = null;

            try
            {
                // One context serves the whole message, so entities read here stay tracked. Each
                // SaveChanges below flushes every pending edit at once, not only the ones made
                // just before it.
                using (var db = new MPPAEntities())
                {
                    //get terminal details
                    terminal = CheckTerminal(CardServiceRequest.WorkstationID, CardServiceRequest.CardAcceptorID, db);
                    // CheckTerminal comes from the base handler. When it finds no terminal the
                    // method returns at once and skips the closing OverallResult assignment, so
                    // Result keeps whatever CheckTerminal put in it.
                    if (terminal == null)
                        return;

                    // The station is looked up once and reused. AboveSite decides whether FleetNet
                    // is called, and MerchantID and CardAcceptorID feed the TWINT confirmation.
                    // CheckSMA must pass before any transaction row is read or changed.
                    station = db.Stations.Where(s => s.Guid == terminal.StationGuid).FirstOrDefault();
                    //validate SMA
                    if (CheckSMA(socket))
                    {
                        // SingleOrDefault expects at most one active row per reference number,
                        // card acceptor and workstation. Two matches throw
                        // InvalidOperationException, which the outer catch turns into a failure.
                        var activeTransaction =
                            db.TransactionActiveStatus.SingleOrDefault(
                                a => a.MobileAuthRequestID == referenceNumber
                                     && a.CardAcceptorID == CardServiceRequest.CardAcceptorID
                                     && a.WorkstationID == CardServiceRequest.WorkstationID);


                        // One SessionClass over the same context serves the IsPSPSession and
                        // GetUserMobileSession checks in the branches below.
                        var session = new SessionClass(db);

                        if (activeTransaction != null)
                        {
                            try
                            {
                                // GetValueOrDefault passes Guid.Empty to the timer pool when the
                                // active row has no TransactionGuid. The RECEIPT stage uses
                                // GeneralSettings.ReceiptTimeoutInSeconds.
                                Log.Socket.Debug("Transaction found in TransactionActiveStatus.");
                                //Stop the pump timeout timer and start the receipt timer
                                TransactionTimeoutTimerPool.UpdateTimer(
                                    activeTransaction.TransactionGuid.GetValueOrDefault(),
                                    GeneralSettings.ReceiptTimeoutInSeconds,
                                    TransactionMessages.RECEIPT);

                                // The request time and LastMessageTime are saved before any
                                // external call. They stay recorded even if a later FleetNet, PSP
                                // or REST step throws into the catch below.
                                activeTransaction.CardFinancialAdviceRequestTime = DateTime.UtcNow;
                                activeTransaction.LastMessageTime = activeTransaction.CardFinancialAdviceRequestTime;


                                //save changes to db
                                db.SaveChanges();

                                // A negative TotalAmount skips every settlement step in this block
                                // and leaves the Transaction row untouched. The response time is
                                // still written, SetResult is still called, and handleResult stays
                                // true.
                                if (CardServiceRequest.TotalAmount.Value >= 0)
                                { 
                                // Result gets the terminal object now, before any FleetNet call.
                                // On success CreateResponse therefore sends a Terminal block even
                                // when no FleetNet response fills it.
                                CardServiceResponseTerminal terminalResponse = new CardServiceResponseTerminal();
                                Result.CardServiceResponseTerminal = terminalResponse;
                                // Created up front so the status check after UpdateDbTransaction
                                // always has an object to read. Only the financial advice call
                                // replaces it; the zero-amount reversal does not.
                                FinancialAdviceResponse response = new FinancialAdviceResponse();
                                // Only the first sale item is used. Further items in the request
                                // are ignored by every step below.
                                var product = CardServiceRequest.SaleItem.FirstOrDefault();

                                //FleetNet
                                if (!string.IsNullOrEmpty(activeTransaction.UserId))
                                {
                                    var financialModel = new FinancialAdviceOPTModel();
                                    // decimal.ToString keeps the value's scale and follows the
                                    // thread culture, so zero arrives as "0", "0.00", "0,000" and
                                    // so on. The checks below treat only these seven spellings,
                                    // with up to three decimals in either separator, as zero.
                                    var amount = CardServiceRequest.TotalAmount.Value.ToString();

                                    // FleetNet is contacted only for above-site stations whose
                                    // user session is not PSP-backed. A non-zero amount sends a
                                    // financial advice with the reservation time, STAN, approval
                                    // code, amount, currency and product data. A zero amount goes
                                    // to the reversal branch below instead.
                                    if (station.AboveSite == true && !session.IsPSPSession(activeTransaction.UserId) && (!amount.Equals("0") && !amount.Equals("0.0") && !amount.Equals("0,0") && !amount.Equals("0.00") && !amount.Equals("0,00") && !amount.Equals("0.000") && !amount.Equals("0,000")))
                                    {
                                        // The cast requires ReservePumpRequestTime to be set on
                                        // the active row. Casting a null nullable DateTime throws
                                        // InvalidOperationException, which ends in the catch
                                        // below.
                                        financialModel.LocalTransactionDateTime =
                                           (DateTime)activeTransaction.ReservePumpRequestTime;
                                        financialModel.STAN = activeTransaction.STAN;
                                        financialModel.TotalAmount = CardServiceRequest.TotalAmount.Value.ToString();

                                        // The request's currency is matched against
                                        // Currencies.Value, and that row's Code is what FleetNet
                                        // receives. An unknown currency leaves curr null, and the
                                        // next line then throws into the catch.
                                        var curr =
                                            db.Currencies.Where(
                                                    c => c.Value == CardServiceRequest.TotalAmount.Currency.ToString())
                                                .FirstOrDefault();

                                        financialModel.Currency = curr.Code;
                                        financialModel.ApprovalCode = activeTransaction.ApprovalCode;
                                        //Sale Item Data is optional, so check for NULL
                                        if (product != null)
                                        {
                                            // Product amounts are sent as their default string
                                            // forms, so their decimal separator follows the thread
                                            // culture.
                                            financialModel.ProductCode = product.ProductCode;
                                            financialModel.Amount = product.Amount.ToString();
                                            financialModel.UnitPrice = product.UnitPrice.ToString();
                                            financialModel.Quantity = product.Quantity.ToString();
                                            financialModel.AdditionalProductCode = product.AdditionalProductCode;
                                        }

                                        financialModel.AID = activeTransaction.AID;
                                        financialModel.TransactionGuid = activeTransaction.TransactionGuid;


                                        // The middle arguments are passed as 0, false and null,
                                        // with the terminal's FleetNetTID last. On success, the
                                        // returned terminal ID, batch and STAN are copied into the
                                        // reply's terminal block.
                                        var client = new FleetNetHandlerServicesClient();
                                        response = client.FinancialAdviceRequestToHost(activeTransaction.UserId,
                                            financialModel, 0, false, null, terminal.FleetNetTID);
                                        if (response.Status == ResponseEnum.success)
                                        {
                                            terminalResponse.TerminalID = response.TerminalID;
                                            terminalResponse.TerminalBatch = response.TerminalBatch;
                                            terminalResponse.STAN = response.STAN;
                                        }
                                    }
                                    else if (station.AboveSite == true && !session.IsPSPSession(activeTransaction.UserId) && (amount.Equals("0") || amount.Equals("0.0") || amount.Equals("0,0") || amount.Equals("0.00") || amount.Equals("0,00") || amount.Equals("0.000") || amount.Equals("0,000")))
                                    {
                                        // For a zero amount a ReversallAdviceRequestToHost call
                                        // replaces the financial advice. It carries the same
                                        // reservation time, STAN, approval code, AID and
                                        // transaction GUID, plus the fixed "4000" argument.
                                        var abortModelResponse = new AbortModel();
                                          
                                            abortModelResponse.LocalTransactionDateTime = (DateTime)activeTransaction.ReservePumpRequestTime;
                                            abortModelResponse.STAN = activeTransaction.STAN;
                                            abortModelResponse.ApprovalCode = activeTransaction.ApprovalCode;
                                            abortModelResponse.AID = activeTransaction.AID;
                                            abortModelResponse.TransactionGuid = activeTransaction.TransactionGuid;

                                        var abortClient1 = new FleetNetHandlerServicesClient();
                                        AbortResponseStatus abortResponse = abortClient1.ReversallAdviceRequestToHost(
                                            activeTransaction.UserId, abortModelResponse, 0, false, null, "4000",
                                            terminal.FleetNetTID);

                                        // Only the terminal block records a successful reversal.
                                        // response is not reassigned here, so the status check
                                        // below reads the object created before the branch.
                                        if (abortResponse.Status == ResponseEnum.success)
                                        {
                                            terminalResponse.TerminalID = abortResponse.TerminalID;
                                            terminalResponse.TerminalBatch = abortResponse.TerminalBatch;
                                            terminalResponse.STAN = abortResponse.STAN;

                                        }
                                    }

                                }

                                //update db transaction
                                UpdateDbTransaction(db, (Guid)activeTransaction.TransactionGuid, product);

                                //respond with fleetnet response
                                if (response.Status == ResponseEnum.failure && response.Code != "1232")
                                {
                                    // A FleetNet failure with any Code other than "1232" marks the
                                    // active row FLEET_ABORTED, clears handleResult and passes
                                    // FleetNet's code to the reply. A failure with code "1232"
                                    // takes the else branch like a success. UpdateDbTransaction
                                    // has already set the Transaction row to SUCCEEDED, so only
                                    // the active row's status reflects the failure.
                                    activeTransaction.Status = TransactionStatusEnum.FLEET_ABORTED.ToString();

                                    //handle result - true or false
                                    handleResult = false;

                                    var message = "FleetNet Error.";

                                    Log.Socket.Debug(message);
                                    Result.ActionCodeText = message;
                                    Result.ActionCode = response.Code;
                                }
                                else
                                {
                                    // IsPostPayment picks the next state: true leaves the row
                                    // waiting for a post payment, while false or null completes
                                    // it.
                                    if (activeTransaction.IsPostPayment != null)
                                    {
                                        if ((bool)activeTransaction.IsPostPayment)
                                        {
                                            activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_POST_PAYMENT.ToString();
                                        }
                                        else
                                        {
                                            activeTransaction.Status = TransactionStatusEnum.COMPLETED.ToString();
                                        }
                                    }
                                    else
                                    {
                                        activeTransaction.Status = TransactionStatusEnum.COMPLETED.ToString();
                                    }
                                }

                                    // PSP-backed sessions skip FleetNet and are settled here: a
                                    // zero amount cancels the payment, and any other amount is
                                    // captured. UserId must be a GUID string, since new Guid
                                    // throws on any other format and the catch below then fails
                                    // the advice.
                                    if (!string.IsNullOrEmpty(activeTransaction.UserId))
                                    {
                                        if (session.IsPSPSession(activeTransaction.UserId))
                                        {
                                            var payment = new PaymentClass();

                                            // The same seven zero spellings as in the FleetNet
                                            // check decide between cancel and capture.
                                            var amount = CardServiceRequest.TotalAmount.Value.ToString();
                                            if (amount.Equals("0") || amount.Equals("0.0") || amount.Equals("0,0") || amount.Equals("0.00") || amount.Equals("0,00") || amount.Equals("0.000") || amount.Equals("0,000"))
                                            {
                                                // Wait blocks this socket thread until the async
                                                // call ends. Its exceptions surface wrapped in
                                                // AggregateException and land in the generic catch
                                                // below.
                                                payment.CancelPaymentAsync(new Guid(activeTransaction.UserId)).Wait();
                                            }
                                            else
                                            {
                                                // The captured value is the decimal's
                                                // culture-formatted string, for example "45.50"
                                                // under en-US or "45,50" under de-DE. The currency
                                                // comes from the Transaction row, not from the
                                                // request.
                                                var transactionAmount = new com.selvenex.services.mppa.businessLayer.Models.SaferPayModels.Amount();
                                                transactionAmount.Value = CardServiceRequest.TotalAmount.Value.ToString();
                                                transactionAmount.CurrencyCode = activeTransaction.Transaction.Currency;
                                                // The capture is keyed by the user ID as a GUID
                                                // together with the Transaction's GUID, and Wait
                                                // holds the thread until it finishes.
                                                payment.CapturePayment(new Guid(activeTransaction.UserId), transactionAmount, activeTransaction.Transaction.Guid)
                                                    .Wait();
                                            }
                                        }
                                    }
                                  //TwintConfirmOrder
                                  if (activeTransaction.ThirdParty == "TWINT")
                                  {
                                    // The TWINT confirmation runs whenever ThirdParty is "TWINT",
                                    // independent of FleetNet and PSP. Its outcome overwrites
                                    // handleResult, so a success here sets it back to true even
                                    // after an earlier failure.
                                    var status1 = new ResponseStatus();

                                    TWINTClass twintClass = new TWINTClass();
                                    // The Transaction row, found by the active row's
                                    // TransactionGuid, supplies the pairing ID passed to
                                    // ConfirmOrder.
                                    Transaction transaction = db.Transactions.Where(t => t.Guid == activeTransaction.TransactionGuid).FirstOrDefault();
                                    com.selvenex.services.mppa.core.Assets.TWINTClass tw = twintClass;
                                    string merchantId = station.MerchantID;
                                    string cardAcceptorId = station.CardAcceptorID;
                                    decimal totalAmount = CardServiceRequest.TotalAmount.Value;
                                    string twintPairingId = transaction.TWINTPairingId;
                                    Guid twintTransactionGuid = Guid.Parse(activeTransaction.TransactionGuid.ToString());

                                    // .Result blocks until ConfirmOrder completes. The order is
                                    // confirmed with the station's merchant and card acceptor IDs,
                                    // the request's TotalAmount, the pairing ID and the
                                    // transaction GUID.
                                    status1 = tw.ConfirmOrder(merchantId, cardAcceptorId, totalAmount, twintPairingId, twintTransactionGuid).Result;

                                    if(status1.Status == ResponseStatusEnum.failure)
                                    {

                                        handleResult = false;
                                    }
                                    else
                                    {
                                        handleResult = true;
                                    }
                                  }

                                    // For WEAT transactions a PAYMENT-SETTLEMENT message is built
                                    // and stored as JSON in WEATPaymentSettlements; nothing is
                                    // sent from here. It is skipped when the Transaction is
                                    // already flagged as settled, or when the station has no
                                    // WEATStationID.
                                    if (activeTransaction.ThirdParty == "WEAT")
                                    {
                                    Log.Socket.Info("WEAT - Inside Active Transaction Card Financial Advice active transaction guid = " +
                                                    activeTransaction.Guid + " and weatSessionId = " + activeTransaction.WEATSessionID);
                                    // This path finds the Transaction by WEATSessionID, while the
                                    // not-finalized path uses TransactionGuid. When several rows
                                    // share a session, the first one returned is taken.
                                    var existingTransaction =
                                            db.Transactions.Where(tr => tr.WEATSessionID == activeTransaction.WEATSessionID).FirstOrDefault();

                                        // Proceeds only while WEATPaymentSettlement is false or
                                        // null. This class never sets that flag, so the duplicate
                                        // lookup further down is what keeps a second advice from
                                        // adding another row.
                                        if (existingTransaction != null && (existingTransaction.WEATPaymentSettlement == false || existingTransaction.WEATPaymentSettlement == null))
                                    {

                                            // The station is re-read by the active row's
                                            // CardAcceptorID. Its WEATStationID becomes siteId
                                            // and, together with the session ID, the key for the
                                            // duplicate check.
                                            var stationWEAT = db.Stations.Where(s => s.CardAcceptorID == activeTransaction.CardAcceptorID).FirstOrDefault();
                                            var weatCardAccId = stationWEAT.WEATStationID;

                                            // Without a WEATStationID no settlement is built or
                                            // stored, and the advice continues normally.
                                            if (weatCardAccId != null)
                                            {
                                                // requestId and the timestamp are generated fresh
                                                // for each advice. The total is formatted with two
                                                // decimals and then normalized: 45.5 under de-DE
                                                // prints "45,50" and becomes "45.50".
                                                var paymentsettlement =
                                                        new WEATPaymentSettlementRequestModel
                                                        {
                                                            requestType = "PAYMENT-SETTLEMENT",
                                                            version = GeneralSettings.WEATVersion,
                                                            sender = GeneralSettings.WEATSender,
                                                            requestId = Guid.NewGuid().ToString(),
                                                            sessionId = existingTransaction.WEATSessionID,
                                                            timeStamp = new DateTimeOffset(DateTime.UtcNow).ToString(GeneralSettings.WEATTimeFormat),
                                                            siteId = weatCardAccId,
                                                            Content = new WEATPaymentSettlementContentModel
                                                            {
                                                                CardValues = new WEATPaymentSettlementCardValuesModel
                                                                {
                                                                    paymentToken = existingTransaction.PaymentToken
                                                                },
                                                                TotalAmount = new WEATPaymentSettlementTotalAmountModel
                                                                {
                                                                    amount = WEATConvertionToDotDecimal(CardServiceRequest.TotalAmount.Value.ToString("0.00")),
                                                                    currency = CardServiceRequest.TotalAmount.Currency.ToString(),
                                                                    fiscalReceipt = existingTransaction.WEATFiscalReceipt.ToString()
                                                                }
                                                            }
                                                        };

                                                // SaleItem is attached only when the request has a
                                                // product. A settlement without one carries only the
                                                // card values and totals.
                                                string goodsGroupCode;

                                                if (product != null)
                                                {
                                                    // Before the item is built, the WEAT product code is
                                                    // refreshed from the products linked to the
                                                    // transaction's pump whose ProductCode matches the
                                                    // sale item. The change is tracked and saved with
                                                    // the next SaveChanges.
                                                    Terminal wterminal = db.Terminals.Find(existingTransaction.TerminalGuid);

                                                    if (wterminal != null && existingTransaction.PumpNumber != null)
                                                    {
                                                        var wpump = db.Pumps.Where(
                                                            p => p.TerminalGuid == wterminal.Guid &&
                                                                 p.PumpNumber == existingTransaction.PumpNumber).FirstOrDefault();

                                                        if (wpump != null)
                                                        {
                                                            var productLinks = db.ProductPumpLinks.Where(p => p.PumpGuid == wpump.Guid);

                                                            if (productLinks != null)
                                                            {
                                                                foreach (var productLink in productLinks)
                                                                {
                                                                    var wproduct = db.Products.Where(p => p.Guid == productLink.ProductGuid && p.ProductCode == product.ProductCode).FirstOrDefault();
                                                                    if (wproduct != null)
                                                                    {
                                                                        existingTransaction.WEATProductCode = wproduct.WEATProductCode;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    var saleItemType = new WEATPaymentSettlementSaleItemModel();
                                                    // Every run of digits in the WEAT product code, or
                                                    // in the plain product code when none is stored, is
                                                    // padded to three digits. For example, "D5" becomes
                                                    // "D005" and "12A3" becomes "012A003".
                                                    goodsGroupCode = Regex.Replace(existingTransaction.WEATProductCode ?? product.ProductCode, @"\d+", me =>
                                                        int.Parse(me.Value).ToString("000"));
                                                    // Each settlement carries exactly one sale item, so
                                                    // its itemId is fixed and indexOfFuelingProcess
                                                    // reuses the Transaction GUID.
                                                    saleItemType.itemId = "F001";
                                                    saleItemType.pumpNumber = existingTransaction.PumpNumber.ToString();
                                                    saleItemType.indexOfFuelingProcess = existingTransaction.Guid.ToString();
                                                    saleItemType.goodsGroupCode = goodsGroupCode;
                                                    // The item amount equals the request total,
                                                    // formatted and normalized the same way as
                                                    // TotalAmount above.
                                                    saleItemType.amount = WEATConvertionToDotDecimal(CardServiceRequest.TotalAmount.Value.ToString("0.00"));

                                                    // Request unit codes are mapped to WEAT's: LTR to
                                                    // LT, KGM to KG and EA to PC. Any other code is
                                                    // passed through unchanged.
                                                    switch (product.UnitMeasure.ToString())
                                                    {
                                                        case "LTR":
                                                            saleItemType.unitOfMeasure = "LT";
                                                            break;
                                                        case "KGM":
                                                            saleItemType.unitOfMeasure = "KG";
                                                            break;
                                                        case "EA":
                                                            saleItemType.unitOfMeasure = "PC";
                                                            break;
                                                        default:
                                                            saleItemType.unitOfMeasure = product.UnitMeasure.ToString();
                                                            break;
                                                    }

                                                    // The unit price gets the same separator
                                                    // normalization; for example, 1.799 under de-DE
                                                    // prints "1,799" and becomes "1.799".
                                                    saleItemType.unitPrice = WEATConvertionToDotDecimal(product.UnitPrice.ToString());
                                                    // Quantity is derived as total divided by unit
                                                    // price, to two decimals, rather than taken from the
                                                    // sale item. For example, 50.00 / 1.80 = 27.777…
                                                    // gives "27.78". A zero unit price avoids the
                                                    // division and gives "0", which the conversion turns
                                                    // into "0.00".
                                                    saleItemType.quantity = WEATConvertionToDotDecimal(CardServiceRequest.TotalAmount.Value.ToString() != null && product.UnitPrice != (decimal)0.00 ? ((CardServiceRequest.TotalAmount.Value) / (product.UnitPrice)).ToString("0.00") : ((int)0).ToString());
                                                    // Starts as an empty Product, so goodsGroupClearText
                                                    // falls back to "-" when no linked product matches
                                                    // the sale item's code.
                                                    var prod = new com.selvenex.services.mppa.datamodel.Product();
                                                    // The pump is found again by terminal GUID and pump
                                                    // number. The loop takes the first linked product
                                                    // with the sale item's code, and that product's
                                                    // WEATProductInfo becomes goodsGroupClearText.
                                                    var pump = db.Pumps.Where(p => p.TerminalGuid == existingTransaction.TerminalGuid && p.PumpNumber == existingTransaction.PumpNumber).FirstOrDefault();
                                                    if (pump != null)
                                                    {
                                                        var existingProductPumpLinks = db.ProductPumpLinks.Where(l => l.PumpGuid == pump.Guid);
                                                        foreach (var productPL in existingProductPumpLinks)
                                                        {
                                                            var firstProduct = db.Products.AsQueryable().Where(p => p.Guid == productPL.ProductGuid).FirstOrDefault();
                                                            if (firstProduct.ProductCode == product.ProductCode)
                                                            {
                                                                prod = firstProduct as com.selvenex.services.mppa.datamodel.Product;
                                                                break;
                                                            }
                                                        }

                                                    }

                                                    saleItemType.goodsGroupClearText = prod.WEATProductInfo != null ? prod.WEATProductInfo : "-";

                                                    // A new one-element list replaces any SaleItem
                                                    // already on the settlement.
                                                    paymentsettlement.Content.SaleItem = new List<WEATPaymentSettlementSaleItemModel> { saleItemType };
                                                }

                                                // The settlement is wrapped under a
                                                // MOBILE_PAYMENT_REQUEST key by string
                                                // concatenation, giving an outer object whose single
                                                // property holds the serialized model.
                                                var jsonSerializer = JsonConvert.SerializeObject(paymentsettlement);
                                                var json = "{ \"MOBILE_PAYMENT_REQUEST\": " + jsonSerializer + " }";

                                                // The stored row carries the site, the session and
                                                // the full JSON. Its GUID is new on every attempt,
                                                // so only the lookup below decides whether it is
                                                // inserted.
                                                var weatPaymentSettlement = new WEATPaymentSettlement()
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    WEATCardAcceptorId = weatCardAccId,
                                                    WEATSessionId = existingTransaction.WEATSessionID,
                                                    WEATJsonPS = json
                                                };

                                                try
                                                {
                                                    // Only the first settlement per WEAT site and
                                                    // session is stored. A later advice for the same
                                                    // pair finds that row and adds nothing.
                                                    var weatpaymentsettlement =
                                                        db.WEATPaymentSettlements.Where(
                                                            ps => ps.WEATCardAcceptorId == weatCardAccId && ps.WEATSessionId == existingTransaction.WEATSessionID)
                                                            .FirstOrDefault();

                                                    if (weatpaymentsettlement == null)
                                                    {
                                                        // This SaveChanges also writes every other pending
                                                        // change on the context, such as the status already
                                                        // set on the active row.
                                                        db.WEATPaymentSettlements.Add(weatPaymentSettlement);
                                                        db.SaveChanges();
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // A failed save is logged with the full JSON and
                                                    // otherwise ignored. handleResult is not changed
                                                    // here.
                                                    Log.Socket.Error("Error saving the payment settlement in the database " + json);
                                                }
                                            }
                                        }
                                    }
                                    Log.Socket.Debug("The CardFinancialAdvice request was successfull.");

                                    if (!string.IsNullOrEmpty(activeTransaction.UserId))
                                    {
                                        // The AID used in the log lines comes from the user's
                                        // mobile session, falling back to the literal "00000000"
                                        // when there is none.
                                        var apikeysession = session.GetUserMobileSession(activeTransaction.UserId);
                                        string AID = apikeysession != null ? apikeysession.AID : "00000000";
                                        Log.Socket.Info("AID: " + AID + "  Total Amount:" + CardServiceRequest.TotalAmount.Value);
                                        if (product != null)
                                        {
                                            Log.Socket.Info("AID: " + AID + "  SaleItem Name:" + product.AdditionalProductInfo);
                                            Log.Socket.Info("AID: " + AID + "  SaleItem Product Code:" + product.ProductCode);
                                            Log.Socket.Info("AID: " + AID + "  SaleItem Quantity:" + product.Quantity);
                                            Log.Socket.Info("AID: " + AID + "  SaleItem Unit Price:" + product.UnitPrice);
                                            Log.Socket.Info("AID: " + AID + "  SaleItem Unit Measure:" + product.UnitMeasure);
                                        }
                                    }

                                    // A CeW transaction gets a confirm-stop only when
                                    // GetTransactionDetails answers OK and reports no confirm_stop
                                    // action yet. Otherwise the details body is logged and nothing
                                    // is sent, so a repeated advice does not send a second stop.
                                    if (activeTransaction.CeWTransactionID != null)
                                    {
                                        // The service_type path segment is always "fueling" for
                                        // this advice.
                                        IRestResponse responseGetTransaction = GetTransactionDetails(GeneralSettings.CeWGetTransactionDetails, "fueling", (string)activeTransaction.CeWTransactionID);

                                        String statusCodeTransactionResponse = responseGetTransaction.StatusCode.ToString();
                                        // Content is deserialized whatever the status. The &&
                                        // below reads actions.confirm_stop only after the status
                                        // check has passed.
                                        CarEWalletTransactionDetails responseObjectTransactionDetails = JsonConvert.DeserializeObject<CarEWalletTransactionDetails>(responseGetTransaction.Content);

                                        if (statusCodeTransactionResponse == "OK" && responseObjectTransactionDetails.actions.confirm_stop == null)
                                        {

                                            if (product != null)
                                            {
                                                // A UniquePrice row for this user and product code
                                                // selects the request with a price factor; without
                                                // one, the plain confirm-stop is sent.
                                                UniquePrice uniquePrice = db.UniquePrices.Where(x => x.UserId == activeTransaction.UserId && x.ArticleCode == product.ProductCode).FirstOrDefault();
                                                // None of these converted strings goes into the
                                                // POST, which receives the raw decimals. Quantity
                                                // and volume amount appear only in the log lines
                                                // after a successful call.
                                                String convertedQuantity = ConvertionToDotDecimal(product.Quantity.ToString());
                                                String convertedUnitPrice = ConvertionToDotDecimal(product.UnitPrice.ToString());
                                                String convertedVolumeAmount = ConvertionToDotDecimal(CardServiceRequest.TotalAmount.Value.ToString());

                                                if (uniquePrice != null)
                                                {
                                                    String convedUniqueValue = ConvertionToDotDecimal(uniquePrice.Value.ToString());

                                                    // The thread culture is set to en-US before the POST
                                                    // and not restored. It stays in effect for the rest
                                                    // of this message and for later work on the same
                                                    // thread.
                                                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                                                    // uniquePrice.Type fills both the price factor's
                                                    // name and its type, and TotalAmount fills both
                                                    // subtotal and total.
                                                    IRestResponse responseConfirmStop = ConfirmStopPostMethod(GeneralSettings.CeWConfirmStopURL, activeTransaction.CeWTransactionID, product.AdditionalProductInfo, product.UnitMeasure.ToString(), product.Quantity, product.UnitPrice, CardServiceRequest.TotalAmount.Value, uniquePrice.Type, uniquePrice.Type, uniquePrice.Value, CardServiceRequest.TotalAmount.Value, CardServiceRequest.TotalAmount.Currency.ToString());
                                                    String statusCodeConfirmStop = responseConfirmStop.StatusCode.ToString();

                                                    // StatusCode is compared by its enum name, so only
                                                    // HTTP 200 counts. Any other code logs the body at
                                                    // debug level and leaves both flags unset.
                                                    if (statusCodeConfirmStop == "OK")
                                                    {
                                                        Log.Socket.Info("A CarEWallet transaction was TERMINATED ");
                                                        Log.Socket.Info("Pump:" + activeTransaction.PumpNumber);
                                                        Log.Socket.Info("UserId:" + activeTransaction.UserId);
                                                        Log.Socket.Info("FuelingAmount:" + convertedVolumeAmount.ToString());
                                                        Log.Socket.Info("Quantity:" + convertedQuantity);
                                                        Log.Socket.Info("Fuel type:" + product.AdditionalProductInfo);
                                                        Log.Socket.Info("TransactionId:" + activeTransaction.CeWTransactionID);


                                                        // On success the flag is set on the active row and
                                                        // on its Transaction. Both are persisted by the
                                                        // SaveChanges after this block.
                                                        activeTransaction.CeWConfirmStopSent = true;
                                                        //update Transaction CeWConfirmStop
                                                        Transaction dbTransaction1 = db.Transactions.Find(activeTransaction.TransactionGuid);

                                                        // Find returns the tracked Transaction when the
                                                        // context already holds it, so this change is saved
                                                        // together with the others.
                                                        if (dbTransaction1 != null)
                                                        {
                                                            dbTransaction1.CeWConfirmStopSent = true;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        Log.Socket.Debug("CarEWallet ConfirmStop Call Denied  Error: " + responseConfirmStop.Content);
                                                    }

                                                }
                                                else //UniqueValue = null
                                                {
                                                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                                                    // Without a UniquePrice, the no-discount body
                                                    // carries the sale item's fuel name, unit, quantity
                                                    // and unit price, plus the request total and
                                                    // currency.
                                                    IRestResponse responseConfirmStopNoDiscount = ConfirmStopNoDiscountPostMethod(GeneralSettings.CeWConfirmStopURL, activeTransaction.CeWTransactionID, product.AdditionalProductInfo, product.UnitMeasure.ToString(), product.Quantity, product.UnitPrice, CardServiceRequest.TotalAmount.Value, CardServiceRequest.TotalAmount.Currency.ToString());

                                                    String statusCodeConfirmStopNoDiscount = responseConfirmStopNoDiscount.StatusCode.ToString();

                                                    if (statusCodeConfirmStopNoDiscount == "OK")
                                                    {
                                                        Log.Socket.Info("A CarEWallet transaction was TERMINATED ");
                                                        Log.Socket.Info("TransactionId:" + activeTransaction.CeWTransactionID);
                                                        Log.Socket.Info("Pump:" + activeTransaction.PumpNumber);
                                                        Log.Socket.Info("UserId:" + activeTransaction.UserId);
                                                        Log.Socket.Info("FuelingAmount:" + convertedVolumeAmount.ToString());
                                                        Log.Socket.Info("Quantity:" + convertedQuantity);
                                                        Log.Socket.Info("Fuel type:" + product.AdditionalProductInfo);

                                                        activeTransaction.CeWConfirmStopSent = true;
                                                        //update Transaction CeWConfirmStop
                                                        Transaction dbTransaction1 = db.Transactions.Find(activeTransaction.TransactionGuid);

                                                        if (dbTransaction1 != null)
                                                        {
                                                            dbTransaction1.CeWConfirmStopSent = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Log.Socket.Debug("CarEWallet ConfirmStop No Discount Call Denied  Error: " + responseConfirmStopNoDiscount.Content);
                                                    }
                                                }


                                            }
                                            else
                                            {
                                                // With no sale item a confirm-stop is still sent,
                                                // with empty fuel type, unit and currency and zero
                                                // amounts. "0.0" already has a dot, so the
                                                // conversion leaves it unchanged.
                                                String convertedNullvalueString = ConvertionToDotDecimal("0.0");
                                                decimal convertedNullValue = decimal.Parse(convertedNullvalueString);
                                                IRestResponse responseConfirmStopNoDiscount = ConfirmStopNoDiscountPostMethod(GeneralSettings.CeWConfirmStopURL, activeTransaction.CeWTransactionID, "", "", convertedNullValue, convertedNullValue, convertedNullValue, "");
                                                String statusCodeConfirmStopNoDiscount = responseConfirmStopNoDiscount.StatusCode.ToString();

                                                if (statusCodeConfirmStopNoDiscount == "OK")
                                                {
                                                    Log.Socket.Info("A CarEWallet transaction was TERMINATED - the product from CardFinancialAdvice is null");
                                                    Log.Socket.Info("TransactionId:" + activeTransaction.CeWTransactionID);
                                                    Log.Socket.Info("Pump:" + activeTransaction.PumpNumber);
                                                    Log.Socket.Info("UserId:" + activeTransaction.UserId);
                                                    Log.Socket.Info("FuelingAmount: ");
                                                    Log.Socket.Info("Quantity:");
                                                    Log.Socket.Info("Fuel type:");

                                                    activeTransaction.CeWConfirmStopSent = true;
                                                    //update Transaction CeWConfirmStop
                                                    Transaction dbTransaction1 = db.Transactions.Find(activeTransaction.TransactionGuid);

                                                    if (dbTransaction1 != null)
                                                    {
                                                        dbTransaction1.CeWConfirmStopSent = true;
                                                    }
                                                }
                                                else
                                                {
                                                    Log.Socket.Debug("CarEWallet ConfirmStop No Discount Call Denied  Error: " + responseConfirmStopNoDiscount.Content);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Log.Socket.Debug("CarEWallet The Confirm Stop was already called - CardFinancialAdvice Case" + responseGetTransaction.Content);
                                        }
                                    } //END CeWTransactionID != null
                                }

                                // The response time and final state are saved together, then
                                // SetResult reports the transaction by user, card acceptor,
                                // workstation, pump and CeW ID. A failing save throws before
                                // SetResult, so nothing is reported in that case.
                                activeTransaction.CardFinancialAdviceResponseTime = DateTime.UtcNow;

                                activeTransaction.LastMessageTime = activeTransaction.CardFinancialAdviceResponseTime;

                                //save changes to db
                                db.SaveChanges();

                                //WCF
                                ClientRequestsHelper.CardFinancialAdviceRequest.SetResult(
                                    activeTransaction.UserId,
                                    activeTransaction.CardAcceptorID, activeTransaction.WorkstationID,
                                    activeTransaction.PumpNumber.ToString(), activeTransaction.CeWTransactionID,
                                    status);
                            }
                            catch (DbEntityValidationException ex)
                            {
                                // Validation errors from SaveChanges fail the advice. They are
                                // logged and also passed to
                                // ExceptionHelper.LogDbEntityValidationException.
                                handleResult = false;

                                Log.Socket.Error("There was an error when updating the database: " + ex);

                                ExceptionHelper.LogDbEntityValidationException(ex);
                            }
                            catch (Exception ex)
                            {
                                // Any other exception in the settlement steps fails the advice.
                                // The request time saved earlier stays saved.
                                handleResult = false;

                                Log.Socket.Error("There was an error while processing the message: " + ex);
                            }
                        }
                        else
                        {
                            // With no active row, the not-finalized table is tried under the same
                            // key, and SingleOrDefault again throws if more than one row matches.
                            var notFinalizedTransaction =
                            db.TransactionNotFinalizedStatus.SingleOrDefault(
                                a => a.MobileAuthRequestID == referenceNumber
                                     && a.CardAcceptorID == CardServiceRequest.CardAcceptorID
                                     && a.WorkstationID == CardServiceRequest.WorkstationID);

                            // Neither status table holds the transaction, so the Transactions
                            // table is searched by MobileAuthRequestID and by the terminal's
                            // WorkstationID through the Terminal navigation. The first match is
                            // taken.
                            if (notFinalizedTransaction == null)
                            {
                                // A transaction was not found in TransactionNotFinalizedStatus
                                // Check in Transactions table
                                var userTransaction = db.Transactions.Where(a => a.MobileAuthRequestID == referenceNumber
                                     && a.Terminal.WorkstationID == terminal.WorkstationID).FirstOrDefault();

                                if (userTransaction == null)
                                {
                                    // Nothing to finalize. The method's last line overwrites this
                                    // OverallResult from handleResult, which is still true here.
                                    Log.Socket.Debug("Transaction not found in transactions table.");

                                    //transaction not found
                                    Result.OverallResult = handleResult ? RequestResultType.Success : RequestResultType.Failure;

                                }
                                else
                                {
                                    // A new ReservePumpRequestID comes from IdGenerator. It is
                                    // drawn per user when the user's AspNetUser has a non-empty
                                    // MandatorGuid, and per the station's mandator otherwise,
                                    // which also covers transactions without a user.
                                    var reservationRequestId = 0;

                                    //generate new ReservePumpRequestID
                                    if (!string.IsNullOrEmpty(userTransaction.UserId))
                                    {
                                        if (userTransaction.AspNetUser.MandatorGuid != Guid.Empty)
                                            reservationRequestId =
                                                IdGenerator.GetNewRequestIdByUserId(userTransaction.UserId);
                                        else
                                            reservationRequestId =
                                                IdGenerator.GetNewRequestIdByMandatorGuid(terminal.Station.MandatorGuid.ToString());
                                    }
                                    else
                                    {
                                        reservationRequestId =
                                                IdGenerator.GetNewRequestIdByMandatorGuid(terminal.Station.MandatorGuid.ToString());
                                    }


                                    //create new transaction with stauts "triggeger pulled"
                                    var t = new TransactionActiveStatu
                                    {
                                        MobileAuthRequestID = userTransaction.MobileAuthRequestID,
                                        UserId = userTransaction.UserId,
                                        ReservePumpRequestID = reservationRequestId,
                                        PumpNumber = userTransaction.PumpNumber,
                                        Guid = Guid.NewGuid(),
                                        ReservePumpRequestTime = DateTime.UtcNow,
                                        LastMessageTime = DateTime.UtcNow,
                                        CardAcceptorID = terminal.Station.CardAcceptorID,
                                        WorkstationID = terminal.WorkstationID,
                                        Status = TransactionStatusEnum.TRIGGER_PULLED.ToString(),

                                        TransactionGuid = userTransaction.Guid,

                                        CeWTransactionID = userTransaction.CeWTransactionID,
                                        CeWFuelType = userTransaction.CeWTransactionID,
                                        CeWVehicleID = userTransaction.CeWVehicleID,
                                    };

                                    // The new TRIGGER_PULLED row is added only while the
                                    // Transaction is not yet SUCCEEDED. UpdateDbTransaction sets
                                    // SUCCEEDED, so a second advice for the same transaction skips
                                    // this block. The save and SetResult below still run, using
                                    // the values of the row that was never added.
                                    if (userTransaction.Status != TransactionStatusEnum.SUCCEEDED.ToString())
                                    {
                                        var product = CardServiceRequest.SaleItem.FirstOrDefault();
                                        // UpdateDbTransaction runs before the row is added, so the
                                        // Transaction is already SUCCEEDED in memory when
                                        // SaveChanges runs. No FleetNet, PSP, TWINT or WEAT step
                                        // runs on this path.
                                        UpdateDbTransaction(db, userTransaction.Guid, product);

                                        // t is added only in this branch; when the Transaction was
                                        // already SUCCEEDED, t is never attached to the context
                                        // and never saved.
                                        db.TransactionActiveStatus.Add(t);

                                        // The CeW handling mirrors the active path, but the
                                        // confirm-stop flag goes on the new row t and the
                                        // Transaction directly.
                                        if (userTransaction.CeWTransactionID != null)
                                        {
                                            IRestResponse responseGetTransaction = GetTransactionDetails(GeneralSettings.CeWGetTransactionDetails, "fueling", (string)userTransaction.CeWTransactionID);

                                            String statusCodeTransactionResponse = responseGetTransaction.StatusCode.ToString();
                                            CarEWalletTransactionDetails responseObjectTransactionDetails = JsonConvert.DeserializeObject<CarEWalletTransactionDetails>(responseGetTransaction.Content);

                                            if (statusCodeTransactionResponse == "OK" && responseObjectTransactionDetails.actions.confirm_stop == null)
                                            {

                                                if (product != null)
                                                {
                                                    UniquePrice uniquePrice = db.UniquePrices.Where(x => x.UserId == userTransaction.UserId && x.ArticleCode == product.ProductCode).FirstOrDefault();
                                                    String convertedQuantity = ConvertionToDotDecimal(product.Quantity.ToString());
                                                    String convertedUnitPrice = ConvertionToDotDecimal(product.UnitPrice.ToString());
                                                    String convertedVolumeAmount = ConvertionToDotDecimal(CardServiceRequest.TotalAmount.Value.ToString());

                                                    if (uniquePrice != null)
                                                    {
                                                        String convedUniqueValue = ConvertionToDotDecimal(uniquePrice.Value.ToString());

                                                        Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                                                        IRestResponse responseConfirmStop = ConfirmStopPostMethod(GeneralSettings.CeWConfirmStopURL, userTransaction.CeWTransactionID, product.AdditionalProductInfo, product.UnitMeasure.ToString(), product.Quantity, product.UnitPrice, CardServiceRequest.TotalAmount.Value, uniquePrice.Type, uniquePrice.Type, uniquePrice.Value, CardServiceRequest.TotalAmount.Value, CardServiceRequest.TotalAmount.Currency.ToString());
                                                        String statusCodeConfirmStop = responseConfirmStop.StatusCode.ToString();

                                                        if (statusCodeConfirmStop == "OK")
                                                        {
                                                            Log.Socket.Info("A CarEWallet transaction was TERMINATED ");
                                                            Log.Socket.Info("Pump:" + userTransaction.PumpNumber);
                                                            Log.Socket.Info("UserId:" + userTransaction.UserId);
                                                            Log.Socket.Info("FuelingAmount:" + convertedVolumeAmount.ToString());
                                                            Log.Socket.Info("Quantity:" + convertedQuantity);
                                                            Log.Socket.Info("Fuel type:" + product.AdditionalProductInfo);
                                                            Log.Socket.Info("TransactionId:" + userTransaction.CeWTransactionID);


                                                            // Both flags are set in memory, and the SaveChanges
                                                            // below persists them together with the new active
                                                            // row.
                                                            t.CeWConfirmStopSent = true;
                                                            userTransaction.CeWConfirmStopSent = true;

                                                        }
                                                        else
                                                        {
                                                            Log.Socket.Debug("CarEWallet ConfirmStop Call Denied  Error: " + responseConfirmStop.Content);
                                                        }

                                                    }
                                                    else //UniqueValue = null
                                                    {
                                                        Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                                                        IRestResponse responseConfirmStopNoDiscount = ConfirmStopNoDiscountPostMethod(GeneralSettings.CeWConfirmStopURL, userTransaction.CeWTransactionID, product.AdditionalProductInfo, product.UnitMeasure.ToString(), product.Quantity, product.UnitPrice, CardServiceRequest.TotalAmount.Value, CardServiceRequest.TotalAmount.Currency.ToString());

                                                        String statusCodeConfirmStopNoDiscount = responseConfirmStopNoDiscount.StatusCode.ToString();

                                                        if (statusCodeConfirmStopNoDiscount == "OK")
                                                        {
                                                            Log.Socket.Info("A CarEWallet transaction was TERMINATED ");
                                                            Log.Socket.Info("TransactionId:" + userTransaction.CeWTransactionID);
                                                            Log.Socket.Info("Pump:" + userTransaction.PumpNumber);
                                                            Log.Socket.Info("UserId:" + userTransaction.UserId);
                                                            Log.Socket.Info("FuelingAmount:" + convertedVolumeAmount.ToString());
                                                            Log.Socket.Info("Quantity:" + convertedQuantity);
                                                            Log.Socket.Info("Fuel type:" + product.AdditionalProductInfo);

                                                            t.CeWConfirmStopSent = true;
                                                            userTransaction.CeWConfirmStopSent = true;

                                                        }
                                                        else
                                                        {
                                                            Log.Socket.Debug("CarEWallet ConfirmStop No Discount Call Denied  Error: " + responseConfirmStopNoDiscount.Content);
                                                        }
                                                    }


                                                }
                                                else
                                                {
                                                    // With no sale item, the confirm-stop carries empty
                                                    // strings and zero amounts, as on the active path.
                                                    String convertedNullvalueString = ConvertionToDotDecimal("0.0");
                                                    decimal convertedNullValue = decimal.Parse(convertedNullvalueString);
                                                    IRestResponse responseConfirmStopNoDiscount = ConfirmStopNoDiscountPostMethod(GeneralSettings.CeWConfirmStopURL, userTransaction.CeWTransactionID, "", "", convertedNullValue, convertedNullValue, convertedNullValue, "");
                                                    String statusCodeConfirmStopNoDiscount = responseConfirmStopNoDiscount.StatusCode.ToString();

                                                    if (statusCodeConfirmStopNoDiscount == "OK")
                                                    {
                                                        Log.Socket.Info("A CarEWallet transaction was TERMINATED - the product from CardFinancialAdvice is null");
                                                        Log.Socket.Info("TransactionId:" + userTransaction.CeWTransactionID);
                                                        Log.Socket.Info("Pump:" + userTransaction.PumpNumber);
                                                        Log.Socket.Info("UserId:" + userTransaction.UserId);
                                                        Log.Socket.Info("FuelingAmount: ");
                                                        Log.Socket.Info("Quantity:");
                                                        Log.Socket.Info("Fuel type:");


                                                        t.CeWConfirmStopSent = true;
                                                        userTransaction.CeWConfirmStopSent = true;
                                                    }
                                                    else
                                                    {
                                                        Log.Socket.Debug("CarEWallet ConfirmStop No Discount Call Denied  Error: " + responseConfirmStopNoDiscount.Content);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                Log.Socket.Debug("CarEWallet The Confirm Stop was already called - CardFinancialAdvice Case" + responseGetTransaction.Content);
                                            }

                                        } //ENC  OF CWTRANSACTION ID NULL in case of userTransa
                                    }

                                    // Any save failure, whatever its cause, clears handleResult
                                    // and skips SetResult, because SetResult comes after the save.
                                    try
                                    {
                                        //save changes to db
                                        db.SaveChanges();

                                        //WCF
                                        ClientRequestsHelper.CardFinancialAdviceRequest.SetResult(
                                            t.UserId,
                                            t.CardAcceptorID, t.WorkstationID,
                                            t.PumpNumber.ToString(), t.CeWTransactionID,
                                            status);
                                    }
                                    catch (Exception ex)
                                    {
                                        handleResult = false;
                                        Log.Socket.Error("Active transaction already exists." + ex.Message);
                                    }
                                }

                            }
                            else
                            {
                                Log.Socket.Debug("Transaction found in TransactionNotFinalizedStatus.");

                                // As on the active path, the request time is saved before any
                                // external call. This path does not switch a transaction timer to
                                // the receipt stage.
                                notFinalizedTransaction.CardFinancialAdviceRequestTime = DateTime.UtcNow;

                                notFinalizedTransaction.LastMessageTime = notFinalizedTransaction.CardFinancialAdviceRequestTime;

                                //save changes to db
                                db.SaveChanges();
                                // The negative-amount rule matches the active path. Here,
                                // FleetNet, UpdateDbTransaction, the status update, logging, CeW
                                // and WEAT sit inside it, while the TWINT confirmation below runs
                                // for any amount.
                                if (CardServiceRequest.TotalAmount.Value >= 0)
                                {
                                    CardServiceResponseTerminal terminalResponse = new CardServiceResponseTerminal();
                                    Result.CardServiceResponseTerminal = terminalResponse;
                                    FinancialAdviceResponse response = new FinancialAdviceResponse();
                                    // The AID comes from the user's mobile session, or is the
                                    // literal "00000000" when there is none. It is used for
                                    // FleetNet and for the log lines, whereas the active path
                                    // sends the row's own AID to FleetNet.
                                    var sessionNotFinalized = session.GetUserMobileSession(notFinalizedTransaction.UserId);
                                    string AID = sessionNotFinalized != null ? sessionNotFinalized.AID : "00000000";
                                    var product = CardServiceRequest.SaleItem.FirstOrDefault();
                                    //FleetNet

                                    if (!string.IsNullOrEmpty(notFinalizedTransaction.UserId))
                                    {
                                        // The amount string goes to FleetNet unchanged, so its
                                        // separator follows the thread culture. The seven zero
                                        // spellings from the active path decide between advice and
                                        // reversal.
                                        var amount = CardServiceRequest.TotalAmount.Value.ToString();

                                        // The FleetNet rules match the active path: an above-site
                                        // station without a PSP session gets an advice for a
                                        // non-zero amount and a reversal for zero.
                                        if (station.AboveSite == true && !session.IsPSPSession(notFinalizedTransaction.UserId) && (!amount.Equals("0") && !amount.Equals("0.0") && !amount.Equals("0,0") && !amount.Equals("0.00") && !amount.Equals("0,00") && !amount.Equals("0.000") && !amount.Equals("0,000")))
                                        {
                                            var financialModel = new FinancialAdviceOPTModel();
                                            financialModel.LocalTransactionDateTime =
                                                (DateTime)notFinalizedTransaction.ReservePumpRequestTime;
                                            financialModel.STAN = notFinalizedTransaction.STAN;
                                            financialModel.TotalAmount = amount;

                                            var curr =
                                                db.Currencies.Where(
                                                    c => c.Value == CardServiceRequest.TotalAmount.Currency.ToString())
                                                    .FirstOrDefault();

                                            financialModel.Currency = curr.Code;
                                            financialModel.ApprovalCode = notFinalizedTransaction.ApprovalCode;
                                            //Sale Item Data is optional, so check for NULL
                                            if (product != null)
                                            {
                                                financialModel.ProductCode = product.ProductCode;
                                                financialModel.Amount = product.Amount.ToString();
                                                financialModel.UnitPrice = product.UnitPrice.ToString();
                                                financialModel.Quantity = product.Quantity.ToString();
                                                financialModel.AdditionalProductCode = product.AdditionalProductCode;
                                            }

                                            // The session-derived AID is sent here; the active
                                            // path sends the active row's own AID.
                                            financialModel.AID = AID;
                                            financialModel.TransactionGuid = notFinalizedTransaction.TransactionGuid;


                                            var client = new FleetNetHandlerServicesClient();
                                            response = client.FinancialAdviceRequestToHost(
                                                    notFinalizedTransaction.UserId,
                                                    financialModel, 0, false, null, terminal.FleetNetTID);

                                            if (response.Status == ResponseEnum.success)
                                            {
                                                terminalResponse.TerminalID = response.TerminalID;
                                                terminalResponse.TerminalBatch = response.TerminalBatch;
                                                terminalResponse.STAN = response.STAN;
                                            }
                                        }
                                        else if (station.AboveSite == true && !session.IsPSPSession(notFinalizedTransaction.UserId) && (amount.Equals("0") || amount.Equals("0.0") || amount.Equals("0,0") || amount.Equals("0.00") || amount.Equals("0,00") || amount.Equals("0.000") || amount.Equals("0,000")))
                                        {
                                            // The zero-amount reversal carries the same fields as
                                            // on the active path, including the fixed "4000"
                                            // argument, but uses the session-derived AID.
                                            var abortModelResponse = new AbortModel();

                                            abortModelResponse.LocalTransactionDateTime = (DateTime)notFinalizedTransaction.ReservePumpRequestTime;
                                            abortModelResponse.STAN = notFinalizedTransaction.STAN;
                                            abortModelResponse.ApprovalCode = notFinalizedTransaction.ApprovalCode;
                                            abortModelResponse.AID = AID;
                                            abortModelResponse.TransactionGuid = notFinalizedTransaction.TransactionGuid;

                                            var abortClient1 = new FleetNetHandlerServicesClient();
                                            AbortResponseStatus abortResponse = abortClient1.ReversallAdviceRequestToHost(
                                                 notFinalizedTransaction.UserId, abortModelResponse, 0, false, null, "4000",
                                                 terminal.FleetNetTID);

                                            if (abortResponse.Status == ResponseEnum.success)
                                            {
                                                terminalResponse.TerminalID = abortResponse.TerminalID;
                                                terminalResponse.TerminalBatch = abortResponse.TerminalBatch;
                                                terminalResponse.STAN = abortResponse.STAN;

                                            }
                                        }
                                    }
                                        //update db transaction
                                        UpdateDbTransaction(db, (Guid)notFinalizedTransaction.TransactionGuid, product);


                                    //respond with fleetnet result
                                    if (response.Status == ResponseEnum.failure)
                                    {
                                        // Any FleetNet failure code aborts here; unlike the active
                                        // path, "1232" gets no exception. Every other status
                                        // completes the row without checking IsPostPayment. No PSP
                                        // capture or cancel runs on this path.
                                        notFinalizedTransaction.Status =
                                            TransactionStatusEnum.FLEET_ABORTED.ToString();

                                        //handle result - true or false
                                        handleResult = false;

                                        var message = "FleetNet Error.";

                                        Log.Socket.Debug(message);
                                        Result.ActionCodeText = message;
                                        Result.ActionCode = response.Code;
                                    }
                                    else
                                    {
                                        notFinalizedTransaction.Status = TransactionStatusEnum.COMPLETED.ToString();
                                    }

                                

                                    Log.Socket.Debug("The CardFinancialAdvice request was successfull.");

                                  
                                        // These lines are logged whether or not the user ID is
                                        // set. The active path logs them only when a user is
                                        // present.
                                        Log.Socket.Info("AID: " + AID + "  Total Amount:" + CardServiceRequest.TotalAmount.Value);
                                        if (product != null)
                                        {
                                            Log.Socket.Info("AID: " + AID + "  SaleItem Name:" + product.AdditionalProductInfo);
                                            Log.Socket.Info("AID: " + AID + "  SaleItem Product Code:" + product.ProductCode);
                                            Log.Socket.Info("AID: " + AID + "  SaleItem Quantity:" + product.Quantity);
                                            Log.Socket.Info("AID: " + AID + "  SaleItem Unit Price:" + product.UnitPrice);
                                            Log.Socket.Info("AID: " + AID + "  SaleItem Unit Measure:" + product.UnitMeasure);
                                        }
                                   

                                    // The CeW confirm-stop sequence matches the active path,
                                    // except that only the not-finalized row gets
                                    // CeWConfirmStopSent; the Transaction row's flag is not
                                    // touched.
                                    if (notFinalizedTransaction.CeWTransactionID != null)
                                    {
                                        IRestResponse responseGetTransaction = GetTransactionDetails(GeneralSettings.CeWGetTransactionDetails, "fueling", (string)notFinalizedTransaction.CeWTransactionID);

                                        String statusCodeTransactionResponse = responseGetTransaction.StatusCode.ToString();
                                        CarEWalletTransactionDetails responseObjectTransactionDetails = JsonConvert.DeserializeObject<CarEWalletTransactionDetails>(responseGetTransaction.Content);

                                        if (statusCodeTransactionResponse == "OK" && responseObjectTransactionDetails.actions.confirm_stop == null)
                                        {

                                            if (product != null)
                                            {
                                                UniquePrice uniquePrice = db.UniquePrices.Where(x => x.UserId == notFinalizedTransaction.UserId && x.ArticleCode == product.ProductCode).FirstOrDefault();
                                                String convertedQuantity = ConvertionToDotDecimal(product.Quantity.ToString());
                                                String convertedUnitPrice = ConvertionToDotDecimal(product.UnitPrice.ToString());
                                                String convertedVolumeAmount = ConvertionToDotDecimal(CardServiceRequest.TotalAmount.Value.ToString());

                                                if (uniquePrice != null)
                                                {
                                                    String convedUniqueValue = ConvertionToDotDecimal(uniquePrice.Value.ToString());

                                                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                                                    IRestResponse responseConfirmStop = ConfirmStopPostMethod(GeneralSettings.CeWConfirmStopURL, notFinalizedTransaction.CeWTransactionID, product.AdditionalProductInfo, product.UnitMeasure.ToString(), product.Quantity, product.UnitPrice, CardServiceRequest.TotalAmount.Value, uniquePrice.Type, uniquePrice.Type, uniquePrice.Value, CardServiceRequest.TotalAmount.Value, CardServiceRequest.TotalAmount.Currency.ToString());
                                                    String statusCodeConfirmStop = responseConfirmStop.StatusCode.ToString();

                                                    if (statusCodeConfirmStop == "OK")
                                                    {
                                                        Log.Socket.Info("A CarEWallet transaction was TERMINATED ");
                                                        Log.Socket.Info("Pump:" + notFinalizedTransaction.PumpNumber);
                                                        Log.Socket.Info("UserId:" + notFinalizedTransaction.UserId);
                                                        Log.Socket.Info("FuelingAmount:" + convertedVolumeAmount.ToString());
                                                        Log.Socket.Info("Quantity:" + convertedQuantity);
                                                        Log.Socket.Info("Fuel type:" + product.AdditionalProductInfo);
                                                        Log.Socket.Info("TransactionId:" + notFinalizedTransaction.CeWTransactionID);


                                                        // Only the not-finalized row's flag is set. The
                                                        // SaveChanges at the end of this path persists it.
                                                        notFinalizedTransaction.CeWConfirmStopSent = true;
                                                    }
                                                    else
                                                    {
                                                        Log.Socket.Debug("CarEWallet ConfirmStop Call Denied  Error: " + responseConfirmStop.Content);
                                                    }

                                                }
                                                else //UniqueValue = null
                                                {
                                                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                                                    IRestResponse responseConfirmStopNoDiscount = ConfirmStopNoDiscountPostMethod(GeneralSettings.CeWConfirmStopURL, notFinalizedTransaction.CeWTransactionID, product.AdditionalProductInfo, product.UnitMeasure.ToString(), product.Quantity, product.UnitPrice, CardServiceRequest.TotalAmount.Value, CardServiceRequest.TotalAmount.Currency.ToString());

                                                    String statusCodeConfirmStopNoDiscount = responseConfirmStopNoDiscount.StatusCode.ToString();

                                                    if (statusCodeConfirmStopNoDiscount == "OK")
                                                    {
                                                        Log.Socket.Info("A CarEWallet transaction was TERMINATED ");
                                                        Log.Socket.Info("TransactionId:" + notFinalizedTransaction.CeWTransactionID);
                                                        Log.Socket.Info("Pump:" + notFinalizedTransaction.PumpNumber);
                                                        Log.Socket.Info("UserId:" + notFinalizedTransaction.UserId);
                                                        Log.Socket.Info("FuelingAmount:" + convertedVolumeAmount.ToString());
                                                        Log.Socket.Info("Quantity:" + convertedQuantity);
                                                        Log.Socket.Info("Fuel type:" + product.AdditionalProductInfo);

                                                        notFinalizedTransaction.CeWConfirmStopSent = true;
                                                    }
                                                    else
                                                    {
                                                        Log.Socket.Debug("CarEWallet ConfirmStop No Discount Call Denied  Error: " + responseConfirmStopNoDiscount.Content);
                                                    }
                                                }


                                            }
                                            else
                                            {
                                                String convertedNullvalueString = ConvertionToDotDecimal("0.0");
                                                decimal convertedNullValue = decimal.Parse(convertedNullvalueString);
                                                IRestResponse responseConfirmStopNoDiscount = ConfirmStopNoDiscountPostMethod(GeneralSettings.CeWConfirmStopURL, notFinalizedTransaction.CeWTransactionID, "", "", convertedNullValue, convertedNullValue, convertedNullValue, "");
                                                String statusCodeConfirmStopNoDiscount = responseConfirmStopNoDiscount.StatusCode.ToString();

                                                if (statusCodeConfirmStopNoDiscount == "OK")
                                                {
                                                    Log.Socket.Info("A CarEWallet transaction was TERMINATED - the product from CardFinancialAdvice is null");
                                                    Log.Socket.Info("TransactionId:" + notFinalizedTransaction.CeWTransactionID);
                                                    Log.Socket.Info("Pump:" + notFinalizedTransaction.PumpNumber);
                                                    Log.Socket.Info("UserId:" + notFinalizedTransaction.UserId);
                                                    Log.Socket.Info("FuelingAmount: ");
                                                    Log.Socket.Info("Quantity:");
                                                    Log.Socket.Info("Fuel type:");

                                                    notFinalizedTransaction.CeWConfirmStopSent = true;
                                                }
                                                else
                                                {
                                                    Log.Socket.Debug("CarEWallet ConfirmStop No Discount Call Denied  Error: " + responseConfirmStopNoDiscount.Content);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Log.Socket.Debug("CarEWallet The Confirm Stop was already called - CardFinancialAdvice Case" + responseGetTransaction.Content);
                                        }
                                    } //ENC  OF CWTRANSACTION ID NULL in case of user transact
                                
                                
                                

                                /* START OF THE WEAT CASE OF PAYMENT SETTLEMENT IN NOT FINALIZED TRANSACTION */
                                if (notFinalizedTransaction.ThirdParty == "WEAT")
                                {
                                        // The WEAT settlement mirrors the active path, but the
                                        // Transaction is found by TransactionGuid instead of
                                        // WEATSessionID, and the station by the not-finalized
                                        // row's CardAcceptorID.
                                        Log.Socket.Info("WEAT - Inside Not Finalized Transaction Card Financial Advice with guid =  " + notFinalizedTransaction.Guid);
                                        var existingTransaction = db.Transactions.Where(t => t.Guid == notFinalizedTransaction.TransactionGuid).FirstOrDefault();
                                        // Same guard as on the active path: the step is skipped
                                        // once WEATPaymentSettlement is true or when no
                                        // Transaction row matches.
                                        if (existingTransaction != null && (existingTransaction.WEATPaymentSettlement == false || existingTransaction.WEATPaymentSettlement == null))
                                    {
                                        var stationNotFinalized = db.Stations.Where(s => s.CardAcceptorID == notFinalizedTransaction.CardAcceptorID).FirstOrDefault();
                                        var weatCardAccId = stationNotFinalized.WEATStationID;

                                        if (weatCardAccId != null)
                                        {
                                            // Built exactly as on the active path, with a fresh
                                            // requestId and timestamp, the site and session IDs,
                                            // the payment token, and the total formatted to two
                                            // decimals and normalized.
                                            var paymentsettlement =
                                                new WEATPaymentSettlementRequestModel
                                                {
                                                    requestType = "PAYMENT-SETTLEMENT",
                                                    version = GeneralSettings.WEATVersion,
                                                    sender = GeneralSettings.WEATSender,
                                                    requestId = Guid.NewGuid().ToString(),
                                                    sessionId = existingTransaction.WEATSessionID,
                                                    timeStamp =
                                                        new DateTimeOffset(DateTime.UtcNow).ToString(
                                                            GeneralSettings.WEATTimeFormat),
                                                    siteId = weatCardAccId,

                                                    Content = new WEATPaymentSettlementContentModel
                                                    {
                                                        CardValues = new WEATPaymentSettlementCardValuesModel
                                                        {
                                                            paymentToken = existingTransaction.PaymentToken,
                                                            
                                                        },

                                                        TotalAmount = new WEATPaymentSettlementTotalAmountModel
                                                        {
                                                            amount =
                                                                WEATConvertionToDotDecimal(
                                                                    CardServiceRequest.TotalAmount.Value.ToString("0.00")),
                                                            currency = CardServiceRequest.TotalAmount.Currency.ToString(),
                                                            fiscalReceipt = existingTransaction.WEATFiscalReceipt.ToString()
                                                        }

                                                    }
                                                };

                                            string goodsGroupCode;

                                            if (product != null)
                                            {

                                                Terminal wterminal = db.Terminals.Find(existingTransaction.TerminalGuid);

                                                if (wterminal != null && existingTransaction.PumpNumber != null)
                                                {
                                                    var wpump = db.Pumps.Where(
                                                        p => p.TerminalGuid == wterminal.Guid &&
                                                             p.PumpNumber == existingTransaction.PumpNumber).FirstOrDefault();

                                                    if (wpump != null)
                                                    {
                                                        var productLinks = db.ProductPumpLinks.Where(p => p.PumpGuid == wpump.Guid);


                                                        if (productLinks != null)
                                                        {
                                                            foreach (var productLink in productLinks)
                                                            {
                                                                var wproduct = db.Products.Where(p => p.Guid == productLink.ProductGuid && p.ProductCode == product.ProductCode).FirstOrDefault();
                                                                if (wproduct != null)
                                                                {
                                                                    existingTransaction.WEATProductCode = wproduct.WEATProductCode;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                var saleItemType = new WEATPaymentSettlementSaleItemModel();
                                                // Digit runs are padded to three digits as on the
                                                // active path; for example, "G7" becomes "G007".
                                                goodsGroupCode = Regex.Replace(existingTransaction.WEATProductCode ?? product.ProductCode, @"\d+", me =>
                                                    int.Parse(me.Value).ToString("000"));
                                                saleItemType.itemId = "F001";
                                                saleItemType.pumpNumber = existingTransaction.PumpNumber.ToString();
                                                saleItemType.indexOfFuelingProcess = existingTransaction.Guid.ToString();
                                                saleItemType.goodsGroupCode = goodsGroupCode;
                                                saleItemType.amount = WEATConvertionToDotDecimal(CardServiceRequest.TotalAmount.Value.ToString("0.00"));


                                                switch (product.UnitMeasure.ToString())
                                                {
                                                    case "LTR":
                                                        saleItemType.unitOfMeasure = "LT";
                                                        break;
                                                    case "KGM":
                                                        saleItemType.unitOfMeasure = "KG";
                                                        break;
                                                    case "EA":
                                                        saleItemType.unitOfMeasure = "PC";
                                                        break;
                                                    default:
                                                        saleItemType.unitOfMeasure = product.UnitMeasure.ToString();
                                                        break;
                                                }

                                                saleItemType.unitPrice = WEATConvertionToDotDecimal(product.UnitPrice.ToString());
                                                // Quantity is again derived as total over unit
                                                // price; for example, 30.00 / 1.50 gives "20.00",
                                                // and a zero unit price gives "0.00".
                                                saleItemType.quantity = WEATConvertionToDotDecimal(CardServiceRequest.TotalAmount.Value.ToString() != null && product.UnitPrice != (decimal)0.00 ? ((CardServiceRequest.TotalAmount.Value) / (product.UnitPrice)).ToString("0.00") : ((int)0).ToString());


                                                // goodsGroupClearText falls back to "-" when no
                                                // product linked to the pump has the sale item's
                                                // code.
                                                var prod = new com.selvenex.services.mppa.datamodel.Product();
                                                var pump = db.Pumps.Where(p => p.TerminalGuid == existingTransaction.TerminalGuid && p.PumpNumber == existingTransaction.PumpNumber).FirstOrDefault();

                                                if (pump != null)
                                                {
                                                    var existingProductPumpLinks = db.ProductPumpLinks.Where(l => l.PumpGuid == pump.Guid);
                                                    foreach (var productPL in existingProductPumpLinks)
                                                    {
                                                        var firstProduct = db.Products.AsQueryable().Where(p => p.Guid == productPL.ProductGuid).FirstOrDefault();
                                                        if(firstProduct.ProductCode == product.ProductCode)
                                                        {
                                                            prod = firstProduct as com.selvenex.services.mppa.datamodel.Product;
                                                            break;
                                                        }
                                                    }

                                                }

                                                saleItemType.goodsGroupClearText = prod.WEATProductInfo != null ? prod.WEATProductInfo : "-";

                                                paymentsettlement.Content.SaleItem = new List<WEATPaymentSettlementSaleItemModel> { saleItemType };
                                            }


                                                // Serialization and storage happen only when the
                                                // station has a WEATStationID, with the same
                                                // first-row-wins check per site and session.
                                                var jsonSerializer = JsonConvert.SerializeObject(paymentsettlement);
                                                var json = "{ \"MOBILE_PAYMENT_REQUEST\": " + jsonSerializer + " }";

                                                var weatPaymentSettlement = new WEATPaymentSettlement()
                                                {
                                                    Guid = Guid.NewGuid(),
                                                    WEATCardAcceptorId = weatCardAccId,
                                                    WEATSessionId = existingTransaction.WEATSessionID,
                                                    WEATJsonPS = json
                                                };

                                                try
                                                {
                                                    var weatpaymentsettlement =
                                                            db.WEATPaymentSettlements.Where(
                                                                ps => ps.WEATCardAcceptorId == weatCardAccId && ps.WEATSessionId == existingTransaction.WEATSessionID)
                                                                .FirstOrDefault();

                                                    if (weatpaymentsettlement == null)
                                                    {
                                                        db.WEATPaymentSettlements.Add(weatPaymentSettlement);
                                                        db.SaveChanges();
                                                    }
                                                }
                                                catch(Exception)
                                                {
                                                    Log.Socket.Error("Error saving the payment settlement in the database " + json);
                                                }
                                        }
                                    }
                                }
                                }
                                // This check sits outside the amount condition, so the TWINT
                                // confirmation runs even for a negative TotalAmount, and its
                                // result overwrites handleResult.
                                if (notFinalizedTransaction.ThirdParty == "TWINT")
                                {
                                    var status1 = new ResponseStatus();

                                    TWINTClass twintClass = new TWINTClass();
                                    // ConfirmOrder gets the request's total and the pairing ID
                                    // from the Transaction row, and .Result blocks until it
                                    // completes.
                                    Transaction transaction = db.Transactions.Where(t => t.Guid == notFinalizedTransaction.TransactionGuid).FirstOrDefault();
                                    com.selvenex.services.mppa.core.Assets.TWINTClass tw = twintClass;
                                    string merchantId = station.MerchantID;
                                    string cardAcceptorId = station.CardAcceptorID;
                                    decimal totalAmount = CardServiceRequest.TotalAmount.Value;
                                    string twintPairingId = transaction.TWINTPairingId;
                                    Guid twintTransactionGuid = Guid.Parse(notFinalizedTransaction.TransactionGuid.ToString());

                                    status1 = tw.ConfirmOrder(merchantId, cardAcceptorId, totalAmount, twintPairingId, twintTransactionGuid).Result;

                                    if (status1.Status == ResponseStatusEnum.failure)
                                    {

                                        handleResult = false;
                                    }
                                    else
                                    {
                                        handleResult = true;
                                    }
                                }

                                // The response time is written last. The save below then persists
                                // everything still pending on this path.
                                notFinalizedTransaction.CardFinancialAdviceResponseTime = DateTime.UtcNow;
                                    notFinalizedTransaction.LastMessageTime = notFinalizedTransaction.CardFinancialAdviceResponseTime;
                                    //save changes to db
                                    try
                                    {
                                        // SaveChanges persists the status, timestamps, Transaction
                                        // updates and flags from the whole path at once. SetResult
                                        // runs only after the save succeeds.
                                        db.SaveChanges();

                                        //WCF
                                        ClientRequestsHelper.CardFinancialAdviceRequest.SetResult(
                                            notFinalizedTransaction.UserId,
                                            notFinalizedTransaction.CardAcceptorID, notFinalizedTransaction.WorkstationID,
                                            notFinalizedTransaction.PumpNumber.ToString(), notFinalizedTransaction.CeWTransactionID,
                                            status);
                                    }
                                    catch (DbEntityValidationException ex)
                                    {
                                        // Validation errors and every other save error both fail
                                        // the advice and skip SetResult.
                                        handleResult = false;
                                        Log.Socket.Error("There was an error when updating the database: " + ex);
                                        ExceptionHelper.LogDbEntityValidationException(ex);
                                    }
                                    catch (Exception ex)
                                    {
                                        handleResult = false;
                                        Log.Socket.Error("There was an error when updating the database: " + ex);
                                    }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions not caught by the inner handlers end up here and fail the advice,
                // with only their message logged. These include failures in the lookups, in
                // CheckTerminal, in IdGenerator, and in the not-finalized path's FleetNet, CeW and
                // TWINT steps.
                handleResult = false;
                Log.Socket.Error(("There was an error at processing the CardFinancialAdvice message: " + ex.Message));
            }

            Log.Socket.Debug("Finished processing CardFinancialAdvice request message.");

            // handleResult maps to Success or Failure here, overwriting whatever the branches
            // above wrote into OverallResult.
            Result.OverallResult = handleResult ? RequestResultType.Success : RequestResultType.Failure;
        }

        /// <summary>
        /// Confirms the request arrived over the socket that SiteMobileApplicationPoolSSL holds for
        /// its card acceptor and workstation. A missing entry fails with action code "949" and an
        /// explanatory text.
        /// </summary>
        private bool CheckSMA(Socket socket)
        {
            var sma = SiteMobileApplicationPoolSSL.Get(CardServiceRequest.CardAcceptorID, CardServiceRequest.WorkstationID);

            if (sma == null)
            {
                Log.Socket.Debug(string.Format("The terminal with WorkStatioID = {0} and CardAcceptorId = {1} could not be found in SMA pool.", CardServiceRequest.WorkstationID, CardServiceRequest.CardAcceptorID));

                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCode = "949";
                Result.ActionCodeText = "Terminal is not logged in (could not be found in SMA Pool)";

                return false;
            }

            // Sockets are compared by reference, so the pooled entry must hold this exact Socket
            // object. A request for the same IDs on any other connection is refused, and no
            // ActionCode is set.
            if (sma.Socket != socket)
            {
                Log.Socket.Debug(string.Format("SMA with WorkstationID {0} and CardAcceptorID = {1} is already logged in on another socket.", CardServiceRequest.WorkstationID, CardServiceRequest.CardAcceptorID));

                Result.OverallResult = RequestResultType.Failure;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Finalizes the Transaction row by recording the request's total and currency and, when a
        /// sale item exists, its code, unit, price, VAT and name. It then stamps EndDateTime and
        /// SUCCEEDED. For WEAT customers the WEAT product code is refreshed first from the pump's
        /// linked products. Changes are only tracked, and the caller's SaveChanges persists them.
        /// </summary>
        private void UpdateDbTransaction(MPPAEntities db, Guid transactionGuid, SaleItemType product)
        {
            // Find returns null for an unknown GUID, and the next line then throws a
            // NullReferenceException, which the caller's catch turns into a failed advice.
            var dbTransaction = db.Transactions.Find(transactionGuid);
            dbTransaction.TotalAmount = CardServiceRequest.TotalAmount.Value;
            dbTransaction.Currency = CardServiceRequest.TotalAmount.Currency.ToString();

            if (product != null)
            {
                // ExternalCustomer, not ThirdParty, selects this mapping step.
                if (dbTransaction.ExternalCustomer == "WEAT")
                {
                    Terminal terminal = db.Terminals.Find(dbTransaction.TerminalGuid);

                    if (terminal != null && dbTransaction.PumpNumber != null)
                    {
                        var pump = db.Pumps.Where(
                            p => p.TerminalGuid == terminal.Guid &&
                                 p.PumpNumber == dbTransaction.PumpNumber).FirstOrDefault();

                        if (pump != null)
                        {
                            var productLinks = db.ProductPumpLinks.Where(p => p.PumpGuid == pump.Guid);
                         

                            if (productLinks != null)
                            {
                                // Every matching link overwrites the code, so when several linked
                                // products share the sale item's code, the last one read is kept.
                                foreach (var productLink in productLinks)
                                {
                                    var wproduct = db.Products.Where(p => p.Guid == productLink.ProductGuid && p.ProductCode == product.ProductCode).FirstOrDefault();
                                    if (wproduct != null)
                                    {
                                        dbTransaction.WEATProductCode = wproduct.WEATProductCode;
                                    }
                                }
                            }
                        }
                    }
                }

                // Product details are copied only when a sale item exists. UnitMeasure and
                // VATAmount are stored as their string forms.
                dbTransaction.ProductCode = product.ProductCode;
                dbTransaction.ProductUnitMeasure = product.UnitMeasure.ToString();
                dbTransaction.ProductUnitPrice = product.UnitPrice;
                dbTransaction.ProductVATAmount = product.VATAmount.ToString();
                dbTransaction.ProductName = product.AdditionalProductInfo;
            }

            dbTransaction.EndDateTime = DateTime.UtcNow;
            // SUCCEEDED is what the Transactions-only path checks to skip a transaction that was
            // already finalized. EndDateTime above is set in UTC on each call.
            dbTransaction.Status = TransactionStatusEnum.SUCCEEDED.ToString();
        }
    }
}
