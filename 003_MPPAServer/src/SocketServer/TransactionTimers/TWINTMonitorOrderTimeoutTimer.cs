using System;
using System.Linq;
using System.Timers;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.datamodel;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    /// <summary>
    /// Class that contains the properties of a TWINTMonitorOrder transaction timeout timer, needed to keep track of the status of requests, in case of a timeout occurs.
    /// </summary>
    public class TWINTMonitorOrderTimeoutTimer
    {
        #region Private members

        /// <summary>
        /// Contains the transaction id.
        /// </summary>
        Guid _transactionGuid;

        /// <summary>
        /// Contains the order id provided by TWINT.
        /// </summary>
        string _orderId;

        /// <summary>
        /// Contains the Card Acceptor Id.
        /// </summary>
        string _cardAcceptorId;

        /// <summary>
        /// Contains the timer.
        /// </summary>
        Timer _timer;

        /// <summary>
        /// Constant used to convert seconds to Miliseconds
        /// </summary>
        private const int CONVERT_HELPER = 1000;

        #endregion Private members

        #region Constructors
        /// <summary>
        /// Default constructor of the class, needed for serialization purposes.
        /// </summary>
        public TWINTMonitorOrderTimeoutTimer()
        {

        }

        /// <summary>
        /// Constructor of the class, which asigns the parameters to its corresponding properties.
        /// </summary>
        /// <param name="TransactionGuid">Contains transaction identificator, which belongs to every transaction which triggers the creation of a timer.</param>
        /// <param name="OrderId">Contains the order id received from TWINT when CreateTouchlessOrder was invoked.</param>
        public TWINTMonitorOrderTimeoutTimer(Guid TransactionGuid, string OrderId, string CardAcceptorId)
        {
            // Only this constructor creates the timer; an instance built with the default
            // constructor has no timer, so Start, Stop, Reset and Update would throw on it.
            _transactionGuid = TransactionGuid;
            _orderId = OrderId;
            _cardAcceptorId = CardAcceptorId;

            _timer = new Timer();
            _timer.Enabled = false;
            // Fires once per arming; Start, Reset or Update has to re-arm it.
            _timer.AutoReset = false;
            // Elapsed is raised on a thread-pool thread, not on the thread that started the timer.
            _timer.Elapsed += new ElapsedEventHandler(OnTimedOut);
        }

        #endregion Constructors

        #region Event handlers

        /// <summary>
        /// Event handler which event is raised when a timer's delay, which contains this event, runs out.
        /// </summary>
        /// <param name="sender">Object which has raised the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnTimedOut(Object sender, ElapsedEventArgs e)
        {
            Log.Socket.Debug("[TWINTMonitorOrderTimeoutTimer]Timeout for TWINTMonitorOrder.");
            //move transaction out of TransactionStatusActive table to TransactionNotFinalized table.
            AbortTransaction(_transactionGuid);
            TWINTMonitorOrderTimeoutTimerPool.RemoveElement(_transactionGuid);
            ResponseStatus rs = new ResponseStatus();
            rs.Status = ResponseStatusEnum.failure;
            // Failure is reported only after the abort and the pool removal, so whoever waits on
            // this order sees it once the transaction is already aborted.
            TWINTMonitorOrderRequests.SetResult(_orderId, _cardAcceptorId, _transactionGuid.ToString(), rs);
            _timer.Stop();
        }
        /// <summary>
        /// Transaction is marked as aborted and moved to TransactionNotFinalized table. It also releases the pump.
        /// </summary>
        private void AbortTransaction(Guid TransactionGuid)
        {
            using (MPPAEntities context = new MPPAEntities())
            {
                // SingleOrDefault returns null when no row matches and throws when several rows
                // share this TransactionGuid.
                TransactionActiveStatu transaction = context.TransactionActiveStatus.Where(t => t.TransactionGuid == TransactionGuid).SingleOrDefault<TransactionActiveStatu>();
                if (transaction != null)
                {
                    //remove the TWINTReservePumpTimeoutTimer that has been created receiving a ReservePump
                    TWINTReservePumpTimeoutTimerPool.RemoveElement(transaction.Guid);
                    MPPAServices service = new MPPAServices();
                    // The cast throws when PumpNumber is null. Wait blocks the timer thread until
                    // the abort finishes, and a failure surfaces as an AggregateException.
                    service.AbortTransactionAcq(transaction.CardAcceptorID, transaction.WorkstationID, (int)transaction.PumpNumber, transaction.TransactionGuid.ToString(), transaction.ThirdParty, this._orderId).Wait();
                    
                    Log.Socket.Debug("[TWINTMonitorOrderTimeoutTimer] Transaction aborted: transaction was removed from TransactionStatusActive table.");

                }
                else
                {
                    Log.Socket.Error("[TWINTMonitorOrderTimeoutTimer] The transaction timed out but could not be found TransactionStatusActive table. Timedout for TWINTMonitorOrder.");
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
            // Seconds to milliseconds, e.g. 30 becomes 30000. The product is an int, so interval
            // must be between 1 and 2147483; the timer rejects zero or less.
            _timer.Interval = interval * CONVERT_HELPER; //milliseconds
            _timer.Enabled = true;
            Log.Socket.Debug(String.Format("[TWINTMonitorOrderTimeoutTimer] Timer started for TWINTMonitorOrder. Interval (sec): {0}.", interval));
        }

        /// <summary>
        /// Method which stops the timer.
        /// </summary>
        public void Stop()
        {
            _timer.Enabled = false;
            Log.Socket.Debug("[TWINTMonitorOrderTimeoutTimer] Timer was stopped for TWINTMonitorOrder.");
        }

        /// <summary>
        /// Method which stops and starts the timer.
        /// </summary>
        public void Reset()
        {
            // Restarts the countdown from the full current Interval and also re-arms a timer that
            // was stopped or has already fired.
            _timer.Stop();
            _timer.Start();
            Log.Socket.Debug("[TWINTMonitorOrderTimeoutTimer] Timer was reset for TWINTMonitorOrder.");
        }

        /// <summary>
        /// It changes the interval of the timeout.
        /// </summary>
        /// <param name="interval">Timeout interval in seconds.</param>
        public void Update(int interval)
        {
            // Changing Interval restarts the countdown, so the new interval counts from now.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug(String.Format("[TWINTMonitorOrderTimeoutTimer] Timer updated for TWINTMonitorOrder. New interval (sec): {0}.", interval));
        }

        #endregion Timer public methods
    }
}
