using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.Helpers;
using com.selvenex.services.mppa.core.Sockets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using X509V3CertificateGenerator = Org.BouncyCastle.X509.X509V3CertificateGenerator;

namespace MPPA.Tests.Service
{
    // Starts the service once for a test class the way Program.Main does in interactive mode (constructor, then OnStart by reflection)
    // and stops it with OnStop at the end. OnStart and OnStop run on a thread of their own, as under mono-service: Mono's ServiceHost.Open
    // leaves an ambient System.Transactions transaction on the thread that opens it, and the database connections the tests would open
    // later on that thread would enlist in it and never commit.
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// throwOnError is true, so a renamed type fails the fixture at load time instead of at the
        /// first call.
        /// </summary>
        private static readonly Type ServiceType = typeof(XmlTools).Assembly.GetType("com.selvenex.services.mppa.core.WindowsService", true);
        private static readonly Type PoolType = typeof(XmlTools).Assembly.GetType("com.selvenex.services.mppa.core.SocketServer.SmaPool.SiteMobileApplicationPoolSSL", true);

        // The site the service tests play: its ids and its client certificate
        public const string CardAcceptorId = "CA1";
        public const string WorkstationId = "01";
        /// <summary>
        /// This is static, so it is made once per test run. Every class therefore sees the same
        /// certificate and the same thumbprint stored on its terminal.
        /// </summary>
        public static readonly X509Certificate2 SiteCertificate = ClientCertificate("Site " + WorkstationId);

        private readonly object service;

        public ServiceFixture()
        {
            service = Activator.CreateInstance(ServiceType);
            // OnStart takes a string[], so the args array holds one empty array.
            Invoke("OnStart", new object[] { new string[] { } });
        }

        public void Dispose()
        {
            // OnStop runs on its own thread, just as OnStart did.
            Invoke("OnStop", null);
            ((IDisposable)service).Dispose();
            // the sites the service held end with its process: the next class starts with an empty pool
            var pool = (System.Collections.IEnumerable)PoolType.GetField("_smaPool", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The collection is cleared while a lock on the collection itself is held.
            lock (pool) pool.GetType().GetMethod("Clear").Invoke(pool, null);
        }

        // Calls a method of the running service (OnStart, OnStop, a timer's Elapsed handler) on a thread of its own
        public void Invoke(string method, object[] args)
        {
            Exception error = null;
            // Join makes the call synchronous. Any exception is caught on the worker thread and
            // rethrown on the caller's thread, so the test sees it.
            var thread = new Thread(() =>
            {
                try
                {
                    // OnStart and OnStop are not public, so the lookup needs NonPublic. An
                    // exception the method throws arrives wrapped in a TargetInvocationException.
                    ServiceType.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw error;
            }
        }

        // A service request of the site
        public static ServiceRequest Request(ServiceRequestType type, string requestId)
        {
            return new ServiceRequest
            {
                RequestType = type,
                RequestID = requestId,
                WorkstationID = WorkstationId,
                CardAcceptorID = CardAcceptorId,
                POSData = new ServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow }
            };
        }

        // SiteMobileApplicationPoolSSL.Get(cardAcceptorID, workstationID): the logged-in site, or null
        public static object PoolEntry(string cardAcceptorId, string workstationId)
        {
            // Passing the parameter types selects the (string, string) overload of Get.
            return PoolType.GetMethod("Get", new[] { typeof(string), typeof(string) }).Invoke(null, new object[] { cardAcceptorId, workstationId });
        }

        // Waits up to 10 seconds for a condition the server fulfils after it has answered
        public static bool Eventually(Func<bool> condition)
        {
            // 100 polls of 100 ms give at most 10 s. The final check after the loop still counts a
            // condition that became true during the last sleep.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        // A self-signed RSA client certificate with its private key, made in memory; PKCS#12 with 3DES and a SHA-1 MAC, as Mono reads it
        public static X509Certificate2 ClientCertificate(string name)
        {
            // The password must match the one Pkcs12 saved with. Exportable keeps the private key
            // usable for the TLS client authentication.
            return new X509Certificate2(Pkcs12(name, "site"), "site", X509KeyStorageFlags.Exportable);
        }

        // The PKCS#12 file of such a certificate (Mono's own PKCS#12 export now and then leaves the private key out)
        public static byte[] Pkcs12(string name, string password)
        {
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair keys = keyGenerator.GenerateKeyPair();

            var subject = new X509Name("CN=" + name);
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(64, random));
            generator.SetSubjectDN(subject);
            generator.SetIssuerDN(subject);
            // NotBefore is set a day back, so small clock differences cannot make the certificate
            // not yet valid.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(keys.Public);
            // Subject and issuer are the same name, and the certificate is signed with its own
            // private key.
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));

            Pkcs12Store pkcs12 = new Pkcs12StoreBuilder()
                .SetUseDerEncoding(true)
                .SetCertAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .SetKeyAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .Build();
            pkcs12.SetKeyEntry(name, new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
            using (var stream = new MemoryStream())
            {
                pkcs12.Save(stream, password.ToCharArray(), random);
                return stream.ToArray();
            }
        }

        // The thumbprint the server computes (TLSCertificateHelper): SHA-256 of the RSA modulus, lower-case hex
        public static string Thumbprint(X509Certificate certificate)
        {
            // Only the public modulus is hashed, so the thumbprint depends on the key alone and
            // not on the certificate's other fields.
            var modulus = ((RSA)new X509Certificate2(certificate).PublicKey.Key).ExportParameters(false).Modulus;
            using (var sha256 = SHA256.Create())
            {
                // BitConverter gives "AB-CD-…". With the dashes removed and the text lowered, 32
                // hash bytes become 64 hex characters.
                return BitConverter.ToString(sha256.ComputeHash(modulus)).Replace("-", "").ToLowerInvariant();
            }
        }
    }

