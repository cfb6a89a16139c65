using System;
using System.Linq;
using System.Timers;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.datamodel;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    /// <summary>
    /// Class that contains the properties of a pump transaction timeout timer, needed to keep track of the status of requests, in case of a timeout occurs.
    /// </summary>
    public class TransactionTimeoutTimer
    {
        #region Private members

        /// <summary>
        /// Contains the transaction id.
        /// </summary>
        private Guid _transactionGuid;

        /// <summary>
        /// Contains the timer.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Contains message which triggers the creation of a timer.
        /// </summary>
        private TransactionMessages _message;

        /// <summary>
        /// Constant used to convert seconds to Miliseconds
        /// </summary>
        private const int CONVERT_HELPER = 1000;

        #endregion Private members

        #region Constructors

        /// <summary>
        /// Only the other constructor creates _timer. On an instance built here, Start, Stop, Reset
        /// and Update throw NullReferenceException.
        /// </summary>
        public TransactionTimeoutTimer()
        {

        }

        /// <summary>
        /// Constructor of the class, which asigns the parameters to its corresponding properties.
        /// </summary>
        /// <param name="transactionGuid">Contains transaction identificator, which belongs to every message received from WCF service which triggers the creation of a timer.</param>
        /// <param name="message">Contains the message to be processed by TransactionTimeoutTimer class.</param>
        public TransactionTimeoutTimer(Guid transactionGuid, TransactionMessages message)
        {
            _transactionGuid = transactionGuid;
            _message = message;

            // The timer is created disabled, with OnTimedOut attached, so it stays idle until
            // Start sets the interval.
            _timer = new Timer();
            _timer.Enabled = false;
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
            // Runs on a thread-pool thread. With AutoReset at its default of true, Elapsed keeps
            // recurring until the timer is disabled below.
            Log.Socket.Debug(String.Format("Timeoud for message: {0}", _message));
            //move transaction out of TransactionStatusActive table to TransactionNotFinalized table.
            MoveToTransactionNotFinalized(_transactionGuid);
            // These two lines run only if the move succeeded. If it throws, the timer stays
            // enabled and retries the move on the next interval.
            _timer.Stop();
            TransactionTimeoutTimerPool.RemoveElement(_transactionGuid);
        }
        /// <summary>
        /// Transaction is moved from TransactionStatusActive table to TransactionNotFinalized table.
        /// </summary>
        /// <param name="transactionGuid">Contains transaction guid.</param>
        private void MoveToTransactionNotFinalized(Guid transactionGuid)
        {
            using (MPPAEntities context = new MPPAEntities())
            {
                // The match is on TransactionGuid, unlike the authorize timer, which matches on
                // Guid. More than one matching row makes SingleOrDefault throw.
                TransactionActiveStatu transaction = context.TransactionActiveStatus.Where(t => t.TransactionGuid == transactionGuid).SingleOrDefault<TransactionActiveStatu>();
                if (transaction != null)
                {
                    //move transaction out of TransactionStatusActive table to TransactionNotFinalized table.
                    TransactionNotFinalizedStatu transactionNotFinalizedStatus = new TransactionNotFinalizedStatu();
                    // The not-finalized row gets its own new key. The original transaction guid is
                    // copied into TransactionGuid so the two records can be related.
                    transactionNotFinalizedStatus.Guid = Guid.NewGuid();
                    transactionNotFinalizedStatus.ReservePumpRequestID = transaction.ReservePumpRequestID;
                    transactionNotFinalizedStatus.MobileAuthRequestID = transaction.MobileAuthRequestID;
                    transactionNotFinalizedStatus.Status = transaction.Status;
                    transactionNotFinalizedStatus.PumpNumber = transaction.PumpNumber;
                    transactionNotFinalizedStatus.CardAcceptorID = transaction.CardAcceptorID;
                    transactionNotFinalizedStatus.WorkstationID = transaction.WorkstationID;
                    transactionNotFinalizedStatus.ReservePumpRequestTime = transaction.ReservePumpRequestTime;
                    transactionNotFinalizedStatus.ReservePumpResponseTime = transaction.ReservePumpResponseTime;
                    transactionNotFinalizedStatus.MobileAuthRequestTime = transaction.MobileAuthRequestTime;
                    transactionNotFinalizedStatus.MobileAuthResponseTime = transaction.MobileAuthResponseTime;
                    transactionNotFinalizedStatus.TriggerPullRequestTime = transaction.TriggerPullRequestTime;
                    transactionNotFinalizedStatus.TriggerPullResponseTime = transaction.TriggerPullResponseTime;
                    transactionNotFinalizedStatus.CardFinancialAdviceRequestTime = transaction.CardFinancialAdviceRequestTime;
                    transactionNotFinalizedStatus.CardFinancialAdviceResponseTime = transaction.CardFinancialAdviceResponseTime;
                    transactionNotFinalizedStatus.OutputRequestTime = transaction.OutputRequestTime;
                    transactionNotFinalizedStatus.OutputResponseTime = transaction.OutputResponseTime;
                    transactionNotFinalizedStatus.LastMessageTime = transaction.LastMessageTime;
                    transactionNotFinalizedStatus.UserId = transaction.UserId;
                    transactionNotFinalizedStatus.TransactionGuid = transaction.TransactionGuid;
                    transactionNotFinalizedStatus.STAN = transaction.STAN;
                    transactionNotFinalizedStatus.ApprovalCode = transaction.ApprovalCode;
                    transactionNotFinalizedStatus.ThirdParty = transaction.ThirdParty;
                    // The CarEWallet fields and ExternalCustomer are set only when
                    // CeWTransactionID is present. Otherwise they keep their defaults.
                    if (transaction.CeWTransactionID != null)
                    {
                        transactionNotFinalizedStatus.CeWTransactionID = transaction.CeWTransactionID;
                        transactionNotFinalizedStatus.ExternalCustomer = "CarEWallet";
                        transactionNotFinalizedStatus.CeWVehicleID = transaction.CeWVehicleID;
                        transactionNotFinalizedStatus.CeWFuelType = transaction.CeWFuelType;
                    }
                    // The insert and the delete go through one SaveChanges call, which commits
                    // both or neither. That way the transaction is never in both tables or in
                    // neither.
                    context.TransactionNotFinalizedStatus.Add(transactionNotFinalizedStatus);
                    context.TransactionActiveStatus.Remove(transaction);
                    context.SaveChanges();
                }
                else
                {
                    // A missing row is only logged. The caller still stops the timer and removes
                    // it from the pool.
                    Log.Socket.Error(string.Format("The transaction timed out but could not be found TransactionStatusActive table. Timedout for message: {0}.", _message));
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
            // The interval is given in seconds, so 45 becomes 45000 ms. It must be between 1 and
            // 2147483 seconds. Zero or less makes Interval throw, and larger values overflow the
            // int product.
            _timer.Interval = interval * CONVERT_HELPER; //milliseconds
            _timer.Enabled = true;
            Log.Socket.Debug(String.Format("[TransactionTimeoutTimer] Timer started. Interval (sec): {0}.", interval));
        }

        /// <summary>
        /// Method which stops the timer.
        /// </summary>
        public void Stop()
        {
            _timer.Enabled = false;
            Log.Socket.Debug("[TransactionTimeoutTimer] Timer was stopped.");
        }

        /// <summary>
        /// Method which stops and starts the timer.
        /// </summary>
        public void Reset()
        {
            // This restarts the countdown from the full current interval. The message is not
            // changed.
            _timer.Stop();
            _timer.Start();
            Log.Socket.Debug("[TransactionTimeoutTimer] Timer was reset");
        }

        /// <summary>
        /// It changes the interval of the timeout and the message.
        /// </summary>
        /// <param name="interval">Timeout interval in seconds.</param>
        /// <param name="message">New message which triggers the timeout.</param>
        public void Update(int interval, TransactionMessages message)
        {
            // Replacing the message makes any later timeout log name the most recent message.
            // Setting Interval restarts the count, and Enabled restarts a stopped timer.
            _message = message;
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug(String.Format("[TransactionTimeoutTimer] Timer updated. Message: {0}, new interval (sec): {1}.", message.ToString(), interval));
        }

        #endregion Timer public methods
    }
}
