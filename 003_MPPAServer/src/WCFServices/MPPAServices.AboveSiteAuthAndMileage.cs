/*
 * Runs three mobile-facing authorization calls of the partial MPPAServices class. The indoor call
 * sends a financial request to the host through the handler client and pushes a
 * CardServiceResponse over the site's SSL connection. The above-site call sends an auth request,
 * passes approval to AboveSiteAuthService and then waits for a site result. The mileage call
 * starts a site request and arms the next timeout. Each call first registers a RequestModel for
 * the user in a shared request pool to turn away a concurrent second request, and uses the user's
 * active transaction, loaded by user ID, for site IDs, reservation time and terminal. The static
 * timeout timer pools are shared state: each call removes timers that belong to earlier steps
 * before it arms the ones for the next step.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.FleetNetHandler;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.CardServiceMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using CardClass = com.selvenex.services.mppa.businessLayer.Models.BusinessLogic.CardClass;
using Terminal = com.selvenex.services.mppa.datamodel.Terminal;
using System.Data.Entity;
using System.Linq;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public partial class MPPAServices : IMPPAServices
    {
        /// <summary>
        /// Needs a reserved pump in GlobalRequests.responseListGlobal and an active transaction.
        /// Once the site message has been sent it returns success with code "000", whether the host
        /// approved or declined, because a host decline goes to the site as a Failure
        /// CardServiceResponse rather than back to the caller.
        /// </summary>
        public async Task<ResponseStatus> AboveSiteAuthIndoor(string userID, string PIN, int mileage)
        {
            RequestModel request = new RequestModel(userID);

            // Removing and then re-adding the indoor timer starts a fresh window of
            // CardTransactionTimeoutInSeconds, even if an indoor timer for this user was already
            // running.
            AuthorizeCardTimeoutTimerPool.RemoveElement(userID); //For slow connection, scenario 2
            CardTransactionTimeoutTimerPool.RemoveElement(userID);
            AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID); // For the authorize indoor timeout
            AuthorizeIndoorTimeoutTimerPool.AddElement(userID, GeneralSettings.CardTransactionTimeoutInSeconds);
            try
            {
                // AddElement returns false when the pool refuses this user's request, and the
                // caller then gets the Configuration code.
                if (!CardAuthorizationRequests.AddElement(request))
                {
                    CardAuthorizationRequests.RemoveElement(request);
                    return new ResponseStatus()
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)MobileApplicationMessages.Configuration).ToString()
                    };
                }
                MobileAuthService authService = new MobileAuthService();

                PINConverter pinConverter = new PINConverter();
                // Stays empty when PIN is null or empty, so both the host request and the card
                // InString then carry an empty PIN.
                string encryptedPIN = "";
                try
                {
                    if (!string.IsNullOrEmpty(PIN))
                    {
                        encryptedPIN = pinConverter.EncryptPIN(PIN);
                    }
                }
                catch (Exception ex)
                {
                    Log.Socket.Debug("There was an error while trying to encrypt the pin: " + ex.ToString());
                    CardAuthorizationRequests.RemoveElement(request);
                    return new ResponseStatus()
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)MobileApplicationMessages.EncryptionDecryptionError).ToString()
                    };
                }

                // The pending reservation holds the original site request, whose RequestID,
                // CardAcceptorID, WorkstationID and RequestType are echoed back in the response
                // sent to the site.
                var requestActive = GlobalRequests.responseListGlobal.Where(x => x.UserId == userID).FirstOrDefault();

                // No reservation entry means the user has no reserved pump, so the call stops with
                // PumpNotReserved before any host traffic.
                if (requestActive == null)
                {
                    return new ResponseStatus()
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)MobileApplicationMessages.PumpNotReserved).ToString()
                    };
                }
                FinancialResponse response;

                try
                {
                    // The transaction is found through the active transaction's TransactionGuid,
                    // and the terminal through the transaction's TerminalGuid. A missing row gives
                    // a NullReferenceException on the next access, which the catch below reports
                    // as ErrorInProcessingOnlinePayment.
                    MPPAEntities db = new MPPAEntities();
                    ActiveTransactionClass atc = new ActiveTransactionClass();
                    TransactionActiveStatu activeTransaction = atc.GetActiveTransactionByUserId(userID);
                    Transaction transaction = db.Transactions.Where(t => t.Guid == activeTransaction.TransactionGuid).FirstOrDefault();
                    Terminal terminal = db.Terminals.Where(t => t.Guid == transaction.TerminalGuid).FirstOrDefault();
                    FinancialResponse response1 = new FinancialResponse();
                    FinancialAdviceOPTModel model = new FinancialAdviceOPTModel();

                    // Amount and currency come from the stored transaction, not from the mobile
                    // request.
                    model.TotalAmount = transaction.TotalAmount.ToString();
                    model.Currency = transaction.Currency;
                    model.TransactionGuid = activeTransaction.TransactionGuid;

                    FleetNetHandlerServicesClient handler = new FleetNetHandlerServicesClient();
                    // Sends the reservation time, the encrypted PIN and the terminal's TID, and
                    // awaits the host's financial response.
                    response = await handler.FinancialRequestToHostAsync(userID, model, activeTransaction.ReservePumpRequestTime.Value, encryptedPIN, 0, false, null, terminal.FleetNetTID);

                    response1 = response;

                    // The STAN is saved before branching, so it is stored for both approval and
                    // decline.
                    atc.SaveDetails(activeTransaction, response.STAN, null);

                    if (response.Status == ResponseEnum.success)
                    {
                        //Update Active Transaction
                        activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_CARD_TRANSACTION.ToString();

                        //Send the CardServiceResponse message
                        string message = string.Empty;
                        // The site connection is found by the active transaction's acceptor and
                        // workstation IDs. The decline branch uses the IDs from the reservation
                        // request instead.
                        SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);
                        CardTransactionMessage ctm = new CardTransactionMessage();
                        CardServiceResponse csr = new CardServiceResponse()
                        {
                            RequestID = requestActive.request.RequestID,
                            CardAcceptorID = requestActive.request.CardAcceptorID,
                            WorkstationID = requestActive.request.WorkstationID,
                            RequestType = requestActive.request.RequestType,
                            Terminal = new CardServiceResponseTerminal()
                            {
                                TerminalID = response1.TerminalID,
                                TerminalBatch = response1.TerminalBatch,
                                STAN = response1.STAN
                            }
                        };

                        CardClass cardCls = new CardClass(db);
                        Card card = cardCls.GetCardForUser(activeTransaction.AspNetUser.Id);
                        // A PAN of 123 with track ABC gives "123;TRACK=ABC". With no track the
                        // CardID is the PAN alone.
                        string CardId = !string.IsNullOrEmpty(card.Track) ? card.PAN + ";TRACK=" + card.Track : card.PAN;
                        string InString = "";
                        // The card type's description picks the InString. A Vehicle card gets
                        // "ODO=<mileage>", or an empty string when mileage is -1. A Driver card
                        // gets only the encrypted PIN. Any other card gets the PIN plus mileage:
                        // for mileage 12000 that is "<pin>;ODO=12000", or the PIN alone when
                        // mileage is -1.
                        if (card.CardSystemType.Description.Contains("Vehicle"))
                            InString = mileage != -1 ? "ODO=" + mileage : InString;
                        else if (card.CardSystemType.Description.Contains("Driver"))
                        {
                            InString = encryptedPIN;
                        }
                        else
                            InString = (mileage != -1 ? encryptedPIN + ";ODO=" + mileage : encryptedPIN);

                        csr.CardValues = new CardServiceResponseCardValues()
                        {
                            CardID = CardId,
                            InString = InString,
                            CardCircuit = card.CardLayout.GroupCode,
                            CardEntryMode = EntryMethodEnum.MPPA.ToString()
                        };

                        // The new request ID is stored on the active transaction and saved
                        // together with the status by SaveMobileRequestId below.
                        activeTransaction.MobileAuthRequestID = IdGenerator.GetNewRequestIdByUserId(userID);

                        message = XmlTools.SerializeToXML<CardServiceResponse>(csr);

                        SocketManager socketManager = new SocketManager();
                        // The CardServiceResponse is serialized again here, so the XML sent is
                        // built from the same csr object as the message above.
                        socketManager.SendMessageSSL(sma.SSLStream, XmlTools.SerializeToXML<CardServiceResponse>(csr));

                        // The status is set after the send, and this is the value
                        // SaveMobileRequestId writes.
                        activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_RECEIPT.ToString();

                        atc.SaveMobileRequestId(activeTransaction);                     

                        // Releases the user's slot in CardAuthorizationRequests now that the site
                        // has its answer.
                        CardAuthorizationRequests.RemoveElement(request);

                        // The receipt timer is keyed by transaction GUID, falling back to
                        // Guid.Empty when the GUID is null, and runs for
                        // IndoorReceiptTimeoutInSeconds with the RECEIPT message type.
                        TransactionTimeoutTimerPool.AddElement(activeTransaction.TransactionGuid ?? Guid.Empty, GeneralSettings.IndoorReceiptTimeoutInSeconds, SocketServer.TransactionTimers.TransactionMessages.RECEIPT);

                        //Remove user from  AuthorizeIndoorTimeoutTimerPool
                        AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);


                        // Dropping the reservation entry means a repeated call for this user gets
                        // PumpNotReserved.
                        GlobalRequests.responseListGlobal.Remove(requestActive);
                    }
                    else
                    {
                        // On a decline the site gets OverallResult Failure, the host's code as
                        // ActionCode and a UTC timestamp, with no Terminal or CardValues blocks.
                        CardTransactionMessage ctm = new CardTransactionMessage();

                        CardServiceResponse csr = new CardServiceResponse
                        {
                            RequestID = requestActive.request.RequestID,
                            CardAcceptorID = requestActive.request.CardAcceptorID,
                            WorkstationID = requestActive.request.WorkstationID,

                            RequestType = requestActive.request.RequestType,
                            OverallResult = RequestResultType.Failure
                        };

                        CardServiceResponseTender tenderMessage = new CardServiceResponseTender();

                        CardServiceResponseTenderAuthorization tenderAuthorization = new CardServiceResponseTenderAuthorization();

                        tenderAuthorization.ActionCode = response.Code;
                        tenderAuthorization.ActionCodeText = "Error at financial request to host.";
                        tenderAuthorization.TimeStamp = DateTime.UtcNow;

                        tenderMessage.Authorization = tenderAuthorization;

                        csr.Tender = tenderMessage;
                        SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(requestActive.request.CardAcceptorID, requestActive.request.WorkstationID);

                        SocketManager socketManager = new SocketManager();
                        socketManager.SendMessageSSL(sma.SSLStream, XmlTools.SerializeToXML<CardServiceResponse>(csr));

                        CardAuthorizationRequests.RemoveElement(request);

                        // The receipt timer is armed on a decline as well, the same as on
                        // approval.
                        TransactionTimeoutTimerPool.AddElement(activeTransaction.TransactionGuid ?? Guid.Empty, GeneralSettings.IndoorReceiptTimeoutInSeconds, SocketServer.TransactionTimers.TransactionMessages.RECEIPT);

                        //Remove user from  AuthorizeIndoorTimeoutTimerPool
                        AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);

                        GlobalRequests.responseListGlobal.Remove(requestActive);
                    }

                }
                catch (Exception ex)
                {
                    // Any failure from the database lookups through to the socket send clears the
                    // reservation, the indoor timer and the request slot, so the user must reserve
                    // again.
                    GlobalRequests.responseListGlobal.Remove(requestActive);
                    AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                    CardAuthorizationRequests.RemoveElement(request);

                    Log.Socket.Debug("Error on online payment: " + ex.Message);
                    return new ResponseStatus()
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)MobileApplicationMessages.ErrorInProcessingOnlinePayment).ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers errors outside the inner try. It leaves the reservation
                // entry in place and reports AboveSiteAuthError.
                AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                CardAuthorizationRequests.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", (ServerErrorCodes.AuthorizeCardPumpWCFServiceError).ToString()) + ex);
                return new ResponseStatus()
                {
                    Status = ResponseStatusEnum.failure,
                    Code = ((int)Enums.GeneralServerErrorCode.AboveSiteAuthError).ToString()
                };
            }

            // Reached after either host outcome. The indoor timer has already been removed in both
            // branches.
            AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
            return new ResponseStatus()
            {
                Status = ResponseStatusEnum.success,
                Code = "000"
            };

        }
        /// <summary>
        /// Calls the host synchronously. On approval it hands off to AboveSiteAuthService and waits
        /// up to 60 seconds for the request's TaskCompletitionSource to be completed elsewhere. It
        /// returns that result, a Timeout code, or the host's own code on decline.
        /// </summary>
        public async Task<ResponseStatus> AboveSiteAuth(string userID, string PIN, int mileage, string productGuid)
        {
            RequestModel request = new RequestModel(userID);

            // Both authorize timers are cleared up front, so neither can fire while the host call
            // and the wait are in progress.
            AuthorizeCardTimeoutTimerPool.RemoveElement(userID); //For slow connection, scenario 2
            CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(userID);

            try
            {
                // CarEWalletAuthCardRequest is cleared next to CardAuthorizationRequests on each
                // exit, even though only CardAuthorizationRequests is added to here.
                if (!CardAuthorizationRequests.AddElement(request))
                {
                    CardAuthorizationRequests.RemoveElement(request);
                    CarEWalletAuthCardRequest.RemoveElement(request);
                    return new ResponseStatus()
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)MobileApplicationMessages.Configuration).ToString()
                    };
                }
                AboveSiteAuthService AuthService = new AboveSiteAuthService();

                PINConverter pinConverter = new PINConverter();
                string encryptedPIN = "";
                try
                {
                    if (!string.IsNullOrEmpty(PIN))
                    {
                        encryptedPIN = pinConverter.EncryptPIN(PIN);
                    }
                }
                catch (Exception ex)
                {
                    Log.Socket.Debug("There was an error while trying to encrypt the pin: " + ex.ToString());
                    CardAuthorizationRequests.RemoveElement(request);
                    return new ResponseStatus()
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)MobileApplicationMessages.EncryptionDecryptionError).ToString()
                    };
                }
                ActiveTransactionClass atc = new ActiveTransactionClass();
                TransactionActiveStatu activeTransaction = atc.GetActiveTransactionByUserId(userID);
                // A fixed wait in seconds for the site result, separate from the timers in
                // GeneralSettings.
                int authorizeCardTimeout = 60;

                FleetNetHandler.AuthResponse response;

                MPPAEntities db = new MPPAEntities();
                // The terminal is matched by workstation ID and the station's card acceptor ID. If
                // no terminal matches, terminal.FleetNetTID throws and the outer catch returns
                // AboveSiteAuthError.
                Terminal terminal = db.Terminals.Where(t => t.WorkstationID == activeTransaction.WorkstationID && t.Station.CardAcceptorID == activeTransaction.CardAcceptorID).FirstOrDefault();
                FleetNetHandlerServicesClient handler = new FleetNetHandlerServicesClient();
                // This is a blocking call, unlike the awaited financial request in the indoor
                // flow.
                response = handler.AuthRequestToHost(userID, activeTransaction.ReservePumpRequestTime.Value, encryptedPIN, 0, false, null, terminal.FleetNetTID);

                if (response.Status == FleetNetHandler.ResponseEnum.success)
                {
                    // The STAN and approval code are saved only on approval. A decline saves null
                    // for both, and only for the PIN case.
                    atc.SaveDetails(activeTransaction, response.STAN, response.ApprovalCode);
                    // Passes the mileage, the host response and the product GUID on, so the site
                    // request can be built from the approved authorization.
                    AuthService.InitiateSMARequest(userID, encryptedPIN, mileage, response, productGuid);

                    Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                    // WhenAny finishes when the task completes or 60 seconds pass, and it does not
                    // rethrow the task's exception. A faulted task counts as completed below, and
                    // reading its Result then throws into the outer catch.
                    await Task.WhenAny(taskResult, Task.Delay(TimeSpan.FromSeconds(authorizeCardTimeout)));

                    // The request is removed from both pools whichever way the wait ended.
                    CardAuthorizationRequests.RemoveElement(request);
                    CarEWalletAuthCardRequest.RemoveElement(request);

                    if (taskResult.IsCompleted)
                    {
                        // The reserve-pump timer is cleared on any completed result. The authorize
                        // timers are cleared only when the result code is "000".
                        OPTReservePumpTimeoutTimerPool.RemoveElement(userID);
                        if (taskResult.Result.Code == "000")
                        {
                            AuthorizeCardTimeoutTimerPool.RemoveElement(userID);
                            CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(activeTransaction.UserId);
                        }

                        return taskResult.Result;
                    }
                    else
                    {
                        Log.Socket.Debug(string.Format("MobileAuth timeout expired for userid = {0}", userID));
                        // On timeout the service aborts the site transaction before the caller
                        // gets the Timeout code.
                        AuthService.AbortTransaction(userID);
                        return new ResponseStatus()
                        {
                            Status = ResponseStatusEnum.failure,
                            Code = ((int)MobileApplicationMessages.Timeout).ToString()
                        };
                    }

                }
                else
                {
                    // This code puts the transaction back to PUMP_RESERVED, clears
                    // MobileAuthRequestID and records the error key, instead of aborting the
                    // transaction as other host codes do.
                    if(response.Code == "117") //incorrect PIN
                    {
                        Log.Socket.Debug(string.Format("Incorrect PIN for UserId = {0}.",userID));

                        //Update active transaction
                        activeTransaction.Status = TransactionStatusEnum.PUMP_RESERVED.ToString();
                        activeTransaction.MobileAuthRequestID = null;
                        activeTransaction.ErrorDescription = "errorCodes.117";
                        atc.SaveDetails(activeTransaction, null, null);

                        CardAuthorizationRequests.RemoveElement(request);
                        CarEWalletAuthCardRequest.RemoveElement(request);
                        return new ResponseStatus()
                        {
                            Status = ResponseStatusEnum.failure,
                            Code = response.Code
                        };
                    }

                    // Any other host decline aborts the transaction through this class's
                    // AbortTransaction, using the pump number from the active transaction.
                    await AbortTransaction(userID, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, Convert.ToInt32(activeTransaction.PumpNumber));

                    CardAuthorizationRequests.RemoveElement(request);
                    CarEWalletAuthCardRequest.RemoveElement(request);

                    Log.Socket.Error("There was an error from fleetNet handler with code: " + response.Code);
                    return new ResponseStatus()
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = response.Code
                    };
                }
            }
            catch (Exception ex)
            {
                CardAuthorizationRequests.RemoveElement(request);
                CarEWalletAuthCardRequest.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", (ServerErrorCodes.AuthorizeCardPumpWCFServiceError).ToString()) + ex);
                return new ResponseStatus()
                {
                    Status = ResponseStatusEnum.failure,
                    Code = ((int)Enums.GeneralServerErrorCode.AboveSiteAuthError).ToString()
                };
            }
        }
        /// <summary>
        /// Uses its own CardMileageAuthorizationRequests pool. The value returned is the one from
        /// InitiateSMARequest, not anything delivered through the request's task.
        /// </summary>
        public async Task<ResponseStatus> AuthorizeMileageCard(string userID)
        {
            RequestModel request = new RequestModel(userID);

            try
            {
                if (!CardMileageAuthorizationRequests.AddElement(request))
                {
                    CardMileageAuthorizationRequests.RemoveElement(request);
                    return new ResponseStatus()
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)MobileApplicationMessages.Configuration).ToString()
                    };
                }

                AuthorizeMileageService authorizeMileageService = new AuthorizeMileageService();
                // The initiation result is kept and returned as it is once the timers have been
                // set up.
                ResponseStatus result = authorizeMileageService.InitiateSMARequest(userID);

                Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;

                // Waits at most one second, and neither the outcome nor the result of the task is
                // read afterwards.
                await Task.WhenAny(taskResult, Task.Delay(TimeSpan.FromSeconds(1)));

                // Any running mileage timer is removed before one of two timers is armed below, so
                // only one of them runs per call.
                AuthorizeMileageTimeoutTimerPool.RemoveElement(userID);
                FunctionClass fc = new FunctionClass(new MPPAEntities());
                using (MPPAEntities db = new MPPAEntities())
                {
                    // If no user matches, user.Id below throws, and the catch returns
                    // AboveSiteAuthError.
                    AspNetUser user = db.AspNetUsers.Where(x => x.Id == userID).FirstOrDefault();

                    CardClass cardCls = new CardClass(db);
                    Card card = cardCls.GetCardForUser(userID);

                    // Only a RequestPIN value of false skips the PIN step. Any other value leads
                    // to the mileage timer below.
                    bool ignorePinRequest = card.RequestPIN == false;

                    if (ignorePinRequest)
                    {
                        // With no PIN needed, the reserve-pump timer runs for
                        // OPTReservePumpTimeoutInSeconds.
                        OPTReservePumpTimeoutTimerPool.AddElement(user.Id, GeneralSettings.OPTReservePumpTimeoutInSeconds);
                    }
                    else
                    {
                        // When a PIN is required, the mileage timer runs for
                        // AuthorizeCardValueTimeoutInSeconds while the next step is awaited.
                        AuthorizeMileageTimeoutTimerPool.AddElement(user.Id, GeneralSettings.AuthorizeCardValueTimeoutInSeconds);
                    }
                }
                CardMileageAuthorizationRequests.RemoveElement(request);
                // The indoor timer is cleared on success as well as in the catch.
                AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                return result;
            }
            catch (Exception ex)
            {
                // A failure clears both the mileage and the indoor timers, so neither of them
                // stays armed for this user.
                AuthorizeMileageTimeoutTimerPool.RemoveElement(userID);
                AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);

                CardMileageAuthorizationRequests.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", (ServerErrorCodes.AuthorizeCardPumpWCFServiceError).ToString()) + ex);
                return new ResponseStatus()
                {
                    Status = ResponseStatusEnum.failure,
                    Code = ((int)Enums.GeneralServerErrorCode.AboveSiteAuthError).ToString()
                };
            }
        }        
    }   
}
