/*
 * Cancels mobile-user and third-party fuel transactions, creates indoor transactions, and reports
 * or renews the server's TLS certificate. Both abort methods first drop any matching pending pump
 * reservation and register the abort in AbortTransactionRequests, so a second abort for the same
 * key is refused while one is running. Pump 0 finishes at once: it answers the site's pending card
 * request with a failure over its SSL stream and clears the timer pools. Any other pump sends a
 * request to the site and waits for the registered request's TaskCompletitionSource or a
 * configured timeout. A successful user abort may then send a reversal advice to the FleetNet host
 * or cancel a PSP payment.
 */
namespace com.selvenex.services.mppa.core.WCFServices
{
    using System;
    using System.Data.Entity.Core.Objects;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using SocketServer.Helpers;
    using SocketServer.MessageTypes.CardServiceMessages;
    using businessLayer;
    using businessLayer.Models.BusinessLogic;
    using com.selvenex.services.mppa.datamodel;
    using datamodel;
    using Assets;
    using FleetNetHandler;
    using SocketServer.SmaPool;
    using SocketServer.TransactionTimers;
    using Sockets;
    using Sockets.MessageTypes;
    using Sockets.MessageTypes.CommonMessages;
    using ClientRequestsHelpers;
    public partial class MPPAServices : IMPPAServices
    {
        /// <summary>
        /// Aborts the transaction of one mobile user. The result is "000" from the pump 0 path, the
        /// site's own answer from the pump path, a timeout code, or an error code from one of the
        /// two catch blocks.
        /// </summary>
        public async Task<ResponseStatus> AbortTransaction(string userID, string cardAcceptorID, string workstationID, int pumpID)
        {
            var request = new RequestModel(userID);
            var requestReservePump = new RequestModelReservePump(userID, cardAcceptorID, workstationID, pumpID.ToString());
            // Any pending reservation for this user, site, workstation and pump is dropped from
            // ReservePumpRequests before the abort is registered, even if the abort is then
            // refused as already in progress.
            ReservePumpRequests.RemoveElement(requestReservePump);

            var context = new MPPAEntities();
            try
            {
                // AddElement returning false means an abort with the same key is already
                // registered, so this call is refused with the in-progress code and does no abort
                // work.
                if (!AbortTransactionRequests.AddElement(request))
                {
                    AbortTransactionRequests.RemoveElement(request);
                    return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AbortTransationByUserIdInProgress).ToString() };
                }

