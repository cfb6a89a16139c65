/*
 * Exports each mandator's charging stations to a JSON file, runs the CeW pump card handshakes, and
 * provides TWINT pass-through calls and cleanup jobs. The export picks stations according to which
 * of three functions the mandator holds, maps them, and overwrites one file in a folder named
 * after the mandator. Each CeW method registers a request for a user in a shared collection and
 * awaits that request's completion source until another call sets a result or a delay expires.
 * CeWAuthorizCard completes the pending request that CeWWaitingToStartAuthorization is awaiting
 * for the same user, so those two are used in that order. The TWINT methods wrap TWINTClass
 * results into a ResponseStatus or delete expired rows in one save.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using com.selvenex.services.mppa.businessLayer;
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.datamodel;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using com.selvenex.services.mppa.core.TWINT;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public partial class MPPAServices : IMPPAServices
    {
        #region ExportStations
        /// <summary>
        /// Looks up whether the mandator holds the "Charging Point", "HUTH" and
        /// "ChargingPointHubject" functions, and picks one of eight station filters from that
        /// yes/no combination. For example, a mandator with Charging Point and HUTH but not Hubject
        /// keeps a station whose MandatorGuid is emptyGuid and whose Protocol is "HUTH", but drops
        /// any station whose ProviderName is "Hubject". The method contains no await, so it runs
        /// synchronously in the caller.
        /// </summary>
        public async void ExportStations(Guid mandatorGuid)
        {
            ResponseStatus response = new ResponseStatus();
            StationClass _station = new StationClass(new MPPAEntities());
            MPPAEntities _db = new MPPAEntities();
            List<Station> stationsForMandator = new List<Station>();
            List<Station> stations = new List<Station>();

            // get Charging Point function id
            int funcId = _db.Functions.Where(func => func.FunctionName == "Charging Point").FirstOrDefault().Id;            

            // check if there is any MandatorFunction record for existing mandator in MandatorFunction table           
            MandatorFunction mandatorFunction = _db.MandatorFunctions.Where(mandatorFunc => mandatorFunc.FunctionId == funcId && mandatorFunc.MandatorGuid == mandatorGuid).FirstOrDefault();
            // get HUTH function id
            int huthFunctionId = _db.Functions.Where(func => func.FunctionName == "HUTH").FirstOrDefault().Id;            
            // check if there is any MandatorFunction record for existing mandator in MandatorFunction table           
            MandatorFunction mandatorHuthFunction = _db.MandatorFunctions.Where(mandatorFunc => mandatorFunc.FunctionId == huthFunctionId && mandatorFunc.MandatorGuid == mandatorGuid).FirstOrDefault();
            // get Hubject function id
            int hubjectFunctionId = _db.Functions.Where(func => func.FunctionName == "ChargingPointHubject").FirstOrDefault().Id;
            // check if there is any MandatorFunction record for existing mandator in MandatorFunction table           
            MandatorFunction mandatorHubjectFunction = _db.MandatorFunctions.Where(mandatorFunc => mandatorFunc.FunctionId == hubjectFunctionId && mandatorFunc.MandatorGuid == mandatorGuid).FirstOrDefault();            

            // if exist result
            if (mandatorFunction != null && mandatorHuthFunction != null && mandatorHubjectFunction != null)
            {
                // take mandator and hthubject function stations as well(m&h&h)
                Guid emptyGuid = Guid.Parse("00000000-0000-0000-0000-000000000000");
                // The HUTH and Hubject clauses also require the mandator's own GUID, which the
                // first clause already matches. So this returns every station of the mandator plus
                // every emptyGuid station, with no protocol or provider excluded.
                stations = _db.Stations.Where(s => s.MandatorGuid == mandatorGuid || s.MandatorGuid == emptyGuid || (s.Protocol == "HUTH" && s.MandatorGuid == mandatorGuid) || (s.Protocol == "OICP" && s.ProviderName == "Hubject" && s.MandatorGuid == mandatorGuid)).ToList();
            }
            // if only mandator and HUTH functions
            else if (mandatorFunction != null && mandatorHuthFunction != null && mandatorHubjectFunction == null)
            {

                Guid emptyGuid = Guid.Parse("00000000-0000-0000-0000-000000000000");
                // Own and emptyGuid stations are kept, and any station from provider "Hubject" is
                // removed, because the mandator lacks the Hubject function.
                stations = _db.Stations.Where(s => (s.MandatorGuid == mandatorGuid || s.MandatorGuid == emptyGuid || (s.Protocol == "HUTH" && s.MandatorGuid == mandatorGuid)) && s.ProviderName != "Hubject").ToList();
            }
            // if only mandator and hubject functions
            else if (mandatorFunction != null && mandatorHuthFunction == null && mandatorHubjectFunction != null)
            {
                Guid emptyGuid = Guid.Parse("00000000-0000-0000-0000-000000000000");
                // Own and emptyGuid stations are kept, and any "HUTH" protocol station is removed,
                // because the mandator lacks the HUTH function.
                stations = _db.Stations.Where(s => (s.MandatorGuid == mandatorGuid || s.MandatorGuid == emptyGuid || (s.Protocol == "OICP" && s.ProviderName == "Hubject" && s.MandatorGuid == mandatorGuid)) && s.Protocol != "HUTH").ToList();
            }
            else if (mandatorFunction == null && mandatorHuthFunction != null && mandatorHubjectFunction != null)
            {
                // Without Charging Point, emptyGuid stations are not added. Both inner clauses
                // require the mandator's GUID, so this returns only the mandator's own stations,
                // unfiltered by protocol or provider.
                stations = _db.Stations.Where(s => (s.MandatorGuid == mandatorGuid || (s.Protocol == "HUTH" && s.MandatorGuid == mandatorGuid) || (s.Protocol == "OICP" && s.ProviderName == "Hubject" && s.MandatorGuid == mandatorGuid))).ToList();
            }
            // if only mandator
            else if (mandatorFunction != null && mandatorHuthFunction == null && mandatorHubjectFunction == null)
            {
                Guid emptyGuid = Guid.Parse("00000000-0000-0000-0000-000000000000");
                // Only Charging Point: own and emptyGuid stations are kept, and both HUTH-protocol
                // and Hubject-provider stations are removed.
                stations = _db.Stations.Where(s => (s.MandatorGuid == mandatorGuid || s.MandatorGuid == emptyGuid) && s.Protocol != "HUTH" && s.ProviderName != "Hubject").ToList();
            }
            else if (mandatorFunction == null && mandatorHuthFunction == null && mandatorHubjectFunction != null)
            {
                // Only Hubject: the mandator's own stations are kept, minus any HUTH-protocol
                // station.
                stations = _db.Stations.Where(s => (s.MandatorGuid == mandatorGuid || (s.Protocol == "OICP" && s.ProviderName == "Hubject" && s.MandatorGuid == mandatorGuid)) && s.Protocol != "HUTH").ToList();
            }
            else if (mandatorFunction == null && mandatorHuthFunction != null && mandatorHubjectFunction == null)
            {
                // Only HUTH: the mandator's own stations are kept, minus any Hubject-provider
                // station.
                stations = _db.Stations.Where(s => (s.MandatorGuid == mandatorGuid || (s.Protocol == "HUTH" && s.MandatorGuid == mandatorGuid)) && s.ProviderName != "Hubject").ToList();
            }
            else
            {
                // None of the three functions: only the mandator's own stations remain, with both
                // HUTH and Hubject stations removed.
                stations = _db.Stations.Where(s => s.MandatorGuid == mandatorGuid && s.Protocol != "HUTH" && s.ProviderName != "Hubject").ToList();
            }

            // get stations for exporting
            IQueryable<StationModelForExport> stationsForExport = _station.MappedStationsForExport(stations.AsQueryable());
            // get mandator
            MandatorClass _mandator = new MandatorClass(new MPPAEntities());
            // The mandator's Name becomes the folder name below. Two mandators with the same name
            // therefore write to the same file.
            MandatorModel mandator = _mandator.GetMandator(mandatorGuid);

            // select mandator directory to put json files in 
            // e.g. exportedStations\mandatorName
            string mandatorDirectory = System.IO.Path.Combine(GeneralSettings.ExportedStationsPath, mandator.Name);

            // CreateDirectory also creates a missing GeneralSettings.ExportedStationsPath parent,
            // so a first run needs no prepared folders.
            if (!System.IO.Directory.Exists(mandatorDirectory))
            {
                System.IO.Directory.CreateDirectory(mandatorDirectory);
            }

            // export stations as json file to location: exportedStations/MandatorName/ExportedStations.json
            string file = Path.Combine(mandatorDirectory, "ExportedStations.json");                       
            // Serializing enumerates the mapped IQueryable, so the mapping runs here over the
            // in-memory station list.
            string jsonData = JsonConvert.SerializeObject(stationsForExport, Formatting.Indented);
            // WriteAllText replaces any previous export, so the file always holds only the latest
            // run.
            File.WriteAllText(file, jsonData);

            response.Status = ResponseStatusEnum.success;
        }


        /// <summary>
        /// Get mandators that have Export Stations function and export stations for them
        /// </summary>
        public async void MandatorsForExportingStations()
        {
            ResponseStatus response = new ResponseStatus();
            StationClass _station = new StationClass(new MPPAEntities());
            MPPAEntities _db = new MPPAEntities();
            List<Station> stationsForMandator = new List<Station>();
            List<Station> stations = new List<Station>();

            // get Export Stations function id
            int funcId = _db.Functions.Where(func => func.FunctionName == "Export Stations").FirstOrDefault().Id;

            // check if there is any MandatorFunction record for existing mandator in MandatorFunction table           
            IQueryable<MandatorFunction> mandatorFunction = _db.MandatorFunctions.Where(mandatorFunc => mandatorFunc.FunctionId == funcId);
            // call export for each mandator
            foreach (MandatorFunction mandator in mandatorFunction)
            {
                // A MandatorFunction row with a null MandatorGuid is exported with default(Guid),
                // the all-zero value.
                Guid mandatorGuid = mandator.MandatorGuid.HasValue ? mandator.MandatorGuid.Value : default;
                // ExportStations has no await, so each mandator's export finishes before the loop
                // moves to the next row.
                ExportStations(mandatorGuid);
            }
        }


        #endregion

        #region Pumps card payment

        /// <summary>
        /// Waiting to start authorization
        /// </summary>
        /// <param name="userID"></param>
        public async Task<ResponseStatus> CeWWaitingToStartAuthorization(string userID)
        {
            try
            {
                RequestCeWWaitingToStartAuthorization request = new RequestCeWWaitingToStartAuthorization(userID);

                // Any running timeout timer for this user is stopped before a new wait is
                // registered, so it cannot fire on the new request.
                CeWWaitingToStartAuthorizationTimeoutTimerPool.RemoveElement(userID);

                // check for waitnig to start authorization requests
                if (!CeWWaitingForAuthorizationRequests.AddElement(request))
                {
                    // stop waiting to start authorization
                    CeWWaitingForAuthorizationRequests.RemoveElement(request);
                    // AddElement returning false is treated as a duplicate for this user. The
                    // caller gets RequestAlreadyExists instead of a second waiter.
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }

                ResponseStatus response = new ResponseStatus();
                // This task completes when CeWAuthorizCard calls
                // CeWWaitingForAuthorizationRequests.SetResult for the same userID, or when
                // anything else sets the request's result.
                Task<ResponseStatus> resultTask = request.TaskCompletitionSource.Task;

                // Whichever finishes first wins: the result, or a delay of
                // AuthorizeCardValueTimeoutInSeconds. The request is removed from the collection
                // in either case, so a later call for the user can register again.
                await Task.WhenAny(resultTask, Task.Delay(TimeSpan.FromSeconds(GeneralSettings.AuthorizeCardValueTimeoutInSeconds)));
                // stop waiting to start authorization
                CeWWaitingForAuthorizationRequests.RemoveElement(request);

                // IsCompleted is also true for a faulted or cancelled task. Reading Result then
                // throws, and the catch below turns that into AuthorizeCardPumpWCFServiceError.
                if (resultTask.IsCompleted)
                {
                    // get result
                    return resultTask.Result;
                }
                else
                {
                    // No result arrived in time, so the client gets the Timeout code and the
                    // request is already unregistered.
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
                }
            }
            catch (Exception ex)
            {
                // log error
                Log.Socket.Error($"[{ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()}] - " + ex);

                // Any exception, including one from the collections, is logged and reported as a
                // failure instead of being thrown to the service caller.
                return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AuthorizeCardPumpWCFServiceError).ToString() };
            }
        }

        /// <summary>
        /// Send car card authorization request to socket
        /// </summary>
        /// <param name="userID"></param>
        public async Task<ResponseStatus> CeWAuthorizCard(string userID)
        {
            try
            {
                // The card request follows the same pattern: stop the timer, register, await with
                // a timeout, unregister.
                RequestModelCeWAuthCard request = new RequestModelCeWAuthCard(userID);

                // The user's card-authorization timeout timer is removed first, so an old timer
                // cannot act on this new request.
                CeWAuthorizeCardTimeoutTimerPool.RemoveElement(userID);
                // check for duplicate requests

                if (!CeWCardAuthorizationRequests.AddElement(request))
                {
                    CeWCardAuthorizationRequests.RemoveElement(request);
                    // A duplicate card request for the user is rejected before the waiting caller
                    // is released, so only the first registration releases it.
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }
                
                ResponseStatus response2 = new ResponseStatus();
                response2.Code = "000";
                response2.Status = ResponseStatusEnum.success;

                // This releases CeWWaitingToStartAuthorization for the same user with a success
                // status and code "000". The card request is already registered by then, so it is
                // in the collection when the waiting caller returns.
                CeWWaitingForAuthorizationRequests.SetResult(userID, response2);
                Log.Socket.Debug("userID " + userID + " status1: " + response2.Status.ToString());

                Task<ResponseStatus> resultTask = request.TaskCompletitionSource.Task;

                // The card result wait is fixed at 70 seconds, independent of GeneralSettings.
                await Task.WhenAny(resultTask, Task.Delay(TimeSpan.FromSeconds(70)));

                // stop waiting for card authorization
                CeWCardAuthorizationRequests.RemoveElement(request);

                // As in the waiting method, a faulted task's Result throws into the catch below.
                if (resultTask.IsCompleted)
                {
                    // get result
                    return resultTask.Result;
                }
                else
                {
                    // A timeout returns the Timeout code; the request was removed just above.
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
                }
            }
            catch (Exception ex)
            {
                // log error
                Log.Socket.Error($"[{ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()}] - " + ex);
                return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AuthorizeCardPumpWCFServiceError).ToString() };
            }
        }

        /// <summary>
        /// Send abort transaction request for mobile to socket
        /// </summary>
        /// <param name="userID"></param>
        public async Task<ResponseStatus> CeWAbortTransactionMobile(string userID)
        {
            try
            {
                RequestCewAbortTransactionMobile request = new RequestCewAbortTransactionMobile(userID);

                // Clears any pending abort timeout timer for the user before registering the abort
                // request.
                CeWAbortTransactionMobileTimeoutTimerPool.RemoveElement(userID);
                // check for duplicate requests

                if (!CeWAbortTransactionMobileRequests.AddElement(request))
                {
                    CeWAbortTransactionMobileRequests.RemoveElement(request);

                    // Only one abort request per user can be pending. A second one returns
                    // RequestAlreadyExists at once without waiting.
                    return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }
                else
                {

                    ResponseStatus response = new ResponseStatus();
                    Task<ResponseStatus> resultTask = request.TaskCompletitionSource.Task;

                    // The abort result is awaited for at most 70 seconds. The request is then
                    // unregistered whether a result came or not.
                    await Task.WhenAny(resultTask, Task.Delay(TimeSpan.FromSeconds(70)));

                    // stop waiting for abort result
                    CeWAbortTransactionMobileRequests.RemoveElement(request);

                    if (resultTask.IsCompleted)
                    {
                        // get result
                        return resultTask.Result;
                    }
                    else
                    {
                        // No result within 70 seconds gives the Timeout code.
                        return new ResponseStatus { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.Timeout).ToString() };
                    }

                }
            }
            catch (Exception ex)
            {
                // log error
                Log.Socket.Error($"[{ServerErrorCodes.AbortTransationWCFServiceError.ToString()}] - " + ex);
                return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = "1017" };
            }
        }


        #endregion

        #region TWINT
        /// <summary>
        /// delete not finalized transactions older than the previous day
        /// </summary>
        public async void DeleteNotFinalizedTransactions()
        {
            MPPAEntities _db = new MPPAEntities();

            Log.Socket.Debug($"Deleting not finalized transactions.");

            // The cutoff is midnight at the start of yesterday. Run at any time on day D, rows
            // whose last message is before D-1 00:00 are removed, and rows from all of D-1 and D
            // stay.
            DateTime date = DateTime.Today.AddDays(-1);
            var transactions = _db.TransactionNotFinalizedStatus.Where(t => t.LastMessageTime < date);

            // Remove only marks each row in the context. Nothing is deleted until SaveChanges.
            foreach(TransactionNotFinalizedStatu trans in transactions)
            {
                _db.TransactionNotFinalizedStatus.Remove(trans);
            }
            // save changes
            try
            {
                // All deletions are saved in one call. A failure is logged and not rethrown, so
                // the caller never sees it.
                _db.SaveChanges();
            }
            catch (System.Exception ex)
            {
                Log.Socket.Error("Error at deleting the transactions from TransactionNotFinalizedStatus" + ex.ToString());
            }
        }

        /// <summary>
        /// Any non-null result from TWINTClass counts as success with code "0000"; its content is
        /// not inspected. A null result gives failure with no code set.
        /// </summary>
        public async Task<ResponseStatus> EnrollCashRegister(string MerchantId, string CashRegisterId)
        {
            ResponseStatus response = new ResponseStatus();

            TWINTClass twint = new TWINTClass();
            var responseTwint = await twint.EnrollCashRegister(MerchantId, CashRegisterId);

            if (responseTwint != null)
            {
                response.Status = ResponseStatusEnum.success;
                response.Code = "0000";

            }
            else
            {
                response.Status = ResponseStatusEnum.failure;
            }
            return response;
        }

        /// <summary>
        /// Only Status and Token are copied from the TWINT response. Any Code it carries is not
        /// passed on, and a null response becomes a failure with no token.
        /// </summary>
        public async Task<ResponseStatus> StratOrder(string MerchantId, string CashRegisterId, decimal Amount, string PairingUuid, Guid TransactionGuid, string OrderURL, bool? StationQR)
        {
            ResponseStatus response = new ResponseStatus();

            TWINTClass twint = new TWINTClass();
            ResponseStatus responseTwint = await twint.StartOrder(MerchantId, CashRegisterId, Amount, PairingUuid, TransactionGuid, OrderURL, StationQR);

            if (responseTwint != null )
            {
                response.Status = responseTwint.Status;
                response.Token = responseTwint.Token;
            }
            else
            {
                response.Status = ResponseStatusEnum.failure;
            }
            return response;
        }

        /// <summary>
        /// delete sessions for previous day
        /// </summary>
        public async void DeleteSessionsForTWINT()
        {
            MPPAEntities _db = new MPPAEntities();

            Log.Socket.Debug($"Deleting TWINT sessions.");

            // The cutoff is midnight today, the same as DateTime.Today, so sessions whose webshop
            // expiration is before today are deleted. Unlike DeleteNotFinalizedTransactions, this
            // keeps nothing from yesterday.
            DateTime date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);
            var sessions = _db.TWINTSessions.Where(s => s.ExpirationWebShopTime < date);

            foreach (TWINTSession session in sessions)
            {
                // Rows are only marked for removal here; the single SaveChanges below deletes them
                // all together.
                _db.TWINTSessions.Remove(session);
            }
            // save changes
            try
            {
                // A failed save is logged and swallowed, so sessions from earlier days remain
                // until a later run succeeds.
                _db.SaveChanges();
            }
            catch (System.Exception ex)
            {
                Log.Socket.Error("Error at deleting the TWINT sessions: " + ex.ToString());
            }
        }


        /// <summary>
        /// As with EnrollCashRegister, success means only that TWINTClass returned a non-null
        /// result. The loyalty arguments are passed through unchanged.
        /// </summary>
        public async Task<ResponseStatus> RequestCheckin(string MerchantId, string CashRegisterId, string CustomerRelationId, string LoyaltyProgram, string LoyaltyReference, string LoyaltyExtendedReference)
        {
            ResponseStatus response = new ResponseStatus();

            TWINTClass twint = new TWINTClass();
            var responseTwint = await twint.RequestCheckin(MerchantId, CashRegisterId, CustomerRelationId, LoyaltyProgram, LoyaltyReference, LoyaltyExtendedReference);

            if (responseTwint != null)
            {
                response.Status = ResponseStatusEnum.success;
                response.Code = "0000";

            }
            else
            {
                response.Status = ResponseStatusEnum.failure;
            }
            return response;
        }
        #endregion
    }
}
