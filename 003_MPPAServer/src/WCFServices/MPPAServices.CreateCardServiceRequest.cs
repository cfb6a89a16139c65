/*
 * Runs a card authorization for a user and waits, with a timeout, for its outcome. The request is
 * first registered in CardAuthorizationRequests, and every exit path removes it again. When no
 * encrypted PIN is present, a PSP session first asserts the online payment and cancels both
 * payment and transaction if that fails; other sessions just switch to a different timeout. The
 * mobile authorization is then started, and the method waits until the request's completion source
 * is set or the timeout ends. On completion it clears the related timers; on expiry it aborts the
 * transaction.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Security.Policy;
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public partial class MPPAServices : IMPPAServices
    {
        /// <summary>
        /// Failures come back as a ResponseStatus with Status failure and a client error code
        /// rather than as exceptions.
        /// </summary>
        public async Task<ResponseStatus> CreateCardServiceRequest(string userID)
        {
            string PIN = string.Empty;
            int mileage = 0;
            string productGuid = string.Empty;
            // Fills a card service request with empty identifiers, a zero EUR amount, UTC
            // timestamps and MPPA card entry mode.
            CardServiceRequest csr = new CardServiceRequest();
            csr.CardAcceptorID = "";
            csr.WorkstationID = "";
            csr.RequestID = "";
            csr.RequestType = Sockets.MessageTypes.CommonMessages.CardRequestType.CardTransaction;
            CardServiceRequestPOSData posData = new CardServiceRequestPOSData();
            posData.POSTimeStamp = DateTime.UtcNow;
            posData.PumpNumber = "";
            csr.POSData = posData;
            CardServiceRequestTotalAmount totalAmount = new CardServiceRequestTotalAmount();
            totalAmount.Currency = CurrencyCode.EUR;
            totalAmount.Value = 0;
            csr.TotalAmount = totalAmount;
            CardServiceRequestTender tender = new CardServiceRequestTender();
            tender.Authorization.ActionCode = "090";
            csr.Tender = tender;
            CardValueType[] cardValues = new CardValueType[] { new CardValueType() };
            cardValues[0].CardID = "";
            cardValues[0].CardEntryMode = CardEntryModeType.MPPA;
            cardValues[0].CardCircuit = "";

            csr.CardValues = cardValues;
            CardServiceRequestOriginalTransaction cost = new CardServiceRequestOriginalTransaction();
            cost.TimeStamp = DateTime.UtcNow;
            csr.OriginalTransaction = cost;

            var request = new ClientRequestsHelpers.RequestModel(userID);
            try
            {
                bool added = CardAuthorizationRequests.AddElement(request);

                // If AddElement reports the request was not added, the user is told another
                // transaction is already in progress.
                if (!added)
                {
                    CardAuthorizationRequests.RemoveElement(request);
                    return new ResponseStatus()
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)ClientErrorCodes.UserHasAnotherTransactionInProgress).ToString()
                    };
                }

                MobileAuthService mas = new MobileAuthService();
                var pinConverter = new PINConverter();
                string encryptedPIN = "";
                try
                {
                    // Encryption runs only for a non-empty PIN. Otherwise encryptedPIN stays empty
                    // and the no-PIN branch below is taken.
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
                        Code = ((int)ClientErrorCodes.ErrorEncryptingPIN).ToString()
                    };
                }
                try
                {
                    ActiveTransactionClass atc = new ActiveTransactionClass();
                    // Read before the branch because the PSP path needs its Guid, acceptor,
                    // workstation and pump number. A null result, or a null PumpNumber on the
                    // failure path, throws there and lands in the inner catch.
                    var activeTransaction = atc.GetActiveTransactionByUserId(userID);
                    // Seconds. The value 60 stays only when a PIN was encrypted; otherwise one of
                    // the two GeneralSettings values replaces it.
                    int authorizeCardTimeout = 60;
                    //if PIN is empty ...
                    if (string.IsNullOrEmpty(encryptedPIN))
                    {
                        //check if it is PSP
                        SessionClass sc = new SessionClass(new MPPAEntities());
                        if (sc.IsPSPSession(userID))
                        {
                            //assert identity
                            PaymentClass ptc = new PaymentClass();
                            var httpResponseTask = await ptc.AssertPayment(new Guid(userID), activeTransaction.Guid);


                            var responseHttp = httpResponseTask;
                            authorizeCardTimeout = GeneralSettings.AuthorizeCardPSPTimeoutInSeconds;
                            if (responseHttp.IsSuccessStatusCode == false)
                            {
                                // On a non-success HTTP status, the payment is cancelled before
                                // the transaction is aborted. Both calls are waited on
                                // synchronously, and the request is removed before the failure is
                                // returned.
                                ptc.CancelPaymentAsync(new Guid(userID)).Wait();
                                this.AbortTransaction(userID, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.Value).Wait();
                                CardAuthorizationRequests.RemoveElement(request);
                                Log.Socket.Debug("Error on online payment: " + responseHttp.ReasonPhrase);
                                return new ResponseStatus()
                                {
                                    Status = ResponseStatusEnum.failure,
                                    Code = ((int)ClientErrorCodes.PSPFailCancelTransaction).ToString()
                                };
                            }
                        }
                        else
                        {
                            authorizeCardTimeout = GeneralSettings.AuthorizeCardValueTimeoutInSeconds;
                        }
                    }
                    // The return value is not used; the outcome is read later from the completion
                    // source of request.
                    mas.InitiateSMARequest(userID, encryptedPIN, mileage, productGuid);

                    var taskResult = request.TaskCompletitionSource.Task;
                    // Example: with a configured timeout of 30, the wait ends after 30 seconds if
                    // nothing sets the source, or earlier as soon as it is set. WhenAny itself
                    // neither throws nor cancels the delay.
                    await Task.WhenAny(new Task[] { taskResult, Task.Delay(TimeSpan.FromSeconds(authorizeCardTimeout)) });

                    // The request is removed on both outcomes, before the result is inspected.
                    CardAuthorizationRequests.RemoveElement(request);

                    // IsCompleted is also true for a faulted or cancelled source. In that case
                    // reading Result throws, and the inner catch produces the response.
                    if (taskResult.IsCompleted)
                    {
                        SocketServer.TransactionTimers.OPTReservePumpTimeoutTimerPool.RemoveElement(userID);
                        // Only Code "000" also removes the authorize-card timer; the reserve-pump
                        // timer is removed for any completed result.
                        if (taskResult.Result.Code == "000")
                        {
                            SocketServer.TransactionTimers.AuthorizeCardTimeoutTimerPool.RemoveElement(userID);
                        }
                        return taskResult.Result;
                    }

                    Log.Socket.Debug(string.Format("MobileAuth timeout expired for userid = {0}", userID));
                    // On expiry the transaction is aborted through MobileAuthService, and the
                    // caller receives the Timeout code.
                    mas.AbortTransaction(userID);

                    return new ResponseStatus()
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = (((int)ClientErrorCodes.Timeout)).ToString()
                    };
                }
                catch (Exception ex)
                {
                    // Covers the PSP calls, InitiateSMARequest and the wait, and reports all of
                    // them as PSPFailCancelTransaction.
                    CardAuthorizationRequests.RemoveElement(request);
                    Log.Socket.Debug("Error on online payment: " + ex.Message);
                    return new ResponseStatus()
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)ClientErrorCodes.PSPFailCancelTransaction).ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                // Covers registration and the code before the inner try, and reports any failure
                // there with the generic Exception code.
                CardAuthorizationRequests.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()) + ex);

                return new ResponseStatus()
                {
                    Status = ResponseStatusEnum.failure,
                    Code = ((int)ClientErrorCodes.Exception).ToString()
                };
            }
        }
    }
}
