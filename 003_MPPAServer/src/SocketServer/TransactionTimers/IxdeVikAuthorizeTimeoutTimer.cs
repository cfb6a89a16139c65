using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Linq;
using System.Timers;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    /// <summary>
    /// Class that contains the properties of a Authorize transaction timeout timer, needed to keep track of the status of requests, in case of a timeout occurs.
    /// </summary>
    public class IxdeVikAuthorizeTimeoutTimer
    {
        #region Private members

        /// <summary>
        /// Contains the transaction id.
        /// </summary>
        private Guid _activeTransGuid;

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
        /// Default constructor of the class, needed for serialization purposes.
        /// </summary>
        public IxdeVikAuthorizeTimeoutTimer()
        {

        }

        /// <summary>
        /// Constructor of the class, which asigns the parameters to its corresponding properties.
        /// </summary>
        /// <param name="ActiveTransactionGuid">Contains transaction identificator, which belongs to every transaction which triggers the creation of a timer.</param>

        public IxdeVikAuthorizeTimeoutTimer(Guid ActiveTransactionGuid)
        {
            _activeTransGuid = ActiveTransactionGuid;

            // The timer is created disabled, with its Elapsed handler attached, so nothing fires
            // until Start sets the real interval.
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
            // Runs on a thread-pool thread. AutoReset keeps its default of true, so the timer
            // would fire again every interval if the steps below did not disable it.
            Log.Socket.Debug("[AuthorizeIndoorTimeoutTimer]Timeout for AuthorizeCard.");
            //remove transaction from TransactionStatusActive table.
            AbortTransaction(_activeTransGuid);
            // RemoveElement already disables this timer through Stop. If AbortTransaction throws,
            // this line and the next are skipped, and the timer fires again on the next interval.
            IxdeVikAuthorizeTimeoutTimerPool.RemoveElement(_activeTransGuid);
            _timer.Stop();
        }
        /// <summary>
        /// Transaction is removed from TransactionStatusActive table.
        /// </summary>
        /// <param name="ActiveTransactionGuid">Contains active Transaction guid.</param>
        private void AbortTransaction(Guid ActiveTransactionGuid)
        {
            using (MPPAEntities context = new MPPAEntities())
            {
                // The match is on the Guid column, not TransactionGuid. SingleOrDefault throws if
                // more than one row matches.
                TransactionActiveStatu transaction = context.TransactionActiveStatus.Where(t => t.Guid == ActiveTransactionGuid).SingleOrDefault<TransactionActiveStatu>();
                // A missing row is only logged. The timer is still dropped from the pool
                // afterwards.
                if (transaction != null)
                {
                    context.TransactionActiveStatus.Remove(transaction);
                    context.SaveChanges();

                    Log.Socket.Debug("[IxdeVikAuthorizeTimeoutTimer] Transaction aborted: transaction was removed from TransactionStatusActive table.");

                }
                else
                {
                    Log.Socket.Error("[IxdeVikAuthorizeTimeoutTimer] The transaction timed out but could not be found TransactionStatusActive table. Timedout for AuthorizeCard.");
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
            // The interval is given in seconds, so 30 becomes 30000 ms. It must be between 1 and
            // 2147483 seconds. Zero or less makes Interval throw, and larger values overflow the
            // int product.
            _timer.Interval = interval * CONVERT_HELPER; //milliseconds
            _timer.Enabled = true;
            Log.Socket.Debug(String.Format("[IxdeVikAuthorizeTimeoutTimer] Timer started for AuthorizeCard. Interval (sec): {0}.", interval));
        }

        /// <summary>
        /// Method which stops the timer.
        /// </summary>
        public void Stop()
        {
            _timer.Enabled = false;
            Log.Socket.Debug("[IxdeVikAuthorizeTimeoutTimer] Timer was stopped for AuthorizeCard.");
        }

        /// <summary>
        /// Method which stops and starts the timer.
        /// </summary>
        public void Reset()
        {
            // This restarts the countdown from the full current interval without changing it.
            _timer.Stop();
            _timer.Start();
            Log.Socket.Debug("[IxdeVikAuthorizeTimeoutTimer] Timer was reset for AuthorizeCard.");
        }

        /// <summary>
        /// It changes the interval of the timeout.
        /// </summary>
        /// <param name="interval">Timeout interval in seconds.</param>
        public void Update(int interval)
        {
            // Setting Interval on a running timer restarts the count from the new value. Enabled
            // also restarts a stopped timer.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Log.Socket.Debug(String.Format("[IxdeVikAuthorizeTimeoutTimer] Timer updated for AuthorizeCard. New interval (sec): {0}.", interval));

            

        }

        #endregion Timer public methods
    }
}
