/*
 * Checks the business classes the server uses against the database. A test builds an entity graph
 * with the helpers below, stores it through Db.Add, then calls a class and compares what comes
 * back. Most classes are given a new MPPAEntities context, but ActiveTransactionClass and
 * UniquePricesClass are made without one. The tests also pin what each method does on a key that
 * is not stored, and this differs by method: null, an empty sequence, an empty string, a model
 * with an empty Guid, or a NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.selvenex.services.mppa.businessLayer;
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using CardAliasModel = com.selvenex.services.mppa.businessLayer.Models.SaferPayModels.CardAliasModel;
using PaymentTransactionModel = com.selvenex.services.mppa.businessLayer.Models.SaferPayModels.PaymentTransactionModel;
using Redirect = com.selvenex.services.mppa.businessLayer.Models.SaferPayModels.Redirect;
using com.selvenex.services.mppa.datamodel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MPPA.Tests.Data
{
    // The 001 business classes as the server calls them, on the PostgreSQL database through the EF6 provider.
    [Collection("db")]
    public class BusinessClassTests
    {
        /// <summary>
        /// Created once for the test class and shared by every station and card the helpers make.
        /// No test here adds a Mandator row with this Guid.
        /// </summary>
        private static readonly Guid Mandator1 = Guid.NewGuid();

        /// <summary>
        /// xUnit builds a new instance for each Fact, so Db.Reset runs before every test.
        /// </summary>
        public BusinessClassTests()
        {
            Db.Reset();
        }

        /// <summary>
        /// Every station made here belongs to Mandator1 and gets a fresh Guid.
        /// </summary>
        private static Station Station(string cardAcceptorId, string name)
        {
            return new Station { Guid = Guid.NewGuid(), CardAcceptorID = cardAcceptorId, Name = name, MandatorGuid = Mandator1 };
        }

        /// <summary>
        /// Adds one pump per number, in the order the numbers are given, to a new terminal that is
        /// put into the station's Terminals. Passing no numbers gives a terminal without pumps. The
        /// terminal is returned so a test can keep its Guid or its pumps.
        /// </summary>
        private static Terminal Terminal(Station station, string workstationId, params int[] pumps)
        {
            var terminal = new Terminal { Guid = Guid.NewGuid(), WorkstationID = workstationId };
            foreach (var number in pumps)
            {
                terminal.Pumps.Add(new Pump { Guid = Guid.NewGuid(), PumpNumber = number });
            }
            station.Terminals.Add(terminal);
            return terminal;
        }

        private static AspNetUser User(Guid mandator)
        {
            // The Id is a Guid in text form, which lets UserClass tests turn it back with
            // Guid.Parse. Every user has the same UserName, so only the Id tells users apart.
            return new AspNetUser { Id = Guid.NewGuid().ToString(), UserName = "user", MandatorGuid = mandator };
        }

        private static Card Card()
        {
            return new Card { Guid = Guid.NewGuid(), MandatorGuid = Mandator1 };
        }

        private static AspNetUsers_Cards Link(AspNetUser user, Card card, bool isDefault)
        {
            // The join row that gives a user a card; IsDefault marks the card that GetCardForUser
            // should prefer.
            return new AspNetUsers_Cards { Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, IsDefault = isDefault };
        }

        /// <summary>
        /// Fails unless the result's success value, read as a string, is "true". The result's
        /// exception text becomes the failure message.
        /// </summary>
        private static void Ok(JObject result)
        {
            Assert.True((string)result["success"] == "true", (string)result["exception"]);
        }

        [Fact]
        public void StationClass_finds_the_station_by_acceptor_and_workstation_and_lists_stations_by_name()
        {
            var beta = Station("CA2", "Beta");
            beta.PopId = "POP2";
            Terminal(beta, "01");
            Terminal(beta, "02");
            var alpha = Station("CA1", "Alpha");
            // The pumps are added as 2 then 1, and pump 2 is the one that gets the product.
            var pump = Terminal(alpha, "01", 2, 1).Pumps.First(p => p.PumpNumber == 2);
            pump.ProductPumpLinks.Add(new ProductPumpLink { Guid = Guid.NewGuid(), Product = new Product { Guid = Guid.NewGuid(), ProductCode = "95" } });
            Db.Add(beta, alpha);

            var stationClass = new StationClass(new MPPAEntities());

            Assert.Equal("Beta", stationClass.GetStation("CA2", "01").Name);
            Assert.Equal("Alpha", stationClass.GetStation("CA1", "01").Name);
            // CA1 has only workstation 01. Beta's workstation 02 must not match, so the station is
            // found by acceptor and workstation together.
            Assert.Null(stationClass.GetStation("CA1", "02"));
            var stations = stationClass.GetStations().ToList();
            // Alpha comes first although Beta was added first, so the list is ordered by name.
            Assert.Equal(new[] { "Alpha", "Beta" }, stations.Select(s => s.Name));
            // The pumps come back as 1, 2 though they were added as 2, 1. Pumps[1] is therefore
            // pump 2, the one with product 95.
            Assert.Equal(new[] { 1, 2 }, stations[0].Terminals.Single().Pumps.Select(p => p.PumpNumber));
            Assert.Equal("95", stations[0].Terminals.Single().Pumps[1].Products.Single().ProductCode);
            Assert.Equal(2, stations[1].Terminals.Count);
            // the server's look-up by PoP id
            Assert.Equal("CA2", stations.Where(x => x.PopId == "POP2").FirstOrDefault().CardAcceptorID);
            Assert.Null(stations.Where(x => x.PopId == "POP9").FirstOrDefault());
        }

        [Fact]
        public void StationClass_MappedStationsForExport_adds_charging_points_logo_articles_and_services()
        {
            var charger = Station("CA1", "Charger");
            charger.Protocol = "OCHP";
            charger.ChargingPoints.Add(new ChargingPoint { Guid = Guid.NewGuid(), EvseId = "DE*1" });
            charger.ArticleStationMappings.Add(new ArticleStationMapping { Guid = Guid.NewGuid(), ArticleName = "Tea" });
            var shop = Station("CA2", "Shop");
            shop.Protocol = "NONE";
            shop.ArticleStationMappings.Add(new ArticleStationMapping { Guid = Guid.NewGuid(), ArticleName = "Coffee" });
            shop.ServiceStationMappings.Add(new ServiceStationMapping { Guid = Guid.NewGuid(), ServiceName = "Car wash" });
            Db.Add(new SettingsForAdmin { Guid = Guid.NewGuid(), SmartlabLogo = "smartlab.png", HubjectLogo = "hubject.png" }, charger, shop);

            using (var db = new MPPAEntities())
            {
                var stationClass = new StationClass(db);
                // The stations are loaded in name order while the context is still open, so
                // exported[0] is Charger and exported[1] is Shop.
                var exported = stationClass.MappedStationsForExport(db.Stations.OrderBy(s => s.Name).ToList().AsQueryable()).ToList();

                // The OCHP station gets the settings' SmartlabLogo, and its Products stay null
                // even though it has a Tea article mapping.
                Assert.Equal("smartlab.png", exported[0].ChargingPointLogo);
                Assert.Equal("DE*1", exported[0].ChargingPoints.Single().EvseId);
                Assert.Null(exported[0].Products);
                // The NONE station gets no logo, and its products and services carry the names of
                // its article and service mappings.
                Assert.Null(exported[1].ChargingPointLogo);
                Assert.Equal(new[] { "Coffee" }, exported[1].Products.Select(p => p.Name));
                Assert.Equal(new[] { "Car wash" }, exported[1].Services.Select(s => s.Name));
                Assert.Empty(stationClass.MappedStationsForExport(new List<Station>().AsQueryable()));
            }
        }

        [Fact]
        public void CardClass_GetCardForUser_gives_the_default_card_else_the_first()
        {
            AspNetUser twoCards = User(Mandator1), oneCard = User(Mandator1), noCard = User(Mandator1);
            Card plain = Card(), chosen = Card(), only = Card();
            // twoCards holds plain (not default) and chosen (default). oneCard holds only a card
            // that is not default. noCard holds nothing.
            Db.Add(twoCards, oneCard, noCard, plain, chosen, only, Link(twoCards, plain, false), Link(twoCards, chosen, true), Link(oneCard, only, false));

            var cards = new CardClass(new MPPAEntities());

            Assert.Equal(chosen.Guid, cards.GetCardForUser(twoCards.Id).Guid);
            Assert.Equal(only.Guid, cards.GetCardForUser(oneCard.Id).Guid);
            // A user without cards still gets a card, one whose Guid is Guid.Empty, while an
            // unknown user id throws.
            Assert.Equal(Guid.Empty, cards.GetCardForUser(noCard.Id).Guid);
            Assert.Throws<NullReferenceException>(() => cards.GetCardForUser("absent"));
        }

        [Fact]
        public void SessionClass_finds_the_users_sessions_and_mobile_session()
        {
            var start = new DateTime(2024, 5, 1, 8, 0, 0);
            // The web session has no IMEI. The mobile session is created five minutes later with
            // an IMEI and IsPSP set.
            var web = new Session { Guid = Guid.NewGuid(), UserGuid = "u1", CreationTime = start, ExpirationTime = start.AddHours(1), ComesFromWebsite = true };
            var mobile = new Session { Guid = Guid.NewGuid(), UserGuid = "u1", CreationTime = start.AddMinutes(5), ExpirationTime = start.AddHours(1), DeviceIMEI = "111", IsPSP = true };
            var other = new Session { Guid = Guid.NewGuid(), UserGuid = "u2", CreationTime = start.AddMinutes(9), ExpirationTime = start.AddHours(1), DeviceIMEI = "222" };
            Db.Add(web, mobile, other);

            var sessions = new SessionClass(new MPPAEntities());

            // The newer mobile session is expected ahead of the web session. Absent users get null
            // or an empty sequence, never an exception.
            Assert.Equal(new[] { mobile.Guid, web.Guid }, sessions.GetSessionsForUser("u1").Select(s => s.Guid));
            Assert.Equal(mobile.Guid, sessions.GetUserMobileSession("u1").Guid);
            Assert.True(sessions.IsPSPSession("u1"));
            Assert.False(sessions.IsPSPSession("u2"));
            Assert.False(sessions.IsPSPSession("absent"));
            Assert.Null(sessions.GetUserMobileSession("absent"));
            Assert.Empty(sessions.GetSessionsForUser("absent"));
        }

        [Fact]
        public void ActiveTransactionClass_finds_the_active_transaction_by_user_and_by_third_party()
        {
            var transaction = new Transaction { Guid = Guid.NewGuid() };
            // Both rows share acceptor CA1 and third party "app", so only the transaction Guid,
            // passed as text, and the third party name pick first.
            var first = new TransactionActiveStatu { Guid = Guid.NewGuid(), UserId = "u1", CardAcceptorID = "CA1", ThirdParty = "app", TransactionGuid = transaction.Guid };
            var second = new TransactionActiveStatu { Guid = Guid.NewGuid(), UserId = "u2", CardAcceptorID = "CA1", ThirdParty = "app", TransactionGuid = Guid.NewGuid() };
            Db.Add(transaction, first, second);

            var active = new ActiveTransactionClass();

            Assert.Equal(second.Guid, active.GetActiveTransactionByUserId("u2").Guid);
            Assert.Null(active.GetActiveTransactionByUserId("absent"));
            Assert.Equal(first.Guid, active.GetActiveTransactionForThirdParty("CA1", transaction.Guid.ToString(), "app").Guid);
            Assert.Null(active.GetActiveTransactionForThirdParty("CA1", transaction.Guid.ToString(), "other app"));
            // Follows u1's active row to its TransactionGuid and loads that Transaction. Value
            // would throw if the row had no transaction Guid.
            Assert.Equal(transaction.Guid, active.GetTransactionByGuid(active.GetActiveTransactionForUser("u1").TransactionGuid.Value).Guid);
        }

        [Fact]
        public void ActiveTransactionClass_saves_the_request_id_status_and_details_of_the_users_transaction()
        {
            var first = new TransactionActiveStatu { Guid = Guid.NewGuid(), UserId = "u1", ReservePumpRequestID = 7 };
            // Both users share ReservePumpRequestID 7, so u2's row staying unchanged shows the
            // saves do not match rows by that id.
            var second = new TransactionActiveStatu { Guid = Guid.NewGuid(), UserId = "u2", ReservePumpRequestID = 7 };
            Db.Add(first, second);

            var active = new ActiveTransactionClass();
            var transaction = active.GetActiveTransactionByUserId("u1");
            transaction.MobileAuthRequestID = 42;
            transaction.Status = "WAITING_FOR_RECEIPT";
            // After both saves, u1's row must hold the request id 42, the new status, the STAN and
            // the approval code.
            active.SaveMobileRequestId(transaction);
            active.SaveDetails(transaction, "000123", "AP1");
            // An unstored row for a user with no active transaction must complete without
            // throwing.
            active.SaveMobileRequestId(new TransactionActiveStatu { UserId = "absent", MobileAuthRequestID = 1 });

            using (var db = new MPPAEntities())
            {
                var saved = db.TransactionActiveStatus.Single(t => t.UserId == "u1");
                Assert.Equal(new object[] { 42, "WAITING_FOR_RECEIPT", "000123", "AP1" }, new object[] { saved.MobileAuthRequestID, saved.Status, saved.STAN, saved.ApprovalCode });
                Assert.Null(db.TransactionActiveStatus.Single(t => t.UserId == "u2").MobileAuthRequestID);
            }
        }

        [Fact]
        public void TerminalClass_finds_terminals_by_station_workstation_and_pump()
        {
            var a = Station("CA1", "A");
            Terminal(a, "01", 1, 2);
            // Pump 3 exists on CA1's terminal 02 and on CA2's terminal 07, so the acceptor id has
            // to decide between them.
            var holder = Terminal(a, "02", 3);
            var b = Station("CA2", "B");
            var other = Terminal(b, "07", 3);
            Db.Add(a, b);

            var terminals = new TerminalClass(new MPPAEntities());

            Assert.Equal(holder.Guid, terminals.GetTerminalByCardAndWs("CA1", "02").Guid);
            Assert.Equal(other.Guid, terminals.GetTerminalByCardAndWs("CA2", "07").Guid);
            // Workstation 02 exists only under CA1, so asking for it under CA2 gives null.
            Assert.Null(terminals.GetTerminalByCardAndWs("CA2", "02"));
            Assert.Equal(2, terminals.GetTerminalByStationGuid(a.Guid).Count());
            Assert.Equal(holder.Guid, terminals.GetTerminalByStationGuid(a.Guid).Where(x => x.Pumps.Any(z => z.PumpNumber == 3)).FirstOrDefault().Guid);
            Assert.Empty(terminals.GetTerminalByStationGuid(Guid.NewGuid()));
            Assert.Equal("02", terminals.GetTerminalFromStationPump("CA1", 3));
            Assert.Equal("07", terminals.GetTerminalFromStationPump("CA2", 3));
            // A known acceptor with no such pump gives null, while an unknown acceptor gives an
            // empty string.
            Assert.Null(terminals.GetTerminalFromStationPump("CA1", 9));
            Assert.Equal(string.Empty, terminals.GetTerminalFromStationPump("CA9", 1));
        }

        [Fact]
        public void MandatorClass_gives_the_mandator_by_guid_and_by_user()
        {
            var germany = new Country { Guid = Guid.NewGuid(), Name = "Germany" };
            var swiss = new Country { Guid = Guid.NewGuid(), Name = "Switzerland" };
            var m1 = new Mandator { Guid = Guid.NewGuid(), Name = "M1", CountryGuid = germany.Guid };
            var m2 = new Mandator { Guid = Guid.NewGuid(), Name = "M2", CountryGuid = swiss.Guid };
            var user = User(m1.Guid);
            // A second user linked to M2 is stored too, so the look-up by user must follow that
            // user's own mandator.
            Db.Add(germany, swiss, m1, m2, user, User(m2.Guid));

            var mandators = new MandatorClass(new MPPAEntities());

            var found = mandators.GetMandator(m2.Guid);
            // CountryName is filled from the country that the mandator's CountryGuid points to.
            Assert.Equal(new[] { "M2", "Switzerland" }, new[] { found.Name, found.CountryName });
            Assert.Equal(m1.Guid, mandators.GetMandatorsByUserId(user.Id).Guid);
            // An unknown mandator Guid or user id throws instead of giving null.
            Assert.Throws<NullReferenceException>(() => mandators.GetMandator(Guid.NewGuid()));
            Assert.Throws<NullReferenceException>(() => mandators.GetMandatorsByUserId("absent"));
        }

        private static PaymentTransaction Payment(string user, string status, Guid active, DateTime expiration)
        {
            return new PaymentTransaction { Guid = Guid.NewGuid(), UserId = user, TransactionStatus = status, TransactionActiveGuid = active, ExpirationDate = expiration };
        }

        [Fact]
        public void PaymentTransactionClass_gives_the_latest_payment_of_user_status_and_active_transaction()
        {
            Guid a1 = Guid.NewGuid(), a2 = Guid.NewGuid();
            var day = new DateTime(2024, 5, 1);
            var latest = Payment("u1", "INITIALIZED", a1, day.AddHours(1));
            var authorized = Payment("u1", "AUTHORIZED", a2, day);
            var otherUsers = Payment("u2", "AUTHORIZED", a2, day.AddHours(3));
            // u1 has two INITIALIZED payments for a1, expiring at hour 0 and hour 1, so latest
            // (hour 1) is expected. u2's later payment for a1 (hour 2) is left out because of the
            // user.
            Db.Add(Payment("u1", "INITIALIZED", a1, day), latest, authorized, Payment("u2", "INITIALIZED", a1, day.AddHours(2)), otherUsers);

            var payments = new PaymentTransactionClass(new MPPAEntities());

            Assert.Equal(latest.Guid, payments.GetPaymentTransactionByUser("u1", a1).Guid);
            // Of u1's payments only authorized has status AUTHORIZED. u2's AUTHORIZED payment must
            // not be chosen.
            Assert.Equal(authorized.Guid, payments.GetPaymentAssertedTransactionByUser("u1").Guid);
            // For a2, u1's payment expires at hour 0 and u2's at hour 3. The later one wins even
            // though it belongs to another user.
            Assert.Equal(otherUsers.Guid, payments.GetPaymentTransactionByActiveTransaction(a2).Guid);
            Assert.Null(payments.GetPaymentTransactionByUser("u1", Guid.NewGuid()));
        }

        [Fact]
        public void PaymentTransactionClass_adds_and_updates_a_payment_and_adds_a_card_alias()
        {
            Guid active = Guid.NewGuid(), user = Guid.NewGuid();
            var payments = new PaymentTransactionClass(new MPPAEntities());

            // The redirect's URL is stored in the payment's own RedirectUrl column, as the check
            // below shows.
            Assert.True(payments.AddPaymentTransaction(new PaymentTransactionModel { TransactionStatus = "INITIALIZED", UserId = "u1", Token = "tok", ActiveTransactionGuid = active, Redirect = new Redirect { RedirectUrl = "http://127.0.0.1/pay" } }).Success);
            var payment = payments.GetPaymentTransactionByUser("u1", active);
            payment.TransactionStatus = "AUTHORIZED";
            payment.Amount = 12.5m;
            // Single below shows that the update changed the added row and did not add a second
            // one.
            payments.UpdatePaymentTransaction(payment);
            payments.AddAliasForUser(user, new CardAliasModel { Guid = Guid.NewGuid(), AliasId = "alias", UserId = user, MandatorGuid = Mandator1, IsDefault = true });

            using (var db = new MPPAEntities())
            {
                var saved = db.PaymentTransactions.Single();
                Assert.Equal(new object[] { "tok", "http://127.0.0.1/pay", "AUTHORIZED", 12.5m }, new object[] { saved.Token, saved.RedirectUrl, saved.TransactionStatus, saved.Amount });
                // The alias stores the user's Guid in text form as its UserId.
                Assert.Equal(user.ToString(), db.CardAlias.Single(a => a.AliasId == "alias").UserId);
            }
        }

        [Fact]
        public void UniquePricesClass_gives_the_users_prices_and_their_validity()
        {
            var mine = new UniquePrice { Guid = Guid.NewGuid(), UserId = "u1", ArticleCode = "A", Value = 1.5m, Number = 1 };
            var later = new UniquePrice { Guid = Guid.NewGuid(), UserId = "u1", ArticleCode = "B", Value = 1.6m, Number = 2 };
            var today = DateTime.UtcNow.Date;
            // mine has a period that spans today with times covering the whole day, and an expired
            // one. later's only period starts tomorrow.
            var allDay = new ValidityDatePrice { Guid = Guid.NewGuid(), UniquePriceGuid = mine.Guid, ReleaseDate = today.AddDays(-1), ExpiryDate = today.AddDays(1), ReleaseTime = TimeSpan.Zero, ExpiryTime = new TimeSpan(23, 59, 59) };
            var expired = new ValidityDatePrice { Guid = Guid.NewGuid(), UniquePriceGuid = mine.Guid, ReleaseDate = today.AddDays(-9), ExpiryDate = today.AddDays(-5), ReleaseTime = TimeSpan.Zero, ExpiryTime = new TimeSpan(23, 59, 59) };
            var tomorrow = new ValidityDatePrice { Guid = Guid.NewGuid(), UniquePriceGuid = later.Guid, ReleaseDate = today.AddDays(1), ExpiryDate = today.AddDays(2), ReleaseTime = TimeSpan.Zero, ExpiryTime = new TimeSpan(23, 59, 59) };
            Db.Add(mine, later, new UniquePrice { Guid = Guid.NewGuid(), UserId = "u2", ArticleCode = "A" }, allDay, expired, tomorrow);

            var prices = new UniquePricesClass();
            var noon = new TimeSpan(12, 0, 0);
            // The test's own validity check on the rows returned: a row counts if its dates
            // include today and its times include noon. Dates come from DateTime.UtcNow, so they
            // move with the day the test runs.
            Func<Guid, bool> validNow = g => prices.GetValidityDateForPrice(g).Any(x => x.ExpiryDate >= today && x.ReleaseDate <= today && x.ReleaseTime <= noon && x.ExpiryTime >= noon && x.UniquePriceGuid == g);

            // Both sides are sorted because the order of the user's prices is not asserted. u2's
            // price must not appear.
            Assert.Equal(new[] { mine.Guid, later.Guid }.OrderBy(g => g), prices.GetUserUniquePrices("u1").Select(p => p.Guid).ToList().OrderBy(g => g));
            Assert.Empty(prices.GetUserUniquePrices("absent"));
            // Both of mine's periods are returned, the expired one included, so any filtering by
            // date is left to the caller.
            Assert.Equal(2, prices.GetValidityDateForPrice(mine.Guid).Count());
            Assert.True(validNow(mine.Guid));
            Assert.False(validNow(later.Guid));
        }

        [Fact]
        public void HostClass_GetHostForCard_gives_the_host_of_the_card_layout()
        {
            var type = new CardType { Guid = Guid.NewGuid() };
            var h1 = new Host { Guid = Guid.NewGuid(), Name = "H1" };
            var h2 = new Host { Guid = Guid.NewGuid(), Name = "H2" };
            var l1 = new CardLayout { Guid = Guid.NewGuid(), CardTypesGuid = type.Guid, Number = 1, HostGuid = h1.Guid };
            var l2 = new CardLayout { Guid = Guid.NewGuid(), CardTypesGuid = type.Guid, Number = 2, HostGuid = h2.Guid };
            Db.Add(type, h1, h2, l1, l2);

            var hosts = new HostClass(new MPPAEntities());

            // Each layout leads to the host named by its own HostGuid, whichever order the layouts
            // are asked for.
            Assert.Equal("H2", hosts.GetHostForCard(l2.Guid).Name);
            Assert.Equal("H1", hosts.GetHostForCard(l1.Guid).Name);
            Assert.Throws<NullReferenceException>(() => hosts.GetHostForCard(Guid.NewGuid()));
        }

        [Fact]
        public void FunctionClass_GetFunctions_marks_the_functions_of_the_mandator()
        {
            Guid m1 = Guid.NewGuid(), m2 = Guid.NewGuid();
            var sale = new Function { FunctionName = "Sale Item", IsMobileFunction = true };
            var psp = new Function { FunctionName = "ConfigurePricesForPSP" };
            // sale is linked to m1 and psp to m2, through Function references and not Guids.
            Db.Add(sale, psp, new MandatorFunction { Function = sale, MandatorGuid = m1 }, new MandatorFunction { Function = psp, MandatorGuid = m2 });

            var functions = new FunctionClass(new MPPAEntities());
            var ofM1 = functions.GetFunctions(m1);

            // IsSelected is true only for functions linked to the given mandator. IsMobile
            // reflects IsMobileFunction.
            Assert.True(ofM1.Where(x => x.Name == "Sale Item").FirstOrDefault().IsSelected);
            Assert.True(ofM1.Where(x => x.Name == "Sale Item").FirstOrDefault().IsMobile);
            Assert.False(ofM1.Where(x => x.Name == "ConfigurePricesForPSP").FirstOrDefault().IsSelected);
            // An unknown mandator still lists both stored functions, each of them unselected.
            Assert.Equal(new[] { false, false }, functions.GetFunctions(Guid.NewGuid()).Select(f => f.IsSelected));
        }

        [Fact]
        public void ProductClass_GetProduct_finds_the_product_by_guid()
        {
            var petrol = new Product { Guid = Guid.NewGuid(), ProductCode = "95" };
            var diesel = new Product { Guid = Guid.NewGuid(), ProductCode = "Diesel" };
            Db.Add(petrol, diesel);

            var products = new ProductClass(new MPPAEntities());

            Assert.Equal("Diesel", products.GetProduct(diesel.Guid).ProductCode);
            // Unlike most look-ups here, an unknown Guid gives null and does not throw.
            Assert.Null(products.GetProduct(Guid.NewGuid()));
        }

        [Fact]
        public void UserClass_GetUserInfo_gives_the_user_with_mandator_card_and_role()
        {
            var mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Fleet" };
            var driver = User(mandator.Guid);
            driver.AspNetRoles.Add(new AspNetRole { Id = "r1", Name = "Driver" });
            var card = Card();
            // RequestMileage on driver's default card is expected back as the user's
            // RequestMileage.
            card.RequestMileage = true;
            // bare points to a mandator Guid that has no row, and has no card and no role.
            var bare = User(Guid.NewGuid());
            Db.Add(mandator, driver, card, Link(driver, card, true), bare);

            var users = new UserClass(new MPPAEntities());

            var info = users.GetUserInfo(Guid.Parse(driver.Id));
            Assert.Equal(new object[] { driver.Id, "Fleet", true, "r1", "Driver" }, new object[] { info.id, info.MandatorName, info.RequestMileage, info.RoleGuid, info.RoleName });
            var bareInfo = users.GetUserInfo(Guid.Parse(bare.Id));
            // Without a mandator, card or role, the info falls back to a null name, false, an
            // empty role Guid and "No Role".
            Assert.Equal(new object[] { null, false, "", "No Role" }, new object[] { bareInfo.MandatorName, bareInfo.RequestMileage, bareInfo.RoleGuid, bareInfo.RoleName });
            Assert.Throws<NullReferenceException>(() => users.GetUserInfo(Guid.NewGuid()));
        }

        [Fact]
        public void BackOffice_card_types_system_types_and_layouts_are_added_found_edited_and_deleted()
        {
            Ok(new CardTypeClass(new MPPAEntities()).AddCardType(new CardTypeModel { Description = "Fleet" }));
            var type = new CardTypeClass(new MPPAEntities()).GetCardTypes().Single();
            Ok(new CardTypeClass(new MPPAEntities()).EditCardType(new CardTypeModel { Guid = type.Guid, Description = "Fleet card" }));
            Ok(new CardSystemTypeClass(new MPPAEntities()).AddCardSystemType(new CardSystemTypeModel { Number = "1", Description = "Own" }));
            var system = new CardSystemTypeClass(new MPPAEntities()).GetCardSystemTypes().Single();
            system.Description = "Own cards";
            Ok(new CardSystemTypeClass(new MPPAEntities()).EditCardSystemType(system));

            var settings = new List<CardLayoutSettingsModel> { new CardLayoutSettingsModel { Description = "CardNo", Position = 7, Length = 6 }, new CardLayoutSettingsModel { Description = "CardIssuer", Position = 1, Length = 6 } };
            // The settings are given as CardNo at position 7, then CardIssuer at position 1.
            Ok(new CardLayoutClass(new MPPAEntities()).CreateCardLayout(new CardLayoutModel { CardTypeGuid = type.Guid, Number = 7, CardLayoutDescription = "Layout 7", CardSettingsList = settings }));
            var layoutGuid = new CardLayoutClass(new MPPAEntities()).GetCardLayouts().Single().CardLayoutGuid;
            var layout = new CardLayoutClass(new MPPAEntities()).RetrieveCardLayout(layoutGuid);
            Assert.Equal("Fleet card", layout.CardTypeDescription);
            // They come back as CardIssuer then CardNo, the order of their positions. The type
            // description is the edited one.
            Assert.Equal(new[] { "CardIssuer", "CardNo" }, layout.CardSettingsList.Select(s => s.Description));
            layout.CardLayoutDescription = "Layout 7b";
            // Dropping CardIssuer from the list and editing leaves only CardNo in the table, so
            // the edit removes settings missing from the list.
            layout.CardSettingsList.RemoveAt(0);
            Ok(new CardLayoutClass(new MPPAEntities()).EditCardLayout(layout));

            using (var db = new MPPAEntities())
            {
                Assert.Equal("Layout 7b", db.CardLayouts.Single().Description);
                Assert.Equal("CardNo", db.CardLayoutSettings.Single().Description);
                Assert.Equal("Own cards", db.CardSystemTypes.Single().Description);
            }

            // The layout is removed before the type it refers to by CardTypeGuid. All four tables
            // end up empty, the layout's remaining setting included.
            Ok(new CardLayoutClass(new MPPAEntities()).RemoveCardLayout(layoutGuid));
            Ok(new CardSystemTypeClass(new MPPAEntities()).DeleteCardSystemType(system.Guid));
            Ok(new CardTypeClass(new MPPAEntities()).DeleteCardType(type.Guid));
            using (var db = new MPPAEntities())
            {
                Assert.False(db.CardLayouts.Any() || db.CardLayoutSettings.Any() || db.CardSystemTypes.Any() || db.CardTypes.Any());
            }
        }
    }
}