                var abortTransactionService = new AbortTransactionService();
                // Pump 0 takes a path that never waits for a site reply and returns from inside
                // this block in every case.
                if (pumpID == 0)
                {
                    try
                    {
                        // With no workstation the else branch runs, which only updates server-side
                        // state and sends nothing to the site.
                        if (!string.IsNullOrEmpty(workstationID))
                        {
                            var stationClass = new StationClass(context);
                            var station = stationClass.GetStation(cardAcceptorID, workstationID);
                            if (station != null && station.AboveSite == true)
                            {
                                var activeTransClass = new ActiveTransactionClass();
                                var activeTrans = activeTransClass.GetActiveTransactionForUser(userID);
                                // A reversal advice goes to the host only if the user has an
                                // active transaction with a Guid. The model is built from the
                                // stored STAN, approval code, AID, reserve time and the
                                // transaction's total, and is addressed with the FleetNet TID of
                                // the terminal the transaction points to.
                                if (activeTrans != null && activeTrans.TransactionGuid.HasValue)
                                {
                                var transaction = activeTransClass.GetTransactionByGuid(activeTrans.TransactionGuid.Value);
                                var db = new MPPAEntities();
                                // Here the terminal is found through the transaction's
                                // TerminalGuid. The post-success path further down finds it by
                                // workstation and card acceptor instead.
                                var terminal = db.Terminals.Where(t => t.Guid == transaction.TerminalGuid).FirstOrDefault();

                                var model = new AbortModel();
                                model.LocalTransactionDateTime = activeTrans.ReservePumpRequestTime.Value;
                                model.STAN = activeTrans.STAN;
                                model.ApprovalCode = activeTrans.ApprovalCode;
                                model.AID = activeTrans.AID;
                                model.TransactionGuid = activeTrans.TransactionGuid;
                                model.TransactionAmount = transaction.TotalAmount.ToString();

                                var handler = new FleetNetHandlerServicesClient();
                                var response = handler.ReversallAdviceRequestToHost(userID, model, 0, false, null, "4000", terminal.FleetNetTID);
                                }
                            }
                            // sma is the pooled site connection for this card acceptor and
                            // workstation. requestActive is the first pending card-service request
                            // in the global list whose UserId matches.
                            var sma = SiteMobileApplicationPoolSSL.Get(cardAcceptorID, workstationID);
                            var requestActive = GlobalRequests.responseListGlobal.Where(x => x.UserId == userID).FirstOrDefault();
                            // If the site has a pending card request for this user, it gets a
                            // failure CardServiceResponse. The response echoes the original
                            // RequestID, CardAcceptorID, WorkstationID and RequestType so the site
                            // can match it, and carries action code 199 with the abort text.
                            if (requestActive != null)
                            {
                            var ctm = new CardTransactionMessage();
                            CardServiceResponse csr = new CardServiceResponse();
                            csr.RequestID = requestActive.request.RequestID;
                            csr.CardAcceptorID = requestActive.request.CardAcceptorID;
                            csr.WorkstationID = requestActive.request.WorkstationID;
                            csr.RequestType = requestActive.request.RequestType;
                            csr.OverallResult = RequestResultType.Failure;

                            CardServiceResponseTender tender = new CardServiceResponseTender();
                            CardServiceResponseTenderAuthorization authorization = new CardServiceResponseTenderAuthorization();

                            authorization.ActionCode = "199";
                            authorization.ActionCodeText = "Aborted by MobileApp";

                            tender.Authorization = authorization;
                            tender.Authorization.TimeStamp = DateTime.UtcNow;
                            csr.Tender = tender;

                            // The response is serialized to XML and written directly to the site's
                            // SSL stream.
                            new SocketManager().SendMessageSSL(sma.SSLStream, XmlTools.SerializeToXML<CardServiceResponse>(csr));
                            }


                            {
                                // This block runs whether or not a pending site request was found.
                                // It aborts the transaction in the service, stops the three timers
                                // keyed by user, clears the abort registration and removes the
                                // pending request from the global list.
                                abortTransactionService.AbortTransaction(userID);
                                AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                                OPTReservePumpTimeoutTimerPool.RemoveElement(userID);
                                CardTransactionTimeoutTimerPool.RemoveElement(userID);
                                AbortTransactionRequests.RemoveElement(userID);
                                GlobalRequests.responseListGlobal.Remove(requestActive);

                                return new ResponseStatus() { Status = ResponseStatusEnum.success, Code = "000" };
                            }
                        }
                        else
                        {
                            // Without a workstation, only the server-side abort and the timer and
                            // registration cleanup are done.
                            abortTransactionService.AbortTransaction(userID);
                            AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                            OPTReservePumpTimeoutTimerPool.RemoveElement(userID);
                            CardTransactionTimeoutTimerPool.RemoveElement(userID);
                            AbortTransactionRequests.RemoveElement(userID);
                            return new ResponseStatus() { Status = ResponseStatusEnum.success, Code = "000" };
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception on the pump 0 path clears the registration and returns the
                        // generic abort error code without logging.
                        AbortTransactionRequests.RemoveElement(userID);
                        return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AbortTransationOtherError).ToString() };
                    }
                }

                // For a real pump the abort is sent to the site. The outcome arrives through the
                // registered request's TaskCompletitionSource, which this method only reads.
                abortTransactionService.InitiateSMARequest(cardAcceptorID, workstationID, pumpID.ToString(), userID);

                var taskResult = request.TaskCompletitionSource.Task;

                // WhenAny completes as soon as either task does. For example, with
                // AbortTransactionTimeoutInSeconds = 30, a site reply at 31 s comes after the
                // delay has finished, so the timeout branch runs.
                await Task.WhenAny(taskResult, Task.Delay(TimeSpan.FromSeconds(GeneralSettings.AbortTransactionTimeoutInSeconds)));
                // The registration is removed whatever the outcome, before the result is read, so
                // a new abort for this user can be accepted from here on.
                AbortTransactionRequests.RemoveElement(request);