    // A site's TLS connection to the socket server: 4-byte big-endian length, then the UTF-8 XML message
    public sealed class SiteConnection : IDisposable
    {
        private readonly TcpClient client;

        public SslStream Ssl { get; }

        public SiteConnection(X509Certificate2 certificate)
        {
            client = new TcpClient("127.0.0.1", GeneralSettings.SocketServerPort);
            Ssl = new SslStream(client.GetStream(), false, (sender, cert, chain, errors) => true, (sender, host, local, remote, issuers) => certificate);
            // Only TLS 1.2 is offered. The site certificate is both passed here and returned by
            // the selection callback.
            Ssl.AuthenticateAsClient("Selvenex", new X509CertificateCollection { certificate }, SslProtocols.Tls12, false);
            // A missing answer ends a read with an IOException after 30 s instead of hanging the
            // test.
            Ssl.ReadTimeout = 30000;
        }

        public ServiceResponse Request(ServiceRequest request)
        {
            Send(request);
            return Receive<ServiceResponse>();
        }

        // Sends one message: a request of the site, or its answer to a request the server started
        public void Send<T>(T message)
        {
            new SocketManager().SendMessageSSL(Ssl, XmlTools.SerializeToXML(message));
        }

        // Reads the next message from the server: the answer to a request, or a request the server started
        public T Receive<T>()
        {
            var header = Read(4);
            // The length arrives big-endian and is converted in place, so BitConverter reads it in
            // the host's order. For example, bytes 00 00 01 2C give 300.
            XmlTools.ConvertToHostOrder(header);
            return XmlTools.DeserializeToObject<T>(Encoding.UTF8.GetString(Read(BitConverter.ToInt32(header, 0))));
        }

        // True when the server has closed the connection (the read ends, or fails on the reset)
        public bool ClosedByServer()
        {
            try
            {
                // This consumes a byte if one arrives, so use it only when no further message is
                // expected.
                return Ssl.Read(new byte[1], 0, 1) == 0;
            }
            catch (IOException)
            {
                return true;
            }
        }

        private byte[] Read(int count)
        {
            var buffer = new byte[count];
            // SslStream.Read may return fewer bytes than asked, so reading repeats until count
            // bytes have arrived.
            for (int read = 0, n; read < count; read += n)
            {
                n = Ssl.Read(buffer, read, count - read);
                if (n == 0)
                {
                    // A close in the middle of a message is an error here, unlike in
                    // ClosedByServer.
                    throw new EndOfStreamException("The server closed the connection.");
                }
            }
            return buffer;
        }

        public void Dispose()
        {
            // The TLS stream is closed before the socket under it.
            Ssl.Dispose();
            client.Close();
        }
    }
}
