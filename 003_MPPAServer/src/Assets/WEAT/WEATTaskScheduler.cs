using com.selvenex.services.mppa.datamodel;
using System;
using System.Globalization;
using System.Linq;
using System.Timers;

namespace com.selvenex.services.mppa.core.Assets.WEAT
{
    /// <summary>
    /// Schedules the RECONCILIATION of the stations connected to WEAT: the first one at the time of the day
    /// given by WEATReconciliationHour, WEATReconciliationMinute, WEATReconciliationSecond and WEATReconciliationMillisecond,
    /// then every WEATReconciliationTimerHours hours
    /// </summary>
    public class WEATTaskScheduler
    {
        private static WEATTaskScheduler _instance;

        /// <summary>
        /// The timer for the reconciliation
        /// </summary>
        private Timer timerForReconciliation;

        public static WEATTaskScheduler Instance
        {
            get { return _instance ?? (_instance = new WEATTaskScheduler()); }
        }

        /// <summary>
        /// Starts the timer that waits until the scheduled time of the reconciliation
        /// </summary>
        public void schedulerTask()
        {
            DateTime now = DateTime.Now;
            // Today's run time comes from the settings. Example: at 14:00 with 02:00 configured,
            // the check below moves the run to tomorrow, a first wait of 12 h = 43,200,000 ms.
            DateTime scheduledTime = new DateTime(now.Year, now.Month, now.Day, GeneralSettings.WEATReconciliationHour, GeneralSettings.WEATReconciliationMinute,
                GeneralSettings.WEATReconciliationSecond, GeneralSettings.WEATReconciliationMillisecond);

            if (now > scheduledTime)
            {
                scheduledTime = scheduledTime.AddDays(1);
            }

            // Stopping the previous timer keeps a repeated call from leaving two reconciliation
            // timers running.
            if (timerForReconciliation != null)
            {
                timerForReconciliation.Stop();
            }

            timerForReconciliation = new Timer(scheduledTime.Subtract(now).TotalMilliseconds);
            // The first interval only covers the wait until the scheduled time. Each Elapsed sets
            // the repeat period, which then applies from that run on.
            timerForReconciliation.AutoReset = true;
            timerForReconciliation.Elapsed += timer_ElapsedForReconciliation;
            timerForReconciliation.Start();

            Log.Socket.Info("WEAT - The RECONCILIATION is scheduled at " + scheduledTime);
        }

        /// <summary>
        /// Sends the reconciliation for every station that has a WEAT web socket, then waits WEATReconciliationTimerHours hours for the next one
        /// </summary>
        private void timer_ElapsedForReconciliation(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The setting is parsed with the invariant culture, so "0.5" gives 30 minutes
                // (1,800,000 ms) and "24" gives 86,400,000 ms. Setting Interval on a running timer
                // restarts its count. The value must be above zero and at most Int32.MaxValue ms
                // (about 596.5 hours); otherwise the setter throws, and the catch below skips the
                // whole pass.
                timerForReconciliation.Interval = double.Parse(GeneralSettings.WEATReconciliationTimerHours, CultureInfo.InvariantCulture) * 60 * 60 * 1000;

                MPPAEntities db = new MPPAEntities();
                var weatStationIDs = db.Stations.Where(s => s.WEATStationID != null && s.WEATStationID != "").Select(s => s.WEATStationID).ToList();

                foreach (string weatStationID in weatStationIDs)
                {
                    WEATWebSocket webSocket = WEATWebSocketPool.Get(weatStationID);
                    // Only stations with a socket in the pool are reconciled. Disconnected
                    // stations wait for the next period.
                    if (webSocket != null)
                    {
                        Log.Socket.Info("WEAT - Scheduled RECONCILIATION for the station with WEATSiteId = " + weatStationID);
                        // WEATReconciliation contains no await, so it runs to completion here, one
                        // station after another.
                        webSocket.WEATReconciliation(DateTime.UtcNow).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Socket.Error("WEAT - Error at the scheduled RECONCILIATION: " + ex.Message);
            }
        }
    }
}
