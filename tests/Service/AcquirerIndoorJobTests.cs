/*
 * Integration tests that drive the running service through its SOAP operations while a site
 * connection receives and answers the server's unsolicited requests. Each test seeds the database
 * in the constructor, starts a SOAP call as a task, reads what the site is sent, answers it with
 * Grant or a card service message, and then checks the TransactionActiveStatus, Transactions and
 * related rows. The request IDs the tests expect count up from 42, the number after the mandator's
 * stored LastMessageRequestID of 41. Timeout settings are saved when each test instance is built
 * and written back in Dispose.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.datamodel;
using MPPA.Stubs.PayLane;
using MPPA.Stubs.SaferPay;
using MPPA.Tests.Data;
using Xunit;
using static MPPA.Tests.Service.ServiceFixture;
using static MPPA.Tests.Service.SiteJobTests;

namespace MPPA.Tests.Service
{
    // The third party's (acquirer's) pump jobs, the indoor jobs (the site asks for the card of a sale at its till) and the transaction
    // timeout timers, with the site over TLS, the third party and the mobile app over SOAP. A test that lets a timer run shortens its
    // timeout in GeneralSettings; each test starts with the settings' own timeouts.
    [Collection("db")]
    public class AcquirerIndoorJobTests : IClassFixture<ServiceFixture>, IDisposable
    {
        /// <summary>
        /// Data-contract namespace that the payment and allowedProducts elements of AuthorizCardAcq
        /// are declared in, under prefix a, so their child elements bind to the service's contract
        /// types.
        /// </summary>
        private const string Contracts = "http://schemas.datacontract.org/2004/07/com.selvenex.services.mppa.core.WCFServices";
        /// <summary>
        /// Every public static GeneralSettings property whose name ends in TimeoutInSeconds, found
        /// once by reflection; this array's order is what pairs each property with its saved value
        /// in timeouts.
        /// </summary>
        private static readonly PropertyInfo[] Timeouts = typeof(GeneralSettings).GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.Name.EndsWith("TimeoutInSeconds")).ToArray();

        /// <summary>
        /// Values of those properties when this test instance is built, index for index with
        /// Timeouts; xUnit builds a new instance for each test, so each test saves its own copy.
        /// </summary>
        private readonly object[] timeouts = Timeouts.Select(p => p.GetValue(null)).ToArray();
        /// <summary>
        /// Mandator with fresh Guids per test; the station, user and card below point at it through
        /// MandatorGuid.
        /// </summary>
        private readonly Mandator mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Mandator", HBInterval = 5, CountryGuid = Guid.NewGuid(), LastMessageRequestID = 41 };
        private readonly Station station;
        private readonly AspNetUser user;
        private readonly Card card;

        // A mandator, its station (PoP "POP1") with one indoor terminal holding the site's certificate, pumps 1 and 2; a user of the mandator
        // with a vehicle card of the FLEET group and a mobile session
        public AcquirerIndoorJobTests(ServiceFixture service)
        {
            // the server logs off the site of the test before when it closes: its database work ends before the tables are emptied
            Eventually(() => PoolEntry(CardAcceptorId, WorkstationId) == null);
            // Each test then starts from empty tables, so the Single and SingleOrDefault queries
            // below find only rows that this test made.
            Db.Reset();

            // The only terminal of the station, with the fixture's WorkstationId and the
            // thumbprint of SiteCertificate; its Indoor environment is what the ReserveIndoor
            // tests rely on.
            var terminal = new Terminal { Guid = Guid.NewGuid(), WorkstationID = WorkstationId, EnviromentInUse = "Indoor", CertificateThumbprint = ServiceFixture.Thumbprint(SiteCertificate) };
            // Pumps 1 and 2 are the station's only pumps; the timeout case of ReservePumpAcq and
            // the AcquirePump test use pump 2.
            terminal.Pumps.Add(new Pump { Guid = Guid.NewGuid(), PumpNumber = 1 });
            terminal.Pumps.Add(new Pump { Guid = Guid.NewGuid(), PumpNumber = 2 });
            // CardAcceptorID ties the station to the fixture's CardAcceptorId used in every SOAP
            // body; PopId POP1 is the popID that AcquirePump names.
            station = new Station { Guid = Guid.NewGuid(), CardAcceptorID = CardAcceptorId, Name = "Alpha", PopId = "POP1", MandatorGuid = mandator.Guid };
            station.Terminals.Add(terminal);
            user = new AspNetUser { Id = Guid.NewGuid().ToString(), UserName = "driver", MandatorGuid = mandator.Guid };
            // PAN, Track and the layout's GroupCode come back in the site's AuthorizeIndoor answer
            // as "PAN;TRACK=Track" and as card circuit FLEET.
            card = new Card
            {
                Guid = Guid.NewGuid(), MandatorGuid = mandator.Guid, PAN = "7077001234567890", Track = "7077001234567890=2512",
                CardLayout = new CardLayout { Guid = Guid.NewGuid(), GroupCode = "FLEET", CardType = new CardType { Guid = Guid.NewGuid(), Description = "Fleet" } },
                CardSystemType = new CardSystemType { Guid = Guid.NewGuid(), Description = "Vehicle card" }
            };

            // The link row marks the card as the user's default. The session's AID A0000001 shows
            // up on the user's indoor reservation, and the session expires an hour after creation,
            // so it stays valid for the whole test. The station views start offline.
            Db.Add(mandator, station, user, card,
                new AspNetUsers_Cards { Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, IsDefault = true },
                new Session { Guid = Guid.NewGuid(), UserGuid = user.Id, DeviceIMEI = "IMEI1", AID = "A0000001", IsPSP = false, ComesFromWebsite = false, CreationTime = DateTime.UtcNow, ExpirationTime = DateTime.UtcNow.AddHours(1) },
                new StationView { StationGuid = station.Guid, StationStatus = "offline", StationInfo = "{\"IsLoggedIn\":\"false\",\"Pmp\":[]}", Products = "" },
                new StationViewApp { Guid = station.Guid, StationStatus = "offline", Products = "" });
        }

        /// <summary>
        /// Writes each saved value back into its property by index. xUnit calls this after every
        /// test, including a failed one, so a timeout shortened by one test does not carry into the
        /// next.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < Timeouts.Length; i++)
            {
                Timeouts[i].SetValue(null, timeouts[i]);
            }
        }


        /// <summary>
        /// Reads all active rows in a fresh context, ordered by ReservePumpRequestID, so index 1 is
        /// the second reservation (43 after 42). ToArray loads the rows before the context is
        /// disposed.
        /// </summary>
        private static TransactionActiveStatu[] ActiveTransactions()
        {
            using (var db = new MPPAEntities())
            {
                return db.TransactionActiveStatus.OrderBy(t => t.ReservePumpRequestID).ToArray();
            }
        }

        /// <summary>
        /// SingleOrDefault gives null when no transaction exists and throws when there are several,
        /// which is why the tests with several rounds delete the round's rows between rounds.
        /// </summary>
        private static Transaction StoredTransaction()
        {
            using (var db = new MPPAEntities())
            {
                return db.Transactions.SingleOrDefault();
            }
        }

        /// <summary>
        /// ReservePumpAcq body built by string concatenation, with fixed Correlation_ID C-1 and
        /// third party ACQ. The call is returned as a running task so that the test can serve the
        /// site's request before it reads Result.
        /// </summary>
        private static Task<XElement> ReservePumpAcq(int pump)
        {
            return SiteSocketTests.SoapAsync("ReservePumpAcq", "<cardAcceptorID>" + CardAcceptorId + "</cardAcceptorID><workstationID>" + WorkstationId + "</workstationID><pumpID>" + pump
                + "</pumpID><Correlation_ID>C-1</Correlation_ID><ThirdParty>ACQ</ThirdParty>");
        }

        // The third party's reservation of pump 1, granted by the site: the transaction the server started for it
        private static string ReservedForThirdParty(SiteConnection site)
        {
            // The call is started before the site reads, because the ReservePump request only
            // reaches the site while this call runs; reading Result first would block until the
            // server's own timeout.
            var reservation = ReservePumpAcq(1);
            Grant(site, site.Receive<UnsolicitedRequest>(), null);
            // Result waits for the answer that follows the grant; the returned Guid is the
            // transaction the server started.
            return SiteSocketTests.Member(reservation.Result, "TransactionGuid");
        }

        [Fact]
        public void ReservePumpAcq_is_refused_while_the_site_is_logged_off_reserves_through_the_logged_in_site_and_fails_when_the_site_does_not_answer()
        {
            // No site is logged in yet, so the reservation is refused with 1011 and leaves no
            // active row.
            Assert.Equal("failure 1011", Status(ReservePumpAcq(1).Result));
            Assert.Empty(ActiveTransactions());

            using (var site = LoggedInSite())
            {
                var reservation = ReservePumpAcq(1);
                var request = site.Receive<UnsolicitedRequest>();
                // The site is asked to reserve pump 1 with request ID 42 and an empty terminal ID.
                Assert.Equal(new object[] { UnsolicitedRequestType.ReservePump, "42", "1", "" },
                    new object[] { request.RequestType, request.RequestID, request.POSData.PumpNumber, request.Terminal.TerminalID });
                // While the site has not answered, the row already holds the request ID, the pump,
                // C-1 and ACQ, and no user.
                var waiting = ActiveTransactions().Single();
                Assert.Equal(new object[] { "WAITING_FOR_RESERVEPUMP_RESPONSE", 42, 1, "C-1", "ACQ", null },
                    new object[] { waiting.Status, waiting.ReservePumpRequestID, waiting.PumpNumber, waiting.Correlation_ID, waiting.ThirdParty, waiting.UserId });

                Grant(site, request, null);

                // The reservation's answer only arrives once the grant has been sent.
                var result = reservation.Result;
                Assert.Equal("success 000", Status(result));
                // the server starts the third party's transaction at the reservation
                var transaction = StoredTransaction();
                // The returned TransactionGuid is the stored transaction's; its TerminalGuid is
                // the station's only terminal.
                Assert.Equal(new object[] { transaction.Guid.ToString(), "STARTED", "ACQ", 1, station.Terminals.Single().Guid },
                    new object[] { SiteSocketTests.Member(result, "TransactionGuid"), transaction.Status, transaction.ExternalCustomer, transaction.PumpNumber, transaction.TerminalGuid });
                Assert.Equal(new object[] { "PUMP_RESERVED", transaction.Guid }, new object[] { ActiveTransaction().Status, ActiveTransaction().TransactionGuid });

                // the site does not answer the reservation of pump 2 in time: the third party gets the timeout, the reservation is dropped
                GeneralSettings.ReservePumpTimeoutInSeconds = 1;
                // The pump 2 request is read but never answered, so the one-second timeout runs
                // out.
                reservation = ReservePumpAcq(2);
                Assert.Equal("2", site.Receive<UnsolicitedRequest>().POSData.PumpNumber);
                // The call that timed out answers with failure 1020.
                Assert.Equal("failure 1020", Status(reservation.Result));
                // Only pump 1's row remains; the unanswered reservation's row is gone.
                Assert.Equal(new[] { 1 }, ActiveTransactions().Select(t => t.PumpNumber.Value));
            }
        }

        /// <summary>
        /// AuthorizCardAcq body: empty PIN, mileage -1, a CHF payment of at most 80.00 with method
        /// VISA and token TOKEN-1, allowed products 95 and 10, and third-party transaction ID TP-7
        /// for the given transaction.
        /// </summary>
        private static Task<XElement> AuthorizCardAcq(string transactionGuid)
        {
            return SiteSocketTests.SoapAsync("AuthorizCardAcq", "<cardAcceptorID>" + CardAcceptorId + "</cardAcceptorID><workstationID>" + WorkstationId + "</workstationID><pumpID>1</pumpID>"
                + "<PIN></PIN><mileage>-1</mileage><ThirdParty>ACQ</ThirdParty><TransactionGuid>" + transactionGuid + "</TransactionGuid>"
                + "<payment xmlns:a=\"" + Contracts + "\"><a:Currency>CHF</a:Currency><a:MaxAmount>80.00</a:MaxAmount><a:PaymentMethodID>VISA</a:PaymentMethodID>"
                + "<a:PaymentTimeStamp>2024-05-01T10:00:00Z</a:PaymentTimeStamp><a:PaymentToken>TOKEN-1</a:PaymentToken></payment><allowedProducts xmlns:a=\"" + Contracts + "\">"
                + "<a:AllowedProducts><a:ProductCode>95</a:ProductCode></a:AllowedProducts><a:AllowedProducts><a:ProductCode>10</a:ProductCode></a:AllowedProducts></allowedProducts>"
                + "<correlationId>C-1</correlationId><ThirdPartyTransactionID>TP-7</ThirdPartyTransactionID><AuthorizCardAcq>true</AuthorizCardAcq>");
        }

        [Fact]
        public void AuthorizCardAcq_is_refused_for_an_unknown_transaction_sends_the_payment_and_allowed_products_and_the_started_transaction_times_out_without_financial_advice()
        {
            using (var site = LoggedInSite())
            {
                var transactionGuid = ReservedForThirdParty(site);
                // A new random Guid matches no transaction, so the call is refused with 1034 and
                // sends nothing to the site; the next request the site reads belongs to the real
                // call.
                Assert.Equal("failure 1034", Status(AuthorizCardAcq(Guid.NewGuid().ToString()).Result));

                var authorization = AuthorizCardAcq(transactionGuid);
                var mobileAuth = site.Receive<UnsolicitedRequest>();
                // The MobileAuth gets ID 43 and ReferenceNumber 42, the reservation's ID. The
                // token travels as CardID and the payment method as card circuit.
                Assert.Equal(new object[] { UnsolicitedRequestType.MobileAuth, "43", "42", "1", "TOKEN-1", "VISA", CardEntryModeType.MPPA },
                    new object[] { mobileAuth.RequestType, mobileAuth.RequestID, mobileAuth.ReferenceNumber, mobileAuth.POSData.PumpNumber, mobileAuth.CardValues[0].CardID, mobileAuth.CardValues[0].CardCircuit, mobileAuth.CardValues[0].CardEntryMode });
                var tender = mobileAuth.Tender;
                // MaxAmount becomes the tender total in CHF. The product codes keep the request's
                // order, joined here as "95 10". The timestamp is compared in UTC.
                Assert.Equal(new object[] { 80.00m, CurrencyCode.CHF, "TP-7", new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc), true, "95 10" },
                    new object[] { tender.TotalAmount.Value, tender.TotalAmount.Currency, tender.Authorization.ThirdPartyTransactionID, tender.Authorization.TimeStamp.ToUniversalTime(), tender.LoyaltyXactReqd, string.Join(" ", tender.ProductRestrictions.Select(r => r.RestrictionCodes)) });
                var waiting = ActiveTransaction();
                // MaxAmount is kept as the authorised amount, the empty PIN as "" and mileage -1
                // as the string "-1".
                Assert.Equal(new object[] { "WAITING_FOR_MOBILEAUTH_RESPONSE", 43, 80.00m, "", "-1" },
                    new object[] { waiting.Status, waiting.MobileAuthRequestID, waiting.AuthorizedAmount, waiting.EncryptedPIN, waiting.Odometer });

                // Shortened before the grant, so the financial advice timer that follows it runs
                // out after about one second.
                GeneralSettings.CardFinancialAdviceTimeoutInSeconds = 1;
                Grant(site, mobileAuth, null);

                Assert.Equal("success 000", Status(authorization.Result));
                var started = ActiveTransaction();
                // After the grant the active row is STARTED and the stored transaction IN_PROGRESS
                // with MobileAuth ID 43.
                Assert.Equal(new object[] { "STARTED", "IN_PROGRESS", 43 }, new object[] { started.Status, StoredTransaction().Status, StoredTransaction().MobileAuthRequestID });
                // no card financial advice from the site: the transaction timer moves the transaction to the not finalized ones
                Assert.True(Eventually(() => ActiveTransaction() == null));
                using (var db = new MPPAEntities())
                {
                    // Exactly one not-finalized row, which carries over the active row's status,
                    // its IDs, its third party and its MobileAuth response time.
                    var notFinalized = db.TransactionNotFinalizedStatus.Single();
                    Assert.Equal(new object[] { "STARTED", started.TransactionGuid, 42, 43, "ACQ", started.MobileAuthResponseTime },
                        new object[] { notFinalized.Status, notFinalized.TransactionGuid, notFinalized.ReservePumpRequestID, notFinalized.MobileAuthRequestID, notFinalized.ThirdParty, notFinalized.MobileAuthResponseTime });
                }
            }
        }

        /// <summary>
        /// AbortTransactionAcq body: pump, transaction Guid, third party ACQ and TP-7.
        /// </summary>
        private static Task<XElement> AbortTransactionAcq(int pump, string transactionGuid)
        {
            return SiteSocketTests.SoapAsync("AbortTransactionAcq", "<cardAcceptorID>" + CardAcceptorId + "</cardAcceptorID><workstationID>" + WorkstationId + "</workstationID><pumpID>" + pump
                + "</pumpID><TransactionGuid>" + transactionGuid + "</TransactionGuid><thirdParty>ACQ</thirdParty><ThirdPartyTransactionID>TP-7</ThirdPartyTransactionID>");
        }

        /// <summary>
        /// A user's reservation sends userID; a third party's sends thirdParty ACQ instead. Both
        /// send the card acceptor and the station Guid.
        /// </summary>
        private Task<XElement> ReserveIndoor(bool thirdParty)
        {
            return SiteSocketTests.SoapAsync("ReserveIndoor", (thirdParty ? "" : "<userID>" + user.Id + "</userID>") + "<cardAcceptorID>" + CardAcceptorId + "</cardAcceptorID><stationGuid>" + station.Guid
                + "</stationGuid>" + (thirdParty ? "<thirdParty>ACQ</thirdParty>" : ""));
        }

        // The site's card transaction for the sale the reservation's match code names
        private static void CardTransaction(SiteConnection site, string requestId, XElement reservation)
        {
            // Uses the TransactionMatchCode from the reservation's SOAP answer and a total of
            // 31.40 CHF. The wait at the end leaves callers with the row in a known state before
            // they send the app's authorisation.
            site.Send(new CardServiceRequest
            {
                RequestType = CardRequestType.CardTransaction, RequestID = requestId, WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                POSData = new CardServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow, TransactionMatchCode = SiteSocketTests.Member(reservation, "TransactionMatchCode") },
                TotalAmount = new CardServiceRequestTotalAmount { Currency = CurrencyCode.CHF, Value = 31.40m }
            });
            Assert.True(Eventually(() => IndoorTransaction().Status == "WAITING_FOR_MOBILEAUTH_RESPONSE"));
        }

        // The active transaction of the indoor sale (the one with a match code)
        private static TransactionActiveStatu IndoorTransaction()
        {
            // Single with the predicate throws when no row, or more than one row, has a match
            // code, so callers hold at most one indoor sale at a time.
            return ActiveTransactions().Single(t => t.TransactionMatchCode != null);
        }

        /// <summary>
        /// Checks a failed CardTransaction answer: it echoes the request ID, workstation and card
        /// acceptor, and carries the given action code and text.
        /// </summary>
        private static void Refused(CardServiceResponse response, string requestId, string actionCode, string actionCodeText)
        {
            Assert.Equal(new object[] { CardRequestType.CardTransaction, requestId, WorkstationId, CardAcceptorId, RequestResultType.Failure, actionCode, actionCodeText },
                new object[] { response.RequestType, response.RequestID, response.WorkstationID, response.CardAcceptorID, response.OverallResult, response.Tender.Authorization.ActionCode, response.Tender.Authorization.ActionCodeText });
        }

        [Fact]
        public void AbortTransactionAcq_is_refused_while_the_site_is_logged_off_aborts_a_pump_at_the_site_and_fails_when_the_site_does_not_answer()
        {
            // With no site logged in, even an unknown Guid gets 1011.
            Assert.Equal("failure 1011", Status(AbortTransactionAcq(1, Guid.NewGuid().ToString()).Result));

            using (var site = LoggedInSite())
            {
                // The reservation is granted inside ReservedForThirdParty before the abort starts,
                // so the abort request is the next message the site reads.
                var abort = AbortTransactionAcq(1, ReservedForThirdParty(site));
                var request = site.Receive<UnsolicitedRequest>();
                // The abort gets ID 43, refers to the reservation's 42 and carries the third
                // party's TP-7.
                Assert.Equal(new object[] { UnsolicitedRequestType.AbortRequest, "43", "42", "1", "TP-7" },
                    new object[] { request.RequestType, request.RequestID, request.ReferenceNumber, request.POSData.PumpNumber, request.Tender.Authorization.ThirdPartyTransactionID });
                // The row is marked ABORTED with its request ID before the site answers.
                Assert.Equal(new object[] { "ABORTED", 43 }, new object[] { ActiveTransaction().Status, ActiveTransaction().AbortRequestID });
                Grant(site, request, null);
                Assert.Equal("success 000", Status(abort.Result));
                // After the site's answer the active row goes, while the stored transaction keeps
                // ABORTED and gets an end time.
                Assert.True(Eventually(() => ActiveTransaction() == null));
                Assert.Equal("ABORTED", StoredTransaction().Status);
                Assert.NotNull(StoredTransaction().EndDateTime);

                // the site does not answer the abort of the next reservation in time: the third party gets the timeout, the reservation is dropped
                GeneralSettings.AbortTransactionTimeoutInSeconds = 1;
                // A second reservation, started and granted before the abort, whose abort request
                // is then left unanswered.
                abort = AbortTransactionAcq(1, ReservedForThirdParty(site));
                Assert.Equal(UnsolicitedRequestType.AbortRequest, site.Receive<UnsolicitedRequest>().RequestType);
                // The timed-out abort answers 1024, yet its row is removed.
                Assert.Equal("failure 1024", Status(abort.Result));
                Assert.Null(ActiveTransaction());
            }
        }

        [Fact]
        public void AbortTransactionAcq_for_an_indoor_sale_refuses_the_card_transaction_the_site_waits_for()
        {
            using (var site = LoggedInSite())
            {
                // Third-party indoor reservation, followed by the site's card transaction 20,
                // which leaves the site waiting for an answer.
                CardTransaction(site, "20", ReserveIndoor(true).Result);
                // Pump 0 with the Guid of the transaction that the reservation started.
                var abort = AbortTransactionAcq(0, StoredTransaction().Guid.ToString());
                // Instead of an abort request, the site gets a refusal of its pending card
                // transaction 20, with action code 199.
                Refused(site.Receive<CardServiceResponse>(), "20", "199", "Aborted by MobileApp");
                Assert.Equal("success 000", Status(abort.Result));
                Assert.Null(ActiveTransaction());
                var aborted = StoredTransaction();
                // The aborted sale stores action code 199 and no amount.
                Assert.Equal(new object[] { "ABORTED", "199", null }, new object[] { aborted.Status, aborted.ActionCode, aborted.TotalAmount });
            }
        }

        [Fact]
        public void AcquirePump_is_refused_while_the_site_is_logged_off_and_reserves_and_authorises_the_pump_of_a_PoP_at_the_site()
        {
            // The pump is named by PoP ID and pump number only; with no site logged in the answer
            // is 1011.
            var acquisition = SiteSocketTests.SoapAsync("AcquirePump", "<popID>POP1</popID><pumpID>2</pumpID><Correlation_ID>C-9</Correlation_ID>");
            Assert.Equal("failure 1011", Status(acquisition.Result));

            using (var site = LoggedInSite())
            {
                acquisition = SiteSocketTests.SoapAsync("AcquirePump", "<popID>POP1</popID><pumpID>2</pumpID><Correlation_ID>C-9</Correlation_ID>");
                var reserve = site.Receive<UnsolicitedRequest>();
                Assert.Equal(new object[] { UnsolicitedRequestType.ReservePump, "42", "2" }, new object[] { reserve.RequestType, reserve.RequestID, reserve.POSData.PumpNumber });
                // The row keeps the correlation ID C-9 but has neither a third party nor a user.
                Assert.Equal(new object[] { "C-9", null, null }, new object[] { ActiveTransaction().Correlation_ID, ActiveTransaction().ThirdParty, ActiveTransaction().UserId });
                Grant(site, reserve, null);

                // the server authorises the pump as soon as it has sent the MobileAuth
                var mobileAuth = site.Receive<UnsolicitedRequest>();
                // Result is read only after the MobileAuth has been received; the SOAP answer does
                // not wait for the site's answer to it.
                Assert.Equal("success 000", Status(acquisition.Result));
                Assert.Equal(new object[] { UnsolicitedRequestType.MobileAuth, "43", "42", "2", "ryd", CardEntryModeType.MPPA },
                    new object[] { mobileAuth.RequestType, mobileAuth.RequestID, mobileAuth.ReferenceNumber, mobileAuth.POSData.PumpNumber, mobileAuth.CardValues[0].CardCircuit, mobileAuth.CardValues[0].CardEntryMode });
                // the card of the acquisition: the server's prefix, the time in digits, the filler
                Assert.Matches("^9998040[0-9]{12}F{16}$", mobileAuth.CardValues[0].CardID);
                // The generated card ID is stored on the active row as well.
                Assert.Equal(new object[] { "WAITING_FOR_MOBILEAUTH_RESPONSE", 43, mobileAuth.CardValues[0].CardID }, new object[] { ActiveTransaction().Status, ActiveTransaction().MobileAuthRequestID, ActiveTransaction().CardId });

                Grant(site, mobileAuth, null);
                // The grant moves the active row to STARTED; the stored transaction then holds
                // C-9, pump 2, ID 43 and the same card ID.
                Assert.True(Eventually(() => ActiveTransaction().Status == "STARTED"));
                var transaction = StoredTransaction();
                Assert.Equal(new object[] { "IN_PROGRESS", "C-9", 2, 43, mobileAuth.CardValues[0].CardID, ActiveTransaction().TransactionGuid },
                    new object[] { transaction.Status, transaction.Correlation_ID, transaction.PumpNumber, transaction.MobileAuthRequestID, transaction.CardId, transaction.Guid });
                // A pool entry keyed by the transaction Guid shows that its timeout timer was
                // started; removing it keeps the timer from running on after the test.
                Assert.True(Eventually(() => TransactionTimeoutTimerPool._timerPool.ContainsKey(transaction.Guid)));
                TransactionTimeoutTimerPool.RemoveElement(transaction.Guid);
            }
        }

        [Fact]
        public void ReserveIndoor_is_refused_without_a_logged_in_indoor_terminal_repeats_a_recent_reservation_and_the_reservations_of_a_user_and_a_third_party_are_aborted_without_the_sites_card_transaction()
        {
            // Without a logged-in site there is no indoor terminal to use: failure 1.
            Assert.Equal("failure 1", Status(ReserveIndoor(false).Result));

            using (LoggedInSite())
            {
                // Two seconds is enough for the checks below and short enough for the final wait
                // on both reservations.
                GeneralSettings.CardTransactionTimeoutInSeconds = 2;
                var reservation = ReserveIndoor(false).Result;
                Assert.Equal("success 000", Status(reservation));
                var reserved = ActiveTransaction();
                // The match code is 15 uppercase letters or digits.
                Assert.Matches("^[A-Z0-9]{15}$", reserved.TransactionMatchCode);
                // A user's indoor reservation has ID 42 and the session's AID, and it has no
                // workstation and no transaction yet.
                Assert.Equal(new object[] { reserved.TransactionMatchCode, "INDOOR_RESERVED", user.Id, 42, "A0000001", null, null },
                    new object[] { SiteSocketTests.Member(reservation, "TransactionMatchCode"), reserved.Status, reserved.UserId, reserved.ReservePumpRequestID, reserved.AID, reserved.WorkstationID, reserved.TransactionGuid });
                // the app asks again within the minute: the same reservation
                reservation = ReserveIndoor(false).Result;
                // The repeat returns the same match code and makes no second row.
                Assert.Equal(new[] { "success 000", reserved.TransactionMatchCode }, new[] { Status(reservation), SiteSocketTests.Member(reservation, "TransactionMatchCode") });
                Assert.Equal(reserved.Guid, ActiveTransaction().Guid);

                // the third party's reservation starts its transaction as well
                reservation = ReserveIndoor(true).Result;
                // Index 1 is the third party's reservation, ID 43, because the rows are sorted by
                // request ID.
                var forThirdParty = ActiveTransactions()[1];
                // SingleOrDefault holds because only the third party's reservation has started a
                // transaction.
                var transaction = StoredTransaction();
                Assert.Equal(new object[] { "success 000", SiteSocketTests.Member(reservation, "TransactionMatchCode"), "INDOOR_RESERVED", 43, "ACQ", transaction.Guid },
                    new object[] { Status(reservation), forThirdParty.TransactionMatchCode, forThirdParty.Status, forThirdParty.ReservePumpRequestID, forThirdParty.ThirdParty, forThirdParty.TransactionGuid });
                Assert.Equal(new object[] { "STARTED", "ACQ", forThirdParty.TransactionMatchCode }, new object[] { transaction.Status, transaction.ExternalCustomer, transaction.TransactionMatchCode });

                // the site sends no card transaction: the timers abort both reservations
                Assert.True(Eventually(() => ActiveTransactions().All(t => t.Status == "ABORTED")));
            }
        }

        [Fact]
        public void AuthorizeIndoor_is_refused_without_the_sites_card_transaction_and_answers_it_with_the_users_card_and_mileage_while_a_pump_of_the_site_is_in_use()
        {
            // Without the site's card transaction there is no sale to authorise: 1035.
            Assert.Equal("failure 1035", Status(SiteSocketTests.SoapAsync("AuthorizeIndoor", "<userID>" + user.Id + "</userID><PIN></PIN><mileage>12345</mileage>").Result));

            // a third party's fuelling at pump 1 goes on meanwhile
            Db.Add(new TransactionActiveStatu { Guid = Guid.NewGuid(), CardAcceptorID = CardAcceptorId, WorkstationID = WorkstationId, PumpNumber = 1, ThirdParty = "ACQ", Status = "STARTED", ReservePumpRequestTime = DateTime.UtcNow });
            // The pump 1 row added above stays active during the sale, so the sale's row is read
            // with IndoorTransaction.
            using (var site = LoggedInSite())
            {
                CardTransaction(site, "20", ReserveIndoor(false).Result);
                var transaction = StoredTransaction();
                // The card transaction already gives the stored transaction SUCCEEDED, the 31.40
                // CHF, the user, the default card and ID 42.
                Assert.Equal(new object[] { "SUCCEEDED", 31.40m, "CHF", user.Id, card.Guid, 42, transaction.Guid },
                    new object[] { transaction.Status, transaction.TotalAmount, transaction.Currency, transaction.UserId, transaction.CardGuid, transaction.MobileAuthRequestID, IndoorTransaction().TransactionGuid });

                var authorization = SiteSocketTests.SoapAsync("AuthorizeIndoor", "<userID>" + user.Id + "</userID><PIN></PIN><mileage>12345</mileage>");
                var response = site.Receive<CardServiceResponse>();
                // The answer to card transaction 20 carries CardID "PAN;TRACK=Track", the mileage
                // in InString as ODO=12345, and the layout's group code FLEET as circuit.
                Assert.Equal(new object[] { CardRequestType.CardTransaction, "20", RequestResultType.Success, "7077001234567890;TRACK=7077001234567890=2512", "ODO=12345", "FLEET", "MPPA" },
                    new object[] { response.RequestType, response.RequestID, response.OverallResult, response.CardValues.CardID, response.CardValues.InString, response.CardValues.CardCircuit, response.CardValues.CardEntryMode });
                Assert.Equal("success 000", Status(authorization.Result));
                var waiting = IndoorTransaction();
                // The sale now has ID 43, the mileage, the card's PAN and the workstation.
                Assert.Equal(new object[] { "WAITING_FOR_RECEIPT", 43, "12345", card.PAN, WorkstationId }, new object[] { waiting.Status, waiting.MobileAuthRequestID, waiting.Odometer, waiting.CardId, waiting.WorkstationID });
                // the server now waits for the site's receipt
                Assert.True(TransactionTimeoutTimerPool.RemoveElement(transaction.Guid));
            }
        }

        [Fact]
        public void AuthorizeIndoorThirdParty_is_refused_for_an_unknown_transaction_and_answers_the_sites_card_transaction_with_the_mobile_application()
        {
            using (var site = LoggedInSite())
            {
                CardTransaction(site, "20", ReserveIndoor(true).Result);
                var transaction = StoredTransaction();
                // A random Guid names no sale: 1035, and the pending card transaction is left
                // waiting.
                Assert.Equal("failure 1035", Status(SiteSocketTests.SoapAsync("AuthorizeIndoorThirdParty", "<CardAcceptorId>" + CardAcceptorId + "</CardAcceptorId><MobileApplicationId>ACQ</MobileApplicationId><TransactionGuid>"
                    + Guid.NewGuid() + "</TransactionGuid>").Result));

                var authorization = SiteSocketTests.SoapAsync("AuthorizeIndoorThirdParty", "<CardAcceptorId>" + CardAcceptorId + "</CardAcceptorId><MobileApplicationId>ACQ</MobileApplicationId><TransactionGuid>"
                    + transaction.Guid + "</TransactionGuid>");
                var response = site.Receive<CardServiceResponse>();
                // For a third party the answer has no card ID, and circuit ACQ.
                Assert.Equal(new object[] { "20", RequestResultType.Success, null, "ACQ", "MPPA" },
                    new object[] { response.RequestID, response.OverallResult, response.CardValues.CardID, response.CardValues.CardCircuit, response.CardValues.CardEntryMode });
                Assert.Equal("success 000", Status(authorization.Result));
                Assert.Equal(new object[] { "WAITING_FOR_RECEIPT", 43, "SUCCEEDED", 31.40m }, new object[] { ActiveTransaction().Status, ActiveTransaction().MobileAuthRequestID, StoredTransaction().Status, StoredTransaction().TotalAmount });
                // As for the user's sale, a pooled timer now waits for the receipt.
                Assert.True(TransactionTimeoutTimerPool.RemoveElement(transaction.Guid));
            }
        }

        [Fact]
        public void A_repeated_indoor_reservation_of_a_user_and_of_a_third_party_leaves_no_timer_that_aborts_the_authorised_sale()
        {
            // Both timeouts are three seconds, so the four-second sleep below outlasts any timer
            // left over from the first reservation or the first card transaction.
            GeneralSettings.CardTransactionTimeoutInSeconds = 3;
            GeneralSettings.AuthorizeCardValueTimeoutInSeconds = 3;
            using (var site = LoggedInSite())
            {
                foreach (var thirdParty in new[] { false, true })
                {
                    // First reservation awaited; the second call repeats it and its answer is
                    // used.
                    ReserveIndoor(thirdParty).Wait();
                    var reservation = ReserveIndoor(thirdParty).Result;
                    // the site sends its card transaction twice
                    CardTransaction(site, "20", reservation);
                    // Same request ID 20 a second time.
                    CardTransaction(site, "20", reservation);
                    var transaction = StoredTransaction();
                    var authorization = thirdParty
                        ? SiteSocketTests.SoapAsync("AuthorizeIndoorThirdParty", "<CardAcceptorId>" + CardAcceptorId + "</CardAcceptorId><MobileApplicationId>ACQ</MobileApplicationId><TransactionGuid>" + transaction.Guid + "</TransactionGuid>")
                        : SiteSocketTests.SoapAsync("AuthorizeIndoor", "<userID>" + user.Id + "</userID><PIN></PIN><mileage>12345</mileage>");
                    Assert.Equal(RequestResultType.Success, site.Receive<CardServiceResponse>().OverallResult);
                    Assert.Equal("success 000", Status(authorization.Result));

                    // Four seconds passes both three-second timeouts; a leftover timer would have
                    // aborted the sale by now.
                    Thread.Sleep(4000);
                    Assert.Equal("WAITING_FOR_RECEIPT", ActiveTransaction().Status);
                    Assert.True(TransactionTimeoutTimerPool.RemoveElement(transaction.Guid));
                    using (var db = new MPPAEntities())
                    {
                        // Clears the round's rows so that in the next round StoredTransaction and
                        // ActiveTransaction find only that round's data.
                        db.TransactionActiveStatus.RemoveRange(db.TransactionActiveStatus);
                        db.Transactions.RemoveRange(db.Transactions);
                        db.SaveChanges();
                    }
                }
            }
        }

        [Fact]
        public void Without_the_apps_authorisation_the_authorize_indoor_timers_refuse_the_sites_card_transaction_of_a_user_and_of_a_third_party()
        {
            // One-second authorise timeout for every card transaction in this test.
            GeneralSettings.AuthorizeCardValueTimeoutInSeconds = 1;
            using (var site = LoggedInSite())
            {
                // a card transaction whose match code names no sale is refused, and starts no timer for the user's reservation
                ReserveIndoor(false).Wait();
                // Match code UNKNOWN names no reservation.
                site.Send(new CardServiceRequest
                {
                    RequestType = CardRequestType.CardTransaction, RequestID = "19", WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                    POSData = new CardServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow, TransactionMatchCode = "UNKNOWN" }
                });
                Refused(site.Receive<CardServiceResponse>(), "19", "194", "Transaction matching failed");
                // Two seconds outlasts the one-second timeout; the reservation is still
                // INDOOR_RESERVED, so no timer ran on it.
                Thread.Sleep(2000);
                Assert.Equal("INDOOR_RESERVED", ActiveTransaction().Status);

                foreach (var thirdParty in new[] { false, true })
                {
                    // Each round uses its own card transaction request ID.
                    var requestId = thirdParty ? "21" : "20";
                    // No app authorisation follows, so the timer answers the card transaction with
                    // 199 "Aborted by timer".
                    CardTransaction(site, requestId, ReserveIndoor(thirdParty).Result);
                    Refused(site.Receive<CardServiceResponse>(), requestId, "199", "Aborted by timer");
                    Assert.True(Eventually(() => ActiveTransaction() == null));
                    var aborted = StoredTransaction();
                    Assert.Equal(new object[] { "ABORTED", "199", null }, new object[] { aborted.Status, aborted.ActionCode, aborted.TotalAmount });
                    using (var db = new MPPAEntities())
                    {
                        // Removes the round's aborted transaction so that the next round's Single
                        // finds only its own.
                        db.Transactions.Remove(db.Transactions.Single());
                        db.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// The user's own ReservePump for pump 1 with preAuthAmount 50.
        /// </summary>
        private Task<XElement> ReservePump()
        {
            return SiteSocketTests.SoapAsync("ReservePump", "<userGuid>" + user.Id + "</userGuid><cardAcceptorID>" + CardAcceptorId + "</cardAcceptorID><workstationID>" + WorkstationId
                + "</workstationID><pumpID>1</pumpID><preAuthAmount>50</preAuthAmount>");
        }

        [Fact]
        public void A_reservation_the_app_does_not_authorise_in_time_is_dropped_by_the_PIN_card_and_the_mileage_card_timers()
        {
            GeneralSettings.AuthorizeCardValueTimeoutInSeconds = 1;
            GeneralSettings.AuthorizeMileageTimeoutInSeconds = 1;
            using (var site = LoggedInSite())
            {
                // Round one makes the card ask for a PIN and round two for mileage, so each round
                // runs a different timer.
                foreach (var mileage in new[] { false, true })
                {
                    using (var db = new MPPAEntities())
                    {
                        var stored = db.Cards.Single();
                        stored.RequestPIN = !mileage;
                        stored.RequestMileage = mileage;
                        db.SaveChanges();
                    }
                    var reservation = ReservePump();
                    Grant(site, site.Receive<UnsolicitedRequest>(), "000");
                    Assert.Equal("success 000", Status(reservation.Result));
                    // No AuthorizCard is sent, so the one-second timer of that round removes the
                    // reservation.
                    Assert.True(Eventually(() => ActiveTransaction() == null));
                }
            }
        }

        [Fact]
        public void A_PSP_payer_whose_card_the_site_does_not_take_in_time_is_aborted_at_the_site_and_cancelled_at_SaferPay_by_the_reservation_timer()
        {
            GeneralSettings.AuthorizeCardPSPTimeoutInSeconds = 3;
            // SaferPay stub for the user; it records each request and is stopped in finally even
            // when an assert fails.
            var saferPay = SaferPayAccount(user.Id);
            try
            {
                using (var site = LoggedInSite())
                {
                    var reservation = ReservePump();
                    Grant(site, site.Receive<UnsolicitedRequest>(), "000");
                    Assert.Equal("success 000", Status(reservation.Result));
                    // the reservation's timer runs on; the app's authorisation waits for the site longer than it, so that the timer
                    // (started first, with the same timeout in the service) runs while the app waits
                    Assert.True(Eventually(() => OPTReservePumpTimeoutTimerPool._timerPool.ContainsKey(user.Id)));
                    // Raised only after the reservation's timer is pooled with three seconds, so
                    // the app's call outlasts it.
                    GeneralSettings.AuthorizeCardPSPTimeoutInSeconds = 6;
                    // App authorisation of the user's reservation with mileage -1; it is left
                    // running as a task.
                    var authorization = SiteSocketTests.SoapAsync("AuthorizCard", "<userGuid>" + user.Id + "</userGuid><mileage>-1</mileage>");
                    Assert.Equal(UnsolicitedRequestType.MobileAuth, site.Receive<UnsolicitedRequest>().RequestType);
                    PaymentTransaction payment;
                    using (var db = new MPPAEntities())
                    {
                        // A single payment row, already AUTHORIZED at SaferPay once the MobileAuth
                        // has been sent.
                        payment = db.PaymentTransactions.Single();
                    }
                    Assert.Equal("AUTHORIZED", payment.TransactionStatus);

                    // the site leaves the MobileAuth unanswered: the reservation's timer asks the site to abort
                    var abort = site.Receive<UnsolicitedRequest>();
                    // The timer's abort gets ID 44 and refers to MobileAuth 43.
                    Assert.Equal(new object[] { UnsolicitedRequestType.AbortRequest, "44", "43" }, new object[] { abort.RequestType, abort.RequestID, abort.ReferenceNumber });
                    Grant(site, abort, null);

                    // the app's authorisation ends in the timeout; the authorised payment is cancelled at SaferPay
                    Assert.Equal("failure 1020", Status(authorization.Result));
                    Assert.Null(ActiveTransaction());
                    // the timer's abort cancels the authorised payment at SaferPay. The timer then cancels it itself; when it still finds the
                    // reservation (the site's abort answer deletes it at the same time) SaferPay refuses that cancel, the payment is ABORTED
                    Assert.True(Eventually(() => saferPay.Requests.Count >= 3));
                    var requests = saferPay.Requests.ToArray();
                    // Initialize, Authorize and the first Cancel, in that order.
                    Assert.Equal(new[] { "Payment/v1/Transaction/Initialize", "Payment/v1/Transaction/Authorize", "Payment/v1/Transaction/Cancel" }, requests.Take(3).Select(r => r.Path));
                    // Each request from the third on is a Cancel of this payment's TransactionId.
                    Assert.All(requests.Skip(2), r => Assert.Equal("Payment/v1/Transaction/Cancel " + payment.TransactionId, r.Path + " " + r.Body.SelectToken("TransactionReference.TransactionId")));
                    using (var db = new MPPAEntities())
                    {
                        // Either status is accepted, because the outcome depends on whether the
                        // timer still finds the reservation.
                        Assert.Contains(db.PaymentTransactions.Single().TransactionStatus, new[] { "CANCELLED", "ABORTED" });
                    }
                }
            }
            finally
            {
                saferPay.Stop();
            }
        }

        [Fact]
        public void A_Blik_sale_without_the_sites_receipt_is_aborted_by_its_timer()
        {
            using (var db = new MPPAEntities())
            {
                // The mandator's Blik credentials are set before the site's payment.
                db.Mandators.Single().APIusernameBlik = "blik-user";
                db.Mandators.Single().APIpasswordBlik = "blik-secret";
                db.SaveChanges();
            }
            // One-second receipt timeout, so the sale is aborted soon after it succeeds.
            GeneralSettings.IndoorReceiptTimeoutInSeconds = 1;
            // PayLane stub on port 8807, started before the site pays and stopped in finally.
            var payLane = new PayLaneServer(8807);
            payLane.Start();
            try
            {
                using (var site = LoggedInSite())
                {
                    // The site sends a Blik payment of 25.50 with request ID 11.
                    site.Send(BlikPayment("11", "123456", 25.50m));
                    Assert.Equal(RequestResultType.Success, site.Receive<CardServiceResponse>().OverallResult);
                    // The sale succeeds and then waits for a receipt that never comes.
                    Assert.Equal("BLIK_SUCCEEDED", StoredTransaction().Status);

                    Assert.True(Eventually(() => ActiveTransaction() == null));
                    // The timer's abort keeps the amount of 25.50 and sets action code 199.
                    Assert.Equal(new object[] { "ABORTED", "199", 25.50m }, new object[] { StoredTransaction().Status, StoredTransaction().ActionCode, StoredTransaction().TotalAmount });
                }
            }
            finally
            {
                payLane.Stop();
            }
        }
    }
}
