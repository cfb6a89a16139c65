/*
 * Drives the running service end to end through a certificate-authenticated site connection and
 * SOAP calls from the mobile app, then checks both the messages exchanged and the rows left in the
 * database. Each test starts from the database the constructor resets and seeds with one mandator,
 * station, terminal, user, card and session. The site must log in before any other exchange. In
 * the payment flows the order is fixed: the app reserves a pump, the site grants it, the app
 * authorises its card, the site answers MobileAuth, then sends financial advice and receipt.
 * Online payments go to SaferPayServer or PayLaneServer instances on fixed local ports; each
 * queues the requests it receives, and the tests dequeue and inspect them. Where the server has
 * started a timeout timer, the test checks for its entry in the static pool and removes it there.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.datamodel;
using MPPA.Stubs.PayLane;
using MPPA.Stubs.SaferPay;
using MPPA.Tests.Data;
using Xunit;
using static MPPA.Tests.Service.ServiceFixture;

namespace MPPA.Tests.Service
{
    // The jobs the running service does with a logged-in site: the site's information, the mobile app's pump reservation and abort it passes on,
    // and the device events the site sends for a started transaction (trigger pull, receipt).
    [Collection("db")]
    public class SiteJobTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh mandator Guid. The
        /// server numbers its own requests above LastMessageRequestID: starting from 41, the first
        /// request it sends to the site is expected as 42 and the MobileAuth that follows as 43.
        /// </summary>
        private readonly Mandator mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Mandator", HBInterval = 5, CountryGuid = Guid.NewGuid(), LastMessageRequestID = 41 };
        /// <summary>
        /// Set in the constructor and used by the SOAP helpers, which send its Id as the app user's
        /// identifier.
        /// </summary>
        private readonly AspNetUser user;
        /// <summary>
        /// The user's default card, linked through AspNetUsers_Cards; the reservation row is
        /// expected to carry its Guid.
        /// </summary>
        private readonly Card card;

        // A mandator, its station (site information updates it) with one terminal holding the site's certificate: pump 1 with product 95,
        // pump 3 with product 98; a user of the mandator with a card and a mobile session
        public SiteJobTests(ServiceFixture service)
        {
            // Clears the shared database so that the Single() and SingleOrDefault() queries in the
            // tests see only the rows this constructor and the test itself add.
            Db.Reset();

            // The terminal's thumbprint is taken from the same certificate SiteConnection uses, so
            // the login from LoggedInSite matches this terminal and its WorkstationID.
            var terminal = new Terminal { Guid = Guid.NewGuid(), WorkstationID = WorkstationId, CertificateThumbprint = ServiceFixture.Thumbprint(SiteCertificate) };
            terminal.Pumps.Add(Pump(1, "95", 1.85m));
            terminal.Pumps.Add(Pump(3, "98", 1.99m));
            // UpdateSiteInfo is on, so a SiteInformation request is expected to rewrite this
            // station's details and its terminal's pumps.
            var station = new Station { Guid = Guid.NewGuid(), CardAcceptorID = CardAcceptorId, Name = "Alpha", MandatorGuid = mandator.Guid, UpdateSiteInfo = true };
            station.Terminals.Add(terminal);
            user = new AspNetUser { Id = Guid.NewGuid().ToString(), UserName = "driver", MandatorGuid = mandator.Guid };
            card = new Card { Guid = Guid.NewGuid(), MandatorGuid = mandator.Guid };

            // The session's AID "A0000001" reappears on the reservation and the transaction rows.
            // IsPSP starts false; SaferPayAccount switches it on for the online payment tests.
            // StationView and StationViewApp begin offline with empty product lists.
            Db.Add(mandator, station, user, card,
                new AspNetUsers_Cards { Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, IsDefault = true },
                new Session { Guid = Guid.NewGuid(), UserGuid = user.Id, DeviceIMEI = "IMEI1", AID = "A0000001", IsPSP = false, CreationTime = DateTime.UtcNow, ExpirationTime = DateTime.UtcNow.AddHours(1) },
                new StationView { StationGuid = station.Guid, StationStatus = "offline", StationInfo = "{\"IsLoggedIn\":\"false\",\"Pmp\":[]}", Products = "" },
                new StationViewApp { Guid = station.Guid, StationStatus = "offline", Products = "" });
        }

        /// <summary>
        /// Each pump gets exactly one product, linked at Sequence 1. long.Parse requires a numeric
        /// product code, which holds for the "95" and "98" used here.
        /// </summary>
        private static Pump Pump(int number, string productCode, decimal price)
        {
            var pump = new Pump { Guid = Guid.NewGuid(), PumpNumber = number };
            pump.ProductPumpLinks.Add(new ProductPumpLink { Guid = Guid.NewGuid(), Sequence = 1, Product = new Product { Guid = Guid.NewGuid(), ProductCode = productCode, UnitPrice = price, UnitMeasure = "LTR", AdditionalProductCode = long.Parse(productCode), AdditionalProductInfo = "Fuel" + productCode } });
            return pump;
        }

        /// <summary>
        /// Opens a connection with the site certificate and sends Login with request ID "1",
        /// failing the test unless the login succeeds. The caller owns the connection and disposes
        /// it, which logs the site off.
        /// </summary>
        internal static SiteConnection LoggedInSite()
        {
            var site = new SiteConnection(SiteCertificate);
            Assert.Equal(RequestResultType.Success, site.Request(Request(ServiceRequestType.Login, "1")).OverallResult);
            return site;
        }

        /// <summary>
        /// AdditionalProductCode is given the same value as the product code. A null identifier
        /// tests how a pump entry without PumpIdentifier is merged.
        /// </summary>
        private static SiteProductType Product(string pump, string identifier, string code, decimal price, string info)
        {
            return new SiteProductType { PumpNumber = pump, PumpIdentifier = identifier, ProductCode = code, UnitPrice = price, UnitMeasure = "LTR", AdditionalProductCode = code, AdditionalProductInfo = info };
        }

        [Fact]
        public void SiteInformation_updates_the_station_and_replaces_the_terminals_pumps_and_products()
        {
            // Request ID "2" follows the login's "1" on the same connection; the response must
            // echo it.
            var request = Request(ServiceRequestType.SiteInformation, "2");
            // Pump 1 appears twice, and the second entry has no identifier. Pump 2 is new, and
            // pump 3 from the seed is left out. Diesel (code 10) is listed for both pump 1 and
            // pump 2. Latitude is written with a comma and longitude with a dot.
            request.SiteInformation = new ServiceRequestSiteInformation
            {
                Name = "Alpha Nord",
                VatNumber = "CHE-123",
                Enviroment = new ServiceRequestSiteInformationEnviroment { EnviromentInUse = "Production" },
                Location = new ServiceRequestSiteInformationLocation
                {
                    Address = new ServiceRequestSiteInformationLocationAddress { Street1 = "Hauptstrasse 1", Town = "Zürich", PostCode = "8000", Country = "CH", GPSLat = "47,3769", GPSLong = "8.5417" }
                },
                PumpProducts = new[]
                {
                    Product("1", "P1", "95", 1.89m, "Super95"),
                    Product("1", null, "10", 1.79m, "Diesel"),
                    Product("2", "P2", "10", 1.79m, "Diesel")
                }
            };

            using (var site = LoggedInSite())
            {
                var response = site.Request(request);

                Assert.Equal(ServiceRequestType.SiteInformation, response.RequestType);
                Assert.Equal("2", response.RequestID);
                Assert.Equal(RequestResultType.Success, response.OverallResult);
                Assert.NotNull(response.Terminal);
            }

            using (var db = new MPPAEntities())
            {
                var station = db.Stations.Single();
                // Both GPS strings end up as decimals, so "47,3769" and "8.5417" are read the same
                // way. Street2 and StationType are not in the request and stay null.
                Assert.Equal(new object[] { "Alpha Nord", "CHE-123", "Hauptstrasse 1", null, "Zürich", "8000", "CH", 47.3769m, 8.5417m, null },
                    new object[] { station.Name, station.VatNumber, station.Street1, station.Street2, station.Town, station.PostCode, station.Country, station.GPSLat, station.GPSLong, station.StationType });
                Assert.Equal("Production", db.Terminals.Single().EnviromentInUse);

                // pump 3 and product 98 are gone; pump 2 is new; each pump's products in the site's order
                var pumps = db.Pumps.OrderBy(p => p.PumpNumber).ToList();
                // Pump 1 keeps "P1" although its second entry had a null identifier. Pump 3 from
                // the seed is removed.
                Assert.Equal(new[] { "1:P1", "2:P2" }, pumps.Select(p => p.PumpNumber + ":" + p.PumpIdentifier));
                // Links follow the order of the site's list: 95 comes first at Sequence 1, and
                // Diesel, listed second, gets Sequence 2.
                Assert.Equal(new[] { "95@1", "10@2" }, pumps[0].ProductPumpLinks.OrderBy(l => l.Sequence).Select(l => l.Product.ProductCode + "@" + l.Sequence));
                Assert.Equal(new[] { "10@1" }, pumps[1].ProductPumpLinks.Select(l => l.Product.ProductCode + "@" + l.Sequence));
                // Only two product rows remain: Diesel is shared by pumps 1 and 2 instead of being
                // stored twice, and 98 is deleted. Product 95 takes the site's new price (1.85
                // becomes 1.89) and info (Fuel95 becomes Super95).
                Assert.Equal(new[] { "10 1.79 LTR 10 Diesel", "95 1.89 LTR 95 Super95" },
                    db.Products.OrderBy(p => p.ProductCode).ToList().Select(p => string.Join(" ", p.ProductCode, p.UnitPrice, p.UnitMeasure, p.AdditionalProductCode, p.AdditionalProductInfo)));
            }

            // the site drops product 95 from pump 1: Diesel moves up to its first place
            request.RequestID = "3";
            // Same request object, resent with only Diesel on pump 1, to check that dropping a
            // product renumbers the remaining links.
            request.SiteInformation.PumpProducts = new[] { Product("1", "P1", "10", 1.79m, "Diesel"), Product("2", "P2", "10", 1.79m, "Diesel") };
            // Disposing the first connection does not wait for the server. Polling until the pool
            // has no entry for this card acceptor and workstation keeps the next login from
            // meeting a leftover entry.
            Assert.True(ServiceFixture.Eventually(() => ServiceFixture.PoolEntry(CardAcceptorId, WorkstationId) == null));
            using (var site = LoggedInSite())
            {
                Assert.Equal(RequestResultType.Success, site.Request(request).OverallResult);
            }
            using (var db = new MPPAEntities())
            {
                // Diesel, previously at Sequence 2, is now the only link and sits at Sequence 1.
                Assert.Equal(new[] { "10@1" }, db.Pumps.Single(p => p.PumpNumber == 1).ProductPumpLinks.Select(l => l.Product.ProductCode + "@" + l.Sequence));
            }
        }

        // carEWallet: the app passes the reservation's Car eWallet transaction, vehicle and fuel type
        private Task<XElement> ReservePump(int pump, bool carEWallet = true)
        {
            // Builds the SOAP body by concatenation, with a pre-authorised amount of 50. The three
            // cew elements are sent only when carEWallet is true, so ReservePump(1, false)
            // produces a reservation without Car eWallet data.
            return SiteSocketTests.SoapAsync("ReservePump", "<userGuid>" + user.Id + "</userGuid><cardAcceptorID>" + CardAcceptorId + "</cardAcceptorID><workstationID>" + WorkstationId
                + "</workstationID><pumpID>" + pump + "</pumpID><preAuthAmount>50</preAuthAmount>"
                + (carEWallet ? "<cewTransactionID>CEW-T</cewTransactionID><cewVehicleID>CEW-V</cewVehicleID><cewFuelType>CEW-F</cewFuelType>" : ""));
        }

        /// <summary>
        /// Joins the response's Status and Code members with a space, giving strings such as
        /// "success 000" or "failure 1011" for a single assertion.
        /// </summary>
        internal static string Status(XElement result)
        {
            return SiteSocketTests.Member(result, "Status") + " " + SiteSocketTests.Member(result, "Code");
        }

        /// <summary>
        /// Reads through a new context each time, so it sees what the server has committed. It
        /// returns null when there is no row, and SingleOrDefault throws if there is more than one.
        /// </summary>
        internal static TransactionActiveStatu ActiveTransaction()
        {
            using (var db = new MPPAEntities())
            {
                return db.TransactionActiveStatus.SingleOrDefault();
            }
        }

        [Fact]
        public void ReservePump_from_the_mobile_app_is_refused_while_the_site_is_logged_off_and_reserves_the_pump_through_the_logged_in_site()
        {
            // No connection is open yet, so the site is logged off. The app gets a failure and no
            // reservation row is written.
            Assert.Equal("failure 1011", Status(ReservePump(1).Result));
            Assert.Null(ActiveTransaction());

            using (var site = LoggedInSite())
            {
                // Starts the call without awaiting it. It cannot finish until the site answers the
                // request the server is about to send.
                var reservation = ReservePump(1);

                // Blocks until the server's ReservePump request reaches the site.
                var request = site.Receive<UnsolicitedRequest>();
                Assert.Equal(UnsolicitedRequestType.ReservePump, request.RequestType);
                // The empty TerminalID follows the station's unset TerminalID; SaferPayAccount
                // sets it and the reservation then carries it. The request ID "42" is the first
                // one the server has issued.
                Assert.Equal(new[] { CardAcceptorId, WorkstationId, "42", "1", "" },
                    new[] { request.CardAcceptorID, request.WorkstationID, request.RequestID, request.POSData.PumpNumber, request.Terminal.TerminalID });
                // The row is already written while the server waits for the site, and it holds the
                // request ID 42 that matches the site's answer to it.
                var waiting = ActiveTransaction();
                Assert.Equal("WAITING_FOR_RESERVEPUMP_RESPONSE", waiting.Status);
                // User and card come from the seeded default card link, AID from the session, and
                // the three CEW values from the SOAP call.
                Assert.Equal(new object[] { user.Id, card.Guid, 42, 1, "A0000001", "CEW-T", "CEW-V", "CEW-F" },
                    new object[] { waiting.UserId, waiting.CardGuid, waiting.ReservePumpRequestID, waiting.PumpNumber, waiting.AID, waiting.CeWTransactionID, waiting.CeWVehicleID, waiting.CeWFuelType });

                // The answer must echo the server's RequestID so the server can match it to the
                // pending reservation.
                site.Send(new UnsolicitedResponse
                {
                    RequestType = UnsolicitedRequestType.ReservePump,
                    RequestID = request.RequestID,
                    CardAcceptorID = CardAcceptorId,
                    WorkstationID = WorkstationId,
                    OverallResult = RequestResultType.Success,
                    POSData = new UnsolicitedResponsePOSData { POSTimeStamp = DateTime.UtcNow, ActionCode = "000" }
                });

                // Blocks on the SOAP call, which can complete only after the site's answer above.
                var result = reservation.Result;
                Assert.Equal("success 000", Status(result));
                // Members are read as strings, so the flag is compared with "false".
                Assert.Equal("false", SiteSocketTests.Member(result, "IsPostPayment"));
                var reserved = ActiveTransaction();
                Assert.Equal("PUMP_RESERVED", reserved.Status);
                Assert.NotNull(reserved.ReservePumpResponseTime);
                // a card without PIN or mileage: the server now waits for the site's MobileAuth (stopped here, it would abort after its timeout)
                Assert.True(ServiceFixture.Eventually(() => OPTReservePumpTimeoutTimerPool._timerPool.ContainsKey(user.Id)));
                // Removing the entry clears the static pool so later tests start without this
                // user's timer.
                OPTReservePumpTimeoutTimerPool.RemoveElement(user.Id);
            }
        }

        [Fact]
        public void Another_call_is_answered_while_ReservePump_waits_for_the_site_which_then_grants_the_reservation()
        {
            using (var site = LoggedInSite())
            {
                var reservation = ReservePump(1);
                var request = site.Receive<UnsolicitedRequest>();

                // A synchronous SOAP call must be answered while ReservePump is still blocked
                // waiting for the site, showing that one pending call does not hold up the others.
                Assert.Equal("success", SiteSocketTests.Member(SiteSocketTests.Soap("GetCertificateInfo", ""), "Status"));
                // Checked after the other call returns, so the reservation is known to be still
                // open at that point.
                Assert.False(reservation.IsCompleted);

                // Grant echoes the request's type and ID with action code "000", the same answer
                // the previous test builds by hand.
                Grant(site, request, "000");
                Assert.Equal("success 000", Status(reservation.Result));
                Assert.True(ServiceFixture.Eventually(() => OPTReservePumpTimeoutTimerPool._timerPool.ContainsKey(user.Id)));
                OPTReservePumpTimeoutTimerPool.RemoveElement(user.Id);
            }
        }

        [Fact]
        public void AbortTransaction_from_the_mobile_app_asks_the_site_to_abort_and_ends_the_reservation()
        {
            // Seeds a reserved pump directly, without the reservation flow. Its
            // ReservePumpRequestID of 7 is what the abort must refer to.
            Db.Add(new TransactionActiveStatu
            {
                Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, CardAcceptorID = CardAcceptorId, WorkstationID = WorkstationId, PumpNumber = 1,
                ReservePumpRequestID = 7, Status = "PUMP_RESERVED", ReservePumpRequestTime = DateTime.UtcNow
            });

            using (var site = LoggedInSite())
            {
                // Started without awaiting, because the SOAP answer waits for the site's reply to
                // the abort.
                var abort = SiteSocketTests.SoapAsync("AbortTransaction", "<userID>" + user.Id + "</userID><cardAcceptorID>" + CardAcceptorId
                    + "</cardAcceptorID><workstationID>" + WorkstationId + "</workstationID><pumpID>1</pumpID>");

                var request = site.Receive<UnsolicitedRequest>();
                Assert.Equal(UnsolicitedRequestType.AbortRequest, request.RequestType);
                // The abort gets a new request ID, 42, and points back at the reservation through
                // ReferenceNumber "7".
                Assert.Equal(new[] { CardAcceptorId, WorkstationId, "42", "7", "1" },
                    new[] { request.CardAcceptorID, request.WorkstationID, request.RequestID, request.ReferenceNumber, request.POSData.PumpNumber });
                var aborting = ActiveTransaction();
                // The row is marked ABORTED before the site answers, and it records 42 so the
                // answer can be matched.
                Assert.Equal("ABORTED", aborting.Status);
                Assert.Equal(42, aborting.AbortRequestID);

                // This answer has no ActionCode, yet the app is expected to receive code "000" in
                // the next step.
                site.Send(new UnsolicitedResponse
                {
                    RequestType = UnsolicitedRequestType.AbortRequest,
                    RequestID = request.RequestID,
                    CardAcceptorID = CardAcceptorId,
                    WorkstationID = WorkstationId,
                    OverallResult = RequestResultType.Success,
                    POSData = new UnsolicitedResponsePOSData { POSTimeStamp = DateTime.UtcNow }
                });

                // Blocks until the server has handled the site's answer and replied to the app.
                Assert.Equal("success 000", Status(abort.Result));
                // the server answers the app before it deletes the row
                Assert.True(ServiceFixture.Eventually(() => ActiveTransaction() == null));
            }
        }

        // The row MobileAuth leaves for pump 1 (request 43): the transaction started
        private TransactionActiveStatu StartedTransaction(Guid transactionGuid, string status)
        {
            // ReferenceNumber "43" in the device requests below matches this MobileAuthRequestID.
            // A caller that passes a transaction Guid can link the row to a Transaction it adds.
            return new TransactionActiveStatu
            {
                Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, CardAcceptorID = CardAcceptorId, WorkstationID = WorkstationId, PumpNumber = 1,
                ReservePumpRequestID = 42, MobileAuthRequestID = 43, TransactionGuid = transactionGuid, Status = status, ReservePumpRequestTime = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Device requests carry the site's own RequestID plus a ReferenceNumber that must name a
        /// MobileAuth request ID of an active transaction.
        /// </summary>
        private static DeviceRequest Device(DeviceRequestType type, string requestId, string referenceNumber)
        {
            return new DeviceRequest { RequestType = type, RequestID = requestId, ReferenceNumber = referenceNumber, WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId };
        }

        /// <summary>
        /// Sends the request, waits for the DeviceResponse, and checks that type, request ID,
        /// workstation and card acceptor are echoed before returning it for further checks.
        /// </summary>
        private static DeviceResponse Answer(SiteConnection site, DeviceRequest request)
        {
            site.Send(request);
            var response = site.Receive<DeviceResponse>();
            Assert.Equal(new object[] { request.RequestType, request.RequestID, WorkstationId, CardAcceptorId },
                new object[] { response.RequestType, response.RequestID, response.WorkstationID, response.CardAcceptorID });
            return response;
        }

        [Fact]
        public void TriggerPull_from_the_site_marks_the_started_transaction_and_is_refused_for_an_unknown_reference()
        {
            // Only the active status row is seeded. The trigger pull is found through its
            // MobileAuthRequestID, not through a Transaction row.
            Db.Add(StartedTransaction(Guid.NewGuid(), "STARTED"));

            using (var site = LoggedInSite())
            {
                // Reference "43" matches the seeded MobileAuthRequestID.
                var pull = Device(DeviceRequestType.Event, "5", "43");
                pull.Event = new DeviceRequestEvent { EventType = EventTypes.TriggerPull };
                var response = Answer(site, pull);
                Assert.Equal(RequestResultType.Success, response.OverallResult);
                // A successful answer carries no Event block; only a refusal fills one with the
                // reason.
                Assert.Null(response.Event);
                var pulled = ActiveTransaction();
                Assert.Equal("TRIGGER_PULLED", pulled.Status);
                // The request time is stored when the event arrives and the response time when it
                // is answered, so the first cannot be later. The last message time takes the
                // response time exactly.
                Assert.True(pulled.TriggerPullRequestTime <= pulled.TriggerPullResponseTime);
                Assert.Equal(pulled.TriggerPullResponseTime, pulled.LastMessageTime);

                // No active row has MobileAuthRequestID 44, so the same event is refused.
                pull = Device(DeviceRequestType.Event, "6", "44");
                pull.Event = new DeviceRequestEvent { EventType = EventTypes.TriggerPull };
                response = Answer(site, pull);
                Assert.Equal(RequestResultType.Failure, response.OverallResult);
                // The refusal leaves EventActionCode null and gives only the text.
                Assert.Equal(new[] { null, "The ReferenceNumber could not associated with any message within currently active transactions." },
                    new[] { response.Event.EventActionCode, response.Event.EventActionCodeText });
            }
        }

        [Fact]
        public void Output_from_the_site_stores_the_receipt_and_copies_the_transaction_to_the_completed_ones()
        {
            // The Transaction receives the receipt, while the active row in state COMPLETED is
            // what the reference "43" resolves to.
            var transaction = new Transaction { Guid = Guid.NewGuid(), UserId = user.Id, MobileAuthRequestID = 43, Status = "SUCCEEDED" };
            Db.Add(transaction, StartedTransaction(transaction.Guid, "COMPLETED"));

            using (var site = LoggedInSite())
            {
                var receipt = Device(DeviceRequestType.Output, "7", "43");
                // One printer output with two text lines. Their values become the stored receipt.
                receipt.Output = new[] { new DeviceRequestOutput { OutDeviceTarget = "Printer", TextLine = new[] { new DeviceRequestOutputTextLine { Value = "Alpha" }, new DeviceRequestOutputTextLine { Value = "Total 50.00" } } } };
                var response = Answer(site, receipt);
                Assert.Equal(RequestResultType.Success, response.OverallResult);
                Assert.Null(response.Output);

                using (var db = new MPPAEntities())
                {
                    // Every text line is followed by "\n", including the last, so two lines give
                    // "Alpha\nTotal 50.00\n".
                    Assert.Equal("Alpha\nTotal 50.00\n", db.Transactions.Single().Receipt);
                    var active = db.TransactionActiveStatus.Single();
                    Assert.Equal("RECEIPT_RECEIVED", active.Status);
                    Assert.True(active.OutputRequestTime <= active.OutputResponseTime);
                    var completed = db.TransactionCompletedStatus.Single();
                    // The completed row is a copy with its own Guid, while the active row stays in
                    // its table.
                    Assert.NotEqual(active.Guid, completed.Guid);
                    // The copy takes the active row's new status and output response time, along
                    // with the fields seeded by StartedTransaction. ExternalCustomer is null
                    // because nothing set it.
                    Assert.Equal(new object[] { "RECEIPT_RECEIVED", 42, 43, 1, CardAcceptorId, WorkstationId, user.Id, transaction.Guid, active.OutputResponseTime, null },
                        new object[] { completed.Status, completed.ReservePumpRequestID, completed.MobileAuthRequestID, completed.PumpNumber, completed.CardAcceptorID, completed.WorkstationID, completed.UserId, completed.TransactionGuid, completed.OutputResponseTime, completed.ExternalCustomer });
                }

                // an unknown reference: refused, the answer names the request's output device
                receipt.RequestID = "8";
                // The same output request, resent with request ID "8" and a reference no active
                // row carries.
                receipt.ReferenceNumber = "99";
                response = Answer(site, receipt);
                Assert.Equal(RequestResultType.Failure, response.OverallResult);
                // On refusal the response's output echoes the request's OutDeviceTarget, with no
                // action code and only the text.
                Assert.Equal(new[] { "Printer", null, "The ReferenceNumber could not associated with any message within currently active transactions." },
                    new[] { response.Output[0].OutDeviceTarget, response.Output[0].OutActionCode, response.Output[0].OutActionCodeText });
            }
        }

        // The user pays online (PSP session) with the card SaferPay keeps behind the user's default alias; the mandator's SaferPay account
        // at the started SaferPay stand-in (the caller stops it)
        internal static SaferPayServer SaferPayAccount(string userId)
        {
            // Gives the mandator SaferPay credentials, currency and URL. APIurl points at port
            // 8801, where the SaferPayServer below listens. The session becomes a PSP session, and
            // the station gets the TerminalID that SaferPay requests and the site's requests
            // carry.
            using (var db = new MPPAEntities())
            {
                var account = db.Mandators.Single();
                account.APIurl = "http://127.0.0.1:8801/";
                account.APIusername = "API_245294";
                account.APIpassword = "secret";
                account.CustomerId = "245294";
                account.CurrencyCode = "CHF";
                account.Amount = 100m;
                db.Sessions.Single().IsPSP = true;
                db.Stations.Single().TerminalID = "17729842";
                // The user's default alias "ALIAS1" for this mandator. The Initialize request is
                // expected to send it as PaymentMeans.Alias.Id.
                db.CardAlias.Add(new CardAlia { Guid = Guid.NewGuid(), AliasId = "ALIAS1", Lifetime = 1000, PaymentMethod = "VISA", MaskedNumber = "xxxxxxxxxxxx0004", UserId = userId, MandatorGuid = account.Guid, IsDefault = true });
                db.SaveChanges();
            }
            // Port 8801 must agree with APIurl above. The caller stops the server in a finally
            // block so the port is freed for the next test.
            var saferPay = new SaferPayServer(8801);
            // The card data behind the alias. Its payment method and masked number are what the
            // authorised payment row and MobileAuth are expected to carry.
            saferPay.AddCard("ALIAS1", new SaferPayServer.CardData { PaymentMethod = "VISA", MaskedNumber = "xxxxxxxxxxxx0004", ExpMonth = 12, ExpYear = 2030, HolderName = "Driver", CountryCode = "CH" });
            saferPay.Start();
            return saferPay;
        }

        private Task<XElement> AuthorizCard()
        {
            // A mileage of -1 is sent as given and appears as the active row's Odometer "-1".
            return SiteSocketTests.SoapAsync("AuthorizCard", "<userGuid>" + user.Id + "</userGuid><mileage>-1</mileage>");
        }

        // The site's success answer to a request the server started
        internal static void Grant(SiteConnection site, UnsolicitedRequest request, string actionCode)
        {
            // Copies the type and request ID from the server's request so the server can match the
            // answer. actionCode may be null, as it is for MobileAuth, where the app still
            // receives "000".
            site.Send(new UnsolicitedResponse
            {
                RequestType = request.RequestType, RequestID = request.RequestID, CardAcceptorID = CardAcceptorId, WorkstationID = WorkstationId,
                OverallResult = RequestResultType.Success, POSData = new UnsolicitedResponsePOSData { POSTimeStamp = DateTime.UtcNow, ActionCode = actionCode }
            });
        }

        [Fact]
        public void AuthorizCard_from_the_mobile_app_pays_online_at_SaferPay_with_the_users_alias_and_the_site_starts_the_transaction()
        {
            // Configures SaferPay before the site logs in, so the reservation already sees the PSP
            // session and the station's TerminalID.
            var saferPay = SaferPayAccount(user.Id);
            try
            {
                using (var site = LoggedInSite())
                {
                    // the reservation initialises the payment of the pre-authorised 50 with the alias
                    var reservation = ReservePump(1);
                    var reserve = site.Receive<UnsolicitedRequest>();
                    // The TerminalID now comes from the station that SaferPayAccount updated.
                    Assert.Equal("17729842", reserve.Terminal.TerminalID);
                    Grant(site, reserve, "000");
                    var reserved = reservation.Result;
                    Assert.Equal("success 000", Status(reserved));
                    SaferPayServer.Request initialize;
                    // The Initialize call is already queued when the reservation's SOAP answer
                    // arrives, so one TryDequeue suffices.
                    Assert.True(saferPay.Requests.TryDequeue(out initialize));
                    Assert.Equal("Payment/v1/Transaction/Initialize", initialize.Path);
                    // HTTP Basic authentication: "Basic " followed by the Base64 of
                    // "APIusername:APIpassword" from the mandator.
                    Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("API_245294:secret")), initialize.Authorization);
                    // The pre-authorised 50 is sent in minor units, 50 × 100 = 5000. PreAuth is
                    // "True", and the alias and station TerminalID are passed through.
                    Assert.Equal(new[] { "1.20", "245294", "17729842", "5000", "CHF", "True", "ALIAS1", "http://127.0.0.1:8733/success" },
                        new[] { "RequestHeader.SpecVersion", "RequestHeader.CustomerId", "TerminalId", "Payment.Amount.Value", "Payment.Amount.CurrencyCode", "Payment.Options.PreAuth", "PaymentMeans.Alias.Id", "ReturnUrls.Success" }
                            .Select(path => initialize.Body.SelectToken(path).ToString()));
                    // The token from SaferPay's answer is passed to the app, and the redirect URL
                    // is APIurl + "vt2/api/redirect/" + token.
                    var token = SiteSocketTests.Member(reserved, "Token");
                    Assert.Equal("http://127.0.0.1:8801/vt2/api/redirect/" + token, SiteSocketTests.Member(reserved, "RedirectUrl"));
                    var active = ActiveTransaction();
                    using (var db = new MPPAEntities())
                    {
                        var initialized = db.PaymentTransactions.Single();
                        // The payment row ties the token to the active reservation row. Amount
                        // stays null until authorisation.
                        Assert.Equal(new object[] { "INITIALIZED", token, "17729842", user.Id, active.Guid, null },
                            new object[] { initialized.TransactionStatus, initialized.Token, initialized.TerminalId, initialized.UserId, initialized.TransactionActiveGuid, initialized.Amount });
                    }

                    // the app authorises its card: SaferPay authorises the payment, the site gets the amount and the card's means
                    var authorization = AuthorizCard();
                    // When MobileAuth reaches the site, the Authorize request has already been
                    // queued and the payment row updated, so the checks below run in this order.
                    var mobileAuth = site.Receive<UnsolicitedRequest>();
                    SaferPayServer.Request authorize;
                    Assert.True(saferPay.Requests.TryDequeue(out authorize));
                    Assert.Equal("Payment/v1/Transaction/Authorize", authorize.Path);
                    Assert.Equal(token, (string)authorize.Body["Token"]);
                    // Indexing the body requires RegisterAlias to be present; it is sent as an
                    // explicit JSON null rather than left out.
                    Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, authorize.Body["RegisterAlias"].Type);
                    PaymentTransaction payment;
                    using (var db = new MPPAEntities())
                    {
                        payment = db.PaymentTransactions.Single();
                    }
                    // After authorisation the row holds the authorised 50.00 in CHF, the card's
                    // means, and the OrderId the Initialize request sent.
                    Assert.Equal(new object[] { "AUTHORIZED", 50.00m, "CHF", "VISA", "xxxxxxxxxxxx0004", (string)initialize.Body.SelectToken("Payment.OrderId") },
                        new object[] { payment.TransactionStatus, payment.Amount, payment.CurrencyCode, payment.PaymentMeans, payment.MaskedNumber, payment.OrderId });
                    Assert.Equal(25, payment.TransactionId.Length);

                    Assert.Equal(UnsolicitedRequestType.MobileAuth, mobileAuth.RequestType);
                    // MobileAuth takes request ID 43 and refers to the reservation's request ID.
                    // Its STAN is the SaferPay transaction ID stored on the payment row.
                    Assert.Equal(new[] { CardAcceptorId, WorkstationId, "43", reserve.RequestID, "1", "17729842", payment.TransactionId },
                        new[] { mobileAuth.CardAcceptorID, mobileAuth.WorkstationID, mobileAuth.RequestID, mobileAuth.ReferenceNumber, mobileAuth.POSData.PumpNumber, mobileAuth.Terminal.TerminalID, mobileAuth.Terminal.STAN });
                    // The tender amount is the authorised 50. The authorisation data is copied
                    // from the payment row.
                    Assert.Equal(new object[] { 50.00m, CurrencyCode.CHF, payment.AcquirerReference, payment.ApprovalCode },
                        new object[] { mobileAuth.Tender.TotalAmount.Value, mobileAuth.Tender.TotalAmount.Currency, mobileAuth.Tender.Authorization.AcquirerID, mobileAuth.Tender.Authorization.ApprovalCode });
                    // The card is identified to the site by the masked number, entered as Mobile,
                    // with no card circuit.
                    Assert.Equal(new object[] { "xxxxxxxxxxxx0004", CardEntryModeType.Mobile, null },
                        new object[] { mobileAuth.CardValues[0].CardID, mobileAuth.CardValues[0].CardEntryMode, mobileAuth.CardValues[0].CardCircuit });
                    var waiting = ActiveTransaction();
                    // The row waits for the site's answer to request 43 and already holds the
                    // authorised amount, card and odometer.
                    Assert.Equal(new object[] { "WAITING_FOR_MOBILEAUTH_RESPONSE", 43, 50.00m, "xxxxxxxxxxxx0004", "-1" },
                        new object[] { waiting.Status, waiting.MobileAuthRequestID, waiting.AuthorizedAmount, waiting.CardId, waiting.Odometer });

                    // A null action code from the site still ends in "success 000" for the app.
                    Grant(site, mobileAuth, null);

                    Assert.Equal("success 000", Status(authorization.Result));
                    // Authorising the card triggers no further SaferPay call; capture comes only
                    // with the financial advice.
                    Assert.True(saferPay.Requests.IsEmpty);
                    var started = ActiveTransaction();
                    Assert.Equal("STARTED", started.Status);
                    using (var db = new MPPAEntities())
                    {
                        var transaction = db.Transactions.Single();
                        // The Transaction takes the active row's TransactionGuid, request 43, the
                        // reservation's CEW transaction and the terminal's Guid.
                        Assert.Equal(new object[] { started.TransactionGuid, 43, 1, "IN_PROGRESS", user.Id, "A0000001", 50.00m, "xxxxxxxxxxxx0004", "CEW-T", db.Terminals.Single().Guid },
                            new object[] { transaction.Guid, transaction.MobileAuthRequestID, transaction.PumpNumber, transaction.Status, transaction.UserId, transaction.AID, transaction.AuthorizedAmount, transaction.CardId, transaction.CeWTransactionID, transaction.TerminalGuid });
                        // the server now waits for the site's card financial advice (stopped here, it would time out)
                        Assert.True(TransactionTimeoutTimerPool.RemoveElement(transaction.Guid));
                    }
                }
            }
            finally
            {
                saferPay.Stop();
            }
        }

        // The site's card financial advice (request 9) for the transaction MobileAuth 43 started on pump 1: fuelling ended at 42.37
        internal static CardServiceResponse FinancialAdvice(SiteConnection site)
        {
            // Request 9 refers to MobileAuth 43. The sale item's figures agree with each other:
            // 22.9 L × 1.85 = 42.365, which rounds to the 42.37 total.
            site.Send(new CardServiceRequest
            {
                RequestType = CardRequestType.CardFinancialAdvice, RequestID = "9", ReferenceNumber = "43", WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                POSData = new CardServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow, PumpNumber = "1" },
                TotalAmount = new CardServiceRequestTotalAmount { Currency = CurrencyCode.CHF, Value = 42.37m },
                SaleItem = new[] { new SaleItemType { ProductCode = "95", Amount = 42.37m, UnitMeasure = "LTR", UnitPrice = 1.85m, Quantity = 22.9m, VATAmount = 3.03m, AdditionalProductCode = "95", AdditionalProductInfo = "Fuel95" } }
            });
            // Blocks until the server has answered, which in the test below happens after the
            // capture call.
            return site.Receive<CardServiceResponse>();
        }

        [Fact]
        public void CardFinancialAdvice_from_the_site_captures_the_final_amount_at_SaferPay_and_completes_the_transaction()
        {
            var saferPay = SaferPayAccount(user.Id);
            try
            {
                using (var site = LoggedInSite())
                {
                    // the transaction started as in the AuthorizCard job, without Car eWallet
                    var reservation = ReservePump(1, false);
                    // The first unsolicited request is the reservation and is granted with "000";
                    // the second, below, is MobileAuth and is granted with null.
                    Grant(site, site.Receive<UnsolicitedRequest>(), "000");
                    Assert.Equal("success 000", Status(reservation.Result));
                    var authorization = AuthorizCard();
                    Grant(site, site.Receive<UnsolicitedRequest>(), null);
                    Assert.Equal("success 000", Status(authorization.Result));
                    PaymentTransaction authorized;
                    using (var db = new MPPAEntities())
                    {
                        authorized = db.PaymentTransactions.Single();
                    }
                    // Empties the Initialize and Authorize requests from the queue, so the only
                    // request left after the advice is the capture.
                    while (saferPay.Requests.TryDequeue(out _))
                    {
                    }

                    // fuelling ended at 42.37 of the pre-authorised 50
                    var response = FinancialAdvice(site);
                    Assert.Equal(new object[] { CardRequestType.CardFinancialAdvice, "9", WorkstationId, CardAcceptorId, RequestResultType.Success, null },
                        new object[] { response.RequestType, response.RequestID, response.WorkstationID, response.CardAcceptorID, response.OverallResult, response.Tender });
                    // Unlike MobileAuth, the advice's response sends no terminal ID, batch or STAN
                    // back to the site.
                    Assert.Equal(new string[] { null, null, null }, new[] { response.Terminal.TerminalID, response.Terminal.TerminalBatch, response.Terminal.STAN });

                    SaferPayServer.Request capture;
                    Assert.True(saferPay.Requests.TryDequeue(out capture));
                    // Exactly one SaferPay call results from the advice.
                    Assert.True(saferPay.Requests.IsEmpty);
                    Assert.Equal("Payment/v1/Transaction/Capture", capture.Path);
                    // The capture uses the authorised transaction's ID and the final amount in
                    // minor units: 42.37 × 100 = 4237, not the pre-authorised 5000.
                    Assert.Equal(new[] { "1.20", "245294", authorized.TransactionId, "4237", "CHF" },
                        new[] { "RequestHeader.SpecVersion", "RequestHeader.CustomerId", "TransactionReference.TransactionId", "Amount.Value", "Amount.CurrencyCode" }
                            .Select(path => capture.Body.SelectToken(path).ToString()));

                    using (var db = new MPPAEntities())
                    {
                        var transaction = db.Transactions.Single();
                        // The product fields come from the single sale item. VAT is stored as the
                        // string "3.03", and AuthorizedAmount keeps the pre-authorised 50.
                        Assert.Equal(new object[] { "SUCCEEDED", 42.37m, "CHF", "95", "LTR", 1.85m, "3.03", "Fuel95", 50.00m },
                            new object[] { transaction.Status, transaction.TotalAmount, transaction.Currency, transaction.ProductCode, transaction.ProductUnitMeasure, transaction.ProductUnitPrice, transaction.ProductVATAmount, transaction.ProductName, transaction.AuthorizedAmount });
                        Assert.NotNull(transaction.EndDateTime);
                        // the payment is captured: it now holds the capture's id and the captured amount
                        var payment = db.PaymentTransactions.Single();
                        // The stored ID is the authorised ID with "_c" appended, and Amount
                        // changes from 50 to the captured 42.37.
                        Assert.Equal(new object[] { "CAPTURED", authorized.TransactionId + "_c", 42.37m, transaction.Guid, "CHF" },
                            new object[] { payment.TransactionStatus, payment.TransactionId, payment.Amount, payment.TransactionGuid, payment.CurrencyCode });
                        var completed = db.TransactionActiveStatus.Single();
                        Assert.Equal("COMPLETED", completed.Status);
                        Assert.True(completed.CardFinancialAdviceRequestTime <= completed.CardFinancialAdviceResponseTime);
                        // The last message time takes the advice's response time exactly.
                        Assert.Equal(completed.CardFinancialAdviceResponseTime, completed.LastMessageTime);
                        // the server now waits for the site's receipt (stopped here, it would time out)
                        Assert.True(TransactionTimeoutTimerPool.RemoveElement(transaction.Guid));
                    }
                }
            }
            finally
            {
                saferPay.Stop();
            }
        }

        internal static CardServiceRequest BlikPayment(string requestId, string code, decimal amount)
        {
            // A direct card transaction: the Blik code travels in TransactionMatchCode, in PLN,
            // without a ReferenceNumber or pump number.
            return new CardServiceRequest
            {
                RequestType = CardRequestType.CardTransaction, RequestID = requestId, WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                POSData = new CardServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow, TransactionMatchCode = code },
                TotalAmount = new CardServiceRequestTotalAmount { Currency = CurrencyCode.PLN, Value = amount }
            };
        }

        // The mandator's PayLane account at the started PayLane stand-in (the caller stops it)
        internal static PayLaneServer PayLaneAccount()
        {
            using (var db = new MPPAEntities())
            {
                // Only the Blik credentials are set. The Basic authorization of the sale request
                // is built from them.
                var account = db.Mandators.Single();
                account.APIusernameBlik = "blik-user";
                account.APIpasswordBlik = "blik-secret";
                db.SaveChanges();
            }
            // The caller stops the server in a finally block so port 8807 is freed.
            var payLane = new PayLaneServer(8807);
            payLane.Start();
            return payLane;
        }

        [Fact]
        public void CardTransaction_with_a_Blik_code_from_the_site_pays_at_PayLane_and_is_refused_for_a_code_PayLane_refuses()
        {
            var payLane = PayLaneAccount();
            try
            {
                using (var site = LoggedInSite())
                {
                    // the site's Blik code: PayLane makes the sale, the server records it as a finished Blik transaction
                    site.Send(BlikPayment("11", "123456", 25.50m));
                    // The successful answer carries neither Terminal nor Tender.
                    var response = site.Receive<CardServiceResponse>();
                    Assert.Equal(new object[] { CardRequestType.CardTransaction, "11", WorkstationId, CardAcceptorId, RequestResultType.Success, null, null },
                        new object[] { response.RequestType, response.RequestID, response.WorkstationID, response.CardAcceptorID, response.OverallResult, response.Terminal, response.Tender });

                    PayLaneServer.Request sale;
                    Assert.True(payLane.Requests.TryDequeue(out sale));
                    Assert.Equal("blik/sale", sale.Path);
                    // HTTP Basic authentication with "APIusernameBlik:APIpasswordBlik".
                    Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("blik-user:blik-secret")), sale.Authorization);
                    // The amount, currency and code come from the site's request. Customer name
                    // and e-mail are fixed values.
                    Assert.Equal(new object[] { 25.50m, "PLN", "123456", "MPPA", "mppa@localhost" },
                        new object[] { (decimal)sale.Body.SelectToken("sale.amount"), (string)sale.Body.SelectToken("sale.currency"), (string)sale.Body["code"], (string)sale.Body.SelectToken("customer.name"), (string)sale.Body.SelectToken("customer.email") });
                    // the customer's ip is the site's end point
                    Assert.StartsWith("127.0.0.1:", (string)sale.Body.SelectToken("customer.ip"));
                    // PayLane's answer is recorded with the request, so the test can compare the
                    // stored sale ID with it.
                    Assert.True((bool)sale.Answer["success"]);

                    Transaction transaction;
                    TransactionActiveStatu active;
                    using (var db = new MPPAEntities())
                    {
                        transaction = db.Transactions.Single();
                        active = db.TransactionActiveStatus.Single();
                        // The sale description is the new Transaction's Guid. The site's request
                        // ID "11" is stored as MobileAuthRequestID, and the Blik code as
                        // TransactionMatchCode. No app user or card is involved, so UserId and
                        // CardGuid stay null.
                        Assert.Equal(new object[] { Guid.Parse((string)sale.Body.SelectToken("sale.description")), "BLIK_SUCCEEDED", 25.50m, "PLN", 25.50m, (long)sale.Answer["id_sale"], 11, "123456", "BlikPM", db.Terminals.Single().Guid, null, null },
                            new object[] { transaction.Guid, transaction.Status, transaction.TotalAmount, transaction.Currency, transaction.AuthorizedAmount, transaction.IdSale, transaction.MobileAuthRequestID, transaction.TransactionMatchCode, transaction.ExternalCustomer, transaction.TerminalGuid, transaction.UserId, transaction.CardGuid });
                        Assert.NotNull(transaction.StartDateTime);
                        Assert.NotNull(transaction.EndDateTime);
                    }
                    // The active row mirrors the transaction, with no user and the site's request
                    // ID 11.
                    Assert.Equal(new object[] { "BLIK_SUCCEEDED", CardAcceptorId, WorkstationId, transaction.Guid, "123456", 11, 25.50m, null },
                        new object[] { active.Status, active.CardAcceptorID, active.WorkstationID, active.TransactionGuid, active.TransactionMatchCode, active.MobileAuthRequestID, active.AuthorizedAmount, active.UserId });
                    // The financial advice request and response times are set for this sale.
                    Assert.True(active.CardFinancialAdviceRequestTime <= active.CardFinancialAdviceResponseTime);
                    // the server now waits for the site's receipt (stopped here, it would abort the transaction after its timeout)
                    Assert.True(BlikAuthIndoorTimeoutTimerPool.RemoveElement(WorkstationId));

                    // a code the server takes for six digits (an int of six characters) that PayLane refuses: the site gets the refusal, nothing is recorded
                    site.Send(BlikPayment("12", "-12345", 25.50m));
                    // The refusal's answer reaches the site in the same response type, echoing
                    // request ID "12".
                    response = site.Receive<CardServiceResponse>();
                    Assert.Equal(new object[] { CardRequestType.CardTransaction, "12", WorkstationId, CardAcceptorId, RequestResultType.Failure, "193", "Validation failed" },
                        new object[] { response.RequestType, response.RequestID, response.WorkstationID, response.CardAcceptorID, response.OverallResult, response.Tender.Authorization.ActionCode, response.Tender.Authorization.ActionCodeText });
                    // The refused code still reaches PayLane, exactly once.
                    Assert.True(payLane.Requests.TryDequeue(out sale));
                    Assert.True(payLane.Requests.IsEmpty);
                    // The code is passed on unchanged, sign included.
                    Assert.Equal("-12345", (string)sale.Body["code"]);
                    // PayLane's own error number and description stay in its answer. The site
                    // receives only the action code and text checked above.
                    Assert.Equal(new object[] { false, 305, "The Blik code must be six digits." },
                        new object[] { (bool)sale.Answer["success"], (int)sale.Answer.SelectToken("error.error_number"), (string)sale.Answer.SelectToken("error.error_description") });
                    using (var db = new MPPAEntities())
                    {
                        // The refused sale adds no rows: the only transaction and active row are
                        // still the first sale's.
                        Assert.Equal(transaction.Guid, db.Transactions.Single().Guid);
                        Assert.Equal(active.Guid, db.TransactionActiveStatus.Single().Guid);
                    }
                    // No receipt timer is started for a refused code, and the earlier one was
                    // removed above.
                    Assert.False(BlikAuthIndoorTimeoutTimerPool._timerPool.ContainsKey(WorkstationId));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the listener on port 8807 does not stay
                // open for other tests.
                payLane.Stop();
            }
        }
    }
}
