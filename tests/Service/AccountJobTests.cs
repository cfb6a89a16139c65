/*
 * Tests that run one after another against the running service, each starting from an emptied
 * database filled by the constructor; xUnit builds a new instance, so a new mandator and station,
 * for every test. The card-alias tests start a SaferPayServer on port 8801, the address the
 * mandator's APIurl names, send SOAP calls to the service, and then take the server's recorded
 * requests off its queue in the order they were sent to check their bodies. The certificate and
 * e-mail tests connect as the site through helpers imported from ServiceFixture and SiteJobTests,
 * and the e-mail test reads the local mailbox file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.datamodel;
using MPPA.Stubs.SaferPay;
using MPPA.Tests.Data;
using Xunit;
using static MPPA.Tests.Service.ServiceFixture;
using static MPPA.Tests.Service.SiteJobTests;

namespace MPPA.Tests.Service
{
    // The jobs around the accounts of the running service: the user's SaferPay card aliases from the mobile app, the renewal of the
    // server's TLS certificate, and the support e-mail the mandator gets when a logged-in site's connection drops.
    [Collection("db")]
    public class AccountJobTests : IClassFixture<ServiceFixture>
    {
        // Debian's exim4 delivers the mail of root@localhost to the mailbox of the user mail
        private const string SupportAddress = "root@localhost";
        /// <summary>
        /// The file keeps the mails of earlier tests and runs, so checks search it for a station
        /// name made unique with a Guid instead of reading it whole.
        /// </summary>
        private const string Mailbox = "/var/mail/mail";

        /// <summary>
        /// Built with the instance, so each test gets a new Guid; the constructor sets the SaferPay
        /// and currency fields before the mandator is stored.
        /// </summary>
        private readonly Mandator mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Mandator", HBInterval = 5, CountryGuid = Guid.NewGuid(), LastMessageRequestID = 41 };
        /// <summary>
        /// Kept so tests can compare with what they stored: the name of the station, and user.Id,
        /// which goes into every SOAP body.
        /// </summary>
        private readonly Station station;
        private readonly AspNetUser user;

        // A mandator with its SaferPay account at the SaferPay stand-in (started by the tests that use it), its station with one terminal
        // holding the site's certificate and pump 1; a user of the mandator with a card and a mobile PSP session
        public AccountJobTests(ServiceFixture service)
        {
            // Reset has to run first: every table is emptied, so the Single() calls of the tests
            // find only this test's alias, payment, station and mandator.
            Db.Reset();

            // Points the service's SaferPay calls at the local server the alias tests start on the
            // same port.
            mandator.APIurl = "http://127.0.0.1:8801/";
            mandator.APIusername = "API_245294";
            mandator.APIpassword = "secret";
            mandator.CustomerId = "245294";
            mandator.CurrencyCode = "CHF";
            mandator.Amount = 100m;
            // The thumbprint is taken from SiteCertificate, the certificate the test site
            // connections present, which ties the connecting site to this terminal.
            var terminal = new Terminal { Guid = Guid.NewGuid(), WorkstationID = WorkstationId, CertificateThumbprint = ServiceFixture.Thumbprint(SiteCertificate) };
            var pump = new Pump { Guid = Guid.NewGuid(), PumpNumber = 1 };
            // Pump 1 is the pump ReservePump asks for below, with pumpID 1.
            pump.ProductPumpLinks.Add(new ProductPumpLink { Guid = Guid.NewGuid(), Product = new Product { Guid = Guid.NewGuid(), ProductCode = "95", UnitPrice = 1.85m, UnitMeasure = "LTR", AdditionalProductCode = 95, AdditionalProductInfo = "Super95" } });
            terminal.Pumps.Add(pump);
            // The Guid in the name lets the mail test tell the mails of this test apart from older
            // ones in the mailbox.
            station = new Station { Guid = Guid.NewGuid(), CardAcceptorID = CardAcceptorId, Name = "Alpha " + Guid.NewGuid(), MandatorGuid = mandator.Guid, TerminalID = "17729842" };
            station.Terminals.Add(terminal);
            user = new AspNetUser { Id = Guid.NewGuid().ToString(), UserName = "driver", MandatorGuid = mandator.Guid };
            var card = new Card { Guid = Guid.NewGuid(), MandatorGuid = mandator.Guid };

            // Db.Add puts each row in the set of its runtime type; the terminal, pump, link and
            // product go in with the station as one graph.
            Db.Add(mandator, station, user, card,
                new AspNetUsers_Cards { Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, IsDefault = true },
                new Session { Guid = Guid.NewGuid(), UserGuid = user.Id, DeviceIMEI = "IMEI1", AID = "A0000001", IsPSP = true, CreationTime = DateTime.UtcNow, ExpirationTime = DateTime.UtcNow.AddHours(1) },
                new StationView { StationGuid = station.Guid, StationStatus = "offline", StationInfo = "{\"IsLoggedIn\":\"false\",\"Pmp\":[]}", Products = "" },
                new StationViewApp { Guid = station.Guid, StationStatus = "offline", Products = "" });
        }

        /// <summary>
        /// isDefault is written as lowercase true or false, the form an XML boolean takes.
        /// </summary>
        private XElement AliasAssertInsert(string token, bool isDefault)
        {
            return SiteSocketTests.Soap("AliasAssertInsert", "<UserId>" + user.Id + "</UserId><Token>" + token + "</Token><isDefault>" + (isDefault ? "true" : "false") + "</isDefault>");
        }

        /// <summary>
        /// Month and year go in as plain integers, so 3 and 2031 give
        /// &lt;ExpMonth&gt;3&lt;/ExpMonth&gt;&lt;ExpYear&gt;2031&lt;/ExpYear&gt;.
        /// </summary>
        private XElement AliasUpdate(string aliasId, int month, int year)
        {
            return SiteSocketTests.Soap("AliasUpdate", "<UserId>" + user.Id + "</UserId><AliasId>" + aliasId + "</AliasId><ExpMonth>" + month + "</ExpMonth><ExpYear>" + year + "</ExpYear>");
        }

        /// <summary>
        /// The alias id goes in a CardAlias element here, not in AliasId as with AliasUpdate.
        /// </summary>
        private XElement AliasDelete(string aliasId)
        {
            return SiteSocketTests.Soap("AliasDelete", "<UserId>" + user.Id + "</UserId><CardAlias>" + aliasId + "</CardAlias>");
        }

        /// <summary>
        /// Takes the oldest recorded request and fails the test if there is none or its path
        /// differs; each request checked is consumed, so calls must follow the order the service
        /// sent them in.
        /// </summary>
        private static SaferPayServer.Request Sent(SaferPayServer saferPay, string path)
        {
            SaferPayServer.Request request;
            Assert.True(saferPay.Requests.TryDequeue(out request));
            Assert.Equal(path, request.Path);
            return request;
        }

        // The user registers a card: SaferPay gives a token and its card page, the payer enters the card there, AssertInsert stores it
        private CardAlia RegisteredCard(SaferPayServer saferPay, string cardNumber, bool isDefault)
        {
            // The Insert and AssertInsert requests stay queued at the server; the caller has to
            // take them off before checking later requests.
            var insert = SiteSocketTests.Soap("AliasInsert", "<UserId>" + user.Id + "</UserId>");
            Assert.Equal("success", SiteSocketTests.Member(insert, "Success"));
            var token = SiteSocketTests.Member(insert, "Token");
            // The card is entered before the first assertion, so AssertInsert succeeds at once,
            // unlike in the first test.
            saferPay.EnterCard(token, cardNumber, 12, 2030, "Dora Driver");
            Assert.Equal("success 000", Status(AliasAssertInsert(token, isDefault)));
            using (var db = new MPPAEntities())
            {
                // Single fails if the assertion stored no alias or more than one.
                return db.CardAlias.Single();
            }
        }

        [Fact]
        public void A_card_registered_through_AliasInsert_and_AliasAssertInsert_is_stored_for_the_user_and_is_the_one_AuthorizCard_pays_with()
        {
            var saferPay = new SaferPayServer(8801);
            saferPay.Start();
            try
            {
                // the registration starts at SaferPay: a token and the address of the card page
                var insert = SiteSocketTests.Soap("AliasInsert", "<UserId>" + user.Id + "</UserId>");
                Assert.Equal("success", SiteSocketTests.Member(insert, "Success"));
                var token = SiteSocketTests.Member(insert, "Token");
                Assert.Equal("http://127.0.0.1:8801/vt2/api/redirect/" + token, SiteSocketTests.Member(insert, "RedirectUrl"));
                var sent = Sent(saferPay, "Payment/v1/Alias/Insert");
                // Each JSON path is read from the Insert body and compared with the value at the
                // same position.
                Assert.Equal(new[] { "1.20", "245294", "CARD", "http://127.0.0.1:8733/success" },
                    new[] { "RequestHeader.SpecVersion", "RequestHeader.CustomerId", "Type", "ReturnUrls.Success" }.Select(path => sent.Body.SelectToken(path).ToString()));

                // before the payer has entered the card SaferPay refuses the assertion (the one alias stored below comes after)
                Assert.Equal("failure PaymentRequired", Status(AliasAssertInsert(token, true)));
                // The refused assertion still reached SaferPay; its request is taken off here so
                // the next Sent sees the second assertion.
                Assert.Equal(token, (string)Sent(saferPay, "Payment/v1/Alias/AssertInsert").Body["Token"]);

                saferPay.EnterCard(token, "4000000000000002", 11, 2029, "Dora Driver");
                Assert.Equal("success 000", Status(AliasAssertInsert(token, true)));

                Assert.Equal(token, (string)Sent(saferPay, "Payment/v1/Alias/AssertInsert").Body["Token"]);
                CardAlia alias;
                using (var db = new MPPAEntities())
                {
                    alias = db.CardAlias.Single();
                }
                // The masked number keeps the last four digits of 4000000000000002, giving
                // xxxxxxxxxxxx0002; month 11 and year 2029 are the ones given to EnterCard.
                Assert.Equal(new object[] { user.Id, mandator.Guid, true, 1000, "VISA", "VISA", "xxxxxxxxxxxx0002", "xxxxxxxxxxxx0002", 11, 2029, "Dora Driver" },
                    new object[] { alias.UserId, alias.MandatorGuid, alias.IsDefault, alias.Lifetime, alias.PaymentMethod, alias.Name, alias.DisplayText, alias.MaskedNumber, alias.ExpMonth, alias.ExpYear, alias.HolderName });

                // the reservation initialises the payment with the alias SaferPay gave, AuthorizCard pays with its card
                using (var site = LoggedInSite())
                {
                    // Sent without waiting, because the service finishes the reservation only
                    // after the site answers; Grant has to come before reservation.Result, or the
                    // test would block.
                    var reservation = SiteSocketTests.SoapAsync("ReservePump", "<userGuid>" + user.Id + "</userGuid><cardAcceptorID>" + CardAcceptorId + "</cardAcceptorID><workstationID>"
                        + WorkstationId + "</workstationID><pumpID>1</pumpID><preAuthAmount>50</preAuthAmount>");
                    Grant(site, site.Receive<UnsolicitedRequest>(), "000");
                    Assert.Equal("success 000", Status(reservation.Result));
                    // The payment is initialised with the AliasId stored above, under
                    // PaymentMeans.Alias.Id.
                    Assert.Equal(alias.AliasId, (string)Sent(saferPay, "Payment/v1/Transaction/Initialize").Body.SelectToken("PaymentMeans.Alias.Id"));

                    // Also sent without waiting: the site must first answer the MobileAuth request
                    // read next.
                    var authorization = SiteSocketTests.SoapAsync("AuthorizCard", "<userGuid>" + user.Id + "</userGuid><mileage>-1</mileage>");
                    var mobileAuth = site.Receive<UnsolicitedRequest>();
                    Assert.Equal(UnsolicitedRequestType.MobileAuth, mobileAuth.RequestType);
                    Assert.Equal("xxxxxxxxxxxx0002", mobileAuth.CardValues[0].CardID);
                    // By the time the site gets MobileAuth, the Authorize request is already in
                    // the queue.
                    Sent(saferPay, "Payment/v1/Transaction/Authorize");
                    Grant(site, mobileAuth, null);
                    Assert.Equal("success 000", Status(authorization.Result));

                    using (var db = new MPPAEntities())
                    {
                        var payment = db.PaymentTransactions.Single();
                        // The amount of 50.00 is the preAuthAmount of 50 sent with ReservePump.
                        Assert.Equal(new object[] { "AUTHORIZED", "VISA", "xxxxxxxxxxxx0002", 50.00m }, new object[] { payment.TransactionStatus, payment.PaymentMeans, payment.MaskedNumber, payment.Amount });
                        // the server now waits for the site's card financial advice (stopped here, it would time out)
                        Assert.True(TransactionTimeoutTimerPool.RemoveElement(db.Transactions.Single().Guid));
                    }
                }
            }
            finally
            {
                // Stopped in finally so the port is given back even when an assertion fails,
                // letting the next test start its own server on it.
                saferPay.Stop();
            }
        }

        [Fact]
        public void AliasUpdate_sets_the_new_expiry_and_AliasDelete_removes_the_alias_at_SaferPay_and_an_unknown_alias_is_refused()
        {
            var saferPay = new SaferPayServer(8801);
            saferPay.Start();
            try
            {
                // 5100000000000008 is registered as MASTERCARD and not as default, the other two
                // values the first test left unchecked.
                var alias = RegisteredCard(saferPay, "5100000000000008", false);
                Assert.Equal(new object[] { "MASTERCARD", false }, new object[] { alias.PaymentMethod, alias.IsDefault });
                // Drops the Insert and AssertInsert requests, so Sent below sees the Update
                // request first.
                while (saferPay.Requests.TryDequeue(out _))
                {
                }

                Assert.Equal("success 000", Status(AliasUpdate(alias.AliasId, 3, 2031)));
                var update = Sent(saferPay, "Payment/v1/Alias/Update");
                // Lifetime 1000 is sent again with the new expiry of 3/2031.
                Assert.Equal(new[] { alias.AliasId, "1000", "3", "2031" },
                    new[] { "UpdateAlias.Id", "UpdateAlias.Lifetime", "UpdatePaymentMeans.Card.ExpMonth", "UpdatePaymentMeans.Card.ExpYear" }.Select(path => update.Body.SelectToken(path).ToString()));
                using (var db = new MPPAEntities())
                {
                    var updated = db.CardAlias.Single();
                    // Same Guid and AliasId as before: the row is changed in place, and the masked
                    // number xxxxxxxxxxxx0008 is kept.
                    Assert.Equal(new object[] { alias.Guid, alias.AliasId, 3, 2031, "xxxxxxxxxxxx0008" }, new object[] { updated.Guid, updated.AliasId, updated.ExpMonth, updated.ExpYear, updated.MaskedNumber });
                }

                // an alias the user does not hold: refused by the server, SaferPay is not asked
                Assert.Equal("failure BadRequest", Status(AliasUpdate("UNKNOWN", 3, 2031)));
                // The two refusals answer differently: BadRequest for the update, --- for the
                // delete.
                Assert.Equal("failure ---", Status(AliasDelete("UNKNOWN")));
                // Empty after both calls, which shows that neither of them reached SaferPay.
                Assert.True(saferPay.Requests.IsEmpty);

                Assert.Equal("success 000", Status(AliasDelete(alias.AliasId)));
                Assert.Equal(alias.AliasId, (string)Sent(saferPay, "Payment/v1/Alias/Delete").Body["AliasId"]);
                using (var db = new MPPAEntities())
                {
                    // The deletion at SaferPay removes the stored row too.
                    Assert.False(db.CardAlias.Any());
                }
            }
            finally
            {
                saferPay.Stop();
            }
        }

        [Fact]
        public void RenewCertificate_installs_a_new_server_certificate_that_GetCertificateInfo_shows_and_a_site_connecting_afterwards_is_served_with()
        {
            // Read before the renewal, so the new thumbprint can be compared with it.
            var before = SiteSocketTests.Member(SiteSocketTests.Soap("GetCertificateInfo", ""), "HashedThumbprint");

            Assert.Equal("success", SiteSocketTests.Member(SiteSocketTests.Soap("RenewCertificate", ""), "Status"));

            var info = SiteSocketTests.Soap("GetCertificateInfo", "");
            Assert.Equal(new[] { "success", "CN=Selvenex", "CN=Selvenex" }, new[] { "Status", "Subject", "Issuer" }.Select(name => SiteSocketTests.Member(info, name)));
            var renewed = SiteSocketTests.Member(info, "HashedThumbprint");
            Assert.NotEqual(before, renewed);
            // A connection opened after the renewal; the certificate the server presents in the
            // TLS handshake is hashed with Thumbprint and compared with what GetCertificateInfo
            // shows.
            using (var site = new SiteConnection(SiteCertificate))
            {
                Assert.Equal(renewed, ServiceFixture.Thumbprint(site.Ssl.RemoteCertificate));
                // The login still succeeds under the new server certificate.
                Assert.Equal(RequestResultType.Success, site.Request(Request(ServiceRequestType.Login, "1")).OverallResult);
            }
        }

        // The messages of the mailbox that name the station
        private static int MailsNaming(string stationName)
        {
            // Counts every occurrence of the escaped name in the whole mailbox, and 0 while the
            // file does not exist yet.
            return File.Exists(Mailbox) ? Regex.Matches(File.ReadAllText(Mailbox), Regex.Escape(stationName)).Count : 0;
        }

        // The site logs in and its connection drops: the server's read ends, it logs the terminal off
        private static void DroppedSite()
        {
            // The connection is closed right after the login.
            LoggedInSite().Dispose();
            // Waits until the server has logged the terminal off, so the first drop is handled
            // before the SMTP settings below are stored.
            Assert.True(ServiceFixture.Eventually(() => ServiceFixture.PoolEntry(CardAcceptorId, WorkstationId) == null));
        }

        [Fact]
        public void A_dropped_site_connection_sends_the_support_email_through_the_mandators_SMTP_server_and_nothing_without_SMTP_settings()
        {
            using (var db = new MPPAEntities())
            {
                // Set once for both drops, so the SMTP settings are the only thing that differs
                // between them.
                db.Mandators.Single().SupportEmails = SupportAddress;
                db.SaveChanges();
            }

            // the mandator has no SMTP server: nothing is sent
            DroppedSite();

            // The station is renamed before the second drop: a mail about the first drop would
            // name unsent, one about the second would name named.
            string unsent = station.Name, named = "Alpha " + Guid.NewGuid();
            using (var db = new MPPAEntities())
            {
                db.Stations.Single().Name = named;
                var account = db.Mandators.Single();
                account.SmtpHost = "127.0.0.1";
                account.SmtpPort = 25;
                account.SmtpSender = "mppa@localhost";
                db.SaveChanges();
            }
            DroppedSite();

            // Delivery happens after the drop, so the mailbox is polled.
            Assert.True(ServiceFixture.Eventually(() => MailsNaming(named) > 0));
            var mail = File.ReadAllText(Mailbox);
            // Searching back from the first occurrence of the name finds the From line that starts
            // this message in the mailbox, and the text is cut from there.
            mail = mail.Substring(mail.LastIndexOf("From mppa@localhost", mail.IndexOf(named), StringComparison.Ordinal));
            Assert.Contains("Subject: MPPA site disconnected", mail);
            Assert.Contains("To: " + SupportAddress, mail);
            // The expected text holds the identifiers as literals, so it has to agree with
            // WorkstationId and CardAcceptorId.
            Assert.Contains("The terminal with WorkstationID = 01 of the station " + named + " (CardAcceptorID = CA1) was disconnected at ", mail);
            // Checked after the second mail has arrived: no mail names the station of the drop
            // without SMTP settings.
            Assert.Equal(0, MailsNaming(unsent));
        }
    }
}
