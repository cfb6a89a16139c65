/*
 * Runs the MPPA server either as a Windows service or, when launched from a console, as an
 * interactive process. OnStart starts the socket server and a WCF host for MPPAServices, starts
 * the ping sender, the WEAT schedulers and an ActiveMQ thread, and arms several System.Timers
 * timers whose handlers run on thread-pool threads. The export and TWINT-session timers fire once
 * at a computed time of day and then re-arm themselves by calling their schedule method again. The
 * refresh, confirm-order and transaction-deletion timers repeat at a fixed interval. Program.Main
 * chooses between ServiceBase.Run and a console loop that calls OnStart and OnStop through
 * reflection.
 */
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer;
using com.selvenex.services.mppa.datamodel;
using System;
using System.Data.Entity;
using System.ServiceModel;
using System.ServiceProcess;
using System.Timers;
using com.selvenex.services.mppa.core.WCFServices;
using System.Threading.Tasks;

namespace com.selvenex.services.mppa.core
{
    public class WindowsService : ServiceBase
    {
        /// <summary>
        /// The timers are static fields so their static elapsed handlers can stop them. The export
        /// and TWINT-session timers are replaced by a new Timer each time their schedule method
        /// runs.
        /// </summary>
        private static System.Timers.Timer timerForExport;
        private static System.Timers.Timer timerForDeleteTransactions;
        private static System.Timers.Timer timerForDeleteTWINTSessions;

        /// <summary>
        /// Replaced with a new controller instance each time the socket refresh timer fires.
        /// </summary>
        private SocketServiceController _socketServer;
        /// <summary>
        /// Null until OnStart opens it. OnStop closes it and sets it back to null.
        /// </summary>
        private ServiceHost serviceHost = null;
        private datamodel.UnitOfWork.UnitOfWork _unitOfWork;

        public WindowsService()
        {
            // Sets ServiceName and CanStop before the Spring context and the unit of work are
            // created.
            InitializeComponent();
            Spring.Context.IApplicationContext ctx = Spring.Context.Support.ContextRegistry.GetContext();
            _unitOfWork = new datamodel.UnitOfWork.UnitOfWork(new MPPAEntities());
        }

        /// <summary>
        /// Handles the socket refresh. It stops the current controller if there is one, then
        /// creates a new controller and calls RefreshConnection on it instead of Start.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_socketServer != null)
            {
                _socketServer.Stop();
            }

            _socketServer = new SocketServiceController();
            _socketServer.RefreshConnection();
        }

