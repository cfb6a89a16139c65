/*
 * Per-user countdown whose expiry only logs, stops the timer and removes it from
 * CeWAbortTransactionMobileTimeoutTimerPool; it does not touch transaction data. Callers work
 * through the pool, which starts the timer or extends it with Update. Intervals are given in
 * seconds and stored in milliseconds, and Elapsed runs on a thread pool thread.
 */
using System;
using System.Timers;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.WCFServices;

namespace com.selvenex.services.mppa.core.SocketServer.TransactionTimers
{
    public class CeWAbortTransactionMobileTimeoutTimer
    {
        private string _userId;
        private Timer _timer;
        /// <summary>
        /// Seconds-to-milliseconds factor: Start(20) gives an Interval of 20000.
        /// </summary>
        private const int CONVERT_HELPER = 1000;

        /// <summary>
        /// Creates no timer; Start, Stop, Reset and Update need an instance built with a userId.
        /// </summary>
        public CeWAbortTransactionMobileTimeoutTimer()
        {
        }

        public CeWAbortTransactionMobileTimeoutTimer(string userId)
        {
            _userId = userId;

            _timer = new Timer();
            _timer.Enabled = false;
            // AutoReset keeps its default of true, so the Stop in OnTimedOut is what keeps Elapsed
            // from firing again every interval.
            _timer.Elapsed += new ElapsedEventHandler(OnTimedOut);
        }

        private void OnTimedOut(object sender, ElapsedEventArgs e)
        {
            Assets.Log.Socket.Debug("[CeWAbortTransactionMobileTimeoutTimer]Timeout for: the result was not set to start the CeWMobileAuth");
            _timer.Stop();
            // Also stops the timer and deletes this user's pool entry, so the next AddElement for
            // the user starts a new timer.
            CeWAbortTransactionMobileTimeoutTimerPool.RemoveElement(_userId);
        }

        public void Start(int interval)
        {
            // A value below 1 makes the Interval setter throw ArgumentException.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Assets.Log.Socket.Debug(String.Format("[CeWAbortTransactionMobileTimeoutTimer] Timer started for CeWAbortTransactionMobileTimeoutTimer of User {0}. Interval (sec): {1}.", _userId, interval));
        }

        public void Stop()
        {
            _timer.Enabled = false;
            Assets.Log.Socket.Debug(String.Format("[CeWAbortTransactionMobileTimeoutTimer] Timer was stopped for CeWAbortTransactionMobileTimeoutTimer of User {0}.", _userId));
        }

        public void Reset()
        {
            // Restarts the count from zero with the existing Interval.
            _timer.Stop();
            _timer.Start();
            Assets.Log.Socket.Debug(String.Format("[CeWAbortTransactionMobileTimeoutTimer] Timer was reset for CeWAbortTransactionMobileTimeoutTimer of User {0}", _userId));
        }

        public void Update(int interval)
        {
            // Changing Interval on a running timer restarts its count, so Update(10) means expiry
            // 10 s from this call.
            _timer.Interval = interval * CONVERT_HELPER;
            _timer.Enabled = true;
            Assets.Log.Socket.Debug(String.Format("[CeWAbortTransactionMobileTimeoutTimer] Timer updated for CeWAbortTransactionMobileTimeoutTimer of User {0}. New interval (sec): {1}.", _userId, interval));
        }
    }
}
