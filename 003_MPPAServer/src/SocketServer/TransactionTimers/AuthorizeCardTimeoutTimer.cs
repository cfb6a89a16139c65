/*
 * Runs a per-user countdown that aborts the user's active fueling transaction if it elapses before
 * being stopped. AuthorizeCardTimeoutTimerPool keeps at most one timer per user id in a concurrent
 * dictionary: AddElement creates and starts it, UpdateTimer changes its period, and RemoveElement
 * stops and drops it. On expiry OnTimedOut calls AbortTransaction. That method may ask the CeW API
 * for transaction details and post a DENIED confirm-start, then deletes the active-status row,
 * cancels a PSP payment when the session is a PSP one, and releases the reserved pump. The timer
 * then takes itself out of the pool.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels;
using com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels.GetTransactionDetails;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.datamodel;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.Data.Entity;
using System.Linq;
namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class AuthorizeCardTimeoutTimer
    {
        private string _userId;
        private System.Timers.Timer _timer;
        /// <summary>
        /// Converts the seconds callers pass into the milliseconds System.Timers.Timer expects, so
        /// 45 becomes 45000.
        /// </summary>
        private const int CONVERT_HELPER = 1000;

        public AuthorizeCardTimeoutTimer()
        {
        }

        public AuthorizeCardTimeoutTimer(string userId)
        {
            _userId = userId;
            _timer = new System.Timers.Timer();
            _timer.Enabled = false;
            // With AutoReset false, Elapsed fires once per arming, so one Start leads to at most
            // one abort.
            _timer.AutoReset = false;
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedOut);
        }

        private void OnTimedOut(Object sender, System.Timers.ElapsedEventArgs e)
        {
            Log.Socket.Debug("[AuthorizeCardTimeoutTimer]Timeout for: Enter PIN waiting for MobileAuth PIN input request.");
            AbortTransaction(_userId);
            _timer.Stop();
            AuthorizeCardTimeoutTimerPool.RemoveElement(_userId);
        }

        /// <summary>
        /// This method gets the CeW access token
        /// </summary>
        public string GetToken()
        {

            // Requests an OAuth client-credentials token, sending the CeW client id, secret and
            // scope as form fields. It returns null when the status is not 200 or the body is
            // empty; otherwise it returns the access_token of the parsed body.
            RestSharp.RestClient client = new RestSharp.RestClient(GeneralSettings.CeWTokenURL);
            client.Timeout = -1;
            var request = new RestRequest(RestSharp.Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Cookie", "stsservicecookie=estsfd; fpc=FPC_COOKIE_PLACEHOLDER; x-ms-gateway-slice=prod");
            request.AddParameter("client_id", GeneralSettings.CeWClientID);
            request.AddParameter("client_secret", GeneralSettings.CeWClientSecret);
            request.AddParameter("scope", GeneralSettings.CeWScope);
            request.AddParameter("grant_type", "client_credentials");
            IRestResponse response = client.Execute(request);
            if (response.StatusCode != System.Net.HttpStatusCode.OK || string.IsNullOrEmpty(response.Content))
                return null;

            CarEWalletToken result = JsonConvert.DeserializeObject<CarEWalletToken>(response.Content);
            return result?.access_token;

        }
        
        /// <summary>
        /// This call creates a denied start transaction message to the CEW API
        /// </summary>
        public IRestResponse ConfirmStartDeniedPostMethod(string URL, string businessTransactionID, string status, string code, string description)
        {
            var client = new RestSharp.RestClient(URL);
            client.Timeout = -1;
            var request = new RestRequest(RestSharp.Method.POST);

            // A new token is fetched on every call, so each confirm-start makes two HTTP requests.
            var token = GetToken();
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Content-Type", "application/json");
            // The JSON body is built by concatenation: ("abc", "DENIED", "1050", "AbortedByTimer")
            // yields business_transaction_id abc, status DENIED and a reason object with code 1050
            // and description AbortedByTimer.
            request.AddParameter("application/json", "{\r\n    \"business_transaction_id\": \"" + businessTransactionID + "\",\r\n    \"status\": \"" + status + "\",\r\n   \"reason\": {\r\n    \"code\" :\"" + code+"\",\r\n     \"description\":\"" + description + "\" \r\n     } \r\n  }", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            return response;
        }

        /// <summary>
        /// This call gets the Transaction Details from CEW API
        /// </summary>
        public IRestResponse GetTransactionDetails(string URL, string service_type, string business_transaction_id)
        {
            var token = GetToken();
            // The resource path is base/service_type/id; AbortTransaction calls it as
            // CeWGetTransactionDetails + "/fueling/" + the CeW transaction id.
            var client = new RestSharp.RestClient(URL + "/" + service_type + "/" + business_transaction_id);
            client.Timeout = -1;
            var request = new RestRequest(RestSharp.Method.GET);
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            return response;
        }


        private void AbortTransaction(string userId)
        {
            using (MPPAEntities db = new MPPAEntities())
            {
                // SingleOrDefault expects at most one active row per user and throws if it finds
                // more; a null result leads to the error log at the end.
                TransactionActiveStatu activeTransaction = db.TransactionActiveStatus.Where(t => t.AspNetUser.Id == userId).SingleOrDefault();

                if (activeTransaction != null)
                {
                    // CeW is contacted only for rows that carry a CeW transaction id, and the
                    // local cleanup below runs either way.
                    if (activeTransaction.CeWTransactionID != null)
                    {
                        IRestResponse transactionDetailsResponse = GetTransactionDetails(GeneralSettings.CeWGetTransactionDetails, "fueling", activeTransaction.CeWTransactionID);
                        if (transactionDetailsResponse != null)
                        {
                            // The HttpStatusCode enum name is compared as text, so "OK" means HTTP
                            // 200.
                            string responseCode = transactionDetailsResponse.StatusCode.ToString();
                            // Starting from an empty object means a parse failure is logged here
                            // instead of escaping from the method.
                            CarEWalletTransactionDetails result = new CarEWalletTransactionDetails();
                            try
                            {
                                result = JsonConvert.DeserializeObject<CarEWalletTransactionDetails>(transactionDetailsResponse.Content);
                            }
                            catch (Exception ex)
                            {
                                Log.Socket.Debug("CarEWallet could not deserialize the JSON AuthorizeCardTimeoutTimer" + ex.Message);

                            }

                            // A confirm-start is denied only when CeW answered 200 and reports no
                            // confirm_start action for the transaction; otherwise nothing is
                            // posted.
                            if (responseCode == "OK" && result.actions.confirm_start == null)
                            {
                                IRestResponse response = ConfirmStartDeniedPostMethod(GeneralSettings.CeWConfirmStartURL, activeTransaction.CeWTransactionID, "DENIED", "1050", "AbortedByTimer");
                                string responseCodeAbort = response.StatusCode.ToString();
                                if (responseCodeAbort == "OK")
                                {
                                    Log.Socket.Info("A CarEWallet START Transaction was DENIED");
                                    Log.Socket.Info("AuthorizeCardTimeoutTimer");
                                    Log.Socket.Info("CardAcceptorId:" + activeTransaction.CardAcceptorID);
                                    Log.Socket.Info("UserId:" + activeTransaction.UserId);
                                    Log.Socket.Info("TransactionId:" + activeTransaction.CeWTransactionID);
                                }
                                else
                                {
                                    Log.Socket.Debug("CarEWallet ConfirmStart Call Denied Transaction - AuthorizeCardTimeoutTimer Error: " + response.Content);
                                }
                            }
                        }
                        else
                        {
                            Log.Socket.Debug("CarEWallet ConfirmStart Call Denied Transaction - AuthorizeCardTimeoutTimer Error the Transaction details were null");
                        }
                    }

                    // Remove only marks the row for deletion. The delete is committed by
                    // SaveChanges after any PSP payment is cancelled, so if the cancel throws, the
                    // row stays.
                    db.TransactionActiveStatus.Remove(activeTransaction);
                    SessionClass session = new SessionClass(db);

                    if (session.IsPSPSession(userId))
                    {
                        PaymentClass payment = new PaymentClass();
                        // Wait blocks the timer thread until the asynchronous cancel finishes,
                        // which keeps the cancel ahead of SaveChanges.
                        payment.CancelPaymentAsync(new System.Guid(userId)).Wait();
                    }

                    db.SaveChanges();
                    // The pump reservation is keyed by user, card acceptor, workstation and the
                    // pump number as text, all read from the row after its delete was committed.
                    ReservePumpRequests.RemoveElement(activeTransaction.UserId, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.ToString());
                    Log.Socket.Debug(string.Format("[AuthorizeCardTimeoutTimer] Transaction aborted: transaction of User {0} was removed from TransactionStatusActive table.", userId));
                }
                else
                {
                    Log.Socket.Error(string.Format("[AuthorizeCardTimeoutTimer] The transaction of User {0} timed out but could not be found TransactionStatusActive table. Timedout for AuthorizeCard waiting for PIN input request.", userId));
                }
            }
        }

        public void Start(int interval)
        {
            // Converts seconds to milliseconds, so 30 gives 30000. Interval must be positive: 0 or
            // a negative value throws ArgumentException, and so does a product that overflows int
            // and wraps negative.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug(string.Format("[AuthorizeCardTimeoutTimer] Timer started for AuthorizeCard of User {0}. Interval (sec): {1}.", _userId, interval));
        }

        public void Stop()
        {
            _timer.Enabled = false;
            Log.Socket.Debug(string.Format("[AuthorizeCardTimeoutTimer] Timer was stopped for AuthorizeCard of User {0}.", _userId));
        }

        /// <summary>
        /// Stop followed by Start restarts the full current interval from now instead of resuming
        /// the old count.
        /// </summary>
        public void Reset()
        {
            _timer.Stop();
            _timer.Start();
            Log.Socket.Debug(string.Format("[AuthorizeCardTimeoutTimer] Timer was reset for AuthorizeCard of User {0}", _userId));
        }

        /// <summary>
        /// Changing Interval on a running timer restarts its count, so the new period is measured
        /// from this call.
        /// </summary>
        public void Update(int interval)
        {
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug(string.Format("[AuthorizeCardTimeoutTimer] Timer updated for AuthorizeCard of User {0}. New interval (sec): {1}.", _userId, interval));
        }
    }

    public static class AuthorizeCardTimeoutTimerPool
    {
        /// <summary>
        /// Keyed by user id, with at most one timer per user; OnTimedOut removes the entry when it
        /// fires.
        /// </summary>
        public static ConcurrentDictionary<string, AuthorizeCardTimeoutTimer> _timerPool = new ConcurrentDictionary<string, AuthorizeCardTimeoutTimer>();

        public static void AddElement(string userID, int timeout)
        {
            AuthorizeCardTimeoutTimer timer = new AuthorizeCardTimeoutTimer(userID);
            // A new timer is built even when the key already exists. If TryAdd fails, that
            // instance is never started, and the existing timer gets the new timeout instead.
            if (_timerPool.TryAdd(userID, timer)) timer.Start(timeout);
            else
            {
                Log.Socket.Debug(string.Format("There aready is an existing timer in the pool for transaction of User: {0}", userID));
                UpdateTimer(userID, timeout);
            }

        }

        public static void UpdateTimer(string userID, int timeout)
        {
            AuthorizeCardTimeoutTimer timer;
            if (_timerPool.TryGetValue(userID, out timer))
            {
                timer.Update(timeout);
            }
            else Log.Socket.Debug(string.Format("No timer could be found in the pool for transaction  of User: {0}", userID));
        }

        public static bool RemoveElement(string userID)
        {
            AuthorizeCardTimeoutTimer timer;
            if (_timerPool.TryGetValue(userID, out timer))
            {
                // Stopping before removal keeps a timer that has left the pool from firing. The
                // method returns false when no timer was registered or when another thread removed
                // it first.
                timer.Stop();
                return _timerPool.TryRemove(userID, out timer);
            }
            else return false;

        }
    }
}
