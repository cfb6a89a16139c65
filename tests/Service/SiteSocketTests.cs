/*
 * End-to-end tests that drive the running service as a site would: each test opens a TLS
 * connection presenting a client certificate, sends login, diagnosis and logoff requests over it,
 * and checks both the answers and what the service wrote to the database and its connection pool.
 * The constructor seeds one station whose single terminal stores the thumbprint of
 * SiteCertificate, so only a connection presenting that certificate matches a terminal. Answered
 * checks the fields every response must echo, and StoredTerminal rereads the terminal in a fresh
 * context so each check sees committed state. Soap and SoapAsync post hand-built SOAP 1.1
 * envelopes to the service's HTTP endpoint and return the result element; TWINTJobTests imports
 * and reuses them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.datamodel;
using MPPA.Tests.Data;
using Xunit;
using static MPPA.Tests.Service.ServiceFixture;

namespace MPPA.Tests.Service
{
    // The running service: a site logs in over TLS with its client certificate, and the WCF endpoint answers.
    [Collection("db")]
    public class SiteSocketTests : IClassFixture<ServiceFixture>
    {
        // A mandator, its station with one terminal holding the site's certificate thumbprint, a pump with a product, and the station views
        public SiteSocketTests(ServiceFixture service)
        {
            // xUnit builds a new instance for each test, so this seeding runs before every test
            // and each one starts from this same single station.
            Db.Reset();

            var mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Mandator", HBInterval = 5, CountryGuid = Guid.NewGuid() };
            var pump = new Pump { Guid = Guid.NewGuid(), PumpNumber = 1, PumpIdentifier = "P1" };
            // The product's AdditionalProductInfo is what the login test later expects to find in
            // StationView.Products.
            pump.ProductPumpLinks.Add(new ProductPumpLink
            {
                Guid = Guid.NewGuid(),
                Product = new Product { Guid = Guid.NewGuid(), ProductCode = "95", UnitPrice = 1.85m, UnitMeasure = "LTR", AdditionalProductCode = 95, AdditionalProductInfo = "Super95" }
            });
            // The stored thumbprint is computed from SiteCertificate, which is what lets a
            // connection presenting that certificate log in; the refusal test presents a different
            // certificate against this same terminal.
            var terminal = new Terminal { Guid = Guid.NewGuid(), WorkstationID = WorkstationId, CertificateThumbprint = ServiceFixture.Thumbprint(SiteCertificate) };
            terminal.Pumps.Add(pump);
            // CardAcceptorId and WorkstationId are the identifiers every response is checked to
            // echo in Answered.
            var station = new Station { Guid = Guid.NewGuid(), CardAcceptorID = CardAcceptorId, Name = "Alpha", MandatorGuid = mandator.Guid };
            station.Terminals.Add(terminal);

            // Both views start offline with no pumps and no products, so the login test can see
            // each field the service changes.
            Db.Add(mandator, station,
                new StationView { StationGuid = station.Guid, StationStatus = "offline", StationInfo = "{\"IsLoggedIn\":\"false\",\"Pmp\":[]}", Products = "" },
                new StationViewApp { Guid = station.Guid, StationStatus = "offline", Products = "" });
        }

        /// <summary>
        /// A Failure answer must still echo the request type, the request ID and both station
        /// identifiers; only OverallResult carries the outcome.
        /// </summary>
        private static void Answered(ServiceResponse response, ServiceRequestType type, string requestId, RequestResultType result)
        {
            Assert.Equal(type, response.RequestType);
            Assert.Equal(requestId, response.RequestID);
            Assert.Equal(WorkstationId, response.WorkstationID);
            Assert.Equal(CardAcceptorId, response.CardAcceptorID);
            Assert.Equal(result, response.OverallResult);
        }

        /// <summary>
        /// A new context on each call means the value comes from the database rather than a cached
        /// entity; Single also asserts that exactly one terminal exists.
        /// </summary>
        private static Terminal StoredTerminal()
        {
            using (var db = new MPPAEntities())
            {
                return db.Terminals.Single();
            }
        }

        [Fact]
        public void A_site_logs_in_with_its_certificate_sends_a_diagnosis_and_logs_off()
        {
            // The three requests share one connection and run in order (login, diagnosis, logoff);
            // request IDs 1 to 3 let each response be matched to its request.
            using (var site = new SiteConnection(SiteCertificate))
            {
                Answered(site.Request(Request(ServiceRequestType.Login, "1")), ServiceRequestType.Login, "1", RequestResultType.Success);
                // A successful login puts the terminal in the pool, marks it logged in and turns
                // both station views online.
                Assert.NotNull(ServiceFixture.PoolEntry(CardAcceptorId, WorkstationId));
                Assert.True(StoredTerminal().IsLoggedIn);
                using (var db = new MPPAEntities())
                {
                    Assert.Equal("online", db.StationViewApps.Single().StationStatus);
                    var view = db.StationViews.Single();
                    Assert.Equal("online", view.StationStatus);
                    // The test expects each product's AdditionalProductInfo followed by ';', here
                    // one product giving "Super95;"; StationInfo must carry the login flag and
                    // pump 1 as PNr.
                    Assert.Equal("Super95;", view.Products);
                    Assert.Contains("\"IsLoggedIn\":\"true\"", view.StationInfo);
                    Assert.Contains("\"PNr\":1", view.StationInfo);
                }

                Answered(site.Request(Request(ServiceRequestType.Diagnosis, "2")), ServiceRequestType.Diagnosis, "2", RequestResultType.Success);

                Answered(site.Request(Request(ServiceRequestType.Logoff, "3")), ServiceRequestType.Logoff, "3", RequestResultType.Success);
                // after answering the logoff the server disconnects the terminal: closes the connection and leaves the pool
                Assert.True(site.ClosedByServer());
                // The pool entry is checked through Eventually rather than once, since its removal
                // need not have finished when the close is seen.
                Assert.True(ServiceFixture.Eventually(() => ServiceFixture.PoolEntry(CardAcceptorId, WorkstationId) == null));
                Assert.False(StoredTerminal().IsLoggedIn);
                // Logoff clears the login flag and stamps the logoff time on the stored terminal.
                Assert.NotNull(StoredTerminal().LogOffTimeStamp);
                using (var db = new MPPAEntities())
                {
                    Assert.Equal("offline", db.StationViewApps.Single().StationStatus);
                    Assert.Equal("offline", db.StationViews.Single().StationStatus);
                }
            }
        }

        [Fact]
        public void A_login_with_a_certificate_that_no_terminal_holds_is_refused_and_the_connection_stays_open()
        {
            // A newly made certificate whose thumbprint no terminal holds; the requests still name
            // the seeded station, so the refusal rests on the certificate alone.
            using (var site = new SiteConnection(ServiceFixture.ClientCertificate("Unknown site")))
            {
                var login = site.Request(Request(ServiceRequestType.Login, "1"));

                Answered(login, ServiceRequestType.Login, "1", RequestResultType.Failure);
                Assert.Null(login.DiagnosisResult.DiagnosisActionCode);
                // The refusal text names the identifiers the request carried, and its exact
                // wording is asserted, so any change to the service's message breaks this test.
                Assert.Equal("Certificate thumbprint for machine with WorkstationID = 01 and CardAcceptorID = CA1 is not valid.", login.DiagnosisResult.DiagnosisActionCodeText);
                // A refused login leaves no pool entry and keeps the stored terminal logged out.
                Assert.Null(ServiceFixture.PoolEntry(CardAcceptorId, WorkstationId));
                Assert.False(StoredTerminal().IsLoggedIn);

                // the server keeps the connection: the next request is answered, refused the same way
                Answered(site.Request(Request(ServiceRequestType.Diagnosis, "2")), ServiceRequestType.Diagnosis, "2", RequestResultType.Failure);
            }
        }

        [Fact]
        public void The_WCF_endpoint_answers_with_the_results_of_its_operations()
        {
            // Holds the thumbprint of the server certificate the service presents on its TLS
            // socket; the WCF operation must report the same one.
            string presented;
            using (var site = new SiteConnection(SiteCertificate))
            {
                presented = ServiceFixture.Thumbprint(site.Ssl.RemoteCertificate);
            }

            // An empty parameter string sends the operation element with no children.
            var info = Soap("GetCertificateInfo", "");
            Assert.Equal("success", Member(info, "Status"));
            // Subject and HashedThumbprint describe the service's own TLS certificate, so the
            // thumbprint is compared with what the socket presented.
            Assert.Equal("CN=Selvenex", Member(info, "Subject"));
            Assert.Equal(presented, Member(info, "HashedThumbprint"));

            // a Task<bool> operation: no WEAT connection for this station, so false
            var status = Soap("CheckWeatStationStatus", "<CardAcceptorId>" + CardAcceptorId + "</CardAcceptorId><WEATCardAcceptorId>W1</WEATCardAcceptorId>");
            // The bool result arrives as the lowercase text "false" in the result element.
            Assert.Equal("false", status.Value);
        }

        /// <summary>
        /// Reads one direct child of a result element by local name, ignoring its namespace; Single
        /// throws when the child is missing or repeated.
        /// </summary>
        internal static string Member(XElement result, string name)
        {
            return result.Elements().Single(e => e.Name.LocalName == name).Value;
        }

        // The same call on a thread of its own, for a call that waits for the site: the service's timers and its writes to the site need the pool's threads
        internal static Task<XElement> SoapAsync(string operation, string parameters)
        {
            // Callers start this, answer the site on their own thread, and only then read Result,
            // so the two sides do not wait on each other.
            return Task.Factory.StartNew(() => Soap(operation, parameters), TaskCreationOptions.LongRunning);
        }

        // Posts a SOAP 1.1 request to the service's basicHttpBinding endpoint and returns the operation's result element (null for a void operation)
        internal static XElement Soap(string operation, string parameters)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:8733/MPPAServices");
            request.Method = "POST";
            // With no proxy the request goes straight to the local endpoint.
            request.Proxy = null;
            request.ContentType = "text/xml; charset=utf-8";
            // SOAPAction is quoted and names the contract operation, which basicHttpBinding uses
            // to dispatch the call.
            request.Headers.Add("SOAPAction", "\"http://tempuri.org/IMPPAServices/" + operation + "\"");
            // The parameters are spliced in as raw XML inside the operation element, so any value
            // holding '<' or '&' must already be escaped by the caller.
            var body = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + operation + " xmlns=\"http://tempuri.org/\">"
                + parameters + "</" + operation + "></s:Body></s:Envelope>");
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // The answer element is the operation's name plus "Result"; SingleOrDefault gives
                // null when the envelope has none, as for a void operation, and throws if it
                // appears twice.
                return XElement.Parse(reader.ReadToEnd()).Descendants().SingleOrDefault(e => e.Name.LocalName == operation + "Result");
            }
        }
    }
}