        #region ServiceBase
        protected override void OnStart(string[] args)
        {
            _socketServer = new SocketServiceController();
            _socketServer.Start();

            // The interval is in milliseconds and comes from RefreshSocketMinutes. For example, 5
            // minutes gives 1000 * 60 * 5 = 300,000 ms. AutoReset makes the timer fire repeatedly.
            System.Timers.Timer timer = new System.Timers.Timer(1000 * 60 * GeneralSettings.RefreshSocketMinutes);
            timer.AutoReset = true;
            timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            timer.Start();

            // Uses the same minutes-to-milliseconds pattern with ResendTWINTConfirmOrderTimer.
            // Each tick calls TWINTClass.ResendConfirmOrder.
            System.Timers.Timer twint_confirm_order_timer = new System.Timers.Timer(1000 * 60 * GeneralSettings.ResendTWINTConfirmOrderTimer);
            twint_confirm_order_timer.AutoReset = true;
            twint_confirm_order_timer.Elapsed += new ElapsedEventHandler(_twint_confirm_order_timer_Elapsed);
            twint_confirm_order_timer.Start();

            schedule_Timer();
            //Deleting old transactions
            schedule_TimerForDeletingTrans();
            //Deleting old TWINT sessions
            schedule_TimerForDeletingTWINTSessions();

            // The ping sender runs on the thread pool and its task is not awaited, so exceptions
            // raised inside it do not reach this catch. The catch covers the WEAT scheduler setup:
            // failures there are logged and startup continues.
            try
            {
                SendPingMessage pingMessage = new SendPingMessage();
                Task task1 = Task.Run(() => pingMessage.SendPingMessageMethod());
                
                //WEAT
                Assets.WEAT.WEATTaskScheduler.Instance.schedulerTask();
                Assets.WEAT.WEATReconnectScheduler.Instance.schedulerTask();
            }
            catch (Exception ex)
            {
                Log.Socket.Error(ex.Message);
            }

            

            // Closes any host left by an earlier start before a new one is created. Exceptions
            // from ServiceHost.Open are not caught here and propagate out of OnStart.
            if (serviceHost != null)
            {
                serviceHost.Close();
            }

            serviceHost = new ServiceHost(typeof(MPPAServices));
            serviceHost.Open();

            // AMQStart runs on its own thread so OnStart does not wait for the connection. Only a
            // failure to create or start that thread sets carEWalletError; exceptions thrown
            // inside AMQStart stay on that thread.
            try
            {
                // Start new thread for opening AMQ Connection
                Assets.ActiveMQ.ActiveMQHelper amq = new Assets.ActiveMQ.ActiveMQHelper();
                System.Threading.Thread amqThread = new System.Threading.Thread(amq.AMQStart);
                amqThread.Start();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("CeW exception: " + ex.Message);
                Assets.ActiveMQ.ActiveMQHelper.carEWalletError = true;
            }
            

            Log.Socket.Info("Windows service has started.");
        }

        protected override void OnStop()
        {
            // Clears the Spring context registry first. It then stops the socket server only if it
            // reports running, and closes the WCF host.
            Spring.Context.Support.ContextRegistry.Clear();
            if (_socketServer.IsRunning)
                _socketServer.Stop();
            if (serviceHost != null)
            {
                serviceHost.Close();
                serviceHost = null;
            }

            base.OnStop();
            Log.Socket.Info("Windows service has stopped.");
        }

        /// <summary>
        /// Computes the delay until the next midnight. At 14:30, today's 00:00 has already passed,
        /// so the target becomes tomorrow's 00:00 and the interval is 9.5 h = 34,200,000 ms.
        /// </summary>
        private static void schedule_Timer()
        {
            DateTime now = DateTime.Now;
            DateTime scheduledTime = new DateTime(now.Year, now.Month, now.Day, 00, 0, 0, 0); //Specify your scheduled time HH,MM,SS [24hours clock] 

            if (now > scheduledTime)
            {
                scheduledTime = scheduledTime.AddDays(1);
            }

            double intervalOne = scheduledTime.Subtract(DateTime.Now).TotalMilliseconds;

            timerForExport = new System.Timers.Timer(intervalOne);
            timerForExport.Elapsed += timer_Elapsed;
            timerForExport.Start();
        }

        private static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // AutoReset is left at its default of true, so the timer is stopped first.
            // schedule_Timer then creates a fresh timer aimed at the following midnight, which
            // makes the export run once per day.
            timerForExport.Stop();

            MPPAServices service = new MPPAServices();
            service.MandatorsForExportingStations();

