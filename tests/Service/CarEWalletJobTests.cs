/*
 * Each test drives the running service from two sides at once, through a connection of the
 * logged-in site and through the app's SOAP operations, while a CarEWalletServer plays the
 * CarEWallet side of the fuelling. Its results are read back from four places: the unsolicited
 * requests the site receives, the status string of the SOAP answer, the transaction details the
 * CarEWalletServer records, and the database rows. The constructor resets the database and seeds
 * one mandator with one station, terminal, pump, driver and card, and Dispose stops the server and
 * drops the timeout timer of every transaction left behind. Within a test the order of calls
 * matters: each site.Receive takes the next request the service sends, and Grant answers it before
 * the service sends the following one. The "db" collection keeps these tests from running in
 * parallel with the other database tests.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Assets.ActiveMQ;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.core.WCFServices.ClientRequestsHelpers;
using com.selvenex.services.mppa.datamodel;
using MPPA.Stubs.CarEWallet;
using MPPA.Tests.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using static MPPA.Tests.Service.ServiceFixture;

namespace MPPA.Tests.Service
{
    // CarEWallet (in-car payment) fuelling: the service's queue consumer takes the STARTED and STOPPED messages the CarEWallet stand-in
    // puts on the broker's queue (Debian's ActiveMQ, STOMP connector at CeWConnectionQueue, which must be running), reserves and
    // authorises at the logged-in site and confirms at the stand-in; the app's CarEWallet operations over SOAP; the site's messages
    // for a CarEWallet transaction.
    [Collection("db")]
    public class CarEWalletJobTests : IClassFixture<ServiceFixture>, IDisposable
    {
        /// <summary>
        /// The driver whose Id goes into the SOAP bodies and is expected on the reserved
        /// transaction.
        /// </summary>
        private readonly AspNetUser user;
        /// <summary>
        /// Created and started for each test in the constructor, and stopped in Dispose.
        /// </summary>
        private readonly CarEWalletServer carEWallet;

        // A mandator, its station with one terminal holding the site's certificate and pump 1 (Diesel); a driver with a vehicle fleet card
        // that asks for the mileage and a mobile session (no PSP); the driver's vehicle at the CarEWallet stand-in
        public CarEWalletJobTests(ServiceFixture service)
        {
            // Later checks call Single() on Transactions and TransactionActiveStatus, so each test
            // needs a database holding only the rows seeded below.
            Db.Reset();

            // The tests expect the reservation to carry RequestID "42" and the card authorisation
            // "43", the two numbers after LastMessageRequestID 41.
            var mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Mandator", HBInterval = 5, CountryGuid = Guid.NewGuid(), LastMessageRequestID = 41 };
            var pump = new Pump { Guid = Guid.NewGuid(), PumpNumber = 1 };
            // These product values return in CardService's sale item and in the confirm_stop
            // payload: product code 10, 1.79 per LTR, Diesel.
            pump.ProductPumpLinks.Add(new ProductPumpLink { Guid = Guid.NewGuid(), Sequence = 1, Product = new Product { Guid = Guid.NewGuid(), ProductCode = "10", UnitPrice = 1.79m, UnitMeasure = "LTR", AdditionalProductCode = 10, AdditionalProductInfo = "Diesel" } });
            // The terminal carries the fixture's WorkstationId, which CardService also sends, and
            // the thumbprint of SiteCertificate.
            var terminal = new Terminal { Guid = Guid.NewGuid(), WorkstationID = WorkstationId, CertificateThumbprint = ServiceFixture.Thumbprint(SiteCertificate) };
            terminal.Pumps.Add(pump);
            // CardAcceptorId is the ppoi_id given to StartFuelling and to
            // StartCarEWalletTransaction.
            var station = new Station { Guid = Guid.NewGuid(), CardAcceptorID = CardAcceptorId, Name = "Alpha", MandatorGuid = mandator.Guid };
            station.Terminals.Add(terminal);
            user = new AspNetUser { Id = Guid.NewGuid().ToString(), UserName = "driver", MandatorGuid = mandator.Guid };
            // The PAN and the FLEET group code are the card values the MobileAuth request must
            // carry, and RequestMileage is why an ODO value is sent with them.
            var card = new Card
            {
                Guid = Guid.NewGuid(), MandatorGuid = mandator.Guid, PAN = "7077001234567890", RequestMileage = true,
                CardLayout = new CardLayout { Guid = Guid.NewGuid(), CardTypesGuid = Guid.NewGuid(), Number = 1, GroupCode = "FLEET" },
                CardSystemType = new CardSystemType { Guid = Guid.NewGuid(), Description = "Vehicle card" }
            };
            // The AspNetUsers_Cards row makes this card the driver's default card, and the Session
            // supplies the driver's mobile session.
            Db.Add(mandator, station, user, card,
                new AspNetUsers_Cards { Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, IsDefault = true },
                new Session { Guid = Guid.NewGuid(), UserGuid = user.Id, DeviceIMEI = "IMEI1", AID = "A0000001", IsPSP = false, CreationTime = DateTime.UtcNow, ExpirationTime = DateTime.UtcNow.AddHours(1) },
                new StationView { StationGuid = station.Guid, StationStatus = "offline", StationInfo = "{\"IsLoggedIn\":\"false\",\"Pmp\":[]}", Products = "" },
                new StationViewApp { Guid = station.Guid, StationStatus = "offline", Products = "" });

            // The server takes the port of GeneralSettings.CeWTokenURL and the queue connection,
            // queue name, client ID and secret from GeneralSettings.
            carEWallet = new CarEWalletServer(new Uri(GeneralSettings.CeWTokenURL).Port, GeneralSettings.CeWConnectionQueue, GeneralSettings.CeWQueueName, GeneralSettings.CeWClientID, GeneralSettings.CeWClientSecret);
            // V1 is the vehicle ID every start uses; DIESEL returns as CeWFuelType, and the
            // mileage 12345.6 reaches the site as "ODO=12345", without its fraction.
            carEWallet.AddVehicle("V1", "F1", user.UserName, null, "DIESEL", 12345.6m);
            carEWallet.Start();
        }

        // the transactions a test leaves started wait no longer at the site's next message
        public void Dispose()
        {
            // The server is stopped before the timers are cleared, so it adds no more messages to
            // the queue while the cleanup runs.
            carEWallet.Stop();
            using (var db = new MPPAEntities())
            {
                // Every transaction row is handled, whatever its status; a test that already
                // removed its timer does no harm here.
                foreach (var transaction in db.Transactions.ToList())
                {
                    TransactionTimeoutTimerPool.RemoveElement(transaction.Guid);
                }
            }
        }


        /// <summary>
        /// Reads a JSON path from the transaction the server recorded under the CarEWallet id, for
        /// example "actions.confirm_stop.payload.price.total"; SelectToken yields null while the
        /// path is absent, which the Eventually checks rely on.
        /// </summary>
        private JToken Details(string id, string path)
        {
            return carEWallet.Transactions[id].SelectToken(path);
        }

        // True once an app's request waits in the given registry of the service (its private static _requestList)
        private static bool Waiting(Type registry)
        {
            // GetValue(null) reads the static field; if the field does not exist, GetField returns
            // null and the call throws.
            var requests = registry.GetField("_requestList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // True for any waiting request, whoever made it, so the check fits only while the
            // test's own request is the only one.
            return ((System.Collections.ICollection)requests).Count > 0;
        }

        // The site's answers to the reservation and the card authorisation of a fuelling the car started: the CarEWallet transaction
        // is confirmed ACCEPTED and started at the site (MobileAuth request 43)
        private string StartedAtTheCar(SiteConnection site)
        {
            // This is the shared starting point of three tests; the MobileAuth it grants is
            // request 43, the reference the later AbortRequest and CardService messages use.
            var id = carEWallet.StartFuelling("P1", CardAcceptorId, "V1", "1");
            // The reservation arrives first and the card authorisation second, so the two Grant
            // calls must come in this order.
            SiteJobTests.Grant(site, site.Receive<UnsolicitedRequest>(), "000");
            SiteJobTests.Grant(site, site.Receive<UnsolicitedRequest>(), null);
            Assert.True(ServiceFixture.Eventually(() => (string)Details(id, "status") == "ACCEPTED"));
            return id;
        }

        [Fact]
        public void A_fuelling_started_at_the_car_reserves_the_pump_authorises_the_card_at_the_site_and_is_confirmed_ACCEPTED()
        {
            using (var site = SiteJobTests.LoggedInSite())
            {
                // The car starts first, and the app's SOAP call then waits on that transaction.
                var id = carEWallet.StartFuelling("P1", CardAcceptorId, "V1", "1");
                // the app waits for the card authorisation of the driver's CarEWallet transaction
                var authorization = SiteSocketTests.SoapAsync("CarEWalletAuthCard", "<userId>" + user.Id + "</userId>");

                // The service sends the reservation without waiting for anything from the app.
                var reserve = site.Receive<UnsolicitedRequest>();
                Assert.Equal(new object[] { UnsolicitedRequestType.ReservePump, "42", "1" }, new object[] { reserve.RequestType, reserve.RequestID, reserve.POSData.PumpNumber });
                // Read before the grant, the active transaction already carries the driver, the
                // CarEWallet IDs and the vehicle's fuel type.
                var reserving = SiteJobTests.ActiveTransaction();
                Assert.Equal(new object[] { user.Id, id, "V1", "DIESEL" }, new object[] { reserving.UserId, reserving.CeWTransactionID, reserving.CeWVehicleID, reserving.CeWFuelType });
                // The authorisation timer for the driver has to exist before the reservation is
                // answered.
                Assert.True(ServiceFixture.Eventually(() => CarEWalletAuthorizeCardTimeoutTimerPool._timerPool.ContainsKey(user.Id)));
                SiteJobTests.Grant(site, reserve, "000");

                // Its ReferenceNumber equals the reservation's RequestID "42", which links the
                // authorisation to the reservation.
                var mobileAuth = site.Receive<UnsolicitedRequest>();
                // the vehicle's fleet card with the mileage CarEWallet holds for the vehicle
                Assert.Equal(new object[] { UnsolicitedRequestType.MobileAuth, "43", reserve.RequestID, "1", "7077001234567890", "FLEET", "ODO=12345" },
                    new object[] { mobileAuth.RequestType, mobileAuth.RequestID, mobileAuth.ReferenceNumber, mobileAuth.POSData.PumpNumber, mobileAuth.CardValues[0].CardID, mobileAuth.CardValues[0].CardCircuit, mobileAuth.CardValues[0].InString });
                SiteJobTests.Grant(site, mobileAuth, null);

                // Result blocks until the app's SOAP call returns, and that call only returns once
                // the site has granted the MobileAuth.
                Assert.Equal("success 000", SiteJobTests.Status(authorization.Result));
                // The confirmation reaches the CarEWallet server asynchronously, so the test polls
                // for it instead of reading it at once.
                Assert.True(ServiceFixture.Eventually(() => Details(id, "actions.confirm_start") != null));
                // The status of the recorded transaction and the status in the confirm payload are
                // both checked.
                Assert.Equal(new[] { "ACCEPTED", "ACCEPTED" }, new[] { (string)Details(id, "status"), (string)Details(id, "actions.confirm_start.payload.status") });
                using (var db = new MPPAEntities())
                {
                    var transaction = db.Transactions.Single();
                    // ExternalCustomer "CarEWallet" marks the row as a CarEWallet transaction.
                    Assert.Equal(new object[] { "CarEWallet", id, "IN_PROGRESS" }, new object[] { transaction.ExternalCustomer, transaction.CeWTransactionID, transaction.Status });
                    Assert.Equal("STARTED", db.TransactionActiveStatus.Single().Status);
                    // the server now waits for the site's card financial advice (stopped here, it would time out)
                    Assert.True(TransactionTimeoutTimerPool.RemoveElement(transaction.Guid));
                }
            }
        }

        [Fact]
        public void A_fuelling_started_at_the_car_while_the_app_starts_another_at_CarEWallet_is_authorised_at_the_site_as_one_the_car_started()
        {
            using (var site = SiteJobTests.LoggedInSite())
            {
                // The car's reservation is received but not answered until the app's start has
                // been handled.
                var id = carEWallet.StartFuelling("P1", CardAcceptorId, "V1", "1");
                var reserve = site.Receive<UnsolicitedRequest>();
                // the app's start at pump 2 (which the station lacks) has been answered by CarEWallet while the car's waits for the site's reservation
                // (or is refused already, where an earlier test class's queue consumer took its message)
                var start = SiteSocketTests.SoapAsync("StartCarEWalletTransaction", "<provider_id>P1</provider_id><ppoi_id>" + CardAcceptorId + "</ppoi_id><vehicle_id>V1</vehicle_id><pump_nr>2</pump_nr>");
                // Two server transactions prove the app's start reached CarEWallet; when
                // ActiveMQHelper.carEWalletSimulator is set, the SOAP call must also have finished
                // before the grant.
                Assert.True(ServiceFixture.Eventually(() => carEWallet.Transactions.Count == 2 && (!ActiveMQHelper.carEWalletSimulator || start.IsCompleted)));
                SiteJobTests.Grant(site, reserve, "000");

                var mobileAuth = site.Receive<UnsolicitedRequest>();
                Assert.Equal(UnsolicitedRequestType.MobileAuth, mobileAuth.RequestType);
                SiteJobTests.Grant(site, mobileAuth, null);
                Assert.True(ServiceFixture.Eventually(() => (string)Details(id, "status") == "ACCEPTED"));
                // 1003 is the same code the pump-7 test reads with TerminalNotFound.
                Assert.Equal("failure 1003", SiteJobTests.Status(start.Result));
            }
        }

        [Fact]
        public void A_fuelling_started_at_a_pump_that_cannot_be_reserved_is_confirmed_DENIED_with_the_code_and_its_stop_with_nothing_fuelled()
        {
            // the station has no pump 7: the reservation fails with TerminalNotFound
            var id = carEWallet.StartFuelling("P1", CardAcceptorId, "V1", "7");

            // No site connection is opened in this test, so the outcome is read only from the
            // CarEWallet server.
            Assert.True(ServiceFixture.Eventually(() => Details(id, "actions.confirm_start") != null));
            // Each payload field is read by putting the "actions.confirm_start.payload." prefix in
            // front of its relative path.
            Assert.Equal(new[] { "DENIED", "1003", "TerminalNotFound" },
                new[] { "status", "additional_data.error_code", "additional_data.error_short_description" }.Select(path => (string)Details(id, "actions.confirm_start.payload." + path)));
            // A denied start leaves no active transaction.
            Assert.Null(SiteJobTests.ActiveTransaction());

            // the driver stops at the car: without a transaction at the site, the stop is confirmed with nothing fuelled
            carEWallet.StopFuelling(id);
            // Both the fuelled volume and the price total must be zero.
            Assert.True(ServiceFixture.Eventually(() => Details(id, "actions.confirm_stop") != null));
            Assert.Equal(new[] { 0m, 0m }, new[] { (decimal)Details(id, "actions.confirm_stop.payload.fuel_amount.value"), (decimal)Details(id, "actions.confirm_stop.payload.price.total") });
        }

        [Fact]
        public void StartCarEWalletTransaction_from_the_app_starts_at_CarEWallet_answers_the_reservation_and_CeWAuthorizCard_authorises_the_card()
        {
            using (var site = SiteJobTests.LoggedInSite())
            {
                // The SOAP call stays pending until the site answers the reservation below.
                var start = SiteSocketTests.SoapAsync("StartCarEWalletTransaction", "<provider_id>P1</provider_id><ppoi_id>" + CardAcceptorId + "</ppoi_id><vehicle_id>V1</vehicle_id><pump_nr>1</pump_nr>");

                var reserve = site.Receive<UnsolicitedRequest>();
                Assert.Equal(new object[] { UnsolicitedRequestType.ReservePump, "1" }, new object[] { reserve.RequestType, reserve.POSData.PumpNumber });
                // The test gets the CarEWallet id only through the active transaction row, because
                // the app's SOAP answer does not return it.
                var id = SiteJobTests.ActiveTransaction().CeWTransactionID;
                // executed_by "mppa" shows that the service, not the car, created the start at
                // CarEWallet.
                Assert.Equal(new[] { "P1", CardAcceptorId, "V1", "1", "mppa" },
                    new[] { "provider_id", "site.ppoi_id", "vehicle_id", "actions.start.payload.pump_nr", "actions.start.executed_by" }.Select(path => (string)Details(id, path)));
                SiteJobTests.Grant(site, reserve, "000");
                Assert.Equal("success 000", SiteJobTests.Status(start.Result));

                // the service waits until the app asks to authorise the card (CeWWaitingToStartAuthorization); CeWAuthorizCard releases it
                Assert.True(ServiceFixture.Eventually(() => Waiting(typeof(CeWWaitingForAuthorizationRequests))));
                // The app's request goes out before the site receives MobileAuth, because the
                // service waits for this request before sending it.
                var authorization = SiteSocketTests.SoapAsync("CeWAuthorizCard", "<userID>" + user.Id + "</userID>");
                var mobileAuth = site.Receive<UnsolicitedRequest>();
                // The ReferenceNumber ties the authorisation to the reservation, as it does for a
                // fuelling the car started.
                Assert.Equal(new object[] { UnsolicitedRequestType.MobileAuth, reserve.RequestID, "ODO=12345" }, new object[] { mobileAuth.RequestType, mobileAuth.ReferenceNumber, mobileAuth.CardValues[0].InString });
                SiteJobTests.Grant(site, mobileAuth, null);

                Assert.Equal("success 000", SiteJobTests.Status(authorization.Result));
                Assert.True(ServiceFixture.Eventually(() => (string)Details(id, "actions.confirm_start.payload.status") == "ACCEPTED"));
                using (var db = new MPPAEntities())
                {
                    // ExternalCustomer is "CarEWallet" here as well, although the app started this
                    // fuelling.
                    Assert.Equal("CarEWallet", db.Transactions.Single().ExternalCustomer);
                }
            }
        }

        [Fact]
        public void A_fuelling_stopped_at_the_car_aborts_the_transaction_at_the_site_and_CeWAbortTransactionMobile_answers_the_abort()
        {
            using (var site = SiteJobTests.LoggedInSite())
            {
                var id = StartedAtTheCar(site);
                // The abort request is sent before the car stops, and the Eventually check makes
                // sure it is registered, so that the site's answer has a request to complete.
                var abort = SiteSocketTests.SoapAsync("CeWAbortTransactionMobile", "<userID>" + user.Id + "</userID>");
                Assert.True(ServiceFixture.Eventually(() => Waiting(typeof(CeWAbortTransactionMobileRequests))));

                // Stopping at the car makes the service send AbortRequest to the site, referring
                // to MobileAuth request 43 on pump 1.
                carEWallet.StopFuelling(id);
                var request = site.Receive<UnsolicitedRequest>();
                Assert.Equal(new object[] { UnsolicitedRequestType.AbortRequest, "43", "1" }, new object[] { request.RequestType, request.ReferenceNumber, request.POSData.PumpNumber });
                SiteJobTests.Grant(site, request, null);

                // Once the site has granted the abort, the app's waiting request is answered with
                // success, and the active transaction is then removed.
                Assert.Equal("success 000", SiteJobTests.Status(abort.Result));
                Assert.True(ServiceFixture.Eventually(() => SiteJobTests.ActiveTransaction() == null));
            }
        }

        /// <summary>
        /// Builds a site message with RequestID "9" that refers to MobileAuth 43; when amount is
        /// null, TotalAmount and SaleItem are left out, as in an abort. The caller passes the
        /// total: 23.67 litres at 1.79 is 42.3693, which the advice test sends as 42.37.
        /// </summary>
        private static CardServiceRequest CardService(CardRequestType type, decimal? amount)
        {
            return new CardServiceRequest
            {
                RequestType = type, RequestID = "9", ReferenceNumber = "43", WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                POSData = new CardServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow, PumpNumber = "1" },
                TotalAmount = amount == null ? null : new CardServiceRequestTotalAmount { Currency = CurrencyCode.CHF, Value = amount.Value },
                SaleItem = amount == null ? null : new[] { new SaleItemType { ProductCode = "10", Amount = amount.Value, UnitMeasure = "LTR", UnitPrice = 1.79m, Quantity = 23.67m, AdditionalProductCode = "10", AdditionalProductInfo = "Diesel" } }
            };
        }

        [Fact]
        public void CardFinancialAdvice_from_the_site_for_a_CarEWallet_transaction_confirms_the_stop_with_the_fuelled_amount()
        {
            using (var site = SiteJobTests.LoggedInSite())
            {
                var id = StartedAtTheCar(site);

                // The financial advice is what closes a fuelling the car started and the site
                // reserved.
                site.Send(CardService(CardRequestType.CardFinancialAdvice, 42.37m));
                var response = site.Receive<CardServiceResponse>();
                // The response echoes RequestID "9" with Success.
                Assert.Equal(new object[] { CardRequestType.CardFinancialAdvice, "9", RequestResultType.Success }, new object[] { response.RequestType, response.RequestID, response.OverallResult });

                // The confirm_stop payload mirrors the sale item: Diesel, LTR, 23.67 litres at
                // 1.79, total 42.37, unit CHF, and the transaction's status becomes COMPLETED.
                Assert.Equal(new object[] { "COMPLETED", "Diesel", "LTR", 23.67m, 1.79m, 42.37m, "CHF" },
                    new[] { "status", "actions.confirm_stop.payload.fuel_type_refuelled", "actions.confirm_stop.payload.fuel_amount.unit" }.Select(path => (object)(string)Details(id, path))
                        .Concat(new[] { "fuel_amount.value", "price.unit_price", "price.total" }.Select(path => (object)(decimal)Details(id, "actions.confirm_stop.payload." + path)))
                        .Concat(new object[] { (string)Details(id, "actions.confirm_stop.payload.price.unit") }));
                using (var db = new MPPAEntities())
                {
                    var transaction = db.Transactions.Single();
                    // The transaction row is SUCCEEDED, carries the advised total and records that
                    // confirm_stop was sent.
                    Assert.Equal(new object[] { "SUCCEEDED", 42.37m, true }, new object[] { transaction.Status, transaction.TotalAmount, transaction.CeWConfirmStopSent });
                    // the server now waits for the site's receipt
                    Assert.True(TransactionTimeoutTimerPool._timerPool.ContainsKey(transaction.Guid));
                }
            }
        }

        [Fact]
        public void AbortRequest_from_the_site_for_a_CarEWallet_transaction_aborts_it_and_confirms_the_stop_with_nothing_fuelled()
        {
            using (var site = SiteJobTests.LoggedInSite())
            {
                var id = StartedAtTheCar(site);

                // With no amount given, the message carries no total and no sale items.
                site.Send(CardService(CardRequestType.AbortRequest, null));
                var response = site.Receive<CardServiceResponse>();
                Assert.Equal(new object[] { CardRequestType.AbortRequest, "9", RequestResultType.Success }, new object[] { response.RequestType, response.RequestID, response.OverallResult });

                // The stop is confirmed COMPLETED, with zero volume and zero total.
                Assert.Equal(new object[] { "COMPLETED", 0m, 0m }, new object[] { (string)Details(id, "status"), (decimal)Details(id, "actions.confirm_stop.payload.fuel_amount.value"), (decimal)Details(id, "actions.confirm_stop.payload.price.total") });
                using (var db = new MPPAEntities())
                {
                    var active = db.TransactionActiveStatus.Single();
                    // AbortRequestID holds the request's ID "9" as the number 9.
                    Assert.Equal(new object[] { "ABORTED", 9, true }, new object[] { active.Status, active.AbortRequestID, active.CeWConfirmStopSent });
                    Assert.Equal("ABORTED", db.Transactions.Single().Status);
                }
            }
        }
    }
}
