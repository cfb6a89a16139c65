// Starts every outside-server stand-in of stubs/ for a manual run of the service, at the addresses App.config names
// (SaferPay at the port of the mandator's APIurl, given here), and keeps them running until the process is stopped.
using System;
using System.Threading;
using MPPA.Stubs.FleetNetHandler;
using MPPA.Stubs.CarEWallet;
using MPPA.Stubs.PayLane;
using MPPA.Stubs.SaferPay;
using MPPA.Stubs.WEAT;

namespace MPPA.Stubs
{
    public static class Program
    {
        public const int SaferPayPort = 8801;

        public static void Main()
        {
            new SaferPayServer(SaferPayPort).Start();
            Console.WriteLine("SaferPay stand-in: http://127.0.0.1:" + SaferPayPort + "/");
            new PayLaneServer(8807).Start();
            Console.WriteLine("PayLane stand-in: http://127.0.0.1:8807/");
            new FleetNetHandlerServer(8803).Start();
            Console.WriteLine("FleetNetHandler stand-in: http://127.0.0.1:8803/" + FleetNetHandlerServer.ServicePath);
            new Huth.HuthServer(8806).Start();
            Console.WriteLine("Huth forecourt controller stand-in: ws://127.0.0.1:8806/ (POST /stations, /fuelings)");
            new CarEWalletServer(8804, "tcp://127.0.0.1:61613", "mppa.carewallet", "mppa", "mppa").Start();
            Console.WriteLine("CarEWallet stand-in: http://127.0.0.1:8804/ (queue mppa.carewallet at tcp://127.0.0.1:61613)");
            new WEATServer(8805, "Site-", 4).Start();
            Console.WriteLine("WEAT stand-in: ws://127.0.0.1:8805/ (station passwords Site- and the last 4 characters of the site id)");
            new TWINT.TWINTServer(8802, new System.Security.Cryptography.X509Certificates.X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + "twint-standin.p12", "twint"), 8812).Start();
            Console.WriteLine("TWINT stand-in: https://127.0.0.1:8802/TWINTMerchantService; the payer's app: POST http://127.0.0.1:8812/orders/<token>/confirm or decline");
            Console.WriteLine("Stand-ins running; stop with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
