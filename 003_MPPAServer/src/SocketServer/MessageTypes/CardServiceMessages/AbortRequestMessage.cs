/*
 * Handles an abort request from a card service terminal. HandleRequestOperation finds the terminal
 * and the transaction being aborted in the MPPA database. It marks that transaction aborted,
 * cancels its pending timeout timers and records the outcome in Result, which CreateResponse later
 * turns into a CardServiceResponse. A six-digit numeric match code selects a BLIK path that
 * refunds through BlikPaymentClass; other requests are resolved through the active or
 * not-finalized transaction status tables, sending a FleetNet reversal advice for above-site
 * stations and a zero-amount CarEWallet confirm stop over REST where a CarEWallet transaction id
 * is stored. HandleRequestOperation must run before CreateResponse, which throws while Result is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.datamodel;
using log4net.Plugin;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using System.Net.Sockets;
using com.selvenex.services.mppa.core.FleetNetHandler;
using System.Globalization;
using com.selvenex.services.mppa.businessLayer.Models.BlikPayment;
using System.Security.Policy;
using System.Net.Http;
using System.Net;
using com.selvenex.services.mppa.core.Assets;
using RestSharp;
using Newtonsoft.Json;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.CardServiceMessages
{
    /// <summary>
    /// Each instance wraps one CardServiceRequest. Result is the state shared between the request
    /// handler that fills it and CreateResponse that reads it.
    /// </summary>
    public class AbortRequestMessage : CardServiceMessageHandler
    {
        /// <summary>
        /// The request is only stored here. Later code reads WorkstationID, CardAcceptorID, POSData
        /// and ReferenceNumber exactly as received, with no checks in this constructor.
        /// </summary>
        public AbortRequestMessage(CardServiceRequest cardServiceRequest)
        {
            CardServiceRequest = cardServiceRequest;

        }

        public override void HandleResponseOperation(Socket socket)
        {
        }
        #region CEW
        /// <summary>
        /// Obtains an OAuth access token with a client-credentials grant posted as form fields.
        /// Returns null when the call does not complete, the status is not 200, the body is empty,
        /// or the body deserializes to null; otherwise it returns the access_token field of the
        /// deserialized CarEWalletToken.
        /// </summary>
        public string GetToken()
        {
            var client = new RestClient(GeneralSettings.CeWTokenURL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Cookie", "stsservicecookie=estsfd; fpc=ArqOFEsZjBFOvUBGdTHdbFGv6g4XAQAAAG906tYOAAAAy2stmAEAAADGdOrWDgAAAPyOTuYBAAAAXXXq1g4AAAA; x-ms-gateway-slice=prod");
            // Client id, secret and scope come from GeneralSettings, so a wrong setting shows up
            // only as a null token, not as an exception here.
            request.AddParameter("client_id", GeneralSettings.CeWClientID);
            request.AddParameter("client_secret", GeneralSettings.CeWClientSecret);
            request.AddParameter("scope", GeneralSettings.CeWScope);
            request.AddParameter("grant_type", "client_credentials");
            IRestResponse response = client.Execute(request);
            // All three checks must pass before deserializing. A transport failure or a non-200
            // reply, such as 401, returns null instead of throwing.
            if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != HttpStatusCode.OK || string.IsNullOrEmpty(response.Content))
                return null;
            CarEWalletToken jsonResponse = JsonConvert.DeserializeObject<CarEWalletToken>(response.Content);
            return jsonResponse?.access_token;

        }
        /// <summary>
        /// Posts a confirm stop to the given CarEWallet URL with a JSON body built by string
        /// concatenation. The response is returned unchecked, and callers read its StatusCode.
        /// </summary>
        public IRestResponse ConfirmStopNoDiscountPostMethod(string URL, string businessTransactionID, string fuel_type_refuelled, string fuelAmountUnit, decimal? fuelAmountValue, decimal? productUnitPrice, decimal? fuelingAmountTotal, string currency)
        {

            var client = new RestClient(URL);

            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            // A new token is fetched on every call. If GetToken returns null, concatenation turns
            // null into an empty string, so the header is sent as "Bearer " with no token.
            string token = GetToken();
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Content-Type", "application/json");
            // The body holds business_transaction_id, fuel_type_refuelled, a fuel_amount object
            // with unit and value, and a price object with unit_price, total and unit. Strings are
            // quoted and decimals are inserted unquoted through their default ToString. The
            // callers in this class pass empty strings for fuel type, unit and currency, and the
            // same parsed zero for all three amounts.
            request.AddParameter("application/json", "{\r\n  \"business_transaction_id\": \"" + businessTransactionID + "\",\r\n" +
                " \"fuel_type_refuelled\": \"" + fuel_type_refuelled + "\"" + ", \r\n" +
                "  \"fuel_amount\": {\r\n    \"unit\": \"" + fuelAmountUnit + "\",\r\n    \"value\": " + fuelAmountValue + "\r\n  },\r\n" +
                "  \"price\": {\r\n    \"unit_price\": " + productUnitPrice + ", \r\n    \"total\": " + fuelingAmountTotal + ",\r\n" +
                "    \"unit\": \"" + currency + "\"\r\n  }\r\n}", ParameterType.RequestBody);

            // Execute returns the response rather than throwing on a transport error. A failed
            // call therefore reaches the caller as a status other than OK.
            IRestResponse response = client.Execute(request);
            return response;
        }
        /// <summary>
        /// Normalises a number string so that a dot is the decimal separator. Spaces are removed,
        /// and the thousands separator is dropped when both separators appear. A comma is turned
        /// into a dot only under the listed cultures, and ".00" is appended when no separator is
        /// left.
        /// </summary>
        public string ConvertionToDotDecimal(string number)
        {
            number = number.Replace(" ", string.Empty);
            // IndexOf returns -1 when a character is absent. So this branch runs when a dot comes
            // before a comma, or when there is a comma but no dot. Example: "1.234,56" has its dot
            // at 1 and comma at 5, so dots are removed, giving "1234,56".
            if (number.IndexOf(".") < number.IndexOf(","))
            {
                number = number.Replace(".", string.Empty);
            }
            else if (number.Contains(',') && number.Contains('.') && (number.IndexOf(',') < number.IndexOf('.')))
            {
                // Reached only when both characters are present and the comma comes first.
                // Example: "1,234.56" has its comma at 1 and dot at 5, so commas are removed,
                // giving "1234.56".
                number = number.Replace(",", string.Empty);
            }



            // In both culture groups a remaining comma becomes a dot, so "1234,56" becomes
            // "1234.56". Under any other current culture a comma is left unchanged.
            if (CultureInfo.CurrentCulture.ToString().Equals("en-US") || CultureInfo.CurrentCulture.ToString().Equals("en-GB"))
            {
                number = number.Replace(',', '.');
            }
            else if (CultureInfo.CurrentCulture.ToString().Equals("de-DE") || CultureInfo.CurrentCulture.ToString().Equals("fr-FR") || CultureInfo.CurrentCulture.ToString().Equals("de-AT"))
            {
                number = number.Replace(',', '.');
            }

            // A plain integer gets a decimal part. Example: "1234" has no dot or comma, so it
            // becomes "1234.00". An input such as "0.0" already holds a dot and is returned as is.
            if (!number.Contains(".") && !number.Contains(","))
            {
                number += ".00";
            }


            return number;


        }
        #endregion
        /// <summary>
        /// Builds the reply sent back to the terminal from the stored Result and the original
        /// request. Request identity fields are echoed back, the terminal id is taken from Result,
        /// and authorization details are added only on failure.
        /// </summary>
        public override CardServiceResponse CreateResponse()
        {
            // Precondition: HandleRequestOperation must have run first, because it is the only
            // code shown that creates Result.
            if (Result == null)
            {
                Assets.Log.Socket.Error("Message must be proccessed first");
                throw new Exception("Message must be proccessed first");
            }

            CardServiceResponse cardServiceResponse = new CardServiceResponse();
            // With no request, the response carries only OverallResult and, on failure, the tender
            // section. RequestType, RequestID and the terminal are left unset.
            if (CardServiceRequest != null)
            {
                cardServiceResponse.RequestType = CardServiceRequest.RequestType;
                cardServiceResponse.RequestID = CardServiceRequest.RequestID;

                #region optional fields
                if (CardServiceRequest.CardAcceptorID != null)
                    cardServiceResponse.CardAcceptorID = CardServiceRequest.CardAcceptorID;

                if (CardServiceRequest.WorkstationID != null)
                    cardServiceResponse.WorkstationID = CardServiceRequest.WorkstationID;
                #endregion

                // Result.CardServiceResponseTerminal is set only on the paths that found and
                // aborted a transaction, so failure responses normally carry no terminal.
                if (Result.CardServiceResponseTerminal != null)
                    cardServiceResponse.Terminal = new CardServiceResponseTerminal()
                    {
                        TerminalID = Result.CardServiceResponseTerminal.TerminalID
                    };
            }

            cardServiceResponse.OverallResult = Result.OverallResult;

            // Failures carry ActionCode and ActionCodeText inside the Tender authorization,
            // stamped with the current UTC time. For example, a BLIK refund that returned null
            // reports action code 193 with "Validation failed".
            if (Result.OverallResult != RequestResultType.Success)
            {
                //fill tender section just when something went wrong


                cardServiceResponse.Tender = new CardServiceResponseTender();
                cardServiceResponse.Tender.Authorization = new CardServiceResponseTenderAuthorization();
                cardServiceResponse.Tender.Authorization.ActionCode = Result.ActionCode;
                cardServiceResponse.Tender.Authorization.ActionCodeText = Result.ActionCodeText;
                cardServiceResponse.Tender.Authorization.TimeStamp = DateTime.UtcNow;
            }

            // Compares the enum name as text. Every non-Success result, including Failure, is
            // logged at Debug level.
            if (!(cardServiceResponse.OverallResult.ToString()).Equals("Success"))
                Assets.Log.Socket.Debug(string.Format("The OverallResult of the response message is set to '{0}'.", cardServiceResponse.OverallResult.ToString()));

            return cardServiceResponse;
        }
        /// <summary>
        /// Resolves which transaction the terminal is aborting and updates it in one MPPAEntities
        /// context. Changes are committed only by the SaveChanges calls on the successful paths, so
        /// early returns and failure branches leave the database unchanged.
        /// </summary>
        public override void HandleRequestOperation(Socket socket)
        {
            // A fresh Result is created on every call, so CreateResponse never sees values from an
            // earlier request handled by this instance.
            Result = new Result();
            using (var entities = new MPPAEntities())
            {
                // When no terminal is returned, the method returns at once. Result then keeps
                // whatever state it holds after CheckTerminal, and no database change is made.
                var terminal = CheckTerminal(CardServiceRequest.WorkstationID, CardServiceRequest.CardAcceptorID, entities);
                if (terminal == null)
                    return;

                int transactionMatchCode;
                // The BLIK path needs a match code that parses as an int and is exactly six
                // characters long. For example, "123456" qualifies, while "12345" or "ABC123" fall
                // through to the card-transaction path.
                if (int.TryParse(CardServiceRequest.POSData.TransactionMatchCode, out transactionMatchCode) && CardServiceRequest.POSData.TransactionMatchCode.Length == 6)
                {
                    int referenceNumber;
                    // An unparsable ReferenceNumber fails the request with only ActionCodeText set
                    // and leaves ActionCode empty.
                    if (!int.TryParse(CardServiceRequest.ReferenceNumber, out referenceNumber))
                    {
                        Result.OverallResult = RequestResultType.Failure;
                        Result.ActionCodeText = $"ReferenceNumber {CardServiceRequest.ReferenceNumber} can not be parsed into int";
                        Assets.Log.Socket.Error($"ReferenceNumber {CardServiceRequest.ReferenceNumber} can not be parsed into int");
                        return;
                    }

                    // The BLIK indoor timer for this workstation is cancelled before the lookup.
                    // It is therefore stopped even when no matching transaction is found below.
                    BlikAuthIndoorTimeoutTimerPool.RemoveElement(CardServiceRequest.WorkstationID);
                    // A BLIK transaction is identified by both its mobile auth request id, taken
                    // from ReferenceNumber, and its match code.
                    Transaction transaction = entities.Transactions.Where(t => t.MobileAuthRequestID == referenceNumber && t.TransactionMatchCode == CardServiceRequest.POSData.TransactionMatchCode).FirstOrDefault();
                    if (transaction != null)
                    {
                        BlikPaymentClass blikPayment = new BlikPaymentClass();
                        // Blocks on the asynchronous refund by reading .Result. The casts require
                        // TotalAmount and IdSale to hold values on the stored transaction.
                        var result = blikPayment.BlikRefunds((decimal)transaction.TotalAmount, (int)transaction.IdSale, terminal).Result;
                        if (result == null)
                        {
                            // A null refund result is reported as action code 193 with failure,
                            // and the transaction is left untouched.
                            Result.ActionCode = 193.ToString();
                            Result.ActionCodeText = "Validation failed";
                            Result.OverallResult = RequestResultType.Failure;
                        }
                        else
                        {

                            // BLIK aborts use their own BLIK_ABORTED status rather than ABORTED.
                            transaction.Status = TransactionStatusEnum.BLIK_ABORTED.ToString();
                            Result.CardServiceResponseTerminal = new CardServiceResponseTerminal()
                            {
                                TerminalID = CardServiceRequest.WorkstationID
                            };
                            // When the request carries a Tender, its authorization action code is
                            // echoed into both Result and the transaction, and it may be null.
                            // Without a Tender the code is 1042.
                            if (CardServiceRequest.Tender != null)
                            {
                                Result.ActionCode = CardServiceRequest.Tender.Authorization?.ActionCode;
                                transaction.ActionCode = CardServiceRequest.Tender.Authorization?.ActionCode;
                            }
                            else
                                Result.ActionCode = 1042.ToString();

                            Result.OverallResult = RequestResultType.Success;
                            // Removing the matching active-status row takes the transaction out of
                            // the active table. The following SaveChanges commits that removal
                            // together with the status change.
                            var activeTransactionEntity = entities.TransactionActiveStatus.Where(x => x.MobileAuthRequestID == referenceNumber && x.TransactionMatchCode == CardServiceRequest.POSData.TransactionMatchCode).FirstOrDefault();

                            if (activeTransactionEntity != null)
                            {
                                entities.TransactionActiveStatus.Remove(activeTransactionEntity);
                            }
                            entities.SaveChanges();

                        }

                    }
                    else
                    {
                        // No BLIK transaction matches the reference number and match code, so the
                        // request fails with action code 1008.
                        Result.ActionCode = 1008.ToString();
                        Result.OverallResult = RequestResultType.Failure;
                    }
                }
                else
                {

                    // Picks the first active-status row for this acceptor and workstation whose
                    // status is not one of the four final states. If several rows qualify, which
                    // one is taken depends on database order.
                    var activeTransaction = entities.TransactionActiveStatus.Where(x => x.CardAcceptorID == CardServiceRequest.CardAcceptorID
                                                          && x.WorkstationID == CardServiceRequest.WorkstationID && x.Status != "RECEIPT_RECEIVED" && x.Status != "COMPLETED" && x.Status != "ABORTED" && x.Status != "FLEET_ABORTED").FirstOrDefault();

                    if (activeTransaction != null)
                    {
                        Transaction transaction;


                        // Branches on whether the active row itself carries a match code. Rows
                        // without one are resolved by ReferenceNumber further below.
                        if (!String.IsNullOrEmpty(activeTransaction.TransactionMatchCode))
                        {
                            transaction = entities.Transactions.Where(y => y.Guid == activeTransaction.TransactionGuid).FirstOrDefault();
                            if (!String.IsNullOrEmpty(CardServiceRequest.POSData.TransactionMatchCode))
                            {
                                // This is an exact, case-sensitive string comparison of the
                                // request match code with the stored one.
                                if (CardServiceRequest.POSData.TransactionMatchCode.Equals(activeTransaction.TransactionMatchCode))
                                {
                                    var station = entities.Stations.Where(s => s.Guid == terminal.StationGuid).FirstOrDefault();
                                    // AboveSite is compared with true, so a null or false flag
                                    // skips the FleetNet reversal and only the local state is
                                    // changed.
                                    if (station.AboveSite == true)
                                    {
                                        var abortModel = new AbortModel();
                                        // The explicit cast requires ReservePumpRequestTime to be
                                        // set on the active row.
                                        abortModel.LocalTransactionDateTime = (DateTime)activeTransaction.ReservePumpRequestTime;
                                        abortModel.STAN = activeTransaction.STAN;
                                        abortModel.ApprovalCode = activeTransaction.ApprovalCode;
                                        abortModel.AID = activeTransaction.AID;
                                        abortModel.TransactionGuid = activeTransaction.TransactionGuid;
                                        if (transaction != null)
                                        {
                                            abortModel.TransactionAmount = transaction.TotalAmount.ToString();
                                        }
                                        var fleetNetService = new FleetNetHandlerServicesClient();
                                        // The reversal advice is sent to the FleetNet host before
                                        // the local status is changed. It uses the station
                                        // terminal's FleetNetTID and the fixed arguments shown.
                                        var fleetNetResult = fleetNetService.ReversallAdviceRequestToHost(activeTransaction.UserId, abortModel, 0, false, null, "4000", terminal.FleetNetTID);
                                    }
                                    //Transaction state flow
                                    activeTransaction.Status = TransactionStatusEnum.ABORTED.ToString();
                                    activeTransaction.AbortRequestTime = DateTime.UtcNow;
                                    // An empty RequestID is stored as 0. Any other value goes
                                    // through int.Parse, which throws on non-numeric text before
                                    // SaveChanges is reached.
                                    activeTransaction.AbortRequestID = string.IsNullOrEmpty(CardServiceRequest.RequestID) ? 0 : int.Parse(CardServiceRequest.RequestID);
                                    activeTransaction.AbortResponseTime = DateTime.UtcNow;
                                    if (transaction != null)
                                    {
                                        transaction.Status = TransactionStatusEnum.ABORTED.ToString();
                                        // TotalAmount is cleared only after it has been copied
                                        // into the abort model above, so the reversal still
                                        // carries the original amount.
                                        transaction.TotalAmount = null;
                                        transaction.EndDateTime = DateTime.UtcNow;
                                    }
                                    // Transactions with a UserId have timers keyed by user id. The
                                    // others are third-party transactions, whose timers are keyed
                                    // by acceptor id and third party, or by the transaction guid
                                    // as text.
                                    if (activeTransaction.UserId != null)
                                    {
                                        AuthorizeCardTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                        CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                        CardTransactionTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                        AuthorizeIndoorTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                    }
                                    else
                                    {
                                        CardTransactionThirdPartyTimeoutTimerPool.RemoveElement(activeTransaction.CardAcceptorID, activeTransaction.ThirdParty);
                                        AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(activeTransaction.TransactionGuid.ToString());
                                    }

                                    Result.CardServiceResponseTerminal = new CardServiceResponseTerminal()
                                    {
                                        TerminalID = activeTransaction.WorkstationID
                                    };
                                    // As in the BLIK path, a Tender action code is copied to
                                    // Result, the active row and the transaction. Without a Tender
                                    // the code is 1042.
                                    if (CardServiceRequest.Tender != null)
                                    {
                                        Result.ActionCode = CardServiceRequest.Tender.Authorization?.ActionCode;
                                        activeTransaction.ActionCode = CardServiceRequest.Tender.Authorization?.ActionCode;
                                        if (transaction != null)
                                        {
                                            transaction.ActionCode = CardServiceRequest.Tender.Authorization?.ActionCode;
                                        }
                                    }
                                    else
                                        Result.ActionCode = 1042.ToString();

                                    Result.OverallResult = RequestResultType.Success;
                                    // This single save commits the status, abort times, cleared
                                    // amount and action codes together.
                                    entities.SaveChanges();
                                }
                                else
                                {
                                    // When the match codes differ, the timers are still cancelled,
                                    // but nothing is marked aborted and nothing is saved. The
                                    // request fails with action code 1040.
                                    if (activeTransaction.UserId != null)
                                    {
                                        AuthorizeCardTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                        CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                        CardTransactionTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                    }
                                    else
                                    {
                                        CardTransactionThirdPartyTimeoutTimerPool.RemoveElement(activeTransaction.CardAcceptorID, activeTransaction.ThirdParty);
                                        AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(activeTransaction.TransactionGuid.ToString());
                                    }
                                    Result.ActionCode = 1040.ToString();
                                    Result.OverallResult = RequestResultType.Failure;
                                }
                            }
                            else
                            {
                                // The request has no match code, so the transaction is aborted
                                // locally with no FleetNet reversal. Unlike the matching case,
                                // TotalAmount is kept.
                                activeTransaction.Status = TransactionStatusEnum.ABORTED.ToString();
                                activeTransaction.AbortRequestTime = DateTime.UtcNow;
                                activeTransaction.AbortRequestID = string.IsNullOrEmpty(CardServiceRequest.RequestID) ? 0 : int.Parse(CardServiceRequest.RequestID);
                                activeTransaction.AbortResponseTime = DateTime.UtcNow;
                                if (transaction != null)
                                {
                                    transaction.Status = TransactionStatusEnum.ABORTED.ToString();
                                    transaction.EndDateTime = DateTime.UtcNow;
                                }

                                // Without a Tender the action code in this branch is 1039 rather
                                // than 1042.
                                if (CardServiceRequest.Tender != null)
                                {
                                    Result.ActionCode = CardServiceRequest.Tender.Authorization?.ActionCode;
                                    activeTransaction.ActionCode = CardServiceRequest.Tender.Authorization?.ActionCode;
                                    if (transaction != null)
                                    {
                                        transaction.ActionCode = CardServiceRequest.Tender.Authorization?.ActionCode;
                                    }
                                }
                                else
                                    Result.ActionCode = 1039.ToString();
                                // This set of timers does not include
                                // AuthorizeIndoorTimeoutTimerPool, which the matching-code branch
                                // also clears.
                                if (activeTransaction.UserId != null)
                                {
                                    AuthorizeCardTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                    CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                    CardTransactionTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                }
                                else
                                {
                                    CardTransactionThirdPartyTimeoutTimerPool.RemoveElement(activeTransaction.CardAcceptorID, activeTransaction.ThirdParty);
                                    AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(activeTransaction.TransactionGuid.ToString());
                                }
                                Result.CardServiceResponseTerminal = new CardServiceResponseTerminal()
                                {
                                    TerminalID = activeTransaction.WorkstationID
                                };

                                Result.OverallResult = RequestResultType.Success;
                                // The PIN block, odometer and card id are copied from the active
                                // row only when set there, so existing transaction values are
                                // never overwritten with null.
                                if (transaction != null && activeTransaction.EncryptedPIN != null)
                                    transaction.EncryptedPIN = activeTransaction.EncryptedPIN;
                                if (transaction != null && activeTransaction.Odometer != null)
                                    transaction.Odometer = activeTransaction.Odometer;
                                if (transaction != null && activeTransaction.CardId != null)
                                    transaction.CardId = activeTransaction.CardId;
                                entities.SaveChanges();
                            }
                        }
                        else
                        {
                            // Here ReferenceNumber goes through int.Parse, so non-numeric text
                            // throws, whereas the BLIK path uses TryParse.
                            int referenceNumber = int.Parse(CardServiceRequest.ReferenceNumber);
                            // This lookup does not filter by status. The reference number may
                            // match either the mobile auth request id or the reserve pump request
                            // id.
                            var activeTrans = entities.TransactionActiveStatus.Where(t => t.CardAcceptorID ==
                                                                    CardServiceRequest.CardAcceptorID && t.WorkstationID == CardServiceRequest.WorkstationID &&
                                                                (t.MobileAuthRequestID == referenceNumber || t.ReservePumpRequestID == referenceNumber)).FirstOrDefault();

                            if (activeTrans != null)
                            {
                                Transaction transactionCEW = entities.Transactions.Where(t => t.Guid == activeTrans.TransactionGuid).FirstOrDefault();
                                var station = entities.Stations.Where(s => s.Guid == terminal.StationGuid).FirstOrDefault();
                                // This builds and sends the same above-site reversal advice as the
                                // match-code branch, with the amount copied before it is cleared
                                // below.
                                if (station.AboveSite == true)
                                {
                                    var abortModel = new AbortModel();
                                    abortModel.LocalTransactionDateTime = (DateTime)activeTrans.ReservePumpRequestTime;
                                    abortModel.STAN = activeTrans.STAN;
                                    abortModel.ApprovalCode = activeTrans.ApprovalCode;
                                    abortModel.AID = activeTrans.AID;
                                    abortModel.TransactionGuid = activeTrans.TransactionGuid;
                                    if (transactionCEW != null)
                                    {
                                        abortModel.TransactionAmount = transactionCEW.TotalAmount.ToString();
                                    }
                                    var fleetNetService = new FleetNetHandlerServicesClient();
                                    var fleetNetResult = fleetNetService.ReversallAdviceRequestToHost(activeTrans.UserId, abortModel, 0, false, null, "4000", terminal.FleetNetTID);
                                }
                                //Transaction state flow
                                activeTrans.Status = TransactionStatusEnum.ABORTED.ToString();
                                activeTrans.AbortRequestTime = DateTime.UtcNow;
                                activeTrans.AbortRequestID = string.IsNullOrEmpty(CardServiceRequest.RequestID) ? 0 : int.Parse(CardServiceRequest.RequestID);
                                activeTrans.AbortResponseTime = DateTime.UtcNow;
                                if (transactionCEW != null)
                                {
                                    transactionCEW.Status = TransactionStatusEnum.ABORTED.ToString();
                                    transactionCEW.TotalAmount = null;
                                    transactionCEW.EndDateTime = DateTime.UtcNow;
                                }
                                // Only CarEWallet transactions carry a CeWTransactionID. For them
                                // a confirm stop with zero amounts tells the wallet service that
                                // nothing was fuelled.
                                if (activeTrans.CeWTransactionID != null)
                                {
                                    // "0.0" contains a dot and no comma, so it comes back
                                    // unchanged and parses to a zero decimal.
                                    string AmountDouble = ConvertionToDotDecimal("0.0");
                                    var temp = decimal.Parse(AmountDouble);
                                    IRestResponse responseStopNP_CEW = ConfirmStopNoDiscountPostMethod(GeneralSettings.CeWConfirmStopURL, activeTrans.CeWTransactionID, "", "", temp, temp, temp, "");
                                    var confirmStopCodeNP = responseStopNP_CEW.StatusCode.ToString();

                                    // StatusCode.ToString() yields the enum name, so "OK" matches
                                    // HTTP 200. Any other status is logged at Debug level together
                                    // with the response body.
                                    if (confirmStopCodeNP == "OK")
                                    {
                                        businessLayer.Assets.Log.Socket.Info("A CarEWallet transaction was ABORTED by The OPT - Confirm Stop with '0' was called with success");
                                        businessLayer.Assets.Log.Socket.Info("TransactionId:" + activeTrans.CeWTransactionID);
                                    }
                                    else
                                    {
                                        businessLayer.Assets.Log.Socket.Debug("A CarEWallet transaction was ABORTED by the OPT- Confirm Stop with '0' was called with failure " + responseStopNP_CEW.Content);

                                    }
                                    // The flag is set whether or not the confirm stop succeeded.
                                    activeTrans.CeWConfirmStopSent = true;

                                }
                                if (activeTrans.UserId != null)
                                {
                                    AuthorizeCardTimeoutTimerPool.RemoveElement(activeTrans.UserId);
                                    CardTransactionTimeoutTimerPool.RemoveElement(activeTrans.UserId);
                                    CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(activeTrans.UserId);
                                    AuthorizeIndoorTimeoutTimerPool.RemoveElement(activeTrans.UserId);
                                }
                                else
                                {
                                    CardTransactionThirdPartyTimeoutTimerPool.RemoveElement(activeTrans.CardAcceptorID, activeTrans.ThirdParty);
                                    AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(activeTrans.TransactionGuid.ToString());
                                    // A null TransactionGuid is passed as Guid.Empty so the
                                    // generic transaction timer pool always receives a value.
                                    TransactionTimeoutTimerPool.RemoveElement(activeTrans.TransactionGuid ?? Guid.Empty);
                                }
                                Result.CardServiceResponseTerminal = new CardServiceResponseTerminal()
                                {
                                    TerminalID = activeTrans.WorkstationID
                                };

                                Result.OverallResult = RequestResultType.Success;
                                // This save commits the aborted status, the cleared amount and the
                                // confirm-stop flag.
                                entities.SaveChanges();
                            }
                            else
                            {
                                // Falls back to the not-finalized status table with the same
                                // acceptor, workstation and reference matching. SingleOrDefault
                                // throws if more than one row matches.
                                var notFinalizedTransaction = entities.TransactionNotFinalizedStatus.Where(t => t.CardAcceptorID ==
                                        CardServiceRequest.CardAcceptorID && t.WorkstationID == CardServiceRequest.WorkstationID &&
                                    (t.MobileAuthRequestID == referenceNumber || t.ReservePumpRequestID == referenceNumber)).SingleOrDefault();

                                if (notFinalizedTransaction != null)
                                {
                                    Transaction transactionCEW = entities.Transactions.Where(t => t.Guid == notFinalizedTransaction.TransactionGuid).FirstOrDefault();
                                    var station = entities.Stations.Where(s => s.Guid == terminal.StationGuid).FirstOrDefault();
                                    if (station.AboveSite == true)
                                    {
                                        var abortModel = new AbortModel();
                                        // The abort model for a not-finalized row is filled like
                                        // the active-row one, but without AID.
                                        abortModel.LocalTransactionDateTime = (DateTime)notFinalizedTransaction.ReservePumpRequestTime;
                                        abortModel.STAN = notFinalizedTransaction.STAN;
                                        abortModel.ApprovalCode = notFinalizedTransaction.ApprovalCode;
                                        abortModel.TransactionGuid = notFinalizedTransaction.TransactionGuid;
                                        if (transactionCEW != null)
                                        {
                                            abortModel.TransactionAmount = transactionCEW.TotalAmount.ToString();
                                        }
                                        var fleetNetService = new FleetNetHandlerServicesClient();
                                        var fleetNetResult = fleetNetService.ReversallAdviceRequestToHost(notFinalizedTransaction.UserId, abortModel, 0, false, null, "4000", terminal.FleetNetTID);
                                    }
                                    //Transaction state flow
                                    notFinalizedTransaction.Status = TransactionStatusEnum.ABORTED.ToString();
                                    // Not-finalized rows record the abort through LastMessageTime
                                    // rather than the abort request and response times.
                                    notFinalizedTransaction.LastMessageTime = DateTime.UtcNow;
                                    if (transactionCEW != null)
                                    {
                                        transactionCEW.Status = TransactionStatusEnum.ABORTED.ToString();
                                        transactionCEW.TotalAmount = null;
                                        transactionCEW.EndDateTime = DateTime.UtcNow;
                                    }
                                    // This sends the same zero-amount CarEWallet confirm stop as
                                    // the active-row branch, with the flag again set regardless of
                                    // outcome.
                                    if (notFinalizedTransaction.CeWTransactionID != null)
                                    {
                                        string AmountDouble = ConvertionToDotDecimal("0.0");
                                        var temp = decimal.Parse(AmountDouble);
                                        IRestResponse responseStopNP_CEW = ConfirmStopNoDiscountPostMethod(GeneralSettings.CeWConfirmStopURL, notFinalizedTransaction.CeWTransactionID, "", "", temp, temp, temp, "");
                                        var confirmStopCodeNP = responseStopNP_CEW.StatusCode.ToString();

                                        if (confirmStopCodeNP == "OK")
                                        {
                                            businessLayer.Assets.Log.Socket.Info("A CarEWallet transaction was ABORTED by The OPT - Confirm Stop with '0' was called with success");
                                            businessLayer.Assets.Log.Socket.Info("TransactionId:" + notFinalizedTransaction.CeWTransactionID);
                                        }
                                        else
                                        {
                                            businessLayer.Assets.Log.Socket.Debug("A CarEWallet transaction was ABORTED by the OPT - Confirm Stop with '0' was called with failure " + responseStopNP_CEW.Content);

                                        }
                                        notFinalizedTransaction.CeWConfirmStopSent = true;

                                    }
                                    if (notFinalizedTransaction.UserId != null)
                                    {
                                        AuthorizeCardTimeoutTimerPool.RemoveElement(notFinalizedTransaction.UserId);
                                        CardTransactionTimeoutTimerPool.RemoveElement(notFinalizedTransaction.UserId);
                                        AuthorizeIndoorTimeoutTimerPool.RemoveElement(notFinalizedTransaction.UserId);
                                        CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(notFinalizedTransaction.UserId);
                                    }
                                    else
                                    {
                                        // For third-party rows only the indoor and generic
                                        // transaction timers are cleared here, keyed by the
                                        // transaction guid.
                                        AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(notFinalizedTransaction.TransactionGuid.ToString());
                                        TransactionTimeoutTimerPool.RemoveElement(notFinalizedTransaction.TransactionGuid ?? Guid.Empty);
                                    }
                                    Result.CardServiceResponseTerminal = new CardServiceResponseTerminal()
                                    {
                                        TerminalID = notFinalizedTransaction.WorkstationID
                                    };

                                    Result.OverallResult = RequestResultType.Success;
                                    // Commits the not-finalized row and transaction changes made
                                    // above.
                                    entities.SaveChanges();

                                }
                                else
                                {
                                    // Neither status table has a row for this reference number, so
                                    // the request fails with action code 1008.
                                    Result.ActionCode = 1008.ToString();
                                    Result.OverallResult = RequestResultType.Failure;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No non-final active row exists for this acceptor and workstation, so the
                        // request fails with action code 1008 and nothing is saved.
                        Result.ActionCode = 1008.ToString();
                        Result.OverallResult = RequestResultType.Failure;
                    }
                }
            }
        }
    }
}
