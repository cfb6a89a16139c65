// Starts every outside-server stand-in of stubs/ for a manual run of the service, at the addresses App.config names
// (SaferPay at the port of the mandator's APIurl, given here), and keeps them running until the process is stopped.
using System;
using System.Threading;
using MPPA.Stubs.PayLane;
using MPPA.Stubs.SaferPay;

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
            new TWINT.TWINTServer(8802, new System.Security.Cryptography.X509Certificates.X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + "twint-standin.p12", "twint"), 8812).Start();
            Console.WriteLine("TWINT stand-in: https://127.0.0.1:8802/TWINTMerchantService; the payer's app: POST http://127.0.0.1:8812/orders/<token>/confirm or decline");
            Console.WriteLine("Stand-ins running; stop with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
