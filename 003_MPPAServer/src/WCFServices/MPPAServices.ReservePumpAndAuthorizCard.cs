/*
 * Carries out pump reservation and card authorization requests for three kinds of caller: mobile
 * users, acquirer or third-party callers keyed by station, and WEAT callers keyed by card acceptor
 * and pump. Each method follows the same cycle. It registers a request object in a shared
 * pending-request collection, starts an SMA request through a service object, and awaits the
 * request's TaskCompletionSource against a delay. It then removes the request from the collection.
 * A reply that arrives in time is returned, sometimes after changes; on timeout the transaction is
 * aborted and a failure code is returned. ReservePumpAcq and AuthorizCardAcq share
 * AcquirePumpRequests, and WEATReservePump and WEATAuthorizCard share WEATReservePumpRequests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.selvenex.services.mppa.core.Assets;
using System.Threading.Tasks;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.businessLayer;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public partial class MPPAServices : IMPPAServices
    {
        /// <summary>
        /// Reserves a pump for a mobile user and, for PSP sessions, also starts the online payment.
        /// preAuthAmount is used only on that PSP path, after the station has confirmed the
        /// reservation. A non-PSP success returns the station's reply unchanged.
        /// </summary>
        public async Task<ResponseStatus> ReservePump(string userID, string cardAcceptorID, string workstationID, int pumpID, string preAuthAmount, string cewTransactionID, string cewVehicleID, string cewFuelType)
        {
            // The pump number is carried as a string, so pumpID 3 becomes "3" here and in the SMA
            // request below.
            RequestModelReservePump request = new RequestModelReservePump(userID, cardAcceptorID, workstationID, pumpID.ToString());

            try
            {
                MPPAEntities context = new MPPAEntities();
                SessionClass sc = new SessionClass(context);
                var userMobileSession = sc.GetUserMobileSession(userID);

                // A missing session gives null here, so the comparison with true yields false and
                // the caller takes the non-PSP path.
                var isPSPSession = userMobileSession?.IsPSP == true;

                // If AddElement refuses the request, RemoveElement is still called with the same
                // request. The caller then gets RequestAlreadyExists without any SMA request being
                // sent.
                if (!ReservePumpRequests.AddElement(request))
                {
                    ReservePumpRequests.RemoveElement(request);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }

                ReservePumpService reservePumpService = new ReservePumpService();
                // The request is already in ReservePumpRequests before the SMA request goes out.
                // It stays there until the removal after the wait.
                reservePumpService.InitiateSMARequest(cardAcceptorID, workstationID, pumpID.ToString(), userID, cewTransactionID, cewVehicleID, cewFuelType);

                Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                // WhenAny finishes at whichever comes first, the reply or the delay, and its own
                // result is ignored. For example, with a 30-second setting, a reply at 12 seconds
                // resumes at 12 seconds with taskResult completed. With no reply, it resumes at 30
                // seconds with taskResult still pending. The delay task is not cancelled.
                await Task.WhenAny(taskResult, Task.Delay(TimeSpan.FromSeconds(GeneralSettings.ReservePumpTimeoutInSeconds)));
                Log.Socket.Debug("Task completed...");

                // Removing before branching clears the entry on both the reply path and the
                // timeout path. The catch below repeats the removal for exceptions thrown after
                // this point.
                ReservePumpRequests.RemoveElement(request);

                // IsCompleted is also true for a faulted or cancelled task. In that case reading
                // Result throws, and the catch returns ReservePumpWCFServiceError.
                if (taskResult.IsCompleted)
                {
                    if (taskResult.Result.Status == ResponseStatusEnum.success)
                    {
                        if (isPSPSession)
                        {
                            PaymentClass pc = new PaymentClass();

                            TerminalClass stc = new TerminalClass(context);
                            var terminal = stc.GetTerminalByCardAndWs(cardAcceptorID, workstationID);

                            // Result blocks this async method until payment initialization
                            // finishes, using the terminal found for the card acceptor and
                            // workstation.
                            var InitResponse = pc.InitializePayment(userID, terminal, preAuthAmount).Result;

                            if (InitResponse != null)
                            {
                                // The redirect URL and token are written onto the same
                                // ResponseStatus object the reply task holds. The caller therefore
                                // gets the station's reply with these two fields added.
                                taskResult.Result.RedirectUrl = InitResponse.Redirect.RedirectUrl;
                                taskResult.Result.Token = InitResponse.Token;
                            }
                            else
                            {
                                // A null initialization turns an already successful reservation
                                // into a failure with Error1029. No abort is issued here.
                                taskResult.Result.Status = ResponseStatusEnum.failure;
                                taskResult.Result.Code = HttpStatusCodes.Error1029.ToString();
                            }
                        }
                    }

                    return taskResult.Result;
                }
                else
                {
                    Log.Socket.Debug(string.Format("ReservePump timeout expired for station with cardAcceptorID = {0} and workstationID = {1} and pump {2} ",
                                                cardAcceptorID, workstationID, pumpID));
                    // On timeout the transaction is aborted by user ID, and the caller gets
                    // ClientErrorCodes.Timeout.
                    reservePumpService.AbortTransaction(userID);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
                }


            }
            catch (Exception ex)
            {
                ReservePumpRequests.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.ReservePumpWCFServiceError.ToString()) + ex);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.ReservePumpWCFServiceError).ToString() };
            }
        }
        /// <summary>
        /// Reserves a pump for a station-keyed caller with no user. The SMA request receives
        /// Correlation_ID, a true flag and ThirdParty. A reply is returned unchanged, with no
        /// payment step.
        /// </summary>
        public async Task<ResponseStatus> ReservePumpAcq(string cardAcceptorID, string workstationID, int pumpID, string Correlation_ID, string ThirdParty)
        {
            RequestModelAcquirePump request = new RequestModelAcquirePump(cardAcceptorID, workstationID, pumpID.ToString());

            try
            {
                MPPAEntities context = new MPPAEntities();
                SessionClass sc = new SessionClass(context);

                // AcquirePumpRequests holds requests built from card acceptor, workstation and
                // pump. AuthorizCardAcq builds its request from the same three values.
                if (!AcquirePumpRequests.AddElement(request))
                {
                    AcquirePumpRequests.RemoveElement(request);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }
                ReservePumpService reservePumpService = new ReservePumpService();
                reservePumpService.InitiateSMARequest(cardAcceptorID, workstationID, pumpID.ToString(), Correlation_ID, true, ThirdParty);

                Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                await Task.WhenAny(taskResult, Task.Delay( TimeSpan.FromSeconds(GeneralSettings.ReservePumpTimeoutInSeconds) ) );
                Log.Socket.Debug("Task completed...");

                AcquirePumpRequests.RemoveElement(request);

                if (taskResult.IsCompleted)
                {
                    return taskResult.Result;
                }
                else
                {
                    Log.Socket.Debug(string.Format("ReservePump timeout expired for station with cardAcceptorID = {0} and workstationID = {1} and pump {2} ", 
                                                cardAcceptorID, workstationID, pumpID));
                    // Unlike ReservePump, the timeout abort here is keyed by card acceptor,
                    // workstation and pump number.
                    reservePumpService.AbortTransaction(cardAcceptorID, workstationID, pumpID);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
                }

            }
            catch (Exception ex)
            {
                AcquirePumpRequests.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.ReservePumpWCFServiceError.ToString()) + ex);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.ReservePumpWCFServiceError).ToString() };
            }
        }

        /// <summary>
        /// Reserves a pump for a WEAT caller, first checking the card's wallet identifier against
        /// GroupCodeMappings. Failures use their own codes: Error970 for an unknown wallet,
        /// Error972 for a duplicate, Error978 for a timeout, and 909 for an exception.
        /// </summary>
        public async Task<ResponseStatus> WEATReservePump(string cardAcceptorID, string sessionID, int pumpNumber, businessLayer.Models.Models.WEATModels.WEATCardValuesModel cardValuesModel, string thirdParty , businessLayer.Models.Models.WEATModels.WEATTotalAmountModel totalAmountModel)
        {
            WEATRequestModelReservePump request = new WEATRequestModelReservePump(cardAcceptorID, pumpNumber.ToString());

            try
            {
                MPPAEntities context = new MPPAEntities();
                // Only a mapping whose PaymentMethod equals the wallet identifier's string form
                // and whose Status is true is accepted. FirstOrDefault yields null when none
                // matches. A null cardValuesModel throws here and ends in the 909 catch.
                GroupCodeMapping groupCode = context.GroupCodeMappings.Where(p => p.PaymentMethod == cardValuesModel.walletIdentifier.ToString() && p.Status == true).FirstOrDefault();

                if (groupCode != null)
                {
                    if (!WEATReservePumpRequests.AddElement(request))
                    {
                        WEATReservePumpRequests.RemoveElement(request);
                        return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = HttpStatusCodes.Error972.ToString()};
                    }
                    ReservePumpService reservePumpService = new ReservePumpService();
                    // Only sessionID is passed, with no workstation. The pending request is keyed
                    // by card acceptor and pump alone.
                    reservePumpService.InitiateSMARequest(cardAcceptorID, sessionID, pumpNumber, cardValuesModel, thirdParty, totalAmountModel);

                    Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                    await Task.WhenAny(taskResult, Task.Delay(TimeSpan.FromSeconds(GeneralSettings.ReservePumpTimeoutInSeconds)));
                    Log.Socket.Debug("WEAT - TASK Completed ...");

                    WEATReservePumpRequests.RemoveElement(request);

                    if (taskResult.IsCompleted)
                    {
                        // "000" is the only code treated as success. Any other completed reply
                        // triggers a WEAT abort, and the reply is still returned to the caller as
                        // it is.
                        if (taskResult.Result.Code != "000")
                        {
                            reservePumpService.WEATAbortTransaction(cardAcceptorID,pumpNumber,thirdParty);
                        }
                        return taskResult.Result;
                    }
                    else
                    {
                        Log.Socket.Debug(string.Format("WEAT - ReservePump timeout expired for station with cardAcceptorID = {0} and pump {1}",
                                                    cardAcceptorID, pumpNumber));

                        // On timeout the WEAT abort is called with the same card acceptor, pump
                        // and third party as the non-success branch above.
                        reservePumpService.WEATAbortTransaction(cardAcceptorID, pumpNumber, thirdParty);
                        return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = HttpStatusCodes.Error978.ToString() };
                    }
                }
                else
                {
                    Log.Socket.Debug(string.Format("WEAT - Wallet identifier {0} is invalid", cardValuesModel.walletIdentifier));
                    // An unknown wallet returns before anything is registered, so no removal is
                    // needed on this path.
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = HttpStatusCodes.Error970.ToString() };
                }
                
            }
            catch (Exception ex)
            {
                WEATReservePumpRequests.RemoveElement(request);
                Log.Socket.Error(string.Format("WEAT - [{0}] - ", ServerErrorCodes.ReservePumpWCFServiceError.ToString()) + ex);
                // The catch also runs when the request was never added, for example after a
                // failing lookup. RemoveElement is called with it regardless.
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = 909.ToString() };
            }
        }

        /// <summary>
        /// Authorizes the card for a user's active transaction. The wait depends on the path: 60
        /// seconds when a PIN is given, AuthorizeCardPSPTimeoutInSeconds for a PSP session without
        /// a PIN, and AuthorizeCardValueTimeoutInSeconds otherwise. In a PSP session the payment is
        /// asserted before the SMA request. A failed assertion cancels the payment and aborts the
        /// transaction, and no SMA request is sent.
        /// </summary>
        public async Task<ResponseStatus> AuthorizCard(string userID, string PIN, int mileage , string productGuid) { 

            RequestModel request = new RequestModel(userID);
            // Any authorization timer for this user is removed before anything else, even if the
            // request is later refused as a duplicate.
            AuthorizeCardTimeoutTimerPool.RemoveElement(userID);

            try
            {
                if (!CardAuthorizationRequests.AddElement(request))
                {
                    CardAuthorizationRequests.RemoveElement(request);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }

                MobileAuthService mobileAuthService = new MobileAuthService();

                PINConverter pinConverter = new PINConverter();
                // An empty string marks "no PIN". That value selects the PSP or value branch below
                // and is sent as-is in the SMA request.
                string encryptedPIN = "";
                
                try
                {
                    if (!String.IsNullOrEmpty(PIN))
                    {
                        encryptedPIN = pinConverter.EncryptPIN(PIN);
                    }
                }
                catch (Exception ex)
                {
                    // A PIN that fails to encrypt ends the call with Error1024, after the request
                    // is removed from the collection.
                    Log.Socket.Debug("There was an error while trying to encrypt the pin: "+ex.ToString());
                    CardAuthorizationRequests.RemoveElement(request);
                    return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = HttpStatusCodes.Error1024.ToString() };
                }

                try
                {
                    ActiveTransactionClass atc = new ActiveTransactionClass();
                    // The active transaction is read on every path, but its fields are used only
                    // for a PSP session. There, a null value throws and the inner catch returns
                    // Error1029.
                    TransactionActiveStatu activeTransaction = atc.GetActiveTransactionByUserId(userID);

                    int authorizeCardTimeout = 60;

                    // Payment

                    if (String.IsNullOrEmpty(encryptedPIN)) // Online (PSP) Payment without PIN
                    {
                        SessionClass sc = new SessionClass(new MPPAEntities());

                        if (sc.IsPSPSession(userID))
                        {
                            PaymentClass ptc = new PaymentClass();

                            // userID must be a GUID string. Otherwise the Guid constructor throws
                            // a FormatException, and the inner catch returns Error1029.
                            var responseHTTP = await ptc.AssertPayment(new Guid(userID), activeTransaction.Guid);

                            authorizeCardTimeout = GeneralSettings.AuthorizeCardPSPTimeoutInSeconds;

                            if (!responseHTTP.IsSuccessStatusCode)
                            {
                                // On a failed assertion the payment is cancelled first and then
                                // the pump transaction is aborted by user, card acceptor,
                                // workstation and pump number. Both calls are waited on
                                // synchronously before the failure is returned.
                                ptc.CancelPaymentAsync(new Guid(userID)).Wait();
                                AbortTransaction(userID, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID,
                                                 (int)activeTransaction.PumpNumber).Wait();

                                CardAuthorizationRequests.RemoveElement(request);
                                Log.Socket.Debug("Error on online payment: "+ responseHTTP.ReasonPhrase);

                                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = HttpStatusCodes.Error1029.ToString() };
                            }
                        }
                        else
                        {
                            authorizeCardTimeout = GeneralSettings.AuthorizeCardValueTimeoutInSeconds;
                        }
                    }

                    // The SMA request is sent only after the payment step succeeds or is skipped.
                    // A request carrying a PIN is sent without any payment call.
                    mobileAuthService.InitiateSMARequest(userID, encryptedPIN, mileage , productGuid);

                    Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                    await Task.WhenAny(taskResult, Task.Delay(TimeSpan.FromSeconds(authorizeCardTimeout)));

                    CardAuthorizationRequests.RemoveElement(request);
                    
                    if (taskResult.IsCompleted)
                    {
                        // Any completed reply, success or not, clears this user's OPT reservation
                        // timer.
                        OPTReservePumpTimeoutTimerPool.RemoveElement(userID);

                        // Only a "000" reply clears the authorization timer as well.
                        if (taskResult.Result.Code == "000")
                        {
                            AuthorizeCardTimeoutTimerPool.RemoveElement(userID);
                        }

                        return taskResult.Result;
                    }
                    else
                    {
                        Log.Socket.Debug(string.Format("MobileAuth timeout expired for userid = {0}", userID));
                        // On timeout the authorization is aborted by user ID, and
                        // ClientErrorCodes.Timeout is returned.
                        mobileAuthService.AbortTransaction(userID);
                        return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
                    }
                }
                catch (Exception ex)
                {
                    // This catch covers the transaction lookup, payment assertion, SMA request and
                    // wait. Every failure among them maps to Error1029 and is logged at Debug
                    // level with the message only.
                    CardAuthorizationRequests.RemoveElement(request);
                    Log.Socket.Debug("Error on online payment: " + ex.Message);

                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = HttpStatusCodes.Error1029.ToString() };
                }
            }
            catch (Exception ex)
            {
                CardAuthorizationRequests.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()) + ex);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AuthorizeCardPumpWCFServiceError).ToString() };
            }
        }

        /// <summary>
        /// Authorizes the card for a station-keyed caller. The pending request is built from card
        /// acceptor, workstation and pump number. Encryption and wait timing follow AuthorizCard,
        /// except that there is no PSP check and no payment step. Without a PIN the wait uses
        /// AuthorizeCardValueTimeoutInSeconds; with a PIN it is 60 seconds.
        /// </summary>
        public async Task<ResponseStatus> AuthorizCardAcq(string CardAcceptorID, string WorkstationID, int pumpNumber, string PIN, int mileage, 
                                                          string ThirdParty, string TransactionGuid, PaymentModel payment , List<AllowedProducts> allowedProducts,
                                                          string correlationId , string ThirdPartyTransactionID , bool? StationQR)
        {
            string PumpNumber = pumpNumber.ToString();

            RequestModelAcquirePump request = new RequestModelAcquirePump(CardAcceptorID, WorkstationID, PumpNumber);

            try
            {
                if (!AcquirePumpRequests.AddElement(request))
                {
                    AcquirePumpRequests.RemoveElement(request);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }

                MobileAuthService mobileAuthService = new MobileAuthService();

                PINConverter pinConverter = new PINConverter();
                string encryptedPIN = "";

                try
                {
                    if (!String.IsNullOrEmpty(PIN))
                    {
                        encryptedPIN = pinConverter.EncryptPIN(PIN);
                    }
                }
                catch (Exception ex)
                {
                    Log.Socket.Debug("There was an error while trying to encrypt the pin: " + ex.ToString());
                    AcquirePumpRequests.RemoveElement(request);
                    return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = HttpStatusCodes.Error1024.ToString() };
                }

                try
                {
                    int authorizeCardTimeout = 60;

                    // Payment

                    if (String.IsNullOrEmpty(encryptedPIN))
                    {
                        var sc = new SessionClass(new MPPAEntities());

                        authorizeCardTimeout = GeneralSettings.AuthorizeCardValueTimeoutInSeconds;
                    }

                    // Payment data, allowed products, correlation and third-party transaction IDs,
                    // and StationQR are all forwarded in the SMA request. This method does not
                    // read them.
                    mobileAuthService.InitiateSMARequest(CardAcceptorID, WorkstationID, PumpNumber, encryptedPIN, mileage, ThirdParty, TransactionGuid, payment, allowedProducts, correlationId, ThirdPartyTransactionID, StationQR);

                    Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                    await Task.WhenAny(taskResult, Task.Delay(TimeSpan.FromSeconds(authorizeCardTimeout)));

                    AcquirePumpRequests.RemoveElement(request);

                    // A completed reply is returned as-is, with no timer pools touched. This
                    // differs from AuthorizCard.
                    if (taskResult.IsCompleted)
                    {
                        return taskResult.Result;
                    }
                    else
                    {
                        // On timeout the authorization is aborted by card acceptor, workstation
                        // and pump number.
                        mobileAuthService.AbortTransaction(CardAcceptorID, WorkstationID, PumpNumber);
                        return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
                    }
                }
                catch (Exception ex)
                {
                    AcquirePumpRequests.RemoveElement(request);
                    Log.Socket.Debug("Error on online payment: " + ex.Message);

                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = HttpStatusCodes.Error1029.ToString() };
                }
            }
            catch (Exception ex)
            {
                AcquirePumpRequests.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()) + ex);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AuthorizeCardPumpWCFServiceError).ToString() };
            }
        }

        /// <summary>
        /// Authorizes a WEAT card at a pump with a fixed 60-second wait. It shares
        /// WEATReservePumpRequests and the same request type with WEATReservePump, so both build
        /// requests from card acceptor and pump. Failures use Error972 for a duplicate, Error978
        /// for a timeout, Error977 for an inner exception and 909 for an outer one.
        /// </summary>
        public async Task<ResponseStatus> WEATAuthorizCard(string cardAcceptorID, int pumpNumber , businessLayer.Models.Models.WEATModels.WEATCardValuesModel cardValuesModel, businessLayer.Models.Models.WEATModels.WEATTotalAmountModel totalAmountModel, businessLayer.Models.Models.WEATModels.WEATGoodsGroupRestrictionsModel weatGoodsGroupRestrictions, string thirdParty)
        {
            WEATRequestModelReservePump request = new WEATRequestModelReservePump(cardAcceptorID, pumpNumber.ToString());

            try
            {
                if (!WEATReservePumpRequests.AddElement(request))
                {
                    WEATReservePumpRequests.RemoveElement(request);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = HttpStatusCodes.Error972.ToString() };
                }

                MobileAuthService mobileAuthService = new MobileAuthService();

                try
                {
                    int authorizeCardTimeout = 60;
                    // Card values, total amount and goods-group restrictions are passed straight
                    // into the SMA request without being checked here.
                    mobileAuthService.InitiateSMARequest(cardAcceptorID, pumpNumber.ToString(), cardValuesModel , totalAmountModel , weatGoodsGroupRestrictions , thirdParty);

                    Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                    await Task.WhenAny(taskResult, Task.Delay(TimeSpan.FromSeconds(authorizeCardTimeout)));

                    WEATReservePumpRequests.RemoveElement(request);

                    if (taskResult.IsCompleted)
                    {
                        // As in WEATReservePump, any reply code other than "000" aborts the WEAT
                        // transaction, while the reply is still returned.
                        if (taskResult.Result.Code != "000")
                        {
                            mobileAuthService.AbortTransaction(cardAcceptorID, pumpNumber , thirdParty);
                        }
                        return taskResult.Result;
                    }
                    else
                    {
                        // On timeout the same abort is issued, and the caller gets Error978 rather
                        // than the generic timeout code used by the non-WEAT methods.
                        mobileAuthService.AbortTransaction(cardAcceptorID, pumpNumber , thirdParty);
                        return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = HttpStatusCodes.Error978.ToString() };
                    }
                }
                catch (Exception ex)
                {
                    WEATReservePumpRequests.RemoveElement(request);
                    Log.Socket.Debug("WEAT - Error on online payment: " + ex.Message);

                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = HttpStatusCodes.Error977.ToString() };
                }
            }
            catch (Exception ex)
            {
                WEATReservePumpRequests.RemoveElement(request);
                Log.Socket.Error(string.Format("WEAT - [{0}] - ", ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()) + ex);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = 909.ToString() };
            }
        }
    }
}
