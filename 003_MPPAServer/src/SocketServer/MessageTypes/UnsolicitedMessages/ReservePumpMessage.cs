/*
 * Builds the ReservePump request sent to a site's mobile application and handles the matching
 * response. GenerateRequest clears a user's previous active-transaction row, stores a new row in
 * WAITING_FOR_RESERVEPUMP_RESPONSE keyed by a fresh request ID, and serializes the request to XML.
 * HandleResponseOperation later finds that row by request ID, CardAcceptorID and WorkstationID,
 * updates or deletes it according to the overall result, and reports a ResponseStatus to the
 * ReservePumpRequests, AcquirePumpRequests and WEATReservePumpRequests waiters. On success it also
 * starts the follow-up timeout timer that fits the session and card settings.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Linq;
using System.Net.Sockets;

namespace com.selvenex.services.mppa.core.SocketServer.MessageTypes.UnsolicitedMessages
{
    /// <summary>
    /// ReservePump Message
    /// </summary>
    public class ReservePumpMessage : UnsolicitedMessageHandler
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ReservePumpMessage()
        {
            // Fills both message properties, so an instance made here can both generate a request
            // and handle a response.
            UnsolicitedRequest = new UnsolicitedRequest();
            UnsolicitedResponse = new UnsolicitedResponse();
        }

        /// <summary>
        /// Constructor using a fixed UnsolicitedResponse
        /// </summary>
        /// <param name="unsolicitedResponse"></param>
        public ReservePumpMessage(UnsolicitedResponse unsolicitedResponse)
        {
            // Only UnsolicitedResponse is set, so an instance made here can run
            // HandleResponseOperation, but GenerateRequest would find UnsolicitedRequest unset.
            UnsolicitedResponse = unsolicitedResponse;
        }

        /// <summary>
        /// Constructor using a fixed UnsolicitedRequest
        /// </summary>
        /// <param name="unsolicitedRequest"></param>
        public ReservePumpMessage(UnsolicitedRequest unsolicitedRequest)
        {
            // Only UnsolicitedRequest is set, which is what GenerateRequest writes to;
            // HandleResponseOperation reads UnsolicitedResponse and would find it unset.
            UnsolicitedRequest = unsolicitedRequest;
        }

        /// <summary>
        /// Generates a Unsolicited Request message
        /// </summary>
        /// <param name="terminal"></param>
        /// <param name="pumpNumber"></param>
        /// <param name="userId"></param>
        /// <param name="cewTransactionID"></param>
        /// <param name="cewVehicleID"></param>
        /// <param name="cewFuelType"></param>
        /// <returns></returns>
        public string GenerateRequest(Terminal terminal, int pumpNumber, string userId, string cewTransactionID, string cewVehicleID, string cewFuelType)
        {
            // The context is disposed when this block ends; the XML is serialized afterwards from
            // the already populated UnsolicitedRequest property.
            using(MPPAEntities context = new MPPAEntities())
            {
                // Find looks the user up by primary key in the context or the database.
                var user = context.AspNetUsers.Find(userId);
                CardClass cardClass = new CardClass(context);
                Card card = cardClass.GetCardForUser(user.Id);

                // Create RequestID
                com.selvenex.services.mppa.core.SocketServer.SmaPool.SiteMobileApplicationSSL sma = com.selvenex.services.mppa.core.SocketServer.SmaPool.SiteMobileApplicationPoolSSL.Get(terminal.Station.CardAcceptorID, terminal.WorkstationID);
                // One timestamp is reused for both ReservePumpRequestTime and LastMessageTime so
                // the two start out equal.
                DateTime currentDateTime = DateTime.UtcNow;
                int requestId = 0;
                // When the user has a non-empty MandatorGuid the ID comes from the per-user
                // generator; otherwise it comes from the generator keyed by the station's
                // MandatorGuid string.
                if (user.MandatorGuid != Guid.Empty)
                {
                    requestId = IdGenerator.GetNewRequestIdByUserId(user.Id);
                }
                else
                {
                    requestId = IdGenerator.GetNewRequestIdByMandatorGuid(terminal.Station.MandatorGuid.ToString());
                }

                //Remove previous transaction active status
                var transactions = context.TransactionActiveStatus.Where(t => t.UserId.Equals(user.Id));
                // Only the first matching row for this user is removed, and it is saved before the
                // new row is added.
                if (transactions.Any())
                {
                    context.TransactionActiveStatus.Remove(transactions.FirstOrDefault());
                    context.SaveChanges();
                }

                SessionClass sessionClass = new SessionClass(context);
                var session = sessionClass.GetUserMobileSession(userId);
                // With no mobile session the AID falls back to the fixed "000000".
                string aid;
                if (session != null)
                {
                    aid = sessionClass.GetUserMobileSession(userId).AID;
                }
                else
                {
                    aid = "000000";
                }
                // Treated as false when there is no session or when IsPSP holds no value.
                bool isPsp = session != null ? (session.IsPSP != null ? session.IsPSP.Value : false) : false;

                // Save transaction in database
                Guid cardGuid = Guid.Empty;
                // The card's Guid is recorded only for non-PSP sessions; PSP sessions leave
                // cardGuid empty, so CardGuid is left unset on the row.
                if (user != null && isPsp == false)
                {
                    cardGuid = card.Guid;
                }

                // HandleResponseOperation later finds this row by ReservePumpRequestID,
                // CardAcceptorID and WorkstationID, so these three values must match the fields of
                // the outgoing request.
                TransactionActiveStatu transaction = new TransactionActiveStatu()
                {
                    UserId = user.Id,
                    ReservePumpRequestID = requestId,
                    PumpNumber = pumpNumber,
                    Guid = Guid.NewGuid(),
                    ReservePumpRequestTime = currentDateTime,
                    LastMessageTime = currentDateTime,
                    CardAcceptorID = terminal.Station.CardAcceptorID,
                    WorkstationID = terminal.WorkstationID,
                    Status = TransactionStatusEnum.WAITING_FOR_RESERVEPUMP_RESPONSE.ToString(),
                    AID = aid,
                    CeWTransactionID = cewTransactionID,
                    CeWVehicleID = cewVehicleID,
                    CeWFuelType = cewFuelType
                };

                if (cardGuid != Guid.Empty)
                {
                    transaction.CardGuid = cardGuid;
                }

                context.TransactionActiveStatus.Add(transaction);
                // A failed save is only logged; the request XML is still built and returned, so
                // the reply may find no row for its request ID.
                try
                {
                    context.SaveChanges();
                }
                catch(Exception ex)
                {
                    Log.Socket.Error("Error saving the active transaction. " + ex.Message);
                }

                // Create message
                UnsolicitedRequest.RequestType = UnsolicitedRequestType.ReservePump;
                UnsolicitedRequest.CardAcceptorID = terminal.Station.CardAcceptorID;
                UnsolicitedRequest.WorkstationID = terminal.WorkstationID;
                // Sent as text; the response handler parses it back with Int32.TryParse to match
                // ReservePumpRequestID.
                UnsolicitedRequest.RequestID = requestId.ToString();
                UnsolicitedRequest.POSData = new UnsolicitedRequestPOSData();
                // Taken separately from currentDateTime, so it can differ slightly from the stored
                // request time.
                UnsolicitedRequest.POSData.POSTimeStamp = DateTime.UtcNow;
                UnsolicitedRequest.POSData.PumpNumber = pumpNumber.ToString();
                UnsolicitedRequest.Terminal = new UnsolicitedRequestTerminal();
                // The station's TerminalID is sent only for PSP sessions; other requests carry an
                // empty TerminalID.
                if (sessionClass.IsPSPSession(userId))
                {
                    UnsolicitedRequest.Terminal.TerminalID = terminal.Station.TerminalID;
                }
                else
                {
                    UnsolicitedRequest.Terminal.TerminalID = string.Empty;
                }
            }

            // Serializes the handler's UnsolicitedRequest property, so repeated calls on one
            // instance overwrite and resend the same object.
            string message = XmlTools.SerializeToXML(UnsolicitedRequest);

            return message;
        }

        /// <summary>
        /// Generates a string of 8 random hexadecimal characters
        /// </summary>
        /// <returns></returns>
        private static string RandomHexString()
        {
            // Random.Next(0, int.MaxValue) yields a non-negative value below int.MaxValue, and
            // "X8" formats it as uppercase hex padded to eight digits, for example 255 becomes
            // "000000FF".
            Random random = new Random();
            string hex_str = string.Empty;
            int rand_num;

            rand_num = random.Next(0, int.MaxValue);
            hex_str += rand_num.ToString("X8");

            return hex_str;
        }

        /// <summary>
        /// Handles a response message
        /// </summary>
        /// <param name="socket"></param>
        public override void HandleResponseOperation(Socket socket)
        {
            // ResponseStatus starts as success and each failure path overwrites Status and Code
            // before it reaches any waiter.
            Log.Socket.Debug("Started processing Reserve Pump response message.");
            int requestID;
            var ResponseStatus = new ResponseStatus
            {
                Status = ResponseStatusEnum.success
            };

            //Validate necessary args
            if (UnsolicitedResponse.CardAcceptorID == null)
            {
                // Result is set only for a missing CardAcceptorID; the other early exits below
                // only log.
                Result.OverallResult = RequestResultType.Failure;
                Result.ActionCodeText = "CardAcceptorID is missing.";
            }
            else if(!Int32.TryParse(UnsolicitedResponse.RequestID, out requestID))
            {
                // An unparseable RequestID is only logged: no row is looked up and no waiter is
                // notified.
                Log.Socket.Error(string.Format("RequestID {0} can not be parsed into int.", UnsolicitedResponse.RequestID));
            }
            else
            {
                using (MPPAEntities context = new MPPAEntities())
                {
                    // The terminal must match both the WorkstationID and the CardAcceptorID of its
                    // station; if it is absent or logged out the method returns without notifying
                    // any waiter.
                    var terminal = context.Terminals.FirstOrDefault(t => t.WorkstationID == UnsolicitedResponse.WorkstationID && t.Station.CardAcceptorID == UnsolicitedResponse.CardAcceptorID);

                    if (terminal == null)
                    {
                        Log.Socket.Debug(string.Format("There is no terminal with WorkstationID = {0} belonging to station with CardAcceptorID = {1} in database.", this.UnsolicitedResponse.WorkstationID, this.UnsolicitedResponse.CardAcceptorID));
                        return;
                    }

                    if (terminal.IsLoggedIn == false)
                    {
                        Log.Socket.Debug(string.Format("The terminal with WorkStationID = {0} and CardAcceptorID = {1} is not logged in.", UnsolicitedResponse.WorkstationID, UnsolicitedResponse.CardAcceptorID));
                        return;
                    }
                    // Rows already in RECEIPT_RECEIVED or ABORTED are skipped, so a late or
                    // repeated response cannot reopen a finished transaction.
                    var activeTransaction = context.TransactionActiveStatus.FirstOrDefault(a => a.ReservePumpRequestID == requestID && a.CardAcceptorID == UnsolicitedResponse.CardAcceptorID && a.WorkstationID == UnsolicitedResponse.WorkstationID && a.Status != TransactionStatusEnum.RECEIPT_RECEIVED.ToString() && a.Status != TransactionStatusEnum.ABORTED.ToString());
                    var sessionClass = new SessionClass(context);

                    if (activeTransaction != null)
                    {
                        // Check if SMA is still in the SMA Pool, in case a Login Logout happened while waiting for response
                        var sma = SiteMobileApplicationPoolSSL.Get(UnsolicitedResponse.CardAcceptorID, UnsolicitedResponse.WorkstationID);

                        if (sma == null)
                        {
                            Log.Socket.Debug(string.Format("[{0}] The operation failed because the SMA was not found in SMA pool", ServerErrorCodes.SMANotFoundInSMAPool.ToString()));
                            ResponseStatus.Status = ResponseStatusEnum.failure;
                            ResponseStatus.Code = ((int)ServerErrorCodes.SMANotFoundInSMAPool).ToString();
                            var pumpNumber = activeTransaction.PumpNumber.ToString();
                            // All three waiter registries receive the same failure; each one uses
                            // its own key, and the WEAT one needs only CardAcceptorID and pump
                            // number.
                            ReservePumpRequests.SetResult(activeTransaction.UserId, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, pumpNumber, ResponseStatus);
                            AcquirePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, pumpNumber, ResponseStatus);
                            WEATReservePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.PumpNumber.ToString(), ResponseStatus);
                        }
                        else
                        {
                            // Compares socket references: a response arriving on a socket other
                            // than the pooled SMA's is logged and dropped, and no waiter is
                            // answered.
                            if (sma.Socket != socket)
                            {
                                Log.Socket.Debug(string.Format("SMA with WorkstationID {0} and CardAcceptorID = {1} is already logged in on another socket.", UnsolicitedResponse.WorkstationID, UnsolicitedResponse.CardAcceptorID));
                            }
                            else
                            {
                                if (UnsolicitedResponse.OverallResult == RequestResultType.Success)
                                {
                                    // Both codes are logged before they are inspected below.
                                    Log.Socket.Error("ActionCode: " + UnsolicitedResponse.POSData.ActionCode);
                                    Log.Socket.Error("UnsolicitedActionCode: " + UnsolicitedResponse.POSData.UnsolicitedActionCode);

                                    // An ActionCode of "090" marks the row and the status reported
                                    // to the waiter as post-payment.
                                    if (UnsolicitedResponse.POSData.ActionCode == "090")
                                    {
                                        activeTransaction.IsPostPayment = true;
                                        ResponseStatus.IsPostPayment = true;
                                    }

                                    try
                                    {
                                        Log.Socket.Debug("ReservePump response message was processed succesfully.");
                                        activeTransaction.ReservePumpResponseTime = DateTime.UtcNow;
                                        activeTransaction.LastMessageTime = activeTransaction.ReservePumpResponseTime;

                                        // A post-payment row moves to
                                        // WAITING_FOR_POST_PAYMENT_AUTH; a row whose IsPostPayment
                                        // is false or has no value moves to PUMP_RESERVED.
                                        if (activeTransaction.IsPostPayment == true)
                                        {
                                            if (activeTransaction.IsPostPayment.Value)
                                                activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_POST_PAYMENT_AUTH.ToString();
                                        }
                                        else
                                        {
                                            activeTransaction.Status = TransactionStatusEnum.PUMP_RESERVED.ToString();
                                        }

                                        // Marking the entry Modified makes SaveChanges write the
                                        // whole row, including the status and times set above.
                                        context.Entry(activeTransaction).State = System.Data.Entity.EntityState.Modified;

                                        // A Transaction row is created here only for rows carrying
                                        // a ThirdParty, and it is linked back through
                                        // TransactionGuid.
                                        if (activeTransaction.ThirdParty != null)
                                        {

                                            if(activeTransaction.ThirdParty == "WEAT")
                                            {
                                                // Create a transaction object
                                                com.selvenex.services.mppa.datamodel.Transaction t = new com.selvenex.services.mppa.datamodel.Transaction();
                                                // The WEAT branch also copies the payment token and
                                                // the WEAT session, receipt, group code and
                                                // information fields into the new Transaction.
                                                t.Guid = Guid.NewGuid();
                                                t.PumpNumber = activeTransaction.PumpNumber;
                                                t.StartDateTime = DateTime.UtcNow;
                                                t.Status = "STARTED";
                                                t.TerminalGuid = terminal.Guid;
                                                t.ExternalCustomer = activeTransaction.ThirdParty;
                                                t.PaymentToken = activeTransaction.PaymentToken;

                                                // Weat
                                                t.WEATSessionID = activeTransaction.WEATSessionID;
                                                // Overwrites the ExternalCustomer set above with the
                                                // same "WEAT" value that this branch has already
                                                // checked.
                                                t.ExternalCustomer = "WEAT";
                                                t.WEATFiscalReceipt = activeTransaction.WEATFiscalReceipt;
                                                t.GroupCode = activeTransaction.WEATGroupCode;
                                                t.Information = activeTransaction.WEATInformation;

                                                // Links the active row to the new Transaction; the
                                                // same single SaveChanges below stores both the
                                                // update and the insert.
                                                activeTransaction.TransactionGuid = t.Guid;
                                                context.Transactions.Add(t);
                                            }
                                            else
                                            {
                                                // Create a transaction object
                                                com.selvenex.services.mppa.datamodel.Transaction t = new com.selvenex.services.mppa.datamodel.Transaction();
                                                t.Guid = Guid.NewGuid();
                                                t.PumpNumber = activeTransaction.PumpNumber;
                                                t.StartDateTime = DateTime.UtcNow;
                                                t.Status = "STARTED";
                                                t.TerminalGuid = terminal.Guid;
                                                t.ExternalCustomer = activeTransaction.ThirdParty;
                                                activeTransaction.TransactionGuid = t.Guid;

                                                // The optional PIN, odometer and card fields are
                                                // copied only when the active row has them,
                                                // otherwise they are left unset on the new
                                                // Transaction.
                                                if (activeTransaction.EncryptedPIN != null)
                                                    t.EncryptedPIN = activeTransaction.EncryptedPIN;
                                                if (activeTransaction.Odometer != null)
                                                    t.Odometer = activeTransaction.Odometer;
                                                if (activeTransaction.CardId != null)
                                                    t.CardId = activeTransaction.CardId;
                                                context.Transactions.Add(t);
                                            }
                                        }

                                        // If this save throws, the catch below reports failure to
                                        // all three waiters instead of the success status.
                                        context.SaveChanges();

                                        Log.Socket.Debug("Save reserve pump details in active transaction!");

                                        // Rows created by GenerateRequest always carry a UserId;
                                        // rows without one are answered through the AcquirePump
                                        // and WEAT waiters instead.
                                        if (!string.IsNullOrEmpty(activeTransaction.UserId))
                                        {
                                            var pumpNumber = activeTransaction.PumpNumber.ToString();
                                            ReservePumpRequests.SetResult(activeTransaction.UserId, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, pumpNumber, ResponseStatus);

                                            var user = context.AspNetUsers.Where(u => u.Id == activeTransaction.UserId).FirstOrDefault();
                                            CardClass cardClass = new CardClass(context);
                                            Card card = cardClass.GetCardForUser(user.Id);

                                            // Non-PSP sessions choose a timer from the card
                                            // settings; PSP sessions always use the OPT
                                            // reserve-pump pool with the PSP timeout.
                                            if (!sessionClass.IsPSPSession(user.Id))
                                            {
                                                // The mileage timer is removed and then added, so it
                                                // restarts with the full
                                                // AuthorizeMileageTimeoutInSeconds for this user.
                                                if (user != null && card.RequestMileage)
                                                {
                                                    AuthorizeMileageTimeoutTimerPool.RemoveElement(user.Id);
                                                    AuthorizeMileageTimeoutTimerPool.AddElement(user.Id, GeneralSettings.AuthorizeMileageTimeoutInSeconds);
                                                }
                                                else
                                                {
                                                    // A card that does not require a PIN gets the OPT
                                                    // reserve-pump timer; a card that requires one gets
                                                    // the authorize-card timer.
                                                    bool authorizeIndoor = !(card.RequestPIN);
                                                    if (authorizeIndoor)
                                                    {
                                                        OPTReservePumpTimeoutTimerPool.AddElement(user.Id, GeneralSettings.OPTReservePumpTimeoutInSeconds);
                                                    }
                                                    else
                                                    {
                                                        AuthorizeCardTimeoutTimerPool.AddElement(user.Id, GeneralSettings.AuthorizeCardValueTimeoutInSeconds);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Reuses the OPT reserve-pump pool, but with
                                                // AuthorizeCardPSPTimeoutInSeconds as the timeout.
                                                OPTReservePumpTimeoutTimerPool.AddElement(user.Id, GeneralSettings.AuthorizeCardPSPTimeoutInSeconds);
                                            }
                                        }
                                        else
                                        {
                                            var pumpNumber = activeTransaction.PumpNumber.ToString();
                                            // Passes the Guid of the Transaction row linked to
                                            // this active row; it is set above when ThirdParty is
                                            // present.
                                            ResponseStatus.TransactionGuid = activeTransaction.TransactionGuid.ToString();
                                            AcquirePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, pumpNumber, ResponseStatus);
                                            WEATReservePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.PumpNumber.ToString(), ResponseStatus);
                                            if(activeTransaction.ThirdParty == "TWINT")
                                            {
                                                // The TWINT timer is keyed by the active row's own
                                                // Guid, since this row has no UserId to key it by.
                                                TWINTReservePumpTimeoutTimerPool.AddElement(activeTransaction.Guid, GeneralSettings.ReservePumpTimeoutInSeconds);
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        // The full exception is logged with the error code, and
                                        // every waiter for this row receives that code as a
                                        // failure.
                                        Log.Socket.Error(string.Format("[{0}] Could not save ReservePump Response: ", ServerErrorCodes.ErrorSavingResponseFromSMA.ToString()) + ex);
                                        ResponseStatus.Status = ResponseStatusEnum.failure;
                                        ResponseStatus.Code = ((int)ServerErrorCodes.ErrorSavingResponseFromSMA).ToString();
                                        var pumpNumber = activeTransaction.PumpNumber.ToString();
                                        ReservePumpRequests.SetResult(activeTransaction.UserId, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, pumpNumber, ResponseStatus);
                                        AcquirePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, pumpNumber, ResponseStatus);
                                        WEATReservePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.PumpNumber.ToString(), ResponseStatus);
                                    }
                                }
                                else
                                {
                                    // On a non-success result the row is deleted and the waiters
                                    // get the device's UnsolicitedActionCode as the failure code,
                                    // which is null when POSData is missing.
                                    if (!string.IsNullOrEmpty(activeTransaction.UserId))
                                    {
                                        // Stops the mileage and indoor timers for this user before
                                        // the failure is reported.
                                        AuthorizeMileageTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                        AuthorizeIndoorTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                                        ResponseStatus.Status = ResponseStatusEnum.failure;
                                        ResponseStatus.Code = UnsolicitedResponse.POSData?.UnsolicitedActionCode;
                                        var pumpNumber = activeTransaction.PumpNumber.ToString();
                                        ReservePumpRequests.SetResult(activeTransaction.UserId, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, pumpNumber, ResponseStatus);

                                        context.TransactionActiveStatus.Remove(activeTransaction);
                                        context.SaveChanges();
                                    }
                                    else
                                    {
                                        // Rows without a user are answered as failures on the
                                        // AcquirePump and WEAT waiters only.
                                        ResponseStatus.Status = ResponseStatusEnum.failure;
                                        ResponseStatus.Code = UnsolicitedResponse.POSData?.UnsolicitedActionCode;
                                        var pumpNumber = activeTransaction.PumpNumber.ToString();
                                        AcquirePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, pumpNumber, ResponseStatus);

                                        context.TransactionActiveStatus.Remove(activeTransaction);
                                        context.SaveChanges();
                                        // The WEAT waiter is answered after the row has been
                                        // deleted and the deletion saved.
                                        WEATReservePumpRequests.SetResult(activeTransaction.CardAcceptorID, activeTransaction.PumpNumber.ToString(), ResponseStatus);
                                    }

                                    // Logged for both failure branches once the row has been
                                    // removed.
                                    Log.Socket.Debug("Overall result of Reserve Pump response is 'Failure'");
                                    Log.Socket.Debug("Transaction canceled.");
                                }
                            }
                        }
                    }
                    else
                    {
                        // A response whose request ID matches no open row, or only a finished one,
                        // is logged and otherwise ignored.
                        Log.Socket.Debug("The requestID is not associated with any current transaction.");
                    }
                }
            }
        }
    }
}