                // IsCompleted is also true for a faulted or cancelled task. In that case reading
                // Result throws, and the outer catch returns the WCF service error code.
                if (taskResult.IsCompleted)
                {
                    if (taskResult.Result.Status == ResponseStatusEnum.success)
                    {
                        var sc = new SessionClass(context);
                        var stationClass = new StationClass(context);
                        var station = stationClass.GetStation(cardAcceptorID, workstationID);
                        // After a successful abort, the reversal advice is sent only for
                        // above-site stations, and never for PSP sessions.
                        if (station != null && station.AboveSite == true && !sc.IsPSPSession(userID))
                        {
                            var activeTransClass = new ActiveTransactionClass();
                            var activeTrans = activeTransClass.GetActiveTransactionForUser(userID);
                            var db = new MPPAEntities();
                            // The terminal is matched on the active transaction's workstation and
                            // the card acceptor of its station.
                            var terminal = db.Terminals.Where(t => t.WorkstationID == activeTrans.WorkstationID && t.Station.CardAcceptorID == activeTrans.CardAcceptorID).FirstOrDefault();

                            if (activeTrans.TransactionGuid.HasValue)
                            {
                                var model = new AbortModel();
                                model.LocalTransactionDateTime = activeTrans.ReservePumpRequestTime.Value;
                                model.STAN = activeTrans.STAN;
                                model.ApprovalCode = activeTrans.ApprovalCode;
                                model.AID = activeTrans.AID;
                                model.TransactionGuid = activeTrans.TransactionGuid;

                                var handler = new FleetNetHandlerServicesClient();
                                var response = handler.ReversallAdviceRequestToHost(userID, model, 0, false, null, "4000", terminal.FleetNetTID);
                            }
                        }
                        // For a PSP session the payment is cancelled through PaymentClass, with
                        // the call blocking until it finishes. userID must parse as a Guid;
                        // otherwise the constructor throws and the outer catch handles it.
                        if (sc.IsPSPSession(userID))
                        {
                            var pc = new PaymentClass();
                            pc.CancelPaymentAsync(new Guid(userID)).Wait();
                        }
                    }
                    // The site's response is returned unchanged, whether it reports success or
                    // failure.
                    return taskResult.Result;
                }
                else
                {
                    Assets.Log.Socket.Debug($"AbortTransaction timeout expired for userid = {userID}");
                    // On timeout the transaction is still aborted on the server side before the
                    // timeout code is returned.
                    abortTransactionService.AbortTransaction(userID);
                    return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AbortTransationTimeout).ToString() };
                }

            }
            catch (Exception ex)
            {
                AbortTransactionRequests.RemoveElement(request);
                // The log line is prefixed with the error code's enum name, and the client gets
                // its numeric value.
                Assets.Log.Socket.Error($"[{ServerErrorCodes.AbortTransationWCFServiceError.ToString()}] - " + ex);
                return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AbortTransationWCFServiceError).ToString() };
            }
        }

        /// <summary>
        /// Third-party variant of the abort. The registration key is site, workstation and pump
        /// instead of a user. TransactionGuid finds the pending site request and the indoor timer,
        /// and thirdParty keys the card-transaction timer.
        /// </summary>
        public async Task<ResponseStatus> AbortTransactionAcq(string cardAcceptorID, string workstationID, int pumpID, string TransactionGuid, string thirdParty, string ThirdPartyTransactionID)
        {
            var request = new RequestModel(cardAcceptorID, workstationID, pumpID.ToString());
            var requestReservePump = new RequestModelAcquirePump(cardAcceptorID, workstationID, pumpID.ToString());
            ReservePumpRequests.RemoveElement(requestReservePump);

            var context = new MPPAEntities();
            try
            {
                // Same concurrency guard as the user abort, except that two aborts for the same
                // site, workstation and pump collide here.
                if (!AbortTransactionRequests.AddElement(request))
                {
                    AbortTransactionRequests.RemoveElement(request);
                    return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AbortTransationByUserIdInProgress).ToString() };
                }

                var abortTransactionService = new AbortTransactionService();
                if (pumpID == 0)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(workstationID))
                        {
                            var sma = SiteMobileApplicationPoolSSL.Get(cardAcceptorID, workstationID);
                            // The pending site request is looked up in the no-user list by its
                            // TransactionGuid string, not by user.
                            var requestActive = NoUserIndoorRequests.responseListGlobalNoUser.Where(x => x.TransactionGuid == TransactionGuid).FirstOrDefault();
                            if (requestActive != null)
                            {
                            var ctm = new CardTransactionMessage();
                            CardServiceResponse csr = new CardServiceResponse();
                            csr.RequestID = requestActive.request.RequestID;
                            csr.CardAcceptorID = requestActive.request.CardAcceptorID;
                            csr.WorkstationID = requestActive.request.WorkstationID;
                            csr.RequestType = requestActive.request.RequestType;
                            csr.OverallResult = RequestResultType.Failure;

                            CardServiceResponseTender tender = new CardServiceResponseTender();
                            CardServiceResponseTenderAuthorization authorization = new CardServiceResponseTenderAuthorization();

                            authorization.ActionCode = "199";
                            authorization.ActionCodeText = "Aborted by MobileApp";

                            tender.Authorization = authorization;
                            tender.Authorization.TimeStamp = DateTime.UtcNow;
                            csr.Tender = tender;

                            new SocketManager().SendMessageSSL(sma.SSLStream, XmlTools.SerializeToXML<CardServiceResponse>(csr));
                            }

                            {
                                // Cleanup is keyed by the transaction Guid and by the
                                // (cardAcceptorID, thirdParty) pair that ReserveIndoor used when
                                // it started the timer.
                                abortTransactionService.AbortTransactionThirdParty(TransactionGuid);
                                AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(TransactionGuid);
                                CardTransactionThirdPartyTimeoutTimerPool.RemoveElement(cardAcceptorID, thirdParty);
                                AbortTransactionRequests.RemoveElement(request);
                                NoUserIndoorRequests.responseListGlobalNoUser.Remove(requestActive);
                                return new ResponseStatus() { Status = ResponseStatusEnum.success, Code = "000" };
                            }
                        }
                        else
                        {
                            abortTransactionService.AbortTransactionThirdParty(TransactionGuid);
                            AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(TransactionGuid);
                            CardTransactionThirdPartyTimeoutTimerPool.RemoveElement(cardAcceptorID, thirdParty);
                            AbortTransactionRequests.RemoveElement(request);
                            return new ResponseStatus() { Status = ResponseStatusEnum.success, Code = "000" };
                        }
                    }
                    catch (Exception ex)
                    {
                        AbortTransactionRequests.RemoveElement(request);
                        return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AbortTransationOtherError).ToString() };
                    }
                }

                // This overload also passes the transaction Guid and both third-party identifiers
                // to the site request.
                abortTransactionService.InitiateSMARequest(cardAcceptorID, workstationID, pumpID.ToString(), TransactionGuid, thirdParty, ThirdPartyTransactionID);

                var taskResult = request.TaskCompletitionSource.Task;

                await Task.WhenAny(taskResult, Task.Delay(TimeSpan.FromSeconds(GeneralSettings.AbortTransactionTimeoutInSeconds)));
                AbortTransactionRequests.RemoveElement(request);

                // Unlike the user variant, there is no reversal or payment cancellation here; the
                // site's answer is returned as-is.
                if (taskResult.IsCompleted)
                {
                    return taskResult.Result;
                }
                else
                {
                    Assets.Log.Socket.Debug($"AbortTransaction timeout expired for CardAcceptorId = {cardAcceptorID}, WorkStationId = {workstationID}, PumpNumber = {pumpID}");
                    // On timeout the server-side abort is keyed by site, workstation and pump
                    // rather than by TransactionGuid.
                    abortTransactionService.AbortTransaction(cardAcceptorID, workstationID, pumpID.ToString());
                    return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AbortTransationTimeout).ToString() };
                }
            }
            catch (Exception ex)
            {
                AbortTransactionRequests.RemoveElement(request);
                Assets.Log.Socket.Error($"[{ServerErrorCodes.AbortTransationWCFServiceError.ToString()}] - " + ex);
                return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AbortTransationWCFServiceError).ToString() };
            }
        }

        /// <summary>
        /// A non-null userID selects the mobile-user path, and a null userID selects the
        /// third-party path. Each path starts its card-transaction timer before creating the
        /// transaction. A "000" result returns the TransactionMatchCode; any other code triggers an
        /// abort and returns that code's own Status and Code.
        /// </summary>
        public async Task<IndoorResponseStatus> ReserveIndoor(string userID, string cardAcceptorID, string stationGuid, string thirdParty)
        {
            try
            {
                var reserveIndoorService = new ReserveIndoorService();
                if (userID != null)
                {
                    var context = new MPPAEntities();
                    var sc = new SessionClass(context);
                    var userMobileSession = sc.GetUserMobileSession(userID);
                    // The timer is keyed by user and runs for CardTransactionTimeoutInSeconds from
                    // before the transaction is created.
                    CardTransactionTimeoutTimerPool.AddElement(userID, GeneralSettings.CardTransactionTimeoutInSeconds);
                    var status = reserveIndoorService.CreateIndoorTransaction(userID, cardAcceptorID, stationGuid);

                    // If status.Code is null, Equals throws, and the catch returns the
                    // reserve-pump service error code.
                    if (status.Code.Equals("000"))
                    {
                        return new IndoorResponseStatus() { Status = ResponseStatusEnum.success, Code = "000", TransactionMatchCode = status.TransactionMatchCode };
                    }
                    else
                    {
                        Assets.Log.Socket.Debug($"ReserveIndoor timeout expired for station with cardAcceptorID = {cardAcceptorID} ");
                        reserveIndoorService.AbortTransaction(userID);
                        return new IndoorResponseStatus() { Status = status.Status, Code = status.Code };
                    }
                }
                else
                {
                    // The third-party timer is keyed by the card acceptor and third party pair
                    // that AbortTransactionAcq later clears.
                    CardTransactionThirdPartyTimeoutTimerPool.AddElement(cardAcceptorID, thirdParty, GeneralSettings.CardTransactionTimeoutInSeconds);
                    var status = reserveIndoorService.CreateIndoorTransactionForThirdParty(thirdParty, cardAcceptorID, stationGuid);

                    if (status.Code.Equals("000"))
                    {
                        return new IndoorResponseStatus() { Status = ResponseStatusEnum.success, Code = "000", TransactionMatchCode = status.TransactionMatchCode };
                    }
                    else
                    {
                        Assets.Log.Socket.Debug($"ReserveIndoor timeout expired for station with cardAcceptorID = {cardAcceptorID} ");
                        // The failed third-party transaction is aborted using the same third party
                        // and card acceptor pair.
                        reserveIndoorService.AbortTransactionForThirdParty(thirdParty, cardAcceptorID);
                        return new IndoorResponseStatus() { Status = status.Status, Code = status.Code };
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception on either path is logged and mapped to the reserve-pump WCF error
                // code.
                Assets.Log.Socket.Error($"[{ServerErrorCodes.ReservePumpWCFServiceError.ToString()}] - " + ex);
                return new IndoorResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.ReservePumpWCFServiceError).ToString() };
            }
        }

        /// <summary>
        /// Renews the certificate named in GeneralSettings through TLSCertificateHelper. On success
        /// Code is left unset; any exception is discarded and mapped to the RenewCertificateFailed
        /// code.
        /// </summary>
        public ResponseStatus RenewCertificate()
        {
            var resp = new ResponseStatus();
            try
            {
                var cHelper = new TLSCertificateHelper();
                
                cHelper.RenewCertificate(GeneralSettings.TLSCertificateName);

                resp.Status = ResponseStatusEnum.success;
                return resp;
            }
            catch (Exception)
            {
                resp.Code = ((int)ServerErrorCodes.RenewCertificateFailed).ToString();
                resp.Status = ResponseStatusEnum.failure;
                return resp;
            }
        }
        /// <summary>
        /// Opens the configured certificate and copies its friendly name, issuer and subject, plus
        /// the helper's hash of it. Any exception, including a null certificate being dereferenced,
        /// returns the same RenewCertificateFailed code as renewal does.
        /// </summary>
        public GetCertificateResponse GetCertificateInfo()
        {
            var resp = new GetCertificateResponse();
            try
            {
                var cHelper = new TLSCertificateHelper();

                var certificate = cHelper.OpenCertificate(GeneralSettings.TLSCertificateName);

                resp.Status = ResponseStatusEnum.success;
                resp.CertificateName = certificate.FriendlyName;
                resp.Issuer = certificate.Issuer;
                resp.Subject = certificate.Subject;
                resp.HashedThumbprint = cHelper.GetCertificateHash(certificate);
                return resp;
            }
            catch (Exception)
            {
                resp.Code = ((int)ServerErrorCodes.RenewCertificateFailed).ToString();
                resp.Status = ResponseStatusEnum.failure;
                return resp;
            }
        }
    }
}
