/*
 * Aborts a user's pending reserve-pump transaction when a one-shot timer runs out.
 * OPTReservePumpTimeoutTimerPool arms the timer and keys it by the same string kept here as
 * _userId. On Elapsed, AbortTransaction finds the user's TransactionActiveStatus row and asks
 * MPPAServices to abort it. Through the two REST helpers it denies a start the remote service has
 * not yet confirmed, then cancels a PSP payment when the session is PSP, deletes the row and drops
 * the pool entry. GetToken fetches a new client-credentials bearer token for each REST call.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels;
using com.selvenex.services.mppa.businessLayer.Models.Models.ActiveMQModels.GetTransactionDetails;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.datamodel;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Timers;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    /// <summary>
    /// Class that contains the properties of a Reserve pump timeout timer, needed to keep track of the status of requests, in case of a timeout occurs.
    /// </summary>
    public class OPTReservePumpTimeoutTimer
    {
        #region Private members

        /// <summary>
        /// Contains the user reserepump request id.
        /// </summary>
        private string _userId;

        /// <summary>
        /// Contains the timer.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Constant used to convert seconds to Miliseconds
        /// </summary>
        private const int CONVERT_HELPER = 1000;

        #endregion Private members

        #region Constructors

        /// <summary>
        /// Default constructor of the class.
        /// </summary>
        public OPTReservePumpTimeoutTimer()
        {

        }

        /// <summary>
        /// Constructor of the class, which asign the parameters to its corresponding properties.
        /// </summary>
        /// <param name="userId">Contains the user id, which identifies the ReservePump request that triggers the creation of a timer.</param>
        public OPTReservePumpTimeoutTimer(string userId)
        {
            // AutoReset false makes the timer fire once per Start or Update; it stays disabled
            // until one of them sets an interval.
            _userId = userId;
            _timer = new Timer();
            _timer.Enabled = false;
            _timer.AutoReset = false;
            _timer.Elapsed += new ElapsedEventHandler(OnTimedOut);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Event handler which event is raised when a timer's delay, which contains this event, runs out.
        /// </summary>
        /// <param name="sender">Object which has raised the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnTimedOut(Object sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread. The whole abort, with its network and database work,
            // finishes before the timer is stopped and before the entries for this user id are
            // dropped from this pool and from AuthorizeIndoorTimeoutTimerPool; AbortTransaction
            // has already removed this pool's entry, so that call finds nothing.
            Log.Socket.Debug("Timeout for: ReservePump waiting for MobileAuth request.");
            //move transaction out of TransactionStatusActive table to TransactionNotFinalized table.
            AbortTransaction(_userId);
            _timer.Stop();
            OPTReservePumpTimeoutTimerPool.RemoveElement(_userId);
            AuthorizeIndoorTimeoutTimerPool.RemoveElement(_userId);
        }
        /// <summary>
        /// Requests an OAuth 2.0 client-credentials token by posting form fields taken from
        /// GeneralSettings. Returns null for any non-200 status or empty body, otherwise the
        /// access_token of the parsed CarEWalletToken.
        /// </summary>
        public string GetToken()
        {
            var client = new RestClient(GeneralSettings.CeWTokenURL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Cookie", "stsservicecookie=estsfd; fpc=<fpc-cookie>; x-ms-gateway-slice=prod");
            request.AddParameter("client_id", GeneralSettings.CeWClientID);
            request.AddParameter("client_secret", GeneralSettings.CeWClientSecret);
            request.AddParameter("scope", GeneralSettings.CeWScope);
            request.AddParameter("grant_type", "client_credentials");
            IRestResponse response = client.Execute(request);
            if (response.StatusCode != System.Net.HttpStatusCode.OK || string.IsNullOrEmpty(response.Content))
                return null;

            // A body that is not valid JSON makes DeserializeObject throw, and nothing in this
            // method catches it.
            CarEWalletToken responseDes = Newtonsoft.Json.JsonConvert.DeserializeObject<CarEWalletToken>(response.Content);

            return responseDes?.access_token;
        }

        /// <summary>
        /// Posts a confirm-start decision for one business transaction, authorised with a fresh
        /// token from GetToken, and returns the raw response so the caller decides based on its
        /// status code.
        /// </summary>
        public IRestResponse ConfirmStartDeniedPostMethod(string URL, string businessTransactionID, string status, string code, string description)
        {
            var client = new RestClient(URL);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            string token = GetToken();
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddHeader("Content-Type", "application/json");
            // The JSON body is assembled by string concatenation, so the arguments appear inside
            // the string values exactly as passed.
            var body =
            "{\r\n    \"business_transaction_id\": \"" + businessTransactionID + "\",\r\n" +
            "    \"status\": \"" + status + "\",\r\n" +
            "   \"reason\": {\r\n    \"code\" :\"" + code + "\",\r\n" +
            "     \"description\":\"" + description + "\" \r\n     } \r\n  }";
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            return response;
        }

        public IRestResponse GetTransactionDetails(string URL, string service_type, string business_transaction_id)
        {
            string token = GetToken();
            var client = new RestClient(URL + "/" + service_type + "/" + business_transaction_id);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddParameter("text/plain", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            return response;
        }

        /// <summary>
        /// Transaction is marked as aborted and moved to TransactionNotFinalized table. It also releases the pump.
        /// </summary>
        /// <param name="userId">Contains user ReservePumpRequestId.</param>
        private void AbortTransaction(string userId)
        {
            // One context serves the lookup, the removal and the session check; the row removal is
            // written only by the single SaveChanges further down.
            using (MPPAEntities context = new MPPAEntities())
            {
                // SingleOrDefault returns null when the user has no active row and throws
                // InvalidOperationException when there is more than one.
                TransactionActiveStatu transaction = context.TransactionActiveStatus.Where(t => t.AspNetUser.Id == userId).SingleOrDefault<TransactionActiveStatu>();
                if (transaction != null)
                {
                    MPPAServices service = new MPPAServices();
                    // Wait blocks the timer thread until the service abort completes. A failure
                    // surfaces as an AggregateException and ends the rest of this method.
                    service.AbortTransaction(userId, transaction.CardAcceptorID, transaction.WorkstationID, (int)transaction.PumpNumber).Wait();
                    SessionClass session;
                    if (transaction.CeWTransactionID != null)
                    {
                        // Only transactions that carry a CeWTransactionID are checked with the
                        // remote service, under the service type "fueling".
                        IRestResponse response = GetTransactionDetails(GeneralSettings.CeWGetTransactionDetails, "fueling", transaction.CeWTransactionID);
                        if (response != null)
                        {
                            // ToString on the HttpStatusCode enum yields its name, so a 200
                            // response gives "OK".
                            string statusCode = response.StatusCode.ToString();
                            CarEWalletTransactionDetails deserializedResponse = new CarEWalletTransactionDetails();

                            // If parsing fails, the exception is only logged and
                            // deserializedResponse keeps the instance created above.
                            try
                            {
                                deserializedResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<CarEWalletTransactionDetails>(response.Content);
                            }
                            catch (Exception deserializeEx)
                            {

                                Log.Socket.Debug("CarEWallet could not deserialize the JSON " + "OPTReservePumpTimeoutTimer" + deserializeEx.Message);
                            }

                            // The start is denied only when the details call returned 200 and its
                            // actions object exists with no confirm_start entry.
                            if (statusCode == "OK" && deserializedResponse != null && deserializedResponse.actions != null && deserializedResponse.actions.confirm_start == null)
                            {
                                // Posts status DENIED with reason code "1050" and description
                                // "AbortedByTimer" for this transaction; the outcome is only
                                // logged.
                                IRestResponse Wresponse = ConfirmStartDeniedPostMethod(GeneralSettings.CeWConfirmStartURL, transaction.CeWTransactionID, "DENIED", "1050", "AbortedByTimer");
                                string StatusCode = Wresponse.StatusCode.ToString();
                                if (StatusCode == "OK")
                                {
                                    Log.Socket.Info("A CarEWallet START Transaction was DENIED");
                                    Log.Socket.Info("OPTReservePumpTimeoutTimer");
                                    Log.Socket.Info("CardAcceptorId:" + transaction.CardAcceptorID);
                                    Log.Socket.Info("UserId:" + transaction.UserId);
                                    Log.Socket.Info("TransactionId:" + transaction.CeWTransactionID);
                                }
                                else
                                {
                                    Log.Socket.Debug("CarEWallet ConfirmStart Call Denied Transaction" + "- OPTReservePumpTimeoutTimer Error: " + Wresponse.Content);
                                }
                            }

                        }
                        else
                        {
                            Log.Socket.Debug("CarEWallet ConfirmStart Call Denied Transaction" + "- OPTReservePumpTimeoutTimer Error the Transaction details were null");
                        }
                    }
                    // Remove only marks the row for deletion; the delete reaches the database at
                    // SaveChanges.
                    context.TransactionActiveStatus.Remove(transaction);


                    session = new SessionClass(context);
                    // For a PSP session the payment is cancelled before saving; new Guid(userId)
                    // throws FormatException if the user id is not in Guid form.
                    if (session.IsPSPSession(userId))
                    {
                        //cancel PSP authorization
                        PaymentClass paymentClass = new PaymentClass();
                        paymentClass.CancelPaymentAsync(new System.Guid(userId)).Wait();
                    }

                    // A save failure is logged and swallowed, so the pool entry is still removed
                    // and the abort is still logged as done.
                    try
                    {
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        Log.Socket.Error("Error when saving DB context. - " + ex.Message.ToString());
                    }

                    OPTReservePumpTimeoutTimerPool.RemoveElement(_userId);

                    Log.Socket.Debug(string.Format("Transaction aborted: transaction of User {0} was removed from TransactionStatusActive table.", userId));

                }
                else
                {
                    // With no active row the pool entry is still dropped, so no entry stays in the
                    // pool for this user id.
                    OPTReservePumpTimeoutTimerPool.RemoveElement(_userId);

                    Log.Socket.Error(string.Format("The transaction of User {0} timed out but could not be found TransactionStatusActive table. Timedout for ReservePump waiting for MobileAuth request.", userId));
                }
            }
        }

        #endregion Event handlers

        #region Timer public methods

        /// <summary>
        /// Method which starts the timer, a timer is associated with a transaction depending on the message received from reader or WCF service.
        /// </summary>
        public void Start(int interval)
        {
            // Seconds become milliseconds, for example 45 gives 45000; a value of 0 or less makes
            // the Interval setter throw ArgumentException.
            _timer.Interval = interval * CONVERT_HELPER; //milliseconds
            _timer.Enabled = true;
            Log.Socket.Debug(String.Format("[OPTReservePumpTimeoutTimer] Timer started for ReservePumpRequest of User {0}. Interval (sec): {1}.", _userId, interval));
        }

        /// <summary>
        /// Method which stops the timer.
        /// </summary>
        public void Stop()
        {
            // Disabling keeps the interval, so a later Reset or Update can re-arm the timer with
            // it.
            _timer.Enabled = false;
            Log.Socket.Debug(String.Format("[OPTReservePumpTimeoutTimer] Timer was stopped for ReservePumpRequest of User {0}.", _userId));
        }

        /// <summary>
        /// Method which stops and starts the timer.
        /// </summary>
        public void Reset()
        {
            // Stop followed by Start restarts the countdown from zero with the current interval.
            _timer.Stop();
            _timer.Start();
            Log.Socket.Debug(String.Format("[OPTReservePumpTimeoutTimer] Timer was reset for ReservePumpRequest of User {0}", _userId));
        }

        /// <summary>
        /// It changes the interval of the timeout.
        /// </summary>
        /// <param name="interval">Timeout interval in seconds.</param>
        public void Update(int interval)
        {
            // Assigning Interval while the timer runs restarts its countdown. Enabling it also
            // re-arms a timer that has already fired and stopped, as it does when AutoReset is
            // false.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug(String.Format("[OPTReservePumpTimeoutTimer] Timer updated for ReservePumpRequest of User {0}. New interval (sec): {1}.", _userId, interval));
        }
        #endregion
    }
}