            schedule_Timer();
        }
        #endregion

        private static void schedule_TimerForDeletingTrans()
        {

            // 3 * 60 * 1000 = 180,000 ms, so the timer ticks every three minutes and repeats.
            double oneDay = 3 * 60 * 1000;
            timerForDeleteTransactions = new Timer(oneDay);
            timerForDeleteTransactions.Elapsed += new ElapsedEventHandler(timer_ElapsedForDeletingTrans);
            timerForDeleteTransactions.AutoReset = true;
            timerForDeleteTransactions.Enabled = true;
        }
        private static void timer_ElapsedForDeletingTrans(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped while the tick is handled and restarted afterwards, so a slow
            // deletion does not overlap the next tick. Because ticks come every three minutes,
            // DeleteNotFinalizedTransactions is called on every tick throughout the second day of
            // each month.
            timerForDeleteTransactions.Stop();

            // on second day of month delete it (for every month)
            if (DateTime.Now.Day == 2)
            {
                MPPAServices service = new MPPAServices();
                service.DeleteNotFinalizedTransactions();
            }

            timerForDeleteTransactions.Start();
        }

        /// <summary>
        /// Works like schedule_Timer but targets 05:00. At 03:00 the interval is 2 h = 7,200,000
        /// ms. At 06:00 the target moves to the next day and the interval is 23 h.
        /// </summary>
        private static void schedule_TimerForDeletingTWINTSessions()
        {
            DateTime now = DateTime.Now;
            DateTime scheduledTime = new DateTime(now.Year, now.Month, now.Day, 5, 0, 0, 0); //Specify your scheduled time HH,MM,SS [24hours clock] 

            if (now > scheduledTime)
            {
                scheduledTime = scheduledTime.AddDays(1);
            }

            double intervalOne = scheduledTime.Subtract(DateTime.Now).TotalMilliseconds;

            timerForDeleteTWINTSessions = new System.Timers.Timer(intervalOne);
            timerForDeleteTWINTSessions.Elapsed += timer_ElapsedForDeletingTWINTSessions;
            timerForDeleteTWINTSessions.Start();
        }

        private static void timer_ElapsedForDeletingTWINTSessions(object sender, ElapsedEventArgs e)
        {
            // Works as a one-shot timer like the export timer: it is stopped, the sessions are
            // deleted, and the timer is re-armed for the next 05:00.
            timerForDeleteTWINTSessions.Stop();

            MPPAServices service = new MPPAServices();
            service.DeleteSessionsForTWINT();

            schedule_TimerForDeletingTWINTSessions();
        }


        private void _twint_confirm_order_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            TWINTClass tWINTClass = new TWINTClass();
            tWINTClass.ResendConfirmOrder();
        }

        #region Windows Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            // 
            // WindowsService
            // 
            this.CanStop = true;
            this.ServiceName = "Selvenex.MPPAServer";

        }
        #endregion
    }

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Only one service instance is hosted in this process.
            ServiceBase[] ServicesToRun = new ServiceBase[]
            {
               new WindowsService()
            };

            // UserInteractive is true when the process is started from a console. When the Service
            // Control Manager starts it, ServiceBase.Run is used.
            if (Environment.UserInteractive)
            {
                RunInteractive(ServicesToRun);
            }
            else
            {
                ServiceBase.Run(ServicesToRun);
            }
        }

        static void RunInteractive(ServiceBase[] servicesToRun)
        {
            Console.WriteLine("Services running in debug mode.");

            // OnStart and OnStop are protected, so they are looked up with NonPublic | Instance.
            // OnStart is invoked with an empty string array as its args.
            var onStartMethod = typeof(ServiceBase).GetMethod("OnStart",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            foreach (ServiceBase service in servicesToRun)
            {
                Console.Write("Starting '{0}' ... \n", service.ServiceName);
                onStartMethod.Invoke(service, new object[] { new string[] { } });
            }

            Console.WriteLine("Write 'stop' to stop the services and end the process...");
            // Only the exact text "stop" ends the loop. Any other input prints the prompt again.
            while (Console.ReadLine() != "stop")
            {
                Console.WriteLine("Write 'stop' to close all services.");
            }

            var onStopMethod = typeof(ServiceBase).GetMethod("OnStop",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            foreach (ServiceBase service in servicesToRun)
            {
                Console.WriteLine("Stopping '{0}' ...", service.ServiceName);
                // OnStop takes no parameters, so Invoke is passed null.
                onStopMethod.Invoke(service, null);
                Console.WriteLine("Stopped");
            }

            Console.WriteLine("All services stopped.");
            // Keep the console alive for a second to allow the user to see the message.
            System.Threading.Thread.Sleep(1000);
        }

    }
}
