/*
 * Implements three service operations of the partial MPPAServices class, each of which turns a
 * client call into an exchange with a station-side controller and waits for the answer. Each one
 * registers a request model in a shared collection (AcquirePumpRequests, IxdeVikRequest or
 * HuthRequest) and starts an outgoing request. Where it waits, it races the model's
 * TaskCompletitionSource task against a fixed delay and then removes the model. AcquirePump chains
 * two such exchanges, a reservation and then an authorization. StartHuthSession may log in over a
 * HuthWebSocket, replace the user's TransactionActiveStatus row and start a payment. Failures
 * return a ResponseStatus holding a numeric ServerErrorCodes string instead of throwing.
 */
using System;
using System.ServiceModel;
using System.Linq;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.core.Assets;
using System.ServiceModel.Channels;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.core.SocketServer;
using Newtonsoft;
using Newtonsoft.Json.Linq;
using System.Data.Entity.Infrastructure;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.businessLayer;
using System.Net.Http;
using com.selvenex.services.mppa.api.SaferPay;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public partial class MPPAServices : IMPPAServices
    {
        /// <summary>
        /// Resolves popID to a station, then to the terminal that owns pumpID, then reserves the
        /// pump and authorizes it. A missing station or terminal, or any exception, gives
        /// ReservePumpWCFServiceError. A pending request for the same pump gives
        /// AlreadyHaveRequest. A timeout or a failed authorization gives SMAFailure. A failed
        /// reservation result is passed back unchanged.
        /// </summary>
        public async Task<ResponseStatus> AcquirePump(string popID, int pumpID, string Correlation_ID)
        {
            MPPAEntities context = new MPPAEntities();
            // A null station ends the call before any request is registered, so there is nothing
            // to clean up.
            var station = new StationClass(context).GetStations().Where(x => x.PopId == popID).FirstOrDefault();
            if (station == null)
            {
                return new ResponseStatus
                {
                    Status = ResponseStatusEnum.failure,
                    Code = ((int)ServerErrorCodes.ReservePumpWCFServiceError).ToString()
                };
            }
            // Only the first terminal of the station that lists this pump number is used, even if
            // several terminals list it.
            var terminals = new TerminalClass(context).GetTerminalByStationGuid(station.Guid).Where(x => x.Pumps.Any(z => z.PumpNumber == pumpID)).FirstOrDefault();
            if (terminals == null)
            {
                return new ResponseStatus
                {
                    Status = ResponseStatusEnum.failure,
                    Code = ((int)ServerErrorCodes.ReservePumpWCFServiceError).ToString()
                };
            }
            // This cannot be null, because the terminal was chosen for containing this pump
            // number.
            var thePump = terminals.Pumps.Where(x => x.PumpNumber == pumpID).FirstOrDefault();

            string pumpNumber = thePump.PumpNumber.ToString();
            // The card acceptor ID, the workstation ID and the pump number as a string identify
            // this request in AcquirePumpRequests.
            var request = new RequestModelAcquirePump(station.CardAcceptorID, thePump.Terminal.WorkstationID, pumpNumber);
            try
            { 
                SessionClass sc = new SessionClass(context);
                // When AddElement returns false, the call answers AlreadyHaveRequest and sends
                // nothing to the station.
                if (!AcquirePumpRequests.AddElement(request))
                {
                    AcquirePumpRequests.RemoveElement(request);
                    return new ResponseStatus
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)ServerErrorCodes.AlreadyHaveRequest).ToString()
                    };
                }
                var acqReservePumpService = new ReservePumpService();
                // Sends the reservation, carrying the caller's Correlation_ID.
                acqReservePumpService.InitiateSMARequest(station.CardAcceptorID, thePump.Terminal.WorkstationID,
                    pumpID.ToString(), Correlation_ID, true, null);

                Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                // Task.WhenAny does not throw and finishes when either task does, so IsCompleted
                // below tells an answer from a timeout. For example, with
                // ReservePumpTimeoutInSeconds at 30 and no answer, the timeout branch runs after
                // 30 seconds. A faulted task also counts as completed, and reading its Result then
                // throws into the catch below.
                await Task.WhenAny(taskResult,
                    Task.Delay(
                        TimeSpan.FromSeconds(GeneralSettings.ReservePumpTimeoutInSeconds)));
                // The model is removed before the result is read, so a later call for the same
                // pump is not refused with AlreadyHaveRequest.
                AcquirePumpRequests.RemoveElement(request);

                if (taskResult.IsCompleted)
                {
                    if (taskResult.Result.Status == ResponseStatusEnum.success)
                    {
                        string PumpNumber = thePump.PumpNumber.ToString();
                        // A second model with the same key fields is registered so the
                        // authorization answer has its own task to complete. The result of
                        // AddElement is not checked here.
                        var request2 = new RequestModelAcquirePump(station.CardAcceptorID, thePump.Terminal.WorkstationID, PumpNumber);
                        AcquirePumpRequests.RemoveElement(request2);
                        AcquirePumpRequests.AddElement(request2);

                        AcquireAuthService authPumpService = new AcquireAuthService();
                        authPumpService.InitiateSMARequest(station.CardAcceptorID, thePump.Terminal.WorkstationID, pumpID);
                        Log.Socket.Debug("Request was send to SMA");
                        Task<ResponseStatus> taskResultAuth = request2.TaskCompletitionSource.Task;
                        // The authorization wait uses the same timeout setting as the reservation,
                        // so a full call can take up to twice that value.
                        await Task.WhenAny(taskResultAuth,
                            Task.Delay(
                               TimeSpan.FromSeconds(GeneralSettings.ReservePumpTimeoutInSeconds)));
                        AcquirePumpRequests.RemoveElement(request2);
                        // A timeout and a non-success answer both map to SMAFailure. Only a
                        // successful authorization result is returned as it came.
                        if (taskResultAuth.IsCompleted)
                        {
                            if (taskResultAuth.Result.Status == ResponseStatusEnum.success)
                            {
                                return taskResultAuth.Result;
                            }
                            else
                            {
                                return new ResponseStatus
                                {
                                    Status = ResponseStatusEnum.failure,
                                    Code = ((int)ServerErrorCodes.SMAFailure).ToString()
                                };
                            }
                        }
                        else
                        {
                            return new ResponseStatus
                            {
                                Status = ResponseStatusEnum.failure,
                                Code = ((int)ServerErrorCodes.SMAFailure).ToString()
                            };
                        }
                    }
                    else
                    {
                        // A failed reservation is returned with its own status and code, and no
                        // authorization is attempted.
                        return taskResult.Result;
                    }
                }
                else
                {
                    Log.Socket.Debug(
                        string.Format("ReservePump timeout expired for station with cardAcceptorID = {0} and workstationID = {1} and pump {2} ",
                            station.CardAcceptorID, thePump.Terminal.WorkstationID, pumpID));
                    // On timeout, the reservation started above is aborted for this pump before
                    // SMAFailure is returned.
                    acqReservePumpService.AbortTransaction(station.CardAcceptorID, thePump.Terminal.WorkstationID, thePump.PumpNumber);
                    return new ResponseStatus
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)ServerErrorCodes.SMAFailure).ToString()
                    }; 
                }
            }
            catch (Exception ex)
            {
                AcquirePumpRequests.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.ReservePumpWCFServiceError.ToString()) + ex);

                return new ResponseStatus
                {
                    Status = ResponseStatusEnum.failure,
                    Code = ((int)ServerErrorCodes.ReservePumpWCFServiceError).ToString()
                };
            }
        }
        /// <summary>
        /// Registers the request and finds the active transaction for this card acceptor,
        /// workstation and card. It then starts an authorization timer keyed by that transaction's
        /// Guid, sends the request and waits a fixed 30 seconds. A timeout gives SMAFailure, and
        /// any exception gives AuthorizeCardPumpWCFServiceError.
        /// </summary>
        public async Task<ResponseStatus> IxdeVikAuth(string CardAcceptorId, string workstationId, Guid cardGuid)
        {
            var request = new IxdeVikAuthRequestModel(CardAcceptorId, workstationId, cardGuid);
            try
            {
                IxdeVikRequest.AddElement(request);
                
                ResponseStatus response = new ResponseStatus();
                MPPAEntities db = new MPPAEntities();
                TransactionActiveStatu activeTransaction = db.TransactionActiveStatus.Where(t => t.CardAcceptorID == CardAcceptorId && t.WorkstationID == workstationId && t.CardGuid == cardGuid).FirstOrDefault();
                // If no active row matches, activeTransaction is null and reading its Guid throws.
                // The catch below then returns AuthorizeCardPumpWCFServiceError.
                IxdeVikAuthorizeTimeoutTimerPool.AddElement(activeTransaction.Guid, GeneralSettings.IxdeVikAuthorizeTimeoutInSeconds);
                var mobileAuthPumpService = new IxdeVikAuthService();
                mobileAuthPumpService.InitiateSMARequest(CardAcceptorId, workstationId, cardGuid);
                Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                // This 30-second wait is independent of IxdeVikAuthorizeTimeoutInSeconds, which
                // only sets the timer registered above.
                await Task.WhenAny(taskResult,
                    Task.Delay(
                       TimeSpan.FromSeconds(30)));
                IxdeVikRequest.RemoveElement(request);
                if (taskResult.IsCompleted)
                {
                    return taskResult.Result;
                }
                else
                {
                    Log.Socket.Debug(
                        string.Format("AuthorizeCard timeout expired for station with cardAcceptorID = {0} and workstationID = {1}",
                            CardAcceptorId, workstationId));
                    return new ResponseStatus
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)ServerErrorCodes.SMAFailure).ToString()
                    };
                }
            }
            catch (System.Exception ex)
            {
                IxdeVikRequest.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()) + ex);

                return new ResponseStatus
                {
                    Status = ResponseStatusEnum.failure,
                    Code = ((int)ServerErrorCodes.AuthorizeCardPumpWCFServiceError).ToString()
                };
            }
        }

        /// <summary>
        /// Chooses between two paths. A website session with PumpNumber -1 only logs in over a
        /// HuthWebSocket and waits up to 60 seconds. Otherwise TSNumber is looked up as a
        /// terminal's WorkstationID and the user's active-transaction row is replaced. In that case
        /// a socket login and a 60-second wait happen only when no HuthSma is pooled for TSNumber.
        /// When the mobile session is PSP, a payment is initialized and its redirect URL and token
        /// are added to the success result.
        /// </summary>
        public async Task<ResponseStatus> StartHuthSession(string TSNumber, string AuthToken, string userId, int PumpNumber, string PreAuthAmount)
        {
            MPPAEntities db = new MPPAEntities();
            SessionClass sc = new SessionClass(db);
            var session = sc.GetSessionsForUser(userId);
            var mobileSession = sc.GetUserMobileSession(userId);

            CardClass cardClass = new CardClass(db);
            var card = cardClass.GetCardForUser(userId);
            
            var request = new HuthRequestModel(userId, PumpNumber);
            HuthRequest.AddElement(request);
            // This pool lookup runs before any insert, so sma decides later whether the
            // non-website path must log in over a new socket.
            HuthSma sma = HuthSmaPool.Get(TSNumber);
            // These setters are called on the HuthWebSocket type rather than on an instance, so
            // they hold the values of the most recent call.
            HuthWebSocket.setUser(userId);
            HuthWebSocket.setPump(PumpNumber);
            HuthWebSocket.setThirdParty(null);

            // This path writes no database rows. It only logs in and waits for the answer.
            if (session.FirstOrDefault().ComesFromWebsite && PumpNumber == -1)
            {
                HuthWebSocket socket = new HuthWebSocket(TSNumber, AuthToken);
                try
                {

                    // Wait(5) blocks for at most five milliseconds. The one-second Thread.Sleep
                    // then blocks the thread before the login is sent.
                    socket.Connect().Wait(5);

                    Thread.Sleep(1000);

                    socket.SendLogin().Wait(5);
                    
                    // The pool entry is inserted only when missing, so repeated logins for the
                    // same TSNumber keep a single entry.
                    if (HuthSmaPool.Get(TSNumber) == null)
                    {
                        HuthSmaPool.Insert(TSNumber);
                    }
                    

                    Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                    await Task.WhenAny(taskResult,
                        Task.Delay(
                           TimeSpan.FromSeconds(60)));
                    HuthRequest.RemoveElement(request);

                    if (taskResult.IsCompleted)
                    {
                        return taskResult.Result;
                    }
                    return new ResponseStatus
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)ServerErrorCodes.SMAFailure).ToString()
                    };
                }
                catch (Exception ex)
                {
                    // Removing the pool entry means a later call for this TSNumber sees no HuthSma
                    // and logs in again.
                    HuthSmaPool.Remove(TSNumber);
                    HuthRequest.RemoveElement(request);
                    return new ResponseStatus
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)ServerErrorCodes.ServiceUnavailable).ToString()
                    };
                }
            }
            else
            {
                TransactionActiveStatu activeTransaction = new TransactionActiveStatu();
                // TSNumber serves as the workstation ID here and is stored below as both
                // CardAcceptorID and WorkstationID.
                Terminal terminal = db.Terminals.Where(t => t.WorkstationID == TSNumber).FirstOrDefault();
                if (terminal == null)
                {
                    HuthRequest.RemoveElement(request);
                    return new ResponseStatus
                    {
                        Status = ResponseStatusEnum.failure,
                        Code = ((int)ServerErrorCodes.ServiceUnavailable).ToString()
                    };
                }
                // This is the STARTED transaction on this pump and terminal. When there is none,
                // the new active row gets no TransactionGuid.
                Transaction transaction = db.Transactions.Where(t => t.PumpNumber == PumpNumber && t.TerminalGuid == terminal.Guid && t.Status == "STARTED").FirstOrDefault();
                if (sma == null)
                {
                    HuthWebSocket socket = new HuthWebSocket(TSNumber, AuthToken);
                    try
                    {

                        socket.Connect().Wait(5);

                        Thread.Sleep(1000);

                        socket.SendLogin().Wait(5);

                        // Only the first active row found for the user is removed, and it is
                        // replaced by a new STARTED row.
                        TransactionActiveStatu actTrans = db.TransactionActiveStatus.Where(t => t.UserId == userId).FirstOrDefault();

                        if (actTrans != null)
                        {
                            db.TransactionActiveStatus.Remove(actTrans);
                        }

                        activeTransaction = new TransactionActiveStatu
                        {
                            Guid = System.Guid.NewGuid(),
                            PumpNumber = PumpNumber,
                            LastMessageTime = System.DateTime.UtcNow,
                            CardAcceptorID = TSNumber,
                            WorkstationID = TSNumber,
                            Status = "STARTED",
                            UserId = userId,
                            ReservePumpRequestTime = System.DateTime.UtcNow,
                            AID = mobileSession.AID
                        };
                        if (transaction != null)
                        {
                            activeTransaction.TransactionGuid = transaction.Guid;
                            transaction.UserId = activeTransaction.UserId;
                            transaction.CardGuid = card.Guid;
                            transaction.AID = mobileSession != null ? mobileSession.AID : "00000000";
                        }

                        db.TransactionActiveStatus.Add(activeTransaction);
                        // A single SaveChanges commits the removal, the new row and the edits to
                        // the tracked transaction together.
                        db.SaveChanges();

                        if (HuthSmaPool.Get(TSNumber) == null)
                        {
                            HuthSmaPool.Insert(TSNumber);
                        }

                        Task<ResponseStatus> taskResult = request.TaskCompletitionSource.Task;
                        await Task.WhenAny(taskResult,
                            Task.Delay(
                               TimeSpan.FromSeconds(60)));
                        HuthRequest.RemoveElement(request);

                        if (taskResult.IsCompleted)
                        {
                            if (taskResult.Result.Status == ResponseStatusEnum.success)
                            {
                                // A payment is initialized only after the station has answered
                                // success. Result blocks until InitializePayment finishes.
                                if (mobileSession.IsPSP.Value)
                                {
                                    PaymentClass pc = new PaymentClass();

                                    var InitResponse = pc.InitializePayment(userId, terminal, PreAuthAmount).Result;

                                    if (InitResponse != null)
                                    {
                                        // This sets fields on the ResponseStatus held by the
                                        // completed task, which is then returned. A null
                                        // InitResponse leaves RedirectUrl and Token unset.
                                        taskResult.Result.RedirectUrl = InitResponse.Redirect.RedirectUrl;
                                        taskResult.Result.Token = InitResponse.Token;
                                    }
                                }

                            }

                            return taskResult.Result;
                        }
                        return new ResponseStatus
                        {
                            Status = ResponseStatusEnum.failure,
                            Code = ((int)ServerErrorCodes.SMAFailure).ToString()
                        };
                    }
                    catch (Exception ex)
                    {
                        HuthSmaPool.Remove(TSNumber);
                        HuthRequest.RemoveElement(request);
                        return new ResponseStatus
                        {
                            Status = ResponseStatusEnum.failure,
                            Code = ((int)ServerErrorCodes.ServiceUnavailable).ToString()
                        };
                    }
                }

                // Reached only when a HuthSma is already pooled for TSNumber. The active row is
                // replaced as above, but there is no login and no wait.
                TransactionActiveStatu activeTrans = db.TransactionActiveStatus.Where(t => t.UserId == userId).FirstOrDefault();

                if (activeTrans != null)
                {
                    db.TransactionActiveStatus.Remove(activeTrans);
                }

                activeTransaction = new TransactionActiveStatu
                {
                    Guid = System.Guid.NewGuid(),
                    PumpNumber = PumpNumber,
                    LastMessageTime = System.DateTime.UtcNow,
                    CardAcceptorID = TSNumber,
                    WorkstationID = TSNumber,
                    Status = "STARTED",
                    UserId = userId,
                    ReservePumpRequestTime = System.DateTime.UtcNow,
                    AID = mobileSession.AID
                };
                if(transaction != null)
                {
                    activeTransaction.TransactionGuid = transaction.Guid;
                    transaction.UserId = activeTransaction.UserId;
                    transaction.CardGuid = card.Guid;
                    transaction.AID = mobileSession != null ? mobileSession.AID : "00000000";
                }

                db.TransactionActiveStatus.Add(activeTransaction);
                db.SaveChanges();
                // The request is removed at once, because on this path no answer is awaited.
                HuthRequest.RemoveElement(request);

                // When InitializePayment returns null, or the session is not PSP, a plain success
                // is returned.
                if (mobileSession.IsPSP.Value)
                {
                    PaymentClass pc = new PaymentClass();

                    var InitResponse = pc.InitializePayment(userId, terminal, PreAuthAmount).Result;

                    if (InitResponse != null)
                    {
                        return new ResponseStatus
                        {
                            Status = ResponseStatusEnum.success,
                            RedirectUrl = InitResponse.Redirect.RedirectUrl,
                            Token = InitResponse.Token
                        };
                    }
                }
                return new ResponseStatus
                {
                    Status = ResponseStatusEnum.success
                };
            }
            return new ResponseStatus
            {
                Status = ResponseStatusEnum.success
            };
        }

    }
}
