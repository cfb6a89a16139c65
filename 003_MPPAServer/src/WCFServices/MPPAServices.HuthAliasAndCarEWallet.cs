/*
 * Provides async service operations for fuel-pump sessions and payments through a Huth web socket,
 * third-party Huth payments, stored card alias management, a FleetNet host connection test, card
 * financial advice and CarEWallet transactions. Most operations follow one pattern. A request
 * model carrying a TaskCompletionSource is registered in a static request collection, an outbound
 * message is triggered, and the method awaits that task against a delay. It then unregisters the
 * request and returns the task's result, or a Timeout failure code. The methods here only wait on
 * those tasks and never complete them. The Huth operations also set static user, pump and
 * third-party values on HuthWebSocket before sending, so concurrent calls share that state.
 */
using com.selvenex.services.mppa.businessLayer;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.businessLayer.Models.SaferPay.SecureCardData;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Assets.ActiveMQ;
using com.selvenex.services.mppa.core.SocketServer;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.datamodel;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public partial class MPPAServices : IMPPAServices
    {
        /// <summary>
        /// Registers a Huth request keyed by TSNumber and pump. It then opens a new HuthWebSocket
        /// only when the pool holds no SMA for the station, and otherwise reuses the existing one.
        /// Both branches replace the matching active-status row with a fresh STARTED row for the
        /// third party. Only the new-socket branch waits for a response; the reuse branch returns
        /// success straight away.
        /// </summary>
        public async Task<ResponseStatus> StartHuthSessionForThirdParty(string TSNumber, string AuthToken, int PumpNumber, string ThirdParty)
        {

            datamodel.MPPAEntities db = new datamodel.MPPAEntities();
            var sc = new businessLayer.Models.BusinessLogic.SessionClass(db);

            HuthRequestModel request = new HuthRequestModel(TSNumber, PumpNumber);
            HuthRequest.AddElement(request);

            // A null SMA selects the new-socket branch below; a non-null one skips straight to the
            // database work after the if block.
            HuthSma sma = HuthSmaPool.Get(TSNumber);

            // A null user together with a third-party name marks this as a session with no app
            // user. These are static setters, so a parallel call can overwrite them.
            HuthWebSocket.setUser(null);
            HuthWebSocket.setPump(PumpNumber);
            HuthWebSocket.setThirdParty(ThirdParty);

            datamodel.TransactionActiveStatu activeTransaction = new datamodel.TransactionActiveStatu();
            // Both lookups run before branching, so both branches share them. With no terminal for
            // TSNumber, the transaction stays null and no transaction link is made.
            var terminal = db.Terminals.Where(t => t.WorkstationID == TSNumber).FirstOrDefault();
            var transaction = terminal == null ? null : db.Transactions.Where(t => t.PumpNumber == PumpNumber && t.TerminalGuid == terminal.Guid && t.Status == "STARTED").FirstOrDefault();

            if (sma == null)
            {
                HuthWebSocket socket = new HuthWebSocket(TSNumber, AuthToken);
                try
                {
                    // Task.Wait(int) takes milliseconds, so each call blocks for at most 5 ms
                    // rather than until connect or login finishes. It throws only if the task has
                    // already faulted inside that window.
                    socket.Connect().Wait(5);

                    Thread.Sleep(1000);
                    socket.SendLogin().Wait(5);

                    // Wait for task to be complete...
                    var taskResult = request.TaskCompletitionSource.Task;
                    // Task.WhenAny never throws for a faulted task, so the IsCompleted check below
                    // is what tells a response from the 60-second timeout.
                    await Task.WhenAny(new[] { taskResult, Task.Delay(TimeSpan.FromSeconds(60)) });

                    // The request is unregistered whatever the outcome, before any database work.
                    HuthRequest.RemoveElement(request);

                    // Only the first row matching this station, pump, third party and null user is
                    // removed. The new row added below then takes its place.
                    var actTrans = db.TransactionActiveStatus
                        .Where(t => t.UserId == null && t.CardAcceptorID == TSNumber
                            && t.WorkstationID == TSNumber && t.PumpNumber == PumpNumber && t.ThirdParty == ThirdParty)
                        .FirstOrDefault();
                    if (actTrans != null)
                    {
                        db.TransactionActiveStatus.Remove(actTrans);
                    }

                    // CardAcceptorID and WorkstationID both take TSNumber.
                    activeTransaction = new datamodel.TransactionActiveStatu
                    {
                        Guid = Guid.NewGuid(),
                        PumpNumber = PumpNumber,
                        LastMessageTime = DateTime.UtcNow,
                        CardAcceptorID = TSNumber,
                        WorkstationID = TSNumber,
                        Status = "STARTED",
                        ReservePumpRequestTime = DateTime.UtcNow,
                        AID = "00000000",
                        ThirdParty = ThirdParty
                    };
                    // Links the active row to the pump's STARTED transaction, if one was found,
                    // and tags that transaction with the third party.
                    if (transaction != null)
                    {
                        activeTransaction.TransactionGuid = transaction.Guid;
                        transaction.AID = "00000000";
                        transaction.ExternalCustomer = ThirdParty;
                    }

                    db.TransactionActiveStatus.Add(activeTransaction);
                    // One SaveChanges commits the removal, the new row and the transaction edits
                    // together.
                    db.SaveChanges();

                    // The station is put in the pool even when the wait timed out. Only an
                    // explicit failure result removes it again.
                    if (HuthSmaPool.Get(TSNumber) == null)
                    {
                        HuthSmaPool.Insert(TSNumber);
                    }

                    if (taskResult.IsCompleted)
                    {
                        // If the task completed as faulted or cancelled, reading Result throws
                        // here. The catch below then returns StartTransactionCeWFailed.
                        if (taskResult.Result.Status == ResponseStatusEnum.failure)
                        {
                            HuthSmaPool.Remove(TSNumber);
                        }

                        return taskResult.Result;
                    }
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
                }
                catch (Exception)
                {
                    // Clearing the pool entry makes the next call for this station open a new
                    // socket instead of reusing a broken one.
                    HuthSmaPool.Remove(TSNumber);
                    HuthRequest.RemoveElement(request);
                    // For an int-based enum, GetHashCode returns the numeric value, so this yields
                    // the same string as an (int) cast would.
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ServerResponseCodesEnum.StartTransactionCeWFailed.GetHashCode().ToString() };

                }
            }

            // Reuse branch: the same replace-and-insert of the active-status row, without sending
            // anything or waiting on the registered request.
            var actTran = db.TransactionActiveStatus
                .Where(t => t.UserId == null && t.CardAcceptorID == TSNumber
                    && t.WorkstationID == TSNumber && t.PumpNumber == PumpNumber && t.ThirdParty == ThirdParty)
                .FirstOrDefault();
            if (actTran != null)
            {
                db.TransactionActiveStatus.Remove(actTran);
            }

            activeTransaction = new datamodel.TransactionActiveStatu
            {
                Guid = Guid.NewGuid(),
                PumpNumber = PumpNumber,
                LastMessageTime = DateTime.UtcNow,
                CardAcceptorID = TSNumber,
                WorkstationID = TSNumber,
                Status = "STARTED",
                ReservePumpRequestTime = DateTime.UtcNow,
                AID = "00000000",
                ThirdParty = ThirdParty
            };
            if (transaction != null)
            {
                activeTransaction.TransactionGuid = transaction.Guid;
                transaction.AID = "00000000";
                transaction.ExternalCustomer = ThirdParty;
            }

            db.TransactionActiveStatus.Add(activeTransaction);
            db.SaveChanges();

            // The request is dropped unanswered, because this branch never awaits it.
            HuthRequest.RemoveElement(request);
            return new ResponseStatus { Status = ResponseStatusEnum.success };
        }

        /// <summary>
        /// Sends an indoor payment for an app user on a pump and waits up to 60 seconds for the
        /// registered request to be answered. A null or empty PIN is sent as an empty string
        /// without encryption.
        /// </summary>
        public async Task<ResponseStatus> SendHuthPayment(int PumpNo, string userId, string PIN)
        {
            HuthRequestModel request = new HuthRequestModel(userId, PumpNo);
            HuthRequest.AddElement(request);
            try
            {
                HuthWebSocket.setUser(userId);
                HuthWebSocket.setPump(PumpNo);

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
                    // An encryption failure returns InvalidPin at once, and nothing is sent over
                    // the socket.
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ServerResponseCodesEnum.InvalidPin.GetHashCode().ToString() };
                }

                // Runs after the static user and pump have been set, so the send uses this call's
                // values unless another call changes them in between.
                HuthWebSocket.SendPaymentIndoor(PumpNo, userId, encryptedPIN);
                // Wait for task to be complete...
                var taskResult = request.TaskCompletitionSource.Task;
                await Task.WhenAny(new[] { taskResult, Task.Delay(TimeSpan.FromSeconds(60)) });

                HuthRequest.RemoveElement(request);
                // A completed task that faulted makes Result throw. The outer catch turns that
                // into StartPaymentWSFailed.
                if (taskResult.IsCompleted)
                {
                    return taskResult.Result;
                }
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
            }
            catch (Exception ex)
            {
                HuthRequest.RemoveElement(request);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ServerResponseCodesEnum.StartPaymentWSFailed.GetHashCode().ToString() };
            }
        }

        /// <summary>
        /// Third-party form of the payment call. The request is keyed by TSNumber rather than a
        /// user, and the static user is cleared before sending.
        /// </summary>
        public async Task<ResponseStatus> SendHuthPaymentForThirdParty(int PumpNo, string TSNumber, string ThirdParty)
        {
            HuthRequestModel request = new HuthRequestModel(TSNumber, PumpNo);
            HuthRequest.AddElement(request);
            try
            {
                HuthWebSocket.setUser(null);
                HuthWebSocket.setPump(PumpNo);
                HuthWebSocket.setThirdParty(ThirdParty);
                // Wait for task to be complete...
                var taskResult = request.TaskCompletitionSource.Task;

                HuthWebSocket.SendPaymentIndoorForThirdParty(PumpNo, TSNumber, ThirdParty);
                await Task.WhenAny(new[] { taskResult, Task.Delay(TimeSpan.FromSeconds(60)) });

                HuthRequest.RemoveElement(request);
                if (taskResult.IsCompleted)
                {
                    return taskResult.Result;
                }
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
            }
            catch (Exception ex)
            {
                HuthRequest.RemoveElement(request);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ServerResponseCodesEnum.StartPaymentWSFailed.GetHashCode().ToString() };
            }
        }

        #region AliasInsert, AliasUpdate, AliasAssert, AliasDelete
        public async Task<ResponseStatus> AliasDelete(Guid UserId, string CardAlias)
        {
            ResponseStatus response = new ResponseStatus();
            PaymentClass pc = new PaymentClass();

            try
            {
                System.Net.Http.HttpResponseMessage result = await pc.AliasDelete(UserId, CardAlias);

                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    response.Status = ResponseStatusEnum.failure;
                    response.Code = "---";
                }
                else if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    response.Status = ResponseStatusEnum.success;
                    response.Code = "000";
                }

                return response;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error deleting the alias. " + ex.Message);
                Log.Socket.Error("Error deleting the alias." + ex.Message);
                response.Status = ResponseStatusEnum.failure;
                response.Code = "ToDo";
                return response;
            }
        }

        /// <summary>
        /// Success holds the enum name as a string, not the enum itself. Token and RedirectUrl are
        /// filled only when the payment layer returns a non-null result.
        /// </summary>
        public async Task<AliasInsertResponseStatus> AliasInsert(string UserId)
        {
            AliasInsertResponseStatus response = new AliasInsertResponseStatus();
            PaymentClass pc = new PaymentClass();

            try
            {
                AliasInsertResponse result = await pc.AliasInsert(UserId);
                if (result != null)
                {
                    response.Success = ResponseStatusEnum.success.ToString();
                    response.Message = "Alias insert was successfully";
                    response.Token = result.Token;
                    response.RedirectUrl = result.RedirectUrl;
                }
                else
                {
                    response.Success = ResponseStatusEnum.failure.ToString();
                    response.Message = "Error at alias insert";
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Socket.Error("Error inserting the alias." + ex.Message);
                response.Success = ResponseStatusEnum.failure.ToString();
                response.Message = "Error at inserting the alias";
                return response;
            }
        }

        /// <summary>
        /// On a non-OK status the code is the HttpStatusCode name, for example "BadRequest" for
        /// 400. A 200 gives "000".
        /// </summary>
        public async Task<ResponseStatus> AliasAssertInsert(string UserId, string Token, bool isDefault)
        {
            ResponseStatus response = new ResponseStatus();
            PaymentClass pc = new PaymentClass();

            try
            {
                System.Net.Http.HttpResponseMessage result = await pc.AliasAssertInsert(UserId, Token, isDefault);

                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    response.Status = ResponseStatusEnum.failure;
                    response.Code = result.StatusCode.ToString();
                }
                else if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    response.Status = ResponseStatusEnum.success;
                    response.Code = "000";
                }

                return response;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error saving the alias. " + ex.Message);
                Log.Socket.Error("Error saving the alias." + ex.Message);
                response.Status = ResponseStatusEnum.failure;
                response.Code = "ToDo";
                return response;
            }
        }

        /// <summary>
        /// Uses the same status mapping as AliasAssertInsert. The expiry month and year are passed
        /// through unchanged.
        /// </summary>
        public async Task<ResponseStatus> AliasUpdate(string UserId, string AliasId, int ExpMonth, int ExpYear)
        {
            ResponseStatus response = new ResponseStatus();
            PaymentClass pc = new PaymentClass();

            try
            {
                System.Net.Http.HttpResponseMessage result = await pc.AliasUpdate(UserId, AliasId, ExpMonth, ExpYear);

                if (result.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    response.Status = ResponseStatusEnum.failure;
                    response.Code = result.StatusCode.ToString();
                }
                else if (result.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    response.Status = ResponseStatusEnum.success;
                    response.Code = "000";
                }

                return response;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error updating the alias. " + ex.Message);
                Log.Socket.Error("Error updating the alias." + ex.Message);
                response.Status = ResponseStatusEnum.failure;
                response.Code = "ToDo";
                return response;
            }
        }
        #endregion

        /// <summary>
        /// Runs a synchronous connection test through the FleetNet handler client. Any exception,
        /// including one from creating the client, returns a failure carrying a message key rather
        /// than readable text.
        /// </summary>
        public async Task<com.selvenex.services.mppa.core.FleetNetHandler.ConnectionResponse> ConnectToHost(Guid HostGuid, string track, string amount, string FleetNetTID)
        {
            try
            {
                com.selvenex.services.mppa.core.FleetNetHandler.ConnectionResponse response = new core.FleetNetHandler.ConnectionResponse();
                core.FleetNetHandler.FleetNetHandlerServicesClient handler = new core.FleetNetHandler.FleetNetHandlerServicesClient();
                response = handler.ConnectionTestToHost(HostGuid, track, amount, FleetNetTID);

                return response;
            }
            catch (Exception ex)
            {
                return new core.FleetNetHandler.ConnectionResponse
                {
                    Status = core.FleetNetHandler.ResponseEnum.failure,
                    Code = ServerResponseCodesEnum.FleetNetConnectionUnsuccessful.GetHashCode().ToString(),
                    Message = "hosts.UnableToConnectToFleetNetServer"
                };
            }
        }

        /// <summary>
        /// Registers a card financial advice request and waits for it for
        /// GeneralSettings.CardFinancialAdviceTimeoutInSeconds.
        /// </summary>
        public async Task<ResponseStatus> CardFinancialAdviceMessageService(string userId, string cardAcceptorId, string workstationId, string pumpNumber, string cewTransactionID)
        {
            try
            {
                RequestModelCardFinancialAdvice request = new RequestModelCardFinancialAdvice(userId, cardAcceptorId, workstationId, pumpNumber, cewTransactionID);
                CardFinancialAdviceRequest.AddElement(request);

                ResponseStatus response = new ResponseStatus();

                core.SocketServer.MessageTypes.CardServiceMessages.CardFinancialAdviceMessage cardFinancialAdviceMessage = new core.SocketServer.MessageTypes.CardServiceMessages.CardFinancialAdviceMessage(new CardServiceRequest());

                // Wait for task to be complete...
                var taskResult = request.TaskCompletitionSource.Task;
                // A timeout returns the Timeout code. A completed task returns its result.
                await Task.WhenAny(new[] { taskResult, Task.Delay(TimeSpan.FromSeconds(GeneralSettings.CardFinancialAdviceTimeoutInSeconds)) });

                CardFinancialAdviceRequest.RemoveElement(request);

                if (taskResult.IsCompleted)
                {
                    return taskResult.Result;
                }
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
            }
            catch (Exception ex)
            {
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()) + ex);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ServerResponseCodesEnum.AuthorizeCardUnexpectedWCFException.GetHashCode().ToString() };
            }
        }

        /// <summary>
        /// Starts a CarEWallet transaction by publishing a start model through ActiveMQHelper, then
        /// waits up to 80 seconds for the registered request to be answered.
        /// </summary>
        public async Task<ResponseStatus> StartCarEWalletTransaction(string provider_id, string ppoi_id, string vehicle_id, string pump_nr)
        {
            RequestModelStartTransactionCeW request = new RequestModelStartTransactionCeW(provider_id, ppoi_id, vehicle_id, pump_nr);
            Log.Socket.Debug("Start CarEWallet Transaction was initiated by Web Api");
            try
            {
                MPPAEntities context = new MPPAEntities();
                TerminalClass tc = new TerminalClass(context);

                // Int32.Parse throws on a non-numeric pump_nr, and the catch turns that into
                // ReserveUnexpectedWCFException. The workstation id returned here is used only in
                // the timeout log message.
                string workStationId = tc.GetTerminalFromStationPump(ppoi_id, Int32.Parse(pump_nr));

                // A false from AddElement means the request is treated as a duplicate, and the
                // call returns RequestAlreadyExists without publishing anything.
                if (!StartTransactionCeWRequest.AddElement(request))
                {
                    StartTransactionCeWRequest.RemoveElement(request);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }



                ActiveMQHelper activeMQHelper = new ActiveMQHelper();

                businessLayer.Models.Models.ActiveMQModels.StartTransaction.CarEWalletStartTransactionModel model = new businessLayer.Models.Models.ActiveMQModels.StartTransaction.CarEWalletStartTransactionModel();
                model.provider_id = provider_id;
                model.ppoi_id = ppoi_id;
                model.vehicle_id = vehicle_id;
                model.pump_nr = pump_nr;

                businessLayer.Models.Models.ActiveMQModels.StartTransaction.CarEWalletStartStopTransactionResponse response = activeMQHelper.CarEWalletStartTransaction(model);

                Log.Socket.Debug("CarEWallet Start Transaction initiated by Web Api was made with " + response.status);
                // A FAILURE status from the publish is only logged. The method still waits the
                // full 80 seconds for the request.
                if (response.status == "FAILURE")
                {
                    Log.Socket.Debug("CarEWallet Start Transaction initiated by Web Api :" + response.description);
                }

                // Wait for task to be complete...
                var taskResult = request.TaskCompletitionSource.Task;
                await Task.WhenAny(new[] { taskResult, Task.Delay(TimeSpan.FromSeconds(80)) });

                Log.Socket.Debug("Task completed...");
                StartTransactionCeWRequest.RemoveElement(request);

                if (taskResult.IsCompleted)
                {
                    return taskResult.Result;
                }
                else
                {
                    // Sets a static flag on ActiveMQHelper, so every later reader of
                    // carEWalletSimulator sees it set after any single timeout.
                    ActiveMQHelper.carEWalletSimulator = true;
                    Log.Socket.Debug(string.Format("StartCarEWalletTransaction timeout expired for station with pPOIID = {0} and workstationID = {1} and pump number{2} ", ppoi_id, workStationId, pump_nr));
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
                }
            }
            catch (Exception ex)
            {
                StartTransactionCeWRequest.RemoveElement(request);
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.ReservePumpWCFServiceError.ToString()) + ex);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ServerResponseCodesEnum.ReserveUnexpectedWCFException.GetHashCode().ToString() };
            }
        }

        public async Task<ResponseStatus> CarEWalletAuthCard(string userId)
        {
            // Removes any earlier timeout timer for this user first, so the AddElement below
            // starts a fresh timer instead of meeting an existing one.
            CarEWalletAuthorizeCardTimeoutTimerPool.RemoveElement(userId);
            try
            {
                RequestModel request = new RequestModel(userId);

                // The timer uses AuthorizeCardValueTimeoutInSeconds, which is separate from the
                // fixed 80-second wait below.
                CarEWalletAuthorizeCardTimeoutTimerPool.AddElement(userId, GeneralSettings.AuthorizeCardValueTimeoutInSeconds);

                // A duplicate request for the same user returns RequestAlreadyExists. The timer
                // started just above stays in place.
                if (!CarEWalletAuthCardRequest.AddElement(request))
                {
                    CarEWalletAuthCardRequest.RemoveElement(request);
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }

                ResponseStatus response = new ResponseStatus();

                // Wait for task to be complete...
                var taskResult = request.TaskCompletitionSource.Task;
                // As elsewhere, WhenAny returns when either the response arrives or the 80 seconds
                // pass. IsCompleted then picks between the result and the Timeout code.
                await Task.WhenAny(new[] { taskResult, Task.Delay(TimeSpan.FromSeconds(80)) });

                CarEWalletAuthCardRequest.RemoveElement(request);

                if (taskResult.IsCompleted)
                {
                    return taskResult.Result;
                }
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
            }
            catch (Exception ex)
            {
                Log.Socket.Error(string.Format("[{0}] - ", ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()) + ex);
                return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ServerResponseCodesEnum.AuthorizeCardUnexpectedWCFException.GetHashCode().ToString() };
            }
        }
    }
}
