/*
 * Runs a per-transaction countdown that, when it elapses, aborts an indoor authorization still
 * awaiting a third party and tells the site that it failed.
 * AuthorizeIndoorThirdPartyTimeoutTimerPool holds one timer per transaction GUID string:
 * AddElement starts it, UpdateTimer changes its period, and RemoveElement stops and drops it. On
 * expiry AbortTransaction finds the active-status row and the pending request in
 * NoUserIndoorRequests, then sends a failed CardServiceResponse as XML over the site's SSL stream.
 * It then marks the Transactions row ABORTED, deletes the active row, releases the pump and drops
 * the pending request.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Timers;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.CardServiceMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.datamodel;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class AuthorizeIndoorThirdPartyTimeoutTimer
    {
        private string _transactionGuid;
        private Timer _timer;
        /// <summary>
        /// Converts seconds to the milliseconds the timer uses.
        /// </summary>
        private const int CONVERT_HELPER = 1000;

        public AuthorizeIndoorThirdPartyTimeoutTimer()
        {
        }

        public AuthorizeIndoorThirdPartyTimeoutTimer(string transactionGuid)
        {
            _transactionGuid = transactionGuid;
            _timer = new System.Timers.Timer();
            _timer.Enabled = false;
            // AutoReset keeps its default of true, so the timer would fire again every interval;
            // OnTimedOut ends that by stopping it through the pool and directly.
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedOut);
        }

        private void OnTimedOut(Object sender, ElapsedEventArgs e)
        {
            Log.Socket.Debug("[AuthorizeIndoorTimeoutTimer]Timeout for: Enter PIN waiting for MobileAuth PIN input request.");
            AbortTransaction(_transactionGuid);
            AuthorizeIndoorThirdPartyTimeoutTimerPool.RemoveElement(_transactionGuid);
            _timer.Stop();
        }

        private void AbortTransaction(string transactionGuid)
        {
            using (MPPAEntities db = new MPPAEntities())
            {
                // Guid.Parse throws FormatException if the pool key is not a valid GUID string.
                // The row query compares Guid values, while the pending-request lookup below
                // compares strings.
                Guid guid=Guid.Parse(transactionGuid);
                TransactionActiveStatu activeTransaction = db.TransactionActiveStatus.Where(t => t.TransactionGuid == guid).SingleOrDefault();

                if (activeTransaction != null)
                {
                    // The site's open SSL connection is found by card acceptor and workstation,
                    // and the failure response is written to its stream.
                    SiteMobileApplicationSSL cardAcceptor = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID,activeTransaction.WorkstationID);

                    // The stored original request for this transaction supplies the ids the
                    // response has to echo.
                    NoUserIndoorRequests.ResponseModelAuthNoUser response =
                        NoUserIndoorRequests.responseListGlobalNoUser.Where(x => x.TransactionGuid == transactionGuid).FirstOrDefault();

                    CardTransactionMessage message = new CardTransactionMessage();
                    CardServiceResponse responseMessage = new CardServiceResponse();
                    // RequestID, CardAcceptorID, WorkstationID and RequestType are copied so the
                    // site can match this response to the request it sent.
                    responseMessage.RequestID = response.request.RequestID;
                    responseMessage.CardAcceptorID = response.request.CardAcceptorID;
                    responseMessage.WorkstationID = response.request.WorkstationID;
                    responseMessage.RequestType = response.request.RequestType;
                    responseMessage.OverallResult = RequestResultType.Failure;

                    CardServiceResponseTender tender = new CardServiceResponseTender();
                    CardServiceResponseTenderAuthorization authorization = new CardServiceResponseTenderAuthorization();
                    authorization.TimeStamp = DateTime.UtcNow;
                    // Action code 199, with the text "Aborted by timer", marks the timeout; the
                    // same code is stored on the Transactions row below.
                    authorization.ActionCode = "199";
                    authorization.ActionCodeText = "Aborted by timer";

                    tender.Authorization = authorization;
                    responseMessage.Tender = tender;
                    SocketManager socketManager = new SocketManager();
                    // The response goes out before any database change, so the site is notified
                    // even if SaveChanges later fails.
                    socketManager.SendMessageSSL(cardAcceptor.SSLStream, XmlTools.SerializeToXML<CardServiceResponse>(responseMessage));

                    //update transactions table
                    Transaction transaction = db.Transactions.Where(x => x.Guid == activeTransaction.TransactionGuid).FirstOrDefault();
                    if (transaction != null)
                    {
                        // The transaction record is kept as ABORTED with no total amount instead
                        // of being deleted; only the active-status row is removed.
                        transaction.Status = TransactionStatusEnum.ABORTED.ToString();
                        transaction.TotalAmount = null;
                        transaction.ActionCode = authorization.ActionCode;

                    }
                    db.TransactionActiveStatus.Remove(activeTransaction);
                    // A single SaveChanges commits the status update and the active-row delete
                    // together.
                    db.SaveChanges();
                    // Pump release and removal from the pending list happen only after the commit
                    // succeeds.
                    ReservePumpRequests.RemoveElement(activeTransaction.UserId, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.ToString());
                    NoUserIndoorRequests.responseListGlobalNoUser.Remove(response);


                    Log.Socket.Debug(string.Format("[AuthorizeIndoorTimeoutTimer] Transaction aborted: transaction with transactionGuid {0} was removed from TransactionStatusActive table.", transactionGuid));
                }
                else
                {
                    Log.Socket.Error(string.Format("[AuthorizeIndoorTimeoutTimer] The transaction with transactionGuid {0} timed out but could not be found TransactionStatusActive table. Timedout for AuthorizeCard waiting for PIN input request.", transactionGuid));
                }
            }
        }

        /// <summary>
        /// Converts seconds to milliseconds, so 20 gives 20000; zero or a negative value throws
        /// ArgumentException.
        /// </summary>
        public void Start(int interval)
        {
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug(string.Format("[AuthorizeIndoorTimeoutTimer] Timer started for AuthorizeCard with transactionGuid {0}. Interval (sec): {1}.", _transactionGuid, interval));
        }

        public void Stop()
        {
            _timer.Enabled = false;
            Log.Socket.Debug(string.Format("[AuthorizeIndoorTimeoutTimer] Timer was stopped for AuthorizeCard with transactionGuid {0}.", _transactionGuid));
        }

        /// <summary>
        /// Restarts the full interval from now.
        /// </summary>
        public void Reset()
        {
            _timer.Stop();
            _timer.Start();
            Log.Socket.Debug(string.Format("[AuthorizeIndoorTimeoutTimer] Timer was reset for AuthorizeCard with transactionGuid {0}", _transactionGuid));
        }

        /// <summary>
        /// Changing Interval while the timer runs restarts its count from this call.
        /// </summary>
        public void Update(int interval)
        {
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug(string.Format("[AuthorizeIndoorTimeoutTimer] Timer updated for AuthorizeCard of with transactionGuid {0}. New interval (sec): {1}.", _transactionGuid, interval));
        }
    }

    public class AuthorizeIndoorThirdPartyTimeoutTimerPool
    {
        public static ConcurrentDictionary<string, AuthorizeIndoorThirdPartyTimeoutTimer> _timerPool = new ConcurrentDictionary<string, AuthorizeIndoorThirdPartyTimeoutTimer>();

        public static void AddElement(string transactionGuid, int timeout)
        {
            AuthorizeIndoorThirdPartyTimeoutTimer timer = new AuthorizeIndoorThirdPartyTimeoutTimer(transactionGuid);
            // When the GUID already has a timer, the new one is discarded unstarted and the
            // existing one takes the new timeout.
            if (_timerPool.TryAdd(transactionGuid, timer)) timer.Start(timeout);
            else
            {
                businessLayer.Assets.Log.Socket.Debug(string.Format("There aready is an existing timer in the pool for transaction with transactionGuid: {0}", transactionGuid));
                UpdateTimer(transactionGuid, timeout);
            }

        }

        public static void UpdateTimer(string transactionGuid, int timeout)
        {
            AuthorizeIndoorThirdPartyTimeoutTimer timer;
            if (_timerPool.TryGetValue(transactionGuid, out timer))
            {
                timer.Update(timeout);
            }
            else businessLayer.Assets.Log.Socket.Debug(string.Format("No timer could be found in the pool for transaction  with TransactionGuid: {0}", transactionGuid));
        }

        public static bool RemoveElement(string transactionGuid)
        {
            AuthorizeIndoorThirdPartyTimeoutTimer timer;
            if (_timerPool.TryGetValue(transactionGuid, out timer))
            {
                // Stopped before removal so that a removed timer cannot fire; the method returns
                // false when nothing was registered for the GUID.
                timer.Stop();
                return _timerPool.TryRemove(transactionGuid, out timer);
            }
            else return false;

        }
    }
}
