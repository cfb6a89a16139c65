/*
 * Builds the mobile authorization request for a terminal's active transaction and handles the
 * reply that comes back over the socket. GenerateRequest takes the row in TransactionActiveStatus
 * that has no user attached and fills an UnsolicitedRequest from it. It stores a new request id in
 * that row's MobileAuthRequestID, marks the row as waiting and returns the request as XML.
 * HandleResponseOperation later uses the response's RequestID to find the same row again. On
 * success it creates a Transaction, sets the row to STARTED, releases the waiting client requests
 * and starts a timeout timer. On failure it either resets the row so the authorization can be sent
 * again or removes the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.datamodel;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages
{
    /// <summary>
    /// Unsolicited message handler for the MobileAuth exchange. The same class both builds the
    /// outgoing request and processes the incoming response.
    /// </summary>
    public class AcquireAuthMessage : UnsolicitedMessageHandler
    {
        /// <summary>
        /// Both objects are created here because GenerateRequest writes into UnsolicitedRequest,
        /// which the other constructor leaves unset.
        /// </summary>
        public AcquireAuthMessage()
        {
            UnsolicitedRequest = new UnsolicitedRequest();
            UnsolicitedResponse = new UnsolicitedResponse();
        }

        /// <summary>
        /// Used when a response has already been parsed. Only UnsolicitedResponse is assigned,
        /// which is all that HandleResponseOperation reads.
        /// </summary>
        public AcquireAuthMessage(UnsolicitedResponse unsolicitedResponse)
        {
            UnsolicitedResponse = unsolicitedResponse;
        }

        /// <summary>
        /// Returns the serialized request. Its database changes are saved only after serialization
        /// succeeds, so an exception from SaveChanges escapes and no XML is returned. The mileage
        /// is stored on the row as the Odometer string.
        /// </summary>
        public string GenerateRequest(Terminal terminal, int mileage)
        {
            var sma = SiteMobileApplicationPoolSSL.Get(terminal.Station.CardAcceptorID, terminal.WorkstationID);

            var result = string.Empty;
            using (var context = new MPPAEntities())
            {
                // Selects the active row for this station and workstation whose UserId is null or
                // empty. SingleOrDefault throws if more than one row matches.
                var savedData =
                    context.TransactionActiveStatus.Where(x =>
                        x.CardAcceptorID == terminal.Station.CardAcceptorID &&
                        x.WorkstationID == terminal.WorkstationID && string.IsNullOrEmpty(x.UserId))
                        .SingleOrDefault();

                UnsolicitedRequest.RequestType = UnsolicitedRequestType.MobileAuth;
                UnsolicitedRequest.CardAcceptorID = terminal.Station.CardAcceptorID;
                UnsolicitedRequest.WorkstationID = terminal.WorkstationID;
                // Echoes the id of the earlier reserve pump request, so the reply can be tied to
                // that reservation.
                UnsolicitedRequest.ReferenceNumber = savedData.ReservePumpRequestID.ToString();

                var requestId = 0;
                // The id comes from a per-mandator generator. The same integer is written to
                // MobileAuthRequestID below, and HandleResponseOperation uses it as its lookup
                // key.
                requestId = IdGenerator.GetNewRequestIdByMandatorGuid(terminal.Station.MandatorGuid.ToString());
                UnsolicitedRequest.RequestID = requestId.ToString();

                var terminalMA = new UnsolicitedRequestTerminal();
                var cardMA = new CardValueType();

                terminalMA.TerminalID = string.Empty;
                // The format gives six two-digit fields in the order year, month, hour, day,
                // minute, second, so 12 digits. CardID is then 7 + 12 + 16 = 35 characters.
                var now = DateTime.UtcNow.ToString("yyMMHHddmmss");
                cardMA.CardID = "9998040" + now + "FFFFFFFFFFFFFFFF";
                cardMA.CardCircuit = "ryd";
                cardMA.CardEntryMode = CardEntryModeType.MPPA;

                // The array has four slots, and only the first is assigned here.
                UnsolicitedRequest.CardValues = new CardValueType[4];
                UnsolicitedRequest.CardValues[0] = cardMA;

                var pos = new UnsolicitedRequestPOSData();
                pos.POSTimeStamp = DateTime.UtcNow;
                pos.PumpNumber = savedData.PumpNumber.ToString();
                UnsolicitedRequest.POSData = pos;
                UnsolicitedRequest.Terminal = terminalMA;

                // These fields set the state the response handler relies on: the request id to
                // match, the waiting status, and the values later copied onto the Transaction.
                // EncryptedPIN is set to an empty string rather than null, so the later null check
                // on it passes.
                savedData.MobileAuthRequestID = requestId;
                savedData.MobileAuthRequestTime = DateTime.UtcNow;
                savedData.LastMessageTime = savedData.MobileAuthRequestTime;
                savedData.Status = TransactionStatusEnum.WAITING_FOR_MOBILEAUTH_RESPONSE.ToString();
                savedData.Odometer = mileage.ToString();
                savedData.EncryptedPIN = string.Empty;
                savedData.CardId = cardMA.CardID;

                // Serialization runs before SaveChanges, inside the same context. The XML reflects
                // the request as built, whether or not the save succeeds.
                result = XmlTools.SerializeToXML(UnsolicitedRequest);

                context.SaveChanges();
            }

            return result;
        }

        /// <summary>
        /// Checks run in order: card acceptor present, request id numeric, terminal known and
        /// logged in, active row found, SMA pooled on this same socket. The result then branches on
        /// OverallResult. The early exits only log and set no client result.
        /// </summary>
        public override void HandleResponseOperation(Socket socket)
        {
            Log.Socket.Debug("Started processing Mobile Auth response message.");
            var clientResult = new ResponseStatus() { Status = ResponseStatusEnum.success };

            // This guard is the only place that writes to Result. The later exits just log.
            if (UnsolicitedResponse.CardAcceptorID == null)
            {
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "CardAcceptorID is missing.";
                return;
            }

            var requestId = 0;
            // RequestID has to parse as an int because it is compared with the integer
            // MobileAuthRequestID column.
            if (!Int32.TryParse(UnsolicitedResponse.RequestID, out requestId))
            {
                Log.Socket.Debug(String.Format("RequestID {0} can not be parsed into int.",
                    UnsolicitedResponse.RequestID));
                return;
            }

            using (var context = new MPPAEntities())
            {
                // The terminal is matched by workstation and by its station's card acceptor, so
                // the same WorkstationID at another station does not match.
                var terminal = context.Terminals.FirstOrDefault(t =>
                    t.WorkstationID == UnsolicitedResponse.WorkstationID &&
                    t.Station.CardAcceptorID == UnsolicitedResponse.CardAcceptorID);
                if (terminal == null)
                {
                    Log.Socket.Debug(
                        $"There is no terminal with WorkstationID = {UnsolicitedResponse.WorkstationID} belonging to station with CardAcceptorID = {UnsolicitedResponse.CardAcceptorID} in database.");
                    return;
                }

                if (!terminal.IsLoggedIn)
                {
                    Log.Socket.Debug(
                        $"The terminal with WorkStationID = {UnsolicitedResponse.WorkstationID} and CardAcceptorID = {UnsolicitedResponse.CardAcceptorID} is not logged in.");
                    return;
                }

                // The row is found by request id alone. A row reset after a 117 reply has a null
                // id and no longer matches a late response.
                var savedData =
                    context.TransactionActiveStatus.SingleOrDefault(a => a.MobileAuthRequestID == requestId);

                // SessionClass is given the same context, so its reads share this unit of work.
                var sh = new SessionClass(context);
                if (savedData != null)
                {
                    var sma = SiteMobileApplicationPoolSSL.Get(UnsolicitedResponse.CardAcceptorID,
                        UnsolicitedResponse.WorkstationID);

                    if (sma != null)
                    {
                        // A pooled SMA holding a different socket means the reply came from
                        // another connection. It is dropped and the row stays as it is.
                        if (sma.Socket != socket)
                        {
                            Log.Socket.Debug(String.Format(
                                "SMA with WorkstationID {0} and CardAcceptorID = {1} is already logged in on another socket.",
                                UnsolicitedResponse.WorkstationID, UnsolicitedResponse.CardAcceptorID));
                            return;
                        }

                        if (UnsolicitedResponse.OverallResult == RequestResultType.Success)
                        {
                            // The new transaction copies the user, pump and card details from the
                            // active row and gets a fresh Guid. That Guid also links the row and
                            // keys the timer.
                            var transaction = new datamodel.Transaction();
                            transaction.Guid = Guid.NewGuid();
                            transaction.MobileAuthRequestID = requestId;
                            transaction.UserId = savedData.UserId;
                            transaction.PumpNumber = savedData.PumpNumber;
                            transaction.StartDateTime = DateTime.UtcNow;
                            transaction.Status = "IN_PROGRESS";
                            transaction.TerminalGuid = terminal.Guid;
                            var session = sh.GetUserMobileSession(savedData.UserId);
                            // When the user has no mobile session, a fixed AID is used instead.
                            transaction.AID = session != null ? session.AID : "00000000";
                            transaction.Correlation_ID = savedData.Correlation_ID;

                            // Null fields on the row leave the transaction's own defaults in
                            // place.
                            if (savedData.EncryptedPIN != null) transaction.EncryptedPIN = savedData.EncryptedPIN;
                            if (savedData.Odometer != null) transaction.Odometer = savedData.Odometer;
                            if (savedData.CardId != null) transaction.CardId = savedData.CardId;

                            savedData.MobileAuthRequestID = requestId;
                            savedData.TransactionGuid = transaction.Guid;
                            savedData.MobileAuthResponseTime = DateTime.UtcNow;
                            savedData.LastMessageTime = savedData.MobileAuthResponseTime;
                            savedData.Status = TransactionStatusEnum.STARTED.ToString();

                            // A card is attached only for non-PSP sessions. It is looked up
                            // through the row's AspNetUser navigation.
                            if (!sh.IsPSPSession(savedData.UserId))
                            {
                                CardClass cClass = new CardClass(context);
                                var card = cClass.GetCardForUser(savedData.AspNetUser.Id);

                                transaction.Card = card;
                            }

                            try
                            {
                                // One SaveChanges stores both the new transaction and the row's
                                // update to STARTED. The waiting requests receive success only
                                // after that save completes.
                                context.Transactions.Add(transaction);
                                context.SaveChanges();

                                CardAuthorizationRequests.SetResult(savedData.UserId, clientResult);
                                CarEWalletAuthCardRequest.SetResult(savedData.UserId, clientResult);

                                // Starts a timeout keyed by the transaction Guid, waiting for the
                                // CARD_FINANCIAL_ADVICE message within the configured number of
                                // seconds.
                                TransactionTimeoutTimerPool.AddElement(transaction.Guid,
                                    GeneralSettings.CardFinancialAdviceTimeoutInSeconds,
                                    TransactionMessages.CARD_FINANCIAL_ADVICE);

                                Log.Socket.Debug("MobileAuth response message was succesfull.");
                            }
                            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
                            {
                                Log.Socket.Error(
                                    $"[{ServerErrorCodes.ErrorSavingResponseFromSMA.ToString()}] There was an error when updating the database: " +
                                    ex);
                                ExceptionHelper.LogDbEntityValidationException(ex);

                                clientResult.Status = ResponseStatusEnum.failure;
                                clientResult.Code = ((int)ServerErrorCodes.ErrorSavingResponseFromSMA).ToString();

                                CardAuthorizationRequests.SetResult(savedData.UserId, clientResult);
                                CarEWalletAuthCardRequest.SetResult(savedData.UserId, clientResult);
                            }
                            catch (Exception ex)
                            {
                                Log.Socket.Error(
                                    $"[{ServerErrorCodes.ErrorSavingResponseFromSMA.ToString()}] Error saving transaction details in db: " +
                                    ex);

                                clientResult.Status = ResponseStatusEnum.failure;
                                clientResult.Code = ((int)ServerErrorCodes.ErrorSavingResponseFromSMA).ToString();

                                CardAuthorizationRequests.SetResult(savedData.UserId, clientResult);
                                CarEWalletAuthCardRequest.SetResult(savedData.UserId, clientResult);
                            }
                        }
                        else
                        {
                            Log.Socket.Debug("Overall result of Mobile Auth response is 'Failure'.");

                            // Action code 117 is treated here as an incorrect PIN. The row is kept
                            // and reset instead of being removed.
                            if (UnsolicitedResponse.POSData?.UnsolicitedActionCode == "117")
                            {
                                Log.Socket.Debug(
                                    $"Incorrect PIN for CardAcceptorID = {UnsolicitedResponse.CardAcceptorID} and WorkstationId = {UnsolicitedResponse.WorkstationID}.");

                                clientResult.Status = ResponseStatusEnum.failure;
                                clientResult.Code = UnsolicitedResponse.POSData?.UnsolicitedActionCode;
                                // resend mobile auth
                                savedData.Status = TransactionStatusEnum.PUMP_RESERVED.ToString();
                                savedData.MobileAuthRequestID = null;
                                savedData.ErrorDescription = "errorCodes.117";
                                context.SaveChanges();

                                CardAuthorizationRequests.SetResult(savedData.UserId, clientResult);
                                CarEWalletAuthCardRequest.SetResult(savedData.UserId, clientResult);
                            }
                            else
                            {
                                Log.Socket.Debug(
                                    $"Canceling transaction for CardAcceptorID = {UnsolicitedResponse.CardAcceptorID} and WorkstationId = {UnsolicitedResponse.WorkstationID}...");

                                clientResult.Status = ResponseStatusEnum.failure;
                                // The code is null when the response carries no POSData.
                                clientResult.Code = UnsolicitedResponse.POSData?.UnsolicitedActionCode;

                                CardAuthorizationRequests.SetResult(savedData.UserId,
                                    clientResult);
                                CarEWalletAuthCardRequest.SetResult(savedData.UserId,
                                    clientResult);

                                // The acquire pump request is released only when no user is
                                // attached to the row. It is keyed by card acceptor, workstation
                                // and pump number.
                                if (String.IsNullOrEmpty(savedData.UserId))
                                {
                                    AcquirePumpRequests.SetResult(savedData.CardAcceptorID,
                                        savedData.WorkstationID,
                                        savedData.PumpNumber.ToString(), clientResult);
                                }

                                // Removing the row ends the active transaction. It is saved after
                                // the waiting clients have already been told about the failure.
                                context.TransactionActiveStatus.Remove(savedData);
                                context.SaveChanges();
                                Log.Socket.Debug("Transaction canceled.");
                            }
                        }
                    }
                    else
                    {
                        // The SMA is not in the pool, so the clients get a failure code. The
                        // active row is left unchanged.
                        Log.Socket.Debug(
                            $"[{ServerErrorCodes.SMANotFoundInSMAPool.ToString()}] The operation failed because the SMA was not found in the SMA Pool.");

                        clientResult.Status = ResponseStatusEnum.failure;
                        clientResult.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();

                        CardAuthorizationRequests.SetResult(savedData.UserId, clientResult);
                        CarEWalletAuthCardRequest.SetResult(savedData.UserId, clientResult);
                    }
                }
                else
                {
                    // No waiting client result is set on this path.
                    Log.Socket.Debug("The requestID is not associated with any current transaction.");
                }
            }
        }
    }
}
