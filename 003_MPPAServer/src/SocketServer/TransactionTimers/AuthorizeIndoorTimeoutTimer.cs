/*
 * Runs a one-shot countdown for each user and, when it runs out, aborts that user's pending indoor
 * sale authorization. AuthorizeIndoorTimeoutTimerPool creates and starts the timer. On expiry,
 * OnTimedOut runs on a thread-pool thread: it calls AbortTransaction, then removes this instance
 * from the pool, then stops it. AbortTransaction finds the user's active transaction row. If
 * GlobalRequests.responseListGlobal holds a pending request for the user, it sends a failure
 * CardServiceResponse over the site's SSL stream. It then marks the stored transaction ABORTED,
 * deletes the active row, may cancel a payment, saves, and finally drops the pump reservation and
 * the pending request.
 */
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.SocketServer.MessageTypes.CardServiceMessages;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Timers;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class AuthorizeIndoorTimeoutTimer
    {
        private string _userId;
        private Timer _timer;
        /// <summary>
        /// Turns second-based intervals into the milliseconds that Timer expects: Start(30) sets
        /// Interval to 30000.
        /// </summary>
        private const int CONVERT_HELPER = 1000;

        /// <summary>
        /// This constructor leaves _timer null, so Start, Stop, Reset and Update throw
        /// NullReferenceException on an instance built this way; the pool always uses the userId
        /// constructor.
        /// </summary>
        public AuthorizeIndoorTimeoutTimer()
        {
        }

        public AuthorizeIndoorTimeoutTimer(string userId)
        {
            _userId = userId;
            _timer = new Timer();
            _timer.Enabled = false;
            // With AutoReset false, Elapsed fires once per arming, and only Start, Reset or Update
            // arms it again.
            _timer.AutoReset = false;
            _timer.Elapsed += new ElapsedEventHandler(OnTimedOut);
        }

        private void OnTimedOut(Object sender, ElapsedEventArgs e)
        {
            Log.Socket.Debug("[AuthorizeIndoorTimeoutTimer]Timeout for: Enter PIN waiting for MobileAuth PIN input request.");
            // The abort runs before pool removal. While the database work runs, the pool still
            // holds this timer, so AddElement for the same user updates it instead of adding a new
            // one.
            AbortTransaction(_userId);
            AuthorizeIndoorTimeoutTimerPool.RemoveElement(_userId);
            _timer.Stop();
        }

        /// <summary>
        /// Aborts a Sale Authorization transaction.
        /// This builds a CardService.Response with ActionCode "199"
        /// and sends it to the corresponding App, then sets the transaction status to ABORTED.
        /// </summary>
        /// <param name="userId"></param>
        private void AbortTransaction(string userId)
        {
            using (var entity = new MPPAEntities())
            {
                //Find the active transaction of the specified user
                var activeTransaction = entity.TransactionActiveStatus.Where(t => t.AspNetUser.Id == userId).SingleOrDefault();

                // SingleOrDefault above throws if the user has more than one active row, so the
                // code assumes at most one active transaction per user. If there is none, only an
                // error is logged.
                if (activeTransaction != null)
                {
                    // The site connection is looked up by the active row's card acceptor and
                    // workstation IDs; its SSL stream is used only when a pending request exists.
                    SiteMobileApplicationSSL targetSma = SiteMobileApplicationPoolSSL.Get(activeTransaction.CardAcceptorID, activeTransaction.WorkstationID);

                    //Find the pending request of the user in the global response list
                    GlobalRequests.ResponseModelAuth responseModelAuth = GlobalRequests.responseListGlobal.Where(x => x.UserId == userId).FirstOrDefault();

                    CardTransactionMessage cardTx = new CardTransactionMessage();
                    CardServiceResponse removeResp = new CardServiceResponse();
                    // Without a pending request, the response keeps default routing fields and is
                    // never sent, but the database abort still goes ahead.
                    if (responseModelAuth != null)
                    {
                        removeResp.RequestID = responseModelAuth.request.RequestID;
                        removeResp.CardAcceptorID = responseModelAuth.request.CardAcceptorID;
                        removeResp.WorkstationID = responseModelAuth.request.WorkstationID;
                        removeResp.RequestType = responseModelAuth.request.RequestType;
                    }
                    // The app receives OverallResult Failure with action code 199 and the text
                    // "Aborted by timer". The same code object supplies the ActionCode written to
                    // the transaction row below, so both sides record one value.
                    removeResp.OverallResult = RequestResultType.Failure;
                    CardServiceResponseTender removeTender = new CardServiceResponseTender();
                    CardServiceResponseTenderAuthorization removeAuthorization = new CardServiceResponseTenderAuthorization();
                    removeAuthorization.TimeStamp = DateTime.UtcNow;
                    removeAuthorization.ActionCode = "199";
                    removeAuthorization.ActionCodeText = "Aborted by timer";
                    removeTender.Authorization = removeAuthorization;
                    removeResp.Tender = removeTender;

                    if (responseModelAuth != null)
                    {
                        SocketManager socketManager = new SocketManager();
                        socketManager.SendMessageSSL(targetSma.SSLStream, XmlTools.SerializeToXML<CardServiceResponse>(removeResp));
                    }


                    // The transaction row is matched by the GUID stored on the active row. If it
                    // is missing, only the active row is removed.
                    var transaction = entity.Transactions.Where(x => x.Guid == activeTransaction.TransactionGuid).FirstOrDefault();
                    if (transaction != null)
                    {
                        transaction.Status = TransactionStatusEnum.ABORTED.ToString();
                        // Clearing TotalAmount leaves the aborted sale with no amount.
                        transaction.TotalAmount = null;
                        transaction.ActionCode = removeAuthorization.ActionCode;
                    }

                    // This only stages the deletion; nothing is committed until SaveChanges runs,
                    // after the payment cancellation.
                    entity.TransactionActiveStatus.Remove(activeTransaction);

                    SessionClass session = new SessionClass(entity);
                    if(session.IsPSPSession(userId))
                    {
                        PaymentClass paymentClass = new PaymentClass();
                        // new Guid throws FormatException unless userId is a GUID string. Wait
                        // blocks the timer thread until the cancellation finishes and rethrows any
                        // failure as AggregateException, so SaveChanges would then not run.
                        paymentClass.CancelPaymentAsync(new Guid(userId)).Wait();
                    }

                    entity.SaveChanges();
                    // The deleted entity's properties can still be read in memory after
                    // SaveChanges, so its user, card acceptor, workstation and pump number still
                    // identify the reservation to drop.
                    WCFServices.ReservePumpRequests.RemoveElement(activeTransaction.UserId, activeTransaction.CardAcceptorID, activeTransaction.WorkstationID, activeTransaction.PumpNumber.ToString());
                    // The pending request is discarded only after the database changes are saved.
                    GlobalRequests.responseListGlobal.Remove(responseModelAuth);
                    Log.Socket.Debug($"[AuthorizeIndoorTimeoutTimer] Transaction aborted: transaction of User {userId} was removed from TransactionStatusActive table.");
                    
                }
                else
                {
                    Log.Socket.Error($"[AuthorizeIndoorTimeoutTimer] The transaction of User {userId} timed out but could not be found TransactionStatusActive table. Timedout for AuthorizeCard waiting for PIN input request.");
                }
            }
        }

        public void Start(int interval)
        {
            // The argument is in seconds. Zero or a negative value makes the Interval setter throw
            // ArgumentException, and values above 2147483 overflow the int product.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug($"[AuthorizeIndoorTimeoutTimer] Timer started for AuthorizeCard of User {_userId}. Interval (sec): {interval}.");
        }

        public void Stop()
        {
            // Disabling keeps the instance and its Elapsed handler, so Start or Reset can arm it
            // again.
            _timer.Enabled = false;
            Log.Socket.Debug($"[AuthorizeIndoorTimeoutTimer] Timer was stopped for AuthorizeCard of User {_userId}.");
        }

        public void Reset()
        {
            // Stop followed by Start restarts the countdown from the full current interval.
            _timer.Stop();
            _timer.Start();
            Log.Socket.Debug($"[AuthorizeIndoorTimeoutTimer] Timer was reset for AuthorizeCard of User {_userId}");
        }

        public void Update(int interval)
        {
            // Setting Interval on a running timer restarts its count, so the new interval is
            // measured from this call. Enabled = true also re-arms a stopped or expired timer.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug($"[AuthorizeIndoorTimeoutTimer] Timer updated for AuthorizeCard of User {_userId}. New interval (sec): {interval}.");
        }
    }
}
