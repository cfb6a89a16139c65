/*
 * Tests the running socket service end to end: each test calls a SOAP entry point or sends a
 * message over a logged-in site connection, then checks what the site receives, the database rows
 * and the static timer pools. The constructor runs before every test and rebuilds one mandator,
 * station, terminal, user and card, so request ids the server issues start from the mandator's
 * counter of 41. Helpers imported statically (LoggedInSite, Request, Grant, ActiveTransaction,
 * Status, Db) do the connecting, answering and reading. The timer pools and GeneralSettings are
 * static, so tests remove the timers they start and restore settings in finally blocks to keep
 * them from acting in later tests.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.datamodel;
using MPPA.Stubs.PayLane;
using MPPA.Tests.Data;
using Xunit;
using static MPPA.Tests.Service.ServiceFixture;
using static MPPA.Tests.Service.SiteJobTests;

namespace MPPA.Tests.Service
{
    // The mobile app's mileage, post-payment and card-service requests, the IxdeVik card authorisation with its timeout, the site's
    // NozzleLift and Validation events, its card-service abort (with the Blik refund at PayLane) and its answer to a card transaction,
    // and the socket refresh timer.
    [Collection("db")]
    public class SiteMessageJobTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// Only the refresh-timer test uses the fixture directly, to call the service's private
        /// timer handler by name.
        /// </summary>
        private readonly ServiceFixture service;
        /// <summary>
        /// LastMessageRequestID 41 is the counter the tests' expected ids follow: the first request
        /// the server numbers for this mandator is expected as 42, the next as 43. xUnit builds a
        /// new instance per test, so each test gets a fresh Guid.
        /// </summary>
        private readonly Mandator mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Mandator", HBInterval = 5, CountryGuid = Guid.NewGuid(), LastMessageRequestID = 41 };
        /// <summary>
        /// The user and card are kept as fields because the helper builders and the SOAP parameters
        /// need their ids.
        /// </summary>
        private readonly AspNetUser user;
        private readonly Card card;

        // A mandator, its station with one terminal holding the site's certificate and pump 1; a user of the mandator with a mobile session
        // and a fleet card (layout, system type, the vehicle's IMEI with its mileage) that asks for no PIN
        public SiteMessageJobTests(ServiceFixture service)
        {
            this.service = service;
            // Called before any row of this test is added; the tests' Single() queries and
            // ActiveTransaction() assume the tables then hold only the rows added here and in the
            // test itself.
            Db.Reset();

            // The terminal is found by WorkstationId and carries the thumbprint of
            // SiteCertificate, computed by the fixture.
            var terminal = new Terminal { Guid = Guid.NewGuid(), WorkstationID = WorkstationId, CertificateThumbprint = ServiceFixture.Thumbprint(SiteCertificate) };
            // Pump number 1 is what the tests expect as POSData.PumpNumber ("1") in every message
            // the server sends the site.
            terminal.Pumps.Add(new Pump { Guid = Guid.NewGuid(), PumpNumber = 1, PumpIdentifier = "P1" });
            var station = new Station { Guid = Guid.NewGuid(), CardAcceptorID = CardAcceptorId, Name = "Alpha", MandatorGuid = mandator.Guid };
            station.Terminals.Add(terminal);
            // The user belongs to the same mandator as the station and card.
            user = new AspNetUser { Id = Guid.NewGuid().ToString(), UserName = "driver", MandatorGuid = mandator.Guid };
            // The mileage 12345.6 reappears in the MobileAuth the site receives, as InString
            // "ODO=12345.6".
            var imei = new IMEI { Guid = Guid.NewGuid(), IMEIID = "IMEI-V1", Mileage = 12345.6m };
            // RequestPIN is left unset here; the mileage test later sets it to true. PAN and Track
            // show up together in the CardID the site receives,
            // "7001230000000017;TRACK=7001230000000017=2812", and GroupCode "FLEET" as the
            // CardCircuit.
            card = new Card
            {
                Guid = Guid.NewGuid(), MandatorGuid = mandator.Guid, PAN = "7001230000000017", Track = "7001230000000017=2812", IMEIGuid = imei.Guid,
                CardLayout = new CardLayout { Guid = Guid.NewGuid(), CardTypesGuid = Guid.NewGuid(), Number = 1, GroupCode = "FLEET" },
                CardSystemType = new CardSystemType { Guid = Guid.NewGuid(), Number = "1", Description = "Vehicle card" }
            };

            // The user's link to the card is marked as default, and the session is valid for one
            // hour from now.
            Db.Add(mandator, station, user, card, imei,
                new AspNetUsers_Cards { Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, IsDefault = true },
                new Session { Guid = Guid.NewGuid(), UserGuid = user.Id, DeviceIMEI = "IMEI1", AID = "A0000001", IsPSP = false, CreationTime = DateTime.UtcNow, ExpirationTime = DateTime.UtcNow.AddHours(1) });
        }


        // The user's transaction at pump 1, reserved by request 42; started: the transaction it started (its MobileAuth request and guid)
        private TransactionActiveStatu UsersTransaction(string status, Transaction started = null)
        {
            // ReservePumpRequestID is fixed at 42; without started, MobileAuthRequestID and
            // TransactionGuid stay null, as for a transaction not yet begun.
            return new TransactionActiveStatu
            {
                Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, CardAcceptorID = CardAcceptorId, WorkstationID = WorkstationId, PumpNumber = 1,
                ReservePumpRequestID = 42, Status = status, ReservePumpRequestTime = DateTime.UtcNow, MobileAuthRequestID = started?.MobileAuthRequestID, TransactionGuid = started?.Guid
            };
        }

        // The site logs off: the server then holds no connection of it
        private static void LogOff(SiteConnection site)
        {
            // The logoff is request "2"; its answer can arrive before the server drops the
            // connection from its pool, so the pool is polled until the entry is gone.
            Assert.Equal(RequestResultType.Success, site.Request(Request(ServiceRequestType.Logoff, "2")).OverallResult);
            Assert.True(ServiceFixture.Eventually(() => ServiceFixture.PoolEntry(CardAcceptorId, WorkstationId) == null));
        }

        /// <summary>
        /// Connects and logs off at once, so the server has seen the site but holds no live
        /// connection; tests use it for the logged-off refusals and the refresh-timer test to show
        /// a new connection is accepted.
        /// </summary>
        private static void LoggedOffSite()
        {
            using (var site = LoggedInSite())
            {
                LogOff(site);
            }
        }

        // The next message the server sends the site is the answer to this diagnosis: it sent nothing before
        private static void NothingElseSent(SiteConnection site)
        {
            // Diagnosis request "99" is answered in order with any earlier outgoing message, so if
            // the first message read back is the Diagnosis answer, the server had queued nothing
            // for the site.
            Assert.Equal(ServiceRequestType.Diagnosis, site.Request(Request(ServiceRequestType.Diagnosis, "99")).RequestType);
        }

        /// <summary>
        /// Three stages: no transaction, a reservation with no site connected, and a connected site
        /// with a card first without and then with a PIN.
        /// </summary>
        [Fact]
        public void AuthorizeMileageCard_from_the_mobile_app_waits_for_the_sites_MobileAuth_and_is_refused_while_the_site_is_logged_off()
        {
            // The call carries only the user id; the server finds the transaction and card through
            // it.
            string parameters = "<userID>" + user.Id + "</userID>";
            try
            {
                // the user has no transaction
                Assert.Equal("failure 1034", Status(SiteSocketTests.SoapAsync("AuthorizeMileageCard", parameters).Result));
                // A reservation exists now but no site is connected: the expected code changes
                // from 1034 to 1011.
                Db.Add(UsersTransaction("PUMP_RESERVED"));
                Assert.Equal("failure 1011", Status(SiteSocketTests.SoapAsync("AuthorizeMileageCard", parameters).Result));

                using (var site = LoggedInSite())
                {
                    // With the site connected the same call succeeds.
                    Assert.Equal("success 000", Status(SiteSocketTests.SoapAsync("AuthorizeMileageCard", parameters).Result));

                    // a card without PIN: the server waits for the site's MobileAuth; it sent the site nothing
                    Assert.True(OPTReservePumpTimeoutTimerPool._timerPool.ContainsKey(user.Id));
                    // The reservation timer is keyed by the user id; without a PIN on the card no
                    // AuthorizeMileage timer is started and the status stays unchanged.
                    Assert.False(AuthorizeMileageTimeoutTimerPool._timerPool.ContainsKey(user.Id));
                    Assert.Equal("PUMP_RESERVED", ActiveTransaction().Status);
                    NothingElseSent(site);

                    // a card with PIN: the server waits for the PIN as long as for a card value
                    using (var db = new MPPAEntities())
                    {
                        // Single() works because the constructor added exactly one card.
                        db.Cards.Single().RequestPIN = true;
                        db.SaveChanges();
                    }
                    // The second call runs against the same reservation, now for a card that asks
                    // for a PIN.
                    Assert.Equal("success 000", Status(SiteSocketTests.SoapAsync("AuthorizeMileageCard", parameters).Result));
                    // This time the AuthorizeMileage timer exists, keyed by the user id like the
                    // reservation timer.
                    Assert.True(AuthorizeMileageTimeoutTimerPool._timerPool.ContainsKey(user.Id));
                }
            }
            finally
            {
                // Both pools are static and keyed by user id; their entries are removed whether or
                // not the asserts passed.
                OPTReservePumpTimeoutTimerPool.RemoveElement(user.Id);
                AuthorizeMileageTimeoutTimerPool.RemoveElement(user.Id);
            }
        }

        [Fact]
        public void AuthorizePostPayment_sends_the_site_a_card_transaction_for_the_fuelled_amount_which_the_site_answers_and_is_refused_while_the_site_is_logged_off()
        {
            // The earlier transaction: MobileAuthRequestID 50 and 42.37 CHF, the amount and
            // currency the card transaction must carry.
            var transaction = new Transaction { Guid = Guid.NewGuid(), UserId = user.Id, MobileAuthRequestID = 50, Status = "SUCCEEDED", TotalAmount = 42.37m, Currency = "CHF" };
            // The active record points at that transaction through its MobileAuthRequestID and
            // TransactionGuid.
            var waiting = UsersTransaction("WAITING_FOR_POST_PAYMENT", transaction);
            waiting.IsPostPayment = true;
            // Empty PIN and mileage 12346: these end up as EncryptedPIN "" and Odometer "12346" on
            // the active record.
            string parameters = "<userGuid>" + user.Id + "</userGuid><PIN></PIN><mileage>12346</mileage>";
            try
            {
                // without a transaction of the user nothing is sent
                Assert.Equal("failure 1029", Status(SiteSocketTests.SoapAsync("AuthorizePostPayment", parameters).Result));
                Db.Add(transaction, waiting);
                // The site has logged in and off, so the server knows it but has no connection to
                // send on.
                LoggedOffSite();
                Assert.Equal("failure 1029", Status(SiteSocketTests.SoapAsync("AuthorizePostPayment", parameters).Result));
                // The refused call leaves the record as it was: status and MobileAuthRequestID 50
                // unchanged.
                Assert.Equal(new object[] { "WAITING_FOR_POST_PAYMENT", 50 }, new object[] { ActiveTransaction().Status, ActiveTransaction().MobileAuthRequestID });

                using (var site = LoggedInSite())
                {
                    // Started without waiting, so the test can read the request the server sends
                    // the site before checking the call's result.
                    var payment = SiteSocketTests.SoapAsync("AuthorizePostPayment", parameters);

                    var request = site.Receive<CardServiceRequest>();
                    Assert.Equal("success 000", Status(payment.Result));
                    // The CardTransaction carries RequestID "51", pump "1", ActionCode "090" and
                    // the transaction's 42.37 CHF.
                    Assert.Equal(new object[] { CardRequestType.CardTransaction, "51", CardAcceptorId, WorkstationId, "1", "090", 42.37m, CurrencyCode.CHF },
                        new object[] { request.RequestType, request.RequestID, request.CardAcceptorID, request.WorkstationID, request.POSData.PumpNumber, request.Tender.Authorization.ActionCode, request.TotalAmount.Value, request.TotalAmount.Currency });
                    Assert.Equal(new object[] { 1, "7001230000000017;TRACK=7001230000000017=2812", "FLEET", CardEntryModeType.MPPA },
                        new object[] { request.CardValues.Length, request.CardValues[0].CardID, request.CardValues[0].CardCircuit, request.CardValues[0].CardEntryMode });
                    // OriginalTransaction is expected to be filled for a post-payment.
                    Assert.NotNull(request.OriginalTransaction);

                    // the refused call took request id 42 of the mandator, this one 43
                    var sent = ActiveTransaction();
                    // The active record now waits for the receipt, with the new request id, the
                    // card's PAN as CardId, the mileage as Odometer, and still the original
                    // transaction's guid.
                    Assert.Equal(new object[] { "WAITING_FOR_RECEIPT", 43, "7001230000000017", "12346", "", transaction.Guid },
                        new object[] { sent.Status, sent.MobileAuthRequestID, sent.CardId, sent.Odometer, sent.EncryptedPIN, sent.TransactionGuid });
                    // This timer is keyed by the transaction's guid, not by the user id.
                    Assert.True(TransactionTimeoutTimerPool._timerPool.ContainsKey(transaction.Guid));

                    // the site's answer to the card transaction: the server takes it and answers nothing
                    site.Send(new CardServiceResponse
                    {
                        RequestType = CardRequestType.CardTransaction, RequestID = request.RequestID, CardAcceptorID = CardAcceptorId, WorkstationID = WorkstationId,
                        OverallResult = RequestResultType.Success, Terminal = new CardServiceResponseTerminal { TerminalID = WorkstationId }
                    });
                    // The server must not reply to the answer; the diagnosis round trip proves
                    // nothing was sent in between.
                    NothingElseSent(site);
                    var answered = ActiveTransaction();
                    // Taking the answer changes neither status nor request id.
                    Assert.Equal(new object[] { "WAITING_FOR_RECEIPT", 43 }, new object[] { answered.Status, answered.MobileAuthRequestID });
                }
            }
            finally
            {
                // The transaction timer is keyed by the transaction guid, the card-transaction
                // timer by the user id; both are removed even on failure.
                TransactionTimeoutTimerPool.RemoveElement(transaction.Guid);
                CardTransactionTimeoutTimerPool.RemoveElement(user.Id);
            }
        }

        // the call carries no PIN: none is sent with the user's card
        [Fact]
        public void CreateCardServiceRequest_from_the_mobile_app_sends_the_site_a_MobileAuth_for_the_card_answers_the_sites_grant_and_refuses_a_second_call_meanwhile()
        {
            // The reservation is flagged as post-payment but is still in PUMP_RESERVED.
            var postPayment = UsersTransaction("PUMP_RESERVED");
            postPayment.IsPostPayment = true;
            Db.Add(postPayment);

            using (var site = LoggedInSite())
            {
                // Started without waiting: the call does not return until the site answers the
                // MobileAuth read next.
                var call = SiteSocketTests.SoapAsync("CreateCardServiceRequest", "<userID>" + user.Id + "</userID>");
                var mobileAuth = site.Receive<UnsolicitedRequest>();
                Assert.Equal(new object[] { UnsolicitedRequestType.MobileAuth, "1", "7001230000000017", "FLEET" },
                    new object[] { mobileAuth.RequestType, mobileAuth.POSData.PumpNumber, mobileAuth.CardValues[0].CardID, mobileAuth.CardValues[0].CardCircuit });
                // The record already holds an empty EncryptedPIN while the MobileAuth is
                // outstanding.
                Assert.Equal("", ActiveTransaction().EncryptedPIN);
                // A second, blocking call while the first is still waiting is refused at once with
                // 1029.
                Assert.Equal("failure 1029", Status(SiteSocketTests.Soap("CreateCardServiceRequest", "<userID>" + user.Id + "</userID>")));

                // Answering the MobileAuth releases the first call.
                Grant(site, mobileAuth, null);
                Assert.Equal("success 000", Status(call.Result));
                var started = ActiveTransaction();
                Assert.Equal("STARTED", started.Status);
                // The timer may be added after the SOAP answer returns, so the pool is polled; the
                // entry is then removed so it cannot fire in later tests.
                Assert.True(ServiceFixture.Eventually(() => TransactionTimeoutTimerPool._timerPool.ContainsKey(started.TransactionGuid.Value)));
                TransactionTimeoutTimerPool.RemoveElement(started.TransactionGuid.Value);
            }
        }

        // The card's transaction at pump 1 that IxdeVik authorises: no user, no reservation
        private TransactionActiveStatu IxdeVikTransaction()
        {
            // No UserId or ReservePumpRequestID: only the card, station, terminal and pump tie
            // this record to the call; it is saved at once.
            var active = new TransactionActiveStatu
            {
                Guid = Guid.NewGuid(), CardGuid = card.Guid, CardAcceptorID = CardAcceptorId, WorkstationID = WorkstationId, PumpNumber = 1, Status = "PUMP_RESERVED"
            };
            Db.Add(active);
            return active;
        }

        private Task<XElement> IxdeVikAuth(Guid cardGuid)
        {
            // The SOAP body names the station, terminal and card; the user plays no part in this
            // call.
            return SiteSocketTests.SoapAsync("IxdeVikAuth", "<CardAcceptorId>" + CardAcceptorId + "</CardAcceptorId><workstationId>" + WorkstationId + "</workstationId><cardGuid>" + cardGuid + "</cardGuid>");
        }

        // The MobileAuth IxdeVik sends the site for the card: request 42 of the mandator, the card's track, layout group and the vehicle's mileage
        private static void IsMobileAuthForTheCard(UnsolicitedRequest request)
        {
            // RequestID "42" follows the mandator's counter of 41; ReferenceNumber and TerminalID
            // are sent as empty strings.
            Assert.Equal(new object[] { UnsolicitedRequestType.MobileAuth, CardAcceptorId, WorkstationId, "42", "", "1", "" },
                new object[] { request.RequestType, request.CardAcceptorID, request.WorkstationID, request.RequestID, request.ReferenceNumber, request.POSData.PumpNumber, request.Terminal.TerminalID });
            // Exactly one card value is sent; InString carries the IMEI's mileage as
            // "ODO=12345.6".
            Assert.Equal(new object[] { 1, "7001230000000017;TRACK=7001230000000017=2812", "FLEET", CardEntryModeType.MPPA, "ODO=12345.6" },
                new object[] { request.CardValues.Length, request.CardValues[0].CardID, request.CardValues[0].CardCircuit, request.CardValues[0].CardEntryMode, request.CardValues[0].InString });
        }

        [Fact]
        public void IxdeVikAuth_sends_the_site_a_MobileAuth_for_the_card_starts_the_transaction_on_its_answer_and_is_refused_while_the_site_is_logged_off()
        {
            var active = IxdeVikTransaction();
            try
            {
                // The record exists but no site is connected: refused with 1011, and the record's
                // status is untouched.
                Assert.Equal("failure 1011", Status(IxdeVikAuth(card.Guid).Result));
                Assert.Equal("PUMP_RESERVED", ActiveTransaction().Status);

                using (var site = LoggedInSite())
                {
                    // Started without waiting; the MobileAuth it causes is read next.
                    var authorization = IxdeVikAuth(card.Guid);

                    var mobileAuth = site.Receive<UnsolicitedRequest>();
                    IsMobileAuthForTheCard(mobileAuth);
                    var waiting = ActiveTransaction();
                    // The record waits for the site with the request id 42 that the MobileAuth
                    // carried.
                    Assert.Equal(new object[] { "WAITING_FOR_MOBILEAUTH_RESPONSE", 42 }, new object[] { waiting.Status, waiting.MobileAuthRequestID });
                    // Both timestamps are expected to hold the same value, set when the MobileAuth
                    // was sent.
                    Assert.Equal(waiting.MobileAuthRequestTime, waiting.LastMessageTime);
                    // This timer is keyed by the active record's guid, not by a user id.
                    Assert.True(IxdeVikAuthorizeTimeoutTimerPool._timerPool.ContainsKey(active.Guid));

                    // The success answer echoes the MobileAuth's RequestID and carries a POS
                    // timestamp.
                    site.Send(new UnsolicitedResponse
                    {
                        RequestType = UnsolicitedRequestType.MobileAuth, RequestID = mobileAuth.RequestID, CardAcceptorID = CardAcceptorId, WorkstationID = WorkstationId,
                        OverallResult = RequestResultType.Success, POSData = new UnsolicitedResponsePOSData { POSTimeStamp = DateTime.UtcNow }
                    });

                    Assert.Equal("success 000", Status(authorization.Result));
                    // The authorize timer is removed once the answer is taken; polled because that
                    // can happen after the SOAP result.
                    Assert.True(ServiceFixture.Eventually(() => !IxdeVikAuthorizeTimeoutTimerPool._timerPool.ContainsKey(active.Guid)));
                    var started = ActiveTransaction();
                    using (var db = new MPPAEntities())
                    {
                        var transaction = db.Transactions.Single();
                        // The new transaction row has no user: its card, pump and terminal come
                        // from the active record, and its MobileAuthRequestID is the 42 sent to
                        // the site.
                        Assert.Equal(new object[] { started.TransactionGuid, 42, 1, "IN_PROGRESS", card.Guid, db.Terminals.Single().Guid, null },
                            new object[] { transaction.Guid, transaction.MobileAuthRequestID, transaction.PumpNumber, transaction.Status, transaction.CardGuid, transaction.TerminalGuid, transaction.UserId });
                        Assert.Equal("STARTED", started.Status);
                        // the server now waits for the site's card financial advice (stopped here, it would time out)
                        Assert.True(TransactionTimeoutTimerPool.RemoveElement(transaction.Guid));
                    }
                }
            }
            finally
            {
                // Covers the case where an assert fails before the answer removed the timer.
                IxdeVikAuthorizeTimeoutTimerPool.RemoveElement(active.Guid);
            }
        }

        [Fact]
        public void IxdeVikAuth_refused_for_a_card_without_its_transaction_leaves_no_request_behind_so_the_next_call_gets_the_sites_answer()
        {
            // Called before any active record exists for the card: refused with 1017.
            Assert.Equal("failure 1017", Status(IxdeVikAuth(card.Guid).Result));
            var active = IxdeVikTransaction();
            try
            {
                using (var site = LoggedInSite())
                {
                    var authorization = IxdeVikAuth(card.Guid);
                    // The first message the site receives is this call's MobileAuth, which Grant
                    // answers; the call then succeeds.
                    Grant(site, site.Receive<UnsolicitedRequest>(), null);
                    Assert.Equal("success 000", Status(authorization.Result));
                    var started = ActiveTransaction().TransactionGuid.Value;
                    // Polled, because the transaction timer can be added after the SOAP call
                    // returns; removed so it cannot fire in later tests.
                    Assert.True(ServiceFixture.Eventually(() => TransactionTimeoutTimerPool._timerPool.ContainsKey(started)));
                    TransactionTimeoutTimerPool.RemoveElement(started);
                }
            }
            finally
            {
                IxdeVikAuthorizeTimeoutTimerPool.RemoveElement(active.Guid);
            }
        }

        // The SOAP call waits a fixed 30 seconds for the site's answer; the timer waits as long as the setting says
        [Fact]
        public void IxdeVikAuth_that_the_site_does_not_answer_in_time_ends_the_transaction_and_answers_the_failure()
        {
            var active = IxdeVikTransaction();
            // The setting is static: the old value is kept and restored in finally, and 1 second
            // makes the timer fire well within the test.
            int timeout = GeneralSettings.IxdeVikAuthorizeTimeoutInSeconds;
            GeneralSettings.IxdeVikAuthorizeTimeoutInSeconds = 1;
            try
            {
                using (var site = LoggedInSite())
                {
                    var authorization = IxdeVikAuth(card.Guid);
                    // The MobileAuth is read but never answered.
                    IsMobileAuthForTheCard(site.Receive<UnsolicitedRequest>());

                    // When the timer fires the active record is deleted; polled because that
                    // happens about a second later.
                    Assert.True(ServiceFixture.Eventually(() => ActiveTransaction() == null));
                    // The timer removes itself from the pool on firing, so no cleanup is needed
                    // for it here.
                    Assert.False(IxdeVikAuthorizeTimeoutTimerPool._timerPool.ContainsKey(active.Guid));
                    // The SOAP call then returns 1032 rather than waiting for an answer that will
                    // not come.
                    Assert.Equal("failure 1032", Status(authorization.Result));
                }
            }
            finally
            {
                GeneralSettings.IxdeVikAuthorizeTimeoutInSeconds = timeout;
            }
        }

        /// <summary>
        /// Caller chooses the event type and request id; ReferenceNumber is fixed at "43".
        /// </summary>
        private static DeviceRequest Event(EventTypes type, string requestId)
        {
            return new DeviceRequest
            {
                RequestType = DeviceRequestType.Event, RequestID = requestId, ReferenceNumber = "43", WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                Event = new DeviceRequestEvent { EventType = type }
            };
        }

        [Fact]
        public void NozzleLift_and_Validation_events_from_the_site_are_acknowledged()
        {
            using (var site = LoggedInSite())
            {
                // Two events, request ids "5" and "6", each answered before the next is sent.
                foreach (var request in new[] { Event(EventTypes.NozzleLift, "5"), Event(EventTypes.Validation, "6") })
                {
                    site.Send(request);
                    var response = site.Receive<DeviceResponse>();
                    // Each answer echoes type, id, workstation and station with success, and
                    // carries no Event block.
                    Assert.Equal(new object[] { DeviceRequestType.Event, request.RequestID, WorkstationId, CardAcceptorId, RequestResultType.Success, null },
                        new object[] { response.RequestType, response.RequestID, response.WorkstationID, response.CardAcceptorID, response.OverallResult, response.Event });
                }
            }
        }

        /// <summary>
        /// ReferenceNumber names the request being aborted and matchCode the transaction match
        /// code, which may be null; ActionCode is "500".
        /// </summary>
        private static CardServiceRequest Abort(string requestId, string referenceNumber, string matchCode)
        {
            return new CardServiceRequest
            {
                RequestType = CardRequestType.AbortRequest, RequestID = requestId, ReferenceNumber = referenceNumber, WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                POSData = new CardServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow, TransactionMatchCode = matchCode },
                Tender = new CardServiceRequestTender { Authorization = new CardServiceRequestTenderAuthorization { ActionCode = "500" } }
            };
        }

        /// <summary>
        /// Sends the request, reads the next CardServiceResponse and checks it echoes the request's
        /// type and id with the expected result; the response is returned for the caller's further
        /// checks.
        /// </summary>
        private static CardServiceResponse Answer(SiteConnection site, CardServiceRequest request, RequestResultType result)
        {
            site.Send(request);
            var response = site.Receive<CardServiceResponse>();
            Assert.Equal(new object[] { request.RequestType, request.RequestID, WorkstationId, CardAcceptorId, result },
                new object[] { response.RequestType, response.RequestID, response.WorkstationID, response.CardAcceptorID, response.OverallResult });
            return response;
        }

        [Fact]
        public void AbortRequest_from_the_site_refunds_its_Blik_payment_at_PayLane_and_is_refused_for_an_unknown_transaction_or_a_sale_PayLane_does_not_know()
        {
            // A stub PayLane server from SiteJobTests whose Requests queue records each call with
            // its body and answer; it is stopped in finally even if an assert fails.
            var payLane = SiteJobTests.PayLaneAccount();
            try
            {
                using (var site = LoggedInSite())
                {
                    // the site's Blik payment of 25.50 (request 11) that it then aborts
                    site.Send(SiteJobTests.BlikPayment("11", "123456", 25.50m));
                    // The payment itself succeeds before anything is aborted.
                    Assert.Equal(RequestResultType.Success, site.Receive<CardServiceResponse>().OverallResult);
                    PayLaneServer.Request sale;
                    // The sale is taken off the queue so the next dequeue finds only the refund,
                    // and its answer holds the id_sale the refund must use.
                    Assert.True(payLane.Requests.TryDequeue(out sale));

                    // Abort "12" names request "11" and the same match code as the payment.
                    var response = Answer(site, Abort("12", "11", "123456"), RequestResultType.Success);
                    // A successful abort answer carries the terminal id and no Tender.
                    Assert.Equal(new object[] { WorkstationId, null }, new object[] { response.Terminal.TerminalID, response.Tender });

                    PayLaneServer.Request refund;
                    Assert.True(payLane.Requests.TryDequeue(out refund));
                    // The refund goes to the refunds path with the sale's Authorization, its
                    // id_sale and the full 25.50, and the stub reports success.
                    Assert.Equal(new object[] { "refunds", sale.Authorization, (long)sale.Answer["id_sale"], 25.50m, "Aborted by parking meter", true },
                        new object[] { refund.Path, refund.Authorization, (long)refund.Body["id_sale"], (decimal)refund.Body["amount"], (string)refund.Body["reason"], (bool)refund.Answer["success"] });
                    using (var db = new MPPAEntities())
                    {
                        var transaction = db.Transactions.Single();
                        // The transaction keeps its amount, takes the abort's ActionCode "500" and
                        // status BLIK_ABORTED; the active record is gone.
                        Assert.Equal(new object[] { "BLIK_ABORTED", "500", 25.50m }, new object[] { transaction.Status, transaction.ActionCode, transaction.TotalAmount });
                        Assert.False(db.TransactionActiveStatus.Any());
                    }
                    // The indoor Blik timer is keyed by workstation id and no longer exists after
                    // the abort.
                    Assert.False(BlikAuthIndoorTimeoutTimerPool._timerPool.ContainsKey(WorkstationId));

                    // no Blik transaction of request 13 with this code: refused, PayLane is not asked
                    response = Answer(site, Abort("14", "13", "654321"), RequestResultType.Failure);
                    // Refused with ActionCode "1008" and no text, the same code as the
                    // unknown-reference abort in the next test.
                    Assert.Equal(new[] { "1008", null }, new[] { response.Tender.Authorization.ActionCode, response.Tender.Authorization.ActionCodeText });
                    // The queue stays empty: no refund is tried when no transaction matches.
                    Assert.True(payLane.Requests.IsEmpty);

                    // a Blik transaction of a sale PayLane did not make: PayLane refuses the refund, the site gets the refusal
                    Db.Add(new Transaction { Guid = Guid.NewGuid(), MobileAuthRequestID = 13, TransactionMatchCode = "654321", IdSale = 999, TotalAmount = 10m, Currency = "PLN", Status = "BLIK_SUCCEEDED" });
                    response = Answer(site, Abort("15", "13", "654321"), RequestResultType.Failure);
                    // The refusal carries ActionCode "193" with text "Validation failed", while
                    // the stub's answer holds error number 306.
                    Assert.Equal(new[] { "193", "Validation failed" }, new[] { response.Tender.Authorization.ActionCode, response.Tender.Authorization.ActionCodeText });
                    Assert.True(payLane.Requests.TryDequeue(out refund));
                    Assert.Equal(new object[] { 999L, false, 306 }, new object[] { (long)refund.Body["id_sale"], (bool)refund.Answer["success"], (int)refund.Answer.SelectToken("error.error_number") });
                    using (var db = new MPPAEntities())
                    {
                        // A refused refund leaves the transaction at BLIK_SUCCEEDED.
                        Assert.Equal("BLIK_SUCCEEDED", db.Transactions.Single(t => t.IdSale == 999).Status);
                    }
                }
            }
            finally
            {
                payLane.Stop();
            }
        }

        [Fact]
        public void AbortRequest_from_the_site_aborts_the_started_transaction_it_names_and_is_refused_for_an_unknown_reference()
        {
            // The running transaction with MobileAuthRequestID 43, which the abort's reference
            // must match; the active record is linked to it in STARTED.
            var transaction = new Transaction { Guid = Guid.NewGuid(), UserId = user.Id, MobileAuthRequestID = 43, Status = "IN_PROGRESS", TotalAmount = 50m, Currency = "CHF" };
            Db.Add(transaction, UsersTransaction("STARTED", transaction));

            using (var site = LoggedInSite())
            {
                // a reference the site has no transaction of
                var response = Answer(site, Abort("8", "99", null), RequestResultType.Failure);
                // The unknown reference gets "1008" and the started transaction is untouched.
                Assert.Equal("1008", response.Tender.Authorization.ActionCode);
                Assert.Equal("STARTED", ActiveTransaction().Status);

                // Reference "43" matches the transaction's MobileAuthRequestID, so this abort
                // succeeds.
                response = Answer(site, Abort("9", "43", null), RequestResultType.Success);
                Assert.Equal(new object[] { WorkstationId, null }, new object[] { response.Terminal.TerminalID, response.Tender });

                var aborted = ActiveTransaction();
                // The abort's request id "9" is stored as AbortRequestID 9.
                Assert.Equal(new object[] { "ABORTED", 9 }, new object[] { aborted.Status, aborted.AbortRequestID });
                // The request is recorded no later than the response.
                Assert.True(aborted.AbortRequestTime <= aborted.AbortResponseTime);
                using (var db = new MPPAEntities())
                {
                    var ended = db.Transactions.Single();
                    // The aborted transaction loses its amount and gets an end time.
                    Assert.Equal(new object[] { "ABORTED", null }, new object[] { ended.Status, ended.TotalAmount });
                    Assert.NotNull(ended.EndDateTime);
                }
            }
        }

        // _timer_Elapsed, the handler of the timer OnStart starts for every RefreshSocketMinutes minutes: a new listener takes over the port
        [Fact]
        public void The_socket_refresh_timer_replaces_the_listener_and_the_connected_site_stays_connected()
        {
            using (var site = LoggedInSite())
            {
                // The listener in use before the timer fires, kept to compare with the one after.
                var before = SocketServiceController.Listener;

                // The handler is called through the fixture with null for both arguments, as the
                // timer would run it.
                service.Invoke("_timer_Elapsed", new object[] { null, null });

                Assert.NotSame(before, SocketServiceController.Listener);
                // The old listener is stopped and the new one runs.
                Assert.Equal(new[] { false, true }, new[] { before.IsRunning, SocketServiceController.Listener.IsRunning });
                // The connection opened before the swap is still served by the server.
                NothingElseSent(site);
                // The same connection can still log off normally.
                LogOff(site);
            }
            // the next connection is the new listener's
            LoggedOffSite();
        }
    }
}
