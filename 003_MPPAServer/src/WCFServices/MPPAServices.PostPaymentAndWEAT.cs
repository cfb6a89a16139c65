/*
 * Handles post-payment card authorization and manages WEAT station websockets.
 * AuthorizePostPayment resets the user's timeout timers, registers the request in
 * CardAuthorizationRequests to reject a parallel one, and encrypts the PIN. It then builds a
 * CardServiceRequest from the user's active transaction and either the stored card or the PSP
 * payment, sends it as XML over the site's SSL stream, and arms a receipt timer. The WEAT methods
 * keep WEATWebSocketPool, keyed by WEAT station id, in step with the database by logging off,
 * removing, connecting or replacing sockets. Other WEAT methods resend site information, restart
 * the reconnect scheduler, and report whether a station's socket is open.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.Models.WEATModels;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Assets.WEAT;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core.WCFServices
{
    public partial class MPPAServices : IMPPAServices
    {
        /// <summary>
        /// Returns success with code "000" only when an active transaction exists and the card
        /// request was sent. Each failure path removes the user's entry from
        /// CardAuthorizationRequests before returning, and so does the success path, so the entry
        /// only guards the time the request is being built and sent. A mileage of -1 means no
        /// odometer reading and leaves ODO out of the odometer handling below.
        /// </summary>
        public async Task<ResponseStatus> AuthorizePostPayment(string userID, string PIN, int mileage)
        {
            Log.Socket.Error("Initialize AuthorizePostPayment ");
            ClientRequestsHelpers.RequestModel request = new ClientRequestsHelpers.RequestModel(userID);
            // All three per-user timers are cleared before the card transaction timer is added
            // again. This restarts its countdown at CardTransactionTimeoutInSeconds for this
            // attempt instead of leaving a timer from an earlier step running.
            AuthorizeCardTimeoutTimerPool.RemoveElement(userID);
            CardTransactionTimeoutTimerPool.RemoveElement(userID);
            AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
            CardTransactionTimeoutTimerPool.AddElement(userID, GeneralSettings.CardTransactionTimeoutInSeconds);
            try
            {
                // AddElement returns false when a request for this user is already registered,
                // which is reported as RequestAlreadyExists.
                if (!ClientRequestsHelpers.CardAuthorizationRequests.AddElement(request))
                {
                    ClientRequestsHelpers.CardAuthorizationRequests.RemoveElement(request);
                    return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.RequestAlreadyExists).ToString() };
                }
                MobileAuthService mobileAuthService = new MobileAuthService();
                PINConverter pinConverter = new PINConverter();
                // A null or empty PIN leaves encryptedPIN as the empty string rather than null,
                // and that value is still stored on the transaction further down.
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
                    // An encryption failure is reported with its own client error code, so the
                    // caller can tell it apart from the generic "1029" failures below.
                    Log.Socket.Debug("There was an error while trying to encrypt the pin: " + ex.ToString());
                    ClientRequestsHelpers.CardAuthorizationRequests.RemoveElement(request);
                    return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ClientErrorCodes.ErrorEncryptingPIN).ToString() };
                }
                try
                {
                    ActiveTransactionClass atc = new ActiveTransactionClass();
                    var activeTransaction = atc.GetActiveTransactionByUserId(userID);
                    if (activeTransaction != null)
                    {
                        activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_CARD_TRANSACTION.ToString();

                        string message = string.Empty;

                        // The site connection is looked up by the transaction's CardAcceptorID and
                        // WorkstationID and is only used when sending. If it is missing, the
                        // exception at the send is caught below and turned into "1029".
                        SiteMobileApplicationSSL sma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);

                        CardServiceRequest csr = new CardServiceRequest();
                        // The request id is the stored MobileAuthRequestID plus one. For example,
                        // a stored 41 is sent as "42".
                        csr.RequestID = (activeTransaction.MobileAuthRequestID + 1).ToString();
                        csr.CardAcceptorID = activeTransaction.CardAcceptorID;
                        csr.WorkstationID = activeTransaction.WorkstationID;
                        csr.RequestType = CardRequestType.CardTransaction;

                        CardServiceRequestPOSData posData = new CardServiceRequestPOSData();
                        posData.POSTimeStamp = DateTime.UtcNow;
                        posData.PumpNumber = activeTransaction.PumpNumber.ToString();
                        csr.POSData = posData;

                        csr.Tender = new CardServiceRequestTender();
                        csr.Tender.Authorization.ActionCode = "090";

                        businessLayer.Models.BusinessLogic.CardClass cardCls = new businessLayer.Models.BusinessLogic.CardClass(new datamodel.MPPAEntities());
                        // The user's card is fetched even for PSP sessions. A missing card throws
                        // on the next line and ends in the "1029" failure.
                        datamodel.Card card = cardCls.GetCardForUser(activeTransaction.AspNetUser.Id);

                        // The PAN is sent alone or followed by the track data. For example, PAN
                        // "123" with track "ABC" gives "123;TRACK=ABC", and an empty track gives
                        // "123".
                        string CardId = !String.IsNullOrEmpty(card.Track) ? card.PAN + ";TRACK=" + card.Track : card.PAN;

                        string InString = "";
                        if (card.CardSystemType.Description.Contains("Vehicle"))
                            InString = mileage != -1 ? "ODO=" + mileage : InString;
                        else if (card.CardSystemType.Description.Contains("Driver"))
                        {
                            InString = encryptedPIN;
                        }
                        else
                            InString = mileage != -1 ? encryptedPIN + ";ODO=" + mileage : encryptedPIN;

                        csr.CardValues = new CardValueType[1];
                        csr.CardValues[0] = new CardValueType();

                        datamodel.MPPAEntities db = new datamodel.MPPAEntities();
                        businessLayer.Models.BusinessLogic.SessionClass sc = new businessLayer.Models.BusinessLogic.SessionClass(db);
                        // PSP sessions take the card data from the payment transaction linked to
                        // the active transaction's Guid and use the Mobile entry mode. Other
                        // sessions use the stored card, its layout group code as circuit, and the
                        // MPPA entry mode.
                        if (sc.IsPSPSession(userID))
                        {
                            businessLayer.PaymentTransactionClass paymentTransactionClass = new businessLayer.PaymentTransactionClass(db);
                            var payment = paymentTransactionClass.GetPaymentTransactionByActiveTransaction(activeTransaction.Guid);
                            csr.CardValues[0].CardID = payment.MaskedNumber;
                            // The payment means "MasterCard" is sent as circuit "Ma2". Any other
                            // value is passed through unchanged.
                            if (payment.PaymentMeans == "MasterCard")
                                csr.CardValues[0].CardCircuit = "Ma2";
                            else
                                csr.CardValues[0].CardCircuit = payment.PaymentMeans;
                            csr.CardValues[0].CardEntryMode = CardEntryModeType.Mobile;
                        }
                        else
                        {
                            csr.CardValues[0].CardID = CardId;
                            csr.CardValues[0].CardCircuit = card.CardLayout.GroupCode;
                            csr.CardValues[0].CardEntryMode = CardEntryModeType.MPPA;
                        }

                        csr.OriginalTransaction = new CardServiceRequestOriginalTransaction();
                        csr.OriginalTransaction.TimeStamp = DateTime.UtcNow;

                        // A fresh id replaces MobileAuthRequestID after the request id above was
                        // derived from the old one. The new value is handed over with the other
                        // changes by SaveMobileRequestId.
                        activeTransaction.MobileAuthRequestID = SocketServer.Helpers.IdGenerator.GetNewRequestIdByUserId(userID);

                        if (encryptedPIN != null)
                        {
                            activeTransaction.EncryptedPIN = encryptedPIN;
                        }

                        if (card.PAN != null)
                        {
                            activeTransaction.CardId = card.PAN;
                        }

                        try
                        {
                            // mileage is an int, so the "no reading" value -1 is stored as the
                            // string "-1".
                            activeTransaction.Odometer = mileage.ToString();
                        }
                        catch (Exception ex)
                        {
                            Log.Socket.Error("No odometer value: " + ex.Message);
                        }

                        // The amount is only set when a Transaction is attached. The currency text
                        // must match a CurrencyCode name, and Enum.Parse throws otherwise, ending
                        // in "1029". A null TotalAmount is sent as 0.
                        if (activeTransaction.Transaction != null)
                        {
                            CurrencyCode currency = (CurrencyCode)Enum.Parse(typeof(CurrencyCode), activeTransaction.Transaction.Currency);
                            csr.TotalAmount = new CardServiceRequestTotalAmount();
                            csr.TotalAmount.Currency = currency;
                            csr.TotalAmount.Value = activeTransaction.Transaction.TotalAmount.HasValue ? activeTransaction.Transaction.TotalAmount.Value : 0;
                        }

                        Log.Socket.Error("Sending CardTransaction for PostPayment: ");
                        message = XmlTools.SerializeToXML<CardServiceRequest>(csr);
                        Log.Socket.Error("CardTransaction request id: " + csr.RequestID);

                        // The message goes out on the SSL stream of the site connection found
                        // above. Everything after this line only runs once the send returned
                        // without throwing.
                        new SocketServer.Helpers.SocketManager().SendMessageSSL(sma.SSLStream, message);

                        // The status moves from WAITING_FOR_CARD_TRANSACTION to
                        // WAITING_FOR_RECEIPT. All the edits to activeTransaction (status, request
                        // id, PIN, card id, odometer) are passed to SaveMobileRequestId together.
                        activeTransaction.Status = TransactionStatusEnum.WAITING_FOR_RECEIPT.ToString();
                        atc.SaveMobileRequestId(activeTransaction);

                        ClientRequestsHelpers.CardAuthorizationRequests.RemoveElement(request);

                        // The receipt wait is armed only after the request is sent, so
                        // IndoorReceiptTimeoutInSeconds counts from the send. It is keyed by
                        // TransactionGuid, not by user.
                        TransactionTimeoutTimerPool.AddElement(activeTransaction.TransactionGuid ?? new Guid(), GeneralSettings.IndoorReceiptTimeoutInSeconds, TransactionMessages.RECEIPT);
                        AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                    }
                    else
                    {
                        AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                        ClientRequestsHelpers.CardAuthorizationRequests.RemoveElement(request);
                        Log.Socket.Debug("No active transaction for post payment of user: " + userID);
                        // A missing active transaction and any exception in the inner block both
                        // return the same "1029" code.
                        return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = "1029" };
                    }
                }
                catch (Exception e)
                {
                    AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                    ClientRequestsHelpers.CardAuthorizationRequests.RemoveElement(request);
                    Log.Socket.Debug("Error on online payment: " + e.Message);
                    return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = "1029" };
                }
            }
            catch (Exception ex)
            {
                // This outer handler catches failures outside the inner try, such as in
                // registering the request or creating the PIN and auth helpers. It reports
                // AuthorizeCardPumpWCFServiceError.
                AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
                ClientRequestsHelpers.CardAuthorizationRequests.RemoveElement(request);
                Log.Socket.Error(String.Format("[{0}] - ", ServerErrorCodes.AuthorizeCardPumpWCFServiceError.ToString()) + ex);
                return new ResponseStatus() { Status = ResponseStatusEnum.failure, Code = ((int)ServerErrorCodes.AuthorizeCardPumpWCFServiceError).ToString() };
            }
            AuthorizeIndoorTimeoutTimerPool.RemoveElement(userID);
            return new ResponseStatus() { Status = ResponseStatusEnum.success, Code = "000" };
        }

        #region WEAT
        /// <summary>
        /// For every station of the mandator that has a pooled socket, this starts a log-off and
        /// drops the socket from the pool. Stations without a socket are skipped. The per-station
        /// try keeps one failing station from stopping the rest.
        /// </summary>
        public async void WEATLogOffAllStations(Guid mandatorGuid)
        {
            try
            {
            datamodel.MPPAEntities db = new datamodel.MPPAEntities();
            // The query is deferred and runs when the loop enumerates it, inside the outer try, so
            // database errors land in the outer catch.
            var mandatorStations = db.Stations.Where(s => s.MandatorGuid == mandatorGuid);
            if (mandatorStations != null)
            {
                foreach (var station in mandatorStations)
                {
                    try
                    {
                        WEATWebSocket webSocket = WEATWebSocketPool.Get(station.WEATStationID);
                        if (webSocket != null)
                        {
                            Log.Socket.Info("WEAT - LogOffAllStations for mandator with Guid = " + mandatorGuid);
                            // The log-off task is started and the socket removed from the pool
                            // without waiting for the send to finish.
                            webSocket.WEATLogOffNoFunctionPermission().ConfigureAwait(false);
                            WEATWebSocketPool.Remove(station.WEATStationID);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Socket.Error("WEAT - Error at disconnecting the WebSocket for the station with Guid = " + station.Guid + " : " + ex.Message);
                    }
                }
            }
            }
            catch (Exception ex)
            {
                Log.Socket.Error("WEAT - Error at logging off the stations for mandator with Guid = " + mandatorGuid + " : " + ex.Message);
            }
        }

        /// <summary>
        /// This connects a new socket for each station of the mandator that has at least one
        /// logged-in terminal, no pooled socket and a non-empty WEATStationID. Stations already
        /// connected are left alone.
        /// </summary>
        public async void WEATLogInAllStations(Guid mandatorGuid)
        {
            try
            {
            datamodel.MPPAEntities db = new datamodel.MPPAEntities();
            var mandatorStations = db.Stations.Where(s => s.MandatorGuid == mandatorGuid);
            if (mandatorStations != null)
            {
                foreach (var station in mandatorStations)
                {
                    // Only terminals flagged IsLoggedIn count. A station whose terminals are all
                    // logged off gets no connection.
                    var terminals = db.Terminals.Where(t => t.StationGuid == station.Guid && t.IsLoggedIn == true);
                    if (terminals != null && terminals.Any())
                    {
                        WEATWebSocket webSocket = WEATWebSocketPool.Get(station.WEATStationID);
                        if (webSocket == null && !string.IsNullOrEmpty(station.WEATStationID))
                        {
                            try
                            {
                                Log.Socket.Info("WEAT - LogInAllStations for mandator with Guid = " + mandatorGuid);
                                WEATWebSocket weatWebSocket = new WEATWebSocket();
                                weatWebSocket.CardAcceptorID = station.WEATStationID;
                                // Connect is started without waiting. Connection errors raised
                                // later inside the task do not reach this catch.
                                weatWebSocket.Connect().ConfigureAwait(false);
                            }
                            catch (Exception ex)
                            {
                                Log.Socket.Error("WEAT - Error at connecting the WebSocket for the station with Guid = " + station.Guid + " : " + ex.Message);
                            }
                        }
                    }
                }
            }
            }
            catch (Exception ex)
            {
                Log.Socket.Error("WEAT - Error at logging in the stations for mandator with Guid = " + mandatorGuid + " : " + ex.Message);
            }
        }

        /// <summary>
        /// The old site ids are handled fully before the new ones. So an id in both lists is first
        /// removed from the pool and then reconnected. For example, site "A" in both lists is
        /// logged off and removed in the first loop, then Get returns null in the second loop, so a
        /// fresh socket connects.
        /// </summary>
        public async void WEATReconnectStationsAfterMapping(List<string> oldSiteIds, List<string> siteIds)
        {
            try
            {
            datamodel.MPPAEntities db = new datamodel.MPPAEntities();
            foreach (string siteId in oldSiteIds)
            {
                // Empty or null old ids are skipped, so they never reach the pool lookup.
                if (!String.IsNullOrEmpty(siteId))
                {
                    try
                    {
                        WEATWebSocket webSocket = WEATWebSocketPool.Get(siteId);
                        if (webSocket != null)
                        {
                            Log.Socket.Info("WEAT - LogOffStationsAfterMapping for station with WEATSiteId =  " + siteId);
                            webSocket.WEATLogOffNoFunctionPermission().ConfigureAwait(false);
                            WEATWebSocketPool.Remove(siteId);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Socket.Error("WEAT - Error at disconnecting the WebSocket for the station with WeatSiteId = " + siteId + " : " + ex.Message);
                    }
                }
            }

            foreach (string siteId in siteIds)
            {
                if (!String.IsNullOrEmpty(siteId))
                {
                    // New ids with no matching station in the database are skipped silently.
                    var station = db.Stations.FirstOrDefault(s => s.WEATStationID == siteId);
                    if (station != null)
                    {
                        var terminals = db.Terminals.Where(t => t.StationGuid == station.Guid && t.IsLoggedIn == true);
                        // The same logged-in-terminal rule as in WEATLogInAllStations decides
                        // whether a mapped site is connected.
                        if (terminals != null && terminals.Any())
                        {
                            WEATWebSocket webSocket = WEATWebSocketPool.Get(siteId);
                            if (webSocket == null && !string.IsNullOrEmpty(siteId))
                            {
                                try
                                {
                                    Log.Socket.Info("WEAT - LogInStationsAfterMapping for station with WEATSiteId =  " + siteId);
                                    WEATWebSocket weatWebSocket = new WEATWebSocket();
                                    weatWebSocket.CardAcceptorID = siteId;
                                    weatWebSocket.Connect().ConfigureAwait(false);
                                }
                                catch (Exception ex)
                                {
                                    Log.Socket.Error("WEAT - Error at connecting the WebSocket for station with WEATSiteId =  " + siteId + " : " + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            }
            catch (Exception ex)
            {
                Log.Socket.Error("WEAT - Error at reconnecting the stations after mapping : " + ex.Message);
            }
        }

        /// <summary>
        /// This asks each pooled socket to send its site information again. Ids without a pooled
        /// socket are skipped, and each id has its own try so one failure does not stop the loop.
        /// </summary>
        public async void WEATResendSiteInformation(List<string> siteIds)
        {
            foreach (string siteId in siteIds)
            {
                try
                {
                    WEATWebSocket webSocket = WEATWebSocketPool.Get(siteId);
                    if (webSocket != null)
                    {
                        Log.Socket.Info("WEAT - ResendSiteInformation for station with WEATSiteId =  " + siteId);
                        webSocket.WEATSiteInformation().ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Socket.Error("WEAT - Error at resending the SiteInformation for the station with WeatSiteId = " + siteId + " : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The interval is read from the first mandator linked to the function named "WEAT". A
        /// missing function, link or mandator makes a null dereference that is caught and logged
        /// below.
        /// </summary>
        public async void WEATResetReconnectionTimer()
        {
            try
            {
                datamodel.MPPAEntities db = new datamodel.MPPAEntities();
                int functionId = db.Functions.FirstOrDefault(f => f.FunctionName == "WEAT").Id;
                datamodel.MandatorFunction mandatorFunction = db.MandatorFunctions.FirstOrDefault(fm => fm.FunctionId == functionId);
                int? interval = db.Mandators.FirstOrDefault(m => m.Guid == mandatorFunction.MandatorGuid).WEATInterval;

                if (interval != null)
                {
                    // The scheduler is restarted only when the interval changed or no timer exists
                    // yet. An unchanged interval leaves the running timer untouched.
                    if (WEATReconnectScheduler.Instance.timerForReconnectingWS != null)
                    {
                        if (interval != WEATReconnectScheduler.Instance.timerForReconnectingWS.Interval)
                        {
                            Log.Socket.Info("WEAT - Reseted the Cronjob that reconnects the WEAT stations");
                            // The old timer is stopped before schedulerTask runs, so the old and
                            // new schedules do not both fire.
                            WEATReconnectScheduler.Instance.timerForReconnectingWS.Stop();
                            WEATReconnectScheduler.Instance.schedulerTask();
                        }
                    }
                    else
                    {
                        WEATReconnectScheduler.Instance.schedulerTask();
                    }
                }
                else
                {
                    Log.Socket.Info("WEAT - The WEATInterval is null");
                }
            }
            catch (Exception ex)
            {
                Log.Socket.Error("WEAT - Error at reset the reconnection of WEAT websocket time: " + ex.Message);
            }
        }

        /// <summary>
        /// This logs in one station found by both its card acceptor id and WEAT id, and only if it
        /// has a logged-in terminal. With no pooled socket it connects a new one. With a pooled
        /// socket it sends LOGOFF on it, discards it, and connects and pools a replacement. An
        /// unknown station does nothing and logs nothing.
        /// </summary>
        public async void LoginWeatStation(string CardAcceptorId, string WEATCardAcceptorId)
        {
            datamodel.MPPAEntities db = new datamodel.MPPAEntities();
            var station = db.Stations.Where(s => s.CardAcceptorID == CardAcceptorId && s.WEATStationID == WEATCardAcceptorId).FirstOrDefault();
            if (station != null)
            {
                // Database lookups here sit outside any try, unlike the other WEAT methods, so
                // their exceptions are not logged by this method.
                var terminals = db.Terminals.Where(t => t.StationGuid == station.Guid && t.IsLoggedIn == true);
                if (terminals != null && terminals.Any())
                {
                    WEATWebSocket webSocket = WEATWebSocketPool.Get(station.WEATStationID);
                    if (webSocket == null && !string.IsNullOrEmpty(station.WEATStationID))
                    {
                        try
                        {
                            Log.Socket.Info("WEAT - LogIn the next station = " + CardAcceptorId + " with the Weat CardAcceptorId = " + WEATCardAcceptorId);
                            WEATWebSocket weatWebSocket = new WEATWebSocket();
                            weatWebSocket.CardAcceptorID = station.WEATStationID;
                            weatWebSocket.Connect().ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            Log.Socket.Error("WEAT - Error at connecting the WebSocket for the station with Guid = " + station.Guid + " : " + ex.Message);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(station.WEATStationID))
                        {
                            try
                            {
                                DateTimeOffset currentDate = new DateTimeOffset(DateTime.UtcNow);
                                string dateFormat = GeneralSettings.WEATTimeFormat;
                                // The timestamp is the current UTC time rendered with the
                                // configured WEATTimeFormat.
                                string requestDate = currentDate.ToString(dateFormat);

                                var requestModel = new WEATLogOffRequestModel
                                {
                                    requestType = "LOGOFF",
                                    version = GeneralSettings.WEATVersion,
                                    sender = GeneralSettings.WEATSender,
                                    requestId = Guid.NewGuid().ToString(),
                                    timeStamp = requestDate,
                                    siteId = station.WEATStationID
                                };

                                string jsonModel = JsonConvert.SerializeObject(requestModel);
                                // The model is wrapped under a single MOBILE_PAYMENT_REQUEST key,
                                // giving {"MOBILE_PAYMENT_REQUEST": {"requestType":"LOGOFF",...}}.
                                string requestJson = "{ \"MOBILE_PAYMENT_REQUEST\": " + jsonModel + " }";
                                // This send is awaited, so LOGOFF is written before the socket is
                                // removed from the pool and closed.
                                await webSocket.SendJSONToWEAT(requestJson);

                                Log.Socket.Info("WEAT - LoginWeatStation Button - Send the next JSON for LogOFF request: " + requestJson);

                                WEATWebSocketPool.Remove(station.WEATStationID);

                                // Close is only attempted while the socket is Open. Dispose runs
                                // in every state.
                                if (webSocket.webSocket.State == WebSocketState.Open)
                                {
                                    webSocket.webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                                }
                                webSocket.webSocket.Dispose();

                                WEATWebSocket weatWebSocket = new WEATWebSocket();
                                weatWebSocket.CardAcceptorID = station.WEATStationID;
                                weatWebSocket.Connect().ConfigureAwait(false);
                                // The replacement is inserted under the same WEATStationID key the
                                // old socket was removed from. Later Get calls for this station
                                // then return the new socket.
                                WEATWebSocketPool.Insert(weatWebSocket, station.WEATStationID);

                                Log.Socket.Info("WEAT - Trying to login the station with CardAcceptorId = " + station.CardAcceptorID);
                            }
                            catch (Exception ex)
                            {
                                Log.Socket.Error("WEAT - Error at logging off/in when a websocket was found the WebSocket for the station with Guid = " + station.Guid + " : " + ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    Log.Socket.Info("WEAT - All terminals are logged off for station with CardAcceptorId = " + station.CardAcceptorID);
                }
            }
        }

        /// <summary>
        /// Returns true only when a pooled socket exists and its state is Open or Connecting. An
        /// unpooled station returns false without logging. CardAcceptorId is used only in the log
        /// text, and the lookup uses WEATCardAcceptorId alone.
        /// </summary>
        public async Task<bool> CheckWeatStationStatus(string CardAcceptorId, string WEATCardAcceptorId)
        {
            WEATWebSocket webSocket = WEATWebSocketPool.Get(WEATCardAcceptorId);
            if (webSocket != null)
            {
                if (webSocket.webSocket.State == WebSocketState.Open || webSocket.webSocket.State == WebSocketState.Connecting)
                {
                    Log.Socket.Info("WEAT - The station with cardAcceptorId: " + CardAcceptorId + " and WEATCardAcceptorId: " + WEATCardAcceptorId + " is connected");
                    return true;
                }
                Log.Socket.Info("WEAT - The station with cardAcceptorId: " + CardAcceptorId + " and WEATCardAcceptorId: " + WEATCardAcceptorId + " is not connected");
                return false;
            }
            return false;
        }
        #endregion
    }
}
