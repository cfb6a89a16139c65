/*
 * Drives the service's WEAT side end to end. Each test seeds one mandator that has the WEAT
 * function, plus a station with a WEAT id of its own. It starts a WEATServer on the port of
 * GeneralSettings.WEATWebSocketUri and logs a site in over TLS. From there, weat.Next reads the
 * messages the service sends that server, in the order they are sent. Requests in the other
 * direction are made with weat.Send…, and the site answers those it receives through its
 * SiteConnection. The service's state is checked through SOAP calls, the database, and the static
 * WEAT pool and schedulers.
 */
using System;
using System.Linq;
using System.Threading;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Assets.WEAT;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.datamodel;
using MPPA.Stubs.WEAT;
using MPPA.Tests.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using static MPPA.Tests.Service.ServiceFixture;
using static MPPA.Tests.Service.SiteJobTests;

namespace MPPA.Tests.Service
{
    // The WEAT jobs of the running service against the WEAT server stand-in (at WEATWebSocketUri): the station's WEAT connection
    // that the site's login opens, the WEAT operations of the WCF service, WEAT's requests to the station and the settlements.
    [Collection("db")]
    public class WEATJobTests : IClassFixture<ServiceFixture>, IDisposable
    {
        /// <summary>
        /// Static, so the numbering carries on across the per-test instances. Interlocked keeps two
        /// increments from yielding the same id.
        /// </summary>
        private static int lastSite = 1000;

        // each test's station has a WEAT id of its own: a connection an earlier test left retrying finds no station
        private readonly string weatId = "W" + Interlocked.Increment(ref lastSite);
        /// <summary>
        /// A field, so that the tests can pass the mandator's Guid to the SOAP operations.
        /// </summary>
        private readonly Mandator mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Mandator", HBInterval = 5, CountryGuid = Guid.NewGuid(), LastMessageRequestID = 41 };
        /// <summary>
        /// The service connects to the configured URI, so the server listens on that URI's port. It
        /// is also given both password settings. The login below is refused once the word is
        /// changed.
        /// </summary>
        private readonly WEATServer weat = new WEATServer(new Uri(GeneralSettings.WEATWebSocketUri).Port, GeneralSettings.WEATStationPasswordWord, GeneralSettings.WEATStationPasswordNo);

        // A mandator with the WEAT function and its WEAT station: one terminal with pump 1 (product 95) and pump 3 (product 98)
        public WEATJobTests(ServiceFixture service)
        {
            // The reset comes first, before any of this test's rows are added.
            Db.Reset();
            // The thumbprint is that of SiteCertificate, the certificate LoggedInSite's connection
            // presents.
            var terminal = new Terminal { Guid = Guid.NewGuid(), WorkstationID = WorkstationId, CertificateThumbprint = ServiceFixture.Thumbprint(SiteCertificate), EnviromentInUse = "Production" };
            // Pumps 1 and 3 are not contiguous. The WEAT messages must therefore carry the real
            // pump numbers, not positions.
            terminal.Pumps.Add(Pump(1, "95", 1.85m));
            terminal.Pumps.Add(Pump(3, "98", 1.99m));
            var station = new Station
            {
                Guid = Guid.NewGuid(), CardAcceptorID = CardAcceptorId, WEATStationID = weatId, Name = "Alpha", Street1 = "Hauptstrasse 1", Town = "Zürich", PostCode = "8000", Country = "CH",
                GPSLat = 47.3769m, GPSLong = 8.5417m, MandatorGuid = mandator.Guid
            };
            // The address and GPS fields set above are the ones the SITE-INFORMATION assertion
            // reads back.
            station.Terminals.Add(terminal);
            var function = new Function { FunctionName = "WEAT" };
            Db.Add(mandator, station, function, new MandatorFunction { Function = function, MandatorGuid = mandator.Guid });
            // Started only after the rows exist. It is the site's login in each test that makes
            // the service connect.
            weat.Start();
        }

        // Each test ends with the site's connection closed: the server logs its terminal off and the station off at WEAT. Waiting for that
        // LOGOFF keeps those writes away from the next test's emptying of the tables.
        public void Dispose()
        {
            weat.Next("LOGOFF");
            // Every test starts its own server on the same port, so this one is stopped here.
            weat.Stop();
        }

        /// <summary>
        /// Each pump gets one product. WEATProductCode puts a zero in front of the code (95 becomes
        /// 095), and WEATProductInfo reads "Super 95". These are the values the WEAT messages are
        /// expected to carry.
        /// </summary>
        private static Pump Pump(int number, string productCode, decimal price)
        {
            var pump = new Pump { Guid = Guid.NewGuid(), PumpNumber = number };
            pump.ProductPumpLinks.Add(new ProductPumpLink
            {
                Guid = Guid.NewGuid(), Sequence = 1,
                Product = new Product { Guid = Guid.NewGuid(), ProductCode = productCode, UnitPrice = price, UnitMeasure = "LTR", WEATProductCode = "0" + productCode, WEATProductInfo = "Super " + productCode }
            });
            return pump;
        }

        /// <summary>
        /// Asks the service over SOAP whether the station's WEAT connection is up and returns the
        /// result's text, "true" or "false" in these tests. id defaults to this test's WEAT id, and
        /// a remapped id can be passed instead.
        /// </summary>
        private string Connected(string id = null)
        {
            return SiteSocketTests.Soap("CheckWeatStationStatus", "<CardAcceptorId>" + CardAcceptorId + "</CardAcceptorId><WEATCardAcceptorId>" + (id ?? weatId) + "</WEATCardAcceptorId>").Value;
        }

        // The site logs in over TLS, and so its station at WEAT
        private SiteConnection LoggedInStation()
        {
            // The site's login is what makes the service log the station in at WEAT.
            var site = LoggedInSite();
            // The LOGIN has to be read before the SITE-INFORMATION that follows it.
            Assert.Equal(weatId + " SUCCESS", Text(weat.Next("LOGIN"), "siteId", "answer.overallResult"));
            Assert.Equal("SUCCESS", Text(weat.Next("SITE-INFORMATION"), "answer.overallResult"));
            return site;
        }

        /// <summary>
        /// Builds a serialized string array, e.g. SiteIds("siteIds", "W1001") gives a siteIds
        /// element holding one a:string element with W1001.
        /// </summary>
        private static string SiteIds(string name, params string[] ids)
        {
            return "<" + name + " xmlns:a=\"http://schemas.microsoft.com/2003/10/Serialization/Arrays\">" + string.Concat(ids.Select(id => "<a:string>" + id + "</a:string>")) + "</" + name + ">";
        }

        /// <summary>
        /// Joins the string values at the given JSON paths with single spaces. A path that starts
        /// with "answer." is read from the server's answer, with that seven-character prefix
        /// removed. Every other path is read from the message body. A missing token is null, which
        /// string.Join writes as an empty string.
        /// </summary>
        private static string Text(WEATServer.Message message, params string[] paths)
        {
            Assert.NotNull(message);
            return string.Join(" ", paths.Select(path => (string)(path.StartsWith("answer.") ? message.Answer.SelectToken(path.Substring(7)) : message.Body.SelectToken(path))));
        }

        [Fact]
        public void The_sites_login_logs_the_WEAT_station_in_which_sends_its_information_and_diagnosis_and_a_wrong_password_is_refused()
        {
            // The server reports this interval as nextExpectedDiagnosisReq in its login answer.
            // That is the trailing 1 asserted below, and it makes the second diagnosis due within
            // the three-second wait.
            weat.DiagnosisInterval = 1;
            using (var site = LoggedInSite())
            {
                var login = weat.Next("LOGIN");
                Assert.Equal(1, weat.KeepAlives);
                // For W1001 this reads "1.0 MPPA W1001 Site-1001 SUCCESS 1". The password is the
                // configured word followed by the id without its W.
                Assert.Equal("1.0 MPPA " + weatId + " Site-" + weatId.Substring(1) + " SUCCESS 1", Text(login, "version", "sender", "siteId", "Content.Login.password", "answer.overallResult", "answer.Content.Diagnosis.nextExpectedDiagnosisReq"));

                // the station's address, its outdoor pumps with their WEAT products and the products' prices
                var information = weat.Next("SITE-INFORMATION");
                Assert.Equal("Alpha Hauptstrasse 1 Zürich 8000 CH 47.3769 8.5417 SUCCESS", Text(information, "Content.Location.Address.siteName", "Content.Location.Address.street1", "Content.Location.Address.city",
                    "Content.Location.Address.postCode", "Content.Location.Address.country", "Content.Location.Address.gpsLat", "Content.Location.Address.gpsLong", "answer.overallResult"));
                // Every pump is sent as OUTDOOR with its WEAT codes. Sorting removes any
                // dependence on the order in which the pumps are sent.
                Assert.Equal(new[] { "1 OUTDOOR 095", "3 OUTDOOR 098" }, information.Body.SelectToken("Content.PumpProducts").Select(p => p["pumpNumber"] + " " + p["mode"] + " " + string.Join(",", p["availableGoodsGroupCodes"])).OrderBy(p => p));
                // The seeded unit LTR goes out as LT, and each price is the one seeded on the
                // pump's product.
                Assert.Equal(new[] { "095 LT 1.85 Super 95", "098 LT 1.99 Super 98" }, information.Body.SelectToken("Content.FuelProducts").Select(p => p["goodsGroupCode"] + " " + p["unitOfMeasure"] + " " + p["unitPrice"] + " " + p["goodGroupClearText"]).OrderBy(p => p));

                // the diagnosis follows when WEAT expects it, and again when WEAT answers
                Assert.Equal(weatId + " SUCCESS", Text(weat.Next("DIAGNOSIS"), "siteId", "answer.overallResult"));
                // The wait of 3000 ms covers the one-second interval the server asked for.
                Assert.NotNull(weat.Next("DIAGNOSIS", timeoutMilliseconds: 3000));
                Assert.Equal("true", Connected());
                // WEAT's wallets become group codes the mandator's administrator enables
                using (var db = new MPPAEntities())
                {
                    // Single also proves that the login created exactly one mapping. It is stored
                    // with Status false until it is enabled.
                    var wallet = db.GroupCodeMappings.Single();
                    Assert.Equal(new object[] { "WEATPAY", "WEAT", "WeatPay", "WEAT", false }, new object[] { wallet.PaymentMethod, wallet.GroupCode, wallet.Description, wallet.ThirdParty, wallet.Status });
                }

                // LoginWeatStation logs the connected station off and in again; with a wrong password WEAT refuses it
                var word = GeneralSettings.WEATStationPasswordWord;
                // The next login's password becomes "Wrong-" followed by the id's digits.
                GeneralSettings.WEATStationPasswordWord = "Wrong-";
                try
                {
                    // The SOAP result is not checked; the LOGOFF and LOGIN that reach the server
                    // show the effect.
                    SiteSocketTests.Soap("LoginWeatStation", "<CardAcceptorId>" + CardAcceptorId + "</CardAcceptorId><WEATCardAcceptorId>" + weatId + "</WEATCardAcceptorId>");
                    Assert.Equal("SUCCESS", Text(weat.Next("LOGOFF"), "answer.overallResult"));
                    Assert.Equal("Wrong-" + weatId.Substring(1) + " FAILURE 401", Text(weat.Next("LOGIN"), "Content.Login.password", "answer.overallResult", "answer.actionCode"));
                    // The status can lag behind the refused login, hence Eventually.
                    Assert.True(ServiceFixture.Eventually(() => Connected() == "false"));
                }
                finally
                {
                    // Restored in finally, so that later logins use the right password even when
                    // an assertion fails.
                    GeneralSettings.WEATStationPasswordWord = word;
                }
                // the refused station tries again after two seconds, now with the right password
                Assert.Equal("SUCCESS", Text(weat.Next("LOGIN"), "answer.overallResult"));
                Assert.True(ServiceFixture.Eventually(() => Connected() == "true"));
            }
        }

        [Fact]
        public void The_WEAT_operations_log_the_mandators_stations_off_and_in_resend_their_information_and_follow_a_new_mapping()
        {
            using (var site = LoggedInStation())
            {
                // Logs off every station of the mandator, and this mandator has one.
                SiteSocketTests.Soap("WEATLogOffAllStations", "<mandatorGuid>" + mandator.Guid + "</mandatorGuid>");
                Assert.Equal(weatId + " SUCCESS", Text(weat.Next("LOGOFF"), "siteId", "answer.overallResult"));
                // Already false once the LOGOFF has been answered.
                Assert.Equal("false", Connected());

                SiteSocketTests.Soap("WEATLogInAllStations", "<mandatorGuid>" + mandator.Guid + "</mandatorGuid>");
                Assert.Equal(weatId + " SUCCESS", Text(weat.Next("LOGIN"), "siteId", "answer.overallResult"));
                Assert.Equal("SUCCESS", Text(weat.Next("SITE-INFORMATION"), "answer.overallResult"));
                Assert.True(ServiceFixture.Eventually(() => Connected() == "true"));

                // The ids travel as a serialized string array.
                SiteSocketTests.Soap("WEATResendSiteInformation", SiteIds("siteIds", weatId));
                Assert.Equal(weatId + " Alpha SUCCESS", Text(weat.Next("SITE-INFORMATION"), "siteId", "Content.Location.Address.siteName", "answer.overallResult"));

                // the station is mapped to another WEAT site: the old one logs off, the new one logs in
                var mapped = "W" + Interlocked.Increment(ref lastSite);
                using (var db = new MPPAEntities())
                {
                    // The database is changed before the operation is called, so the mapping holds
                    // the new id by the time the service reconnects.
                    db.Stations.Single().WEATStationID = mapped;
                    db.SaveChanges();
                }
                // The service is given the old ids and the new ids as two separate arrays.
                SiteSocketTests.Soap("WEATReconnectStationsAfterMapping", SiteIds("oldSiteIds", weatId) + SiteIds("siteIds", mapped));
                Assert.Equal(weatId + " SUCCESS", Text(weat.Next("LOGOFF"), "siteId", "answer.overallResult"));
                Assert.Equal(mapped + " Site-" + mapped.Substring(1) + " SUCCESS", Text(weat.Next("LOGIN"), "siteId", "Content.Login.password", "answer.overallResult"));
                Assert.True(ServiceFixture.Eventually(() => Connected(mapped) == "true"));
                // The old id is no longer reported as connected.
                Assert.Equal("false", Connected());
            }
        }

        // WEAT's wallet, enabled by the mandator's administrator
        private static void EnableWallet()
        {
            // Stored with Status true, unlike the mapping the login creates.
            Db.Add(new GroupCodeMapping { Guid = Guid.NewGuid(), PaymentMethod = "WEATPAY", GroupCode = "WEAT", Description = "Weat Pay", ThirdParty = "WEAT", Status = true });
        }

        // WEAT's payer reserves pump 1 for the amount: the site reserves it and authorises the payment, the station answers WEAT
        private string ReservedPump(SiteConnection site, decimal amount)
        {
            // Returns the session id of the reservation, which the answer, the transaction and the
            // settlement all carry.
            var session = weat.SendReservePump(weatId, 1, amount, "CHF", "WEATPAY", false, "095");
            var reserve = site.Receive<UnsolicitedRequest>();
            Assert.Equal(new[] { "ReservePump", "1" }, new[] { reserve.RequestType.ToString(), reserve.POSData.PumpNumber });
            // The authorisation request arrives only after the site has granted the reservation.
            SiteJobTests.Grant(site, reserve, "000");
            var authorization = site.Receive<UnsolicitedRequest>();
            Assert.Equal(UnsolicitedRequestType.MobileAuth, authorization.RequestType);
            // The authorisation refers to the reservation's RequestID and restricts the site's own
            // product code 95, not WEAT's 095.
            Assert.Equal(new object[] { reserve.RequestID, "1", amount, CurrencyCode.CHF, "95" },
                new object[] { authorization.ReferenceNumber, authorization.POSData.PumpNumber, authorization.Tender.TotalAmount.Value, authorization.Tender.TotalAmount.Currency, authorization.Tender.ProductRestrictions.Single().RestrictionCodes });
            SiteJobTests.Grant(site, authorization, null);
            // With true, the message read is the service's answer to the server's own request, so
            // its fields are read without the answer. prefix.
            var answer = weat.Next("RESERVE-PUMP", true);
            // The answer reports pump 1 as FREE and OUTDOOR under the new session.
            Assert.Equal(session + " SUCCESS 1 FREE OUTDOOR", Text(answer, "sessionId", "overallResult", "Content.PumpStatus[0].pumpNumber", "Content.PumpStatus[0].pumpStatus", "Content.PumpStatus[0].mode"));
            return session;
        }

        [Fact]
        public void WEATs_reservation_reserves_the_pump_at_the_site_and_authorises_the_payment_and_its_device_status_requests_are_answered_from_the_pumps()
        {
            EnableWallet();
            using (var site = LoggedInStation())
            {
                // ONCE: every pump of the station, free for WEAT's payers
                var once = weat.SendDeviceStatus(weatId, "ONCE", null);
                // ONCE asks for the status of every pump at once.
                var pumps = weat.Next("DEVICE-STATUS", true);
                Assert.Equal(once + " " + weatId + " SUCCESS", Text(pumps, "requestId", "siteId", "overallResult"));
                // Both pumps are LOCKED while no reservation holds them.
                Assert.Equal(new[] { "1 LOCKED OUTDOOR", "3 LOCKED OUTDOOR" }, pumps.Body.SelectToken("Content.PumpStatus").Select(p => p["pumpNumber"] + " " + p["pumpStatus"] + " " + p["mode"]).OrderBy(p => p));

                // a pump the site does not have is refused
                var refused = weat.SendReservePump(weatId, 7, 20m, "CHF", "WEATPAY");
                // Pump 7 does not exist at the site: FAILURE 909, and no transaction is begun.
                Assert.Equal(refused + " FAILURE 909", Text(weat.Next("RESERVE-PUMP", true), "sessionId", "overallResult", "actionCode"));
                Assert.Null(ActiveTransaction());

                var session = ReservedPump(site, 20m);
                var started = ActiveTransaction();
                // The transaction carries WEAT's session id and the authorised 20.
                Assert.Equal(new object[] { "STARTED", "WEAT", session, 20m, "WEAT" }, new object[] { started.Status, started.ThirdParty, started.WEATSessionID, started.AuthorizedAmount, started.WEATGroupCode });
                using (var db = new MPPAEntities())
                {
                    var transaction = db.Transactions.Single();
                    Assert.Equal(new object[] { started.TransactionGuid, "IN_PROGRESS", "WEAT", 1, session }, new object[] { transaction.Guid, transaction.Status, transaction.ExternalCustomer, transaction.PumpNumber, transaction.WEATSessionID });
                    // the server now waits for the site's card financial advice (stopped here, it would time out)
                    Assert.True(TransactionTimeoutTimerPool.RemoveElement(transaction.Guid));
                }

                // ON-EVENT: the pump fuels for the session
                weat.SendDeviceStatus(weatId, "ON-EVENT", 1);
                // The answer carries the reservation's session and shows the pump BUSY.
                Assert.Equal(session + " 1 BUSY", Text(weat.Next("DEVICE-STATUS", true), "sessionId", "Content.PumpStatus[0].pumpNumber", "Content.PumpStatus[0].pumpStatus"));
            }
        }

        [Fact]
        public void WEATs_STOP_device_status_for_a_pump_without_its_session_is_answered_with_the_pump_canceled()
        {
            using (LoggedInStation())
            {
                // Pump 3 was never reserved, so there is no session for it.
                weat.SendDeviceStatus(weatId, "STOP", 3);
                Assert.Equal("SUCCESS 3 CANCELED", Text(weat.Next("DEVICE-STATUS", true), "overallResult", "Content.PumpStatus[0].pumpNumber", "Content.PumpStatus[0].pumpStatus"));
            }
        }

        [Fact]
        public void The_sites_CardFinancialAdvice_settles_the_WEAT_payment_which_is_resent_while_WEAT_does_not_answer_and_WEAT_gets_the_receipt()
        {
            EnableWallet();
            // One second between retries, so the resent settlement falls within the five-second
            // wait below.
            GeneralSettings.WEATRetryPaymentSettlementIntervalMillisecond = 1000;
            using (var site = LoggedInStation())
            {
                var session = ReservedPump(site, 30m);
                var started = ActiveTransaction();
                // As in the reservation test, the pending timeout is removed so that it cannot
                // fire while the test continues.
                Assert.True(TransactionTimeoutTimerPool.RemoveElement(started.TransactionGuid.Value));

                // fuelling ended at 24.05 of the authorised 30: the settlement is kept for WEAT
                site.Send(new CardServiceRequest
                {
                    RequestType = CardRequestType.CardFinancialAdvice, RequestID = "9", ReferenceNumber = started.MobileAuthRequestID.ToString(), WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                    POSData = new CardServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow, PumpNumber = "1" },
                    TotalAmount = new CardServiceRequestTotalAmount { Currency = CurrencyCode.CHF, Value = 24.05m },
                    SaleItem = new[] { new SaleItemType { ProductCode = "95", Amount = 24.05m, UnitMeasure = "LTR", UnitPrice = 1.85m, Quantity = 13m, VATAmount = 1.8m, AdditionalProductCode = "95", AdditionalProductInfo = "Fuel95" } }
                });
                // Success is answered while the settlement is kept in WEATPaymentSettlements for
                // later.
                Assert.Equal(RequestResultType.Success, site.Receive<CardServiceResponse>().OverallResult);
                using (var db = new MPPAEntities())
                {
                    var kept = db.WEATPaymentSettlements.Single();
                    Assert.Equal(new[] { weatId, session }, new[] { kept.WEATCardAcceptorId, kept.WEATSessionId });
                    // The kept JSON holds the advised 24.05, not the authorised 30.
                    Assert.Equal("24.05", (string)JObject.Parse(kept.WEATJsonPS).SelectToken("MOBILE_PAYMENT_REQUEST.Content.TotalAmount.amount"));
                }
                // the site's receipt
                site.Send(new DeviceRequest
                {
                    RequestType = DeviceRequestType.Output, RequestID = "10", ReferenceNumber = started.MobileAuthRequestID.ToString(), WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                    Output = new[] { new DeviceRequestOutput { OutDeviceTarget = "Printer", TextLine = new[] { new DeviceRequestOutputTextLine { Value = "Alpha" }, new DeviceRequestOutputTextLine { Value = "Total 24.05" } } } }
                });
                // The receipt is accepted; it reaches WEAT only after the settlement.
                Assert.Equal(RequestResultType.Success, site.Receive<DeviceResponse>().OverallResult);

                // WEAT asks for the pump when the fuelling stops: it is locked, and the settlement follows; WEAT does not answer the first one
                weat.Silence("PAYMENT-SETTLEMENT", 1);
                weat.SendDeviceStatus(weatId, "STOP", 1);
                Assert.Equal(session + " 1 LOCKED", Text(weat.Next("DEVICE-STATUS", true), "sessionId", "Content.PumpStatus[0].pumpNumber", "Content.PumpStatus[0].pumpStatus"));
                var first = weat.Next("PAYMENT-SETTLEMENT");
                // No answer, because the server was silenced for this one.
                Assert.Null(first.Answer);
                Assert.Equal(session + " 24.05 CHF False", Text(first, "sessionId", "Content.TotalAmount.amount", "Content.TotalAmount.currency", "Content.TotalAmount.fiscalReceipt"));
                // Quantity 13 is written as 13.00, and the product is given by its WEAT code and
                // text, not by the site's 95.
                Assert.Equal("1 095 24.05 LT 1.85 13.00 Super 95", Text(first, "Content.SaleItem[0].pumpNumber", "Content.SaleItem[0].goodsGroupCode", "Content.SaleItem[0].amount",
                    "Content.SaleItem[0].unitOfMeasure", "Content.SaleItem[0].unitPrice", "Content.SaleItem[0].quantity", "Content.SaleItem[0].goodsGroupClearText"));

                // The resend comes after the one-second retry interval and is answered this time.
                var second = weat.Next("PAYMENT-SETTLEMENT", timeoutMilliseconds: 5000);
                Assert.Equal(session + " 24.05 SUCCESS", Text(second, "sessionId", "Content.TotalAmount.amount", "answer.overallResult"));
                var card = second.Answer.SelectToken("Content.CardValues");
                var authorisation = second.Answer.SelectToken("Content.AuthorisationDetails");
                using (var db = new MPPAEntities())
                {
                    // The kept row is removed once WEAT has answered; Eventually gives the service
                    // time to do so.
                    Assert.True(ServiceFixture.Eventually(() => !db.WEATPaymentSettlements.Any()));
                    var transaction = db.Transactions.Single();
                    // The card and authorisation details from WEAT's answer are stored on the
                    // transaction.
                    Assert.Equal(new[] { (string)card["cardNumber"], (string)card["applicationLabel"], (string)card["walletIdentifier"], "WeatPay", (string)authorisation["receiptNumber"], (string)authorisation["terminalId"], (string)authorisation["traceNumber"] },
                        new[] { transaction.WEATCardNumber, transaction.WEATApplicationLabel, transaction.WEATWalletId, transaction.WEATWalletName, transaction.WEATReceiptNumber, transaction.WEATTerminalId, transaction.WEATTraceNr });
                }

                // the site's receipt goes to WEAT with WEAT's lines
                var receipt = weat.Next("RECEIPT");
                Assert.Equal(session + " SUCCESS", Text(receipt, "sessionId", "answer.overallResult"));
                // The site's printer lines come first, then an empty line and WEAT's block. That
                // block holds a heading, the wallet name, the card number, the currency joined to
                // the amount, and "Receipt" followed by the receipt number.
                Assert.Equal(new[] { "Alpha", "Total 24.05", "", "WEAT-Information", "WeatPay", (string)card["cardNumber"], "CHF24.05", "Receipt" + authorisation["receiptNumber"] },
                    receipt.Body.SelectToken("Content.CustomerReceipt.Textline").Select(line => (string)line["text"]));
            }
        }

        [Fact]
        public void The_reconciliation_runs_at_its_time_of_day_and_is_sent_again_when_WEAT_does_not_answer()
        {
            using (var site = LoggedInStation())
            {
                // the login's reconciliation: nothing settled yet
                Assert.Equal(weatId + " SUCCESS 0 0.00", Text(weat.Next("RECONCILIATION"), "siteId", "answer.overallResult", "answer.Content.Reconciliation.numberOfPayments", "answer.Content.Reconciliation.totalAmount"));

                // the daily one at WEATReconciliationHour:Minute:Second, scheduled as OnStart schedules it; WEAT does not answer it
                weat.Silence("RECONCILIATION", 1);
                // Two seconds ahead, leaving time to set the three settings and schedule.
                var at = DateTime.Now.AddSeconds(2);
                GeneralSettings.WEATReconciliationHour = at.Hour;
                GeneralSettings.WEATReconciliationMinute = at.Minute;
                GeneralSettings.WEATReconciliationSecond = at.Second;
                // Reads the reconciliation time from the settings just set.
                WEATTaskScheduler.Instance.schedulerTask();
                var scheduled = weat.Next("RECONCILIATION", timeoutMilliseconds: 4000);
                // The schedule only knows whole seconds, so the lower bound drops the
                // milliseconds, e.g. 10:15:07.640 becomes 10:15:07.000. The reconciliation must
                // arrive between that and one second after 'at'.
                Assert.InRange(DateTime.Now, at.AddMilliseconds(-at.Millisecond), at.AddSeconds(1));
                Assert.Equal(weatId, Text(scheduled, "siteId"));
                // Unanswered, as the server was told to stay silent.
                Assert.Null(scheduled.Answer);

                // the reconciliation timer's handler, as it runs when no answer came
                WEATWebSocketPool.Get(weatId).WEATReconciliationNoResponse(null, null);
                Assert.Equal(weatId + " SUCCESS", Text(weat.Next("RECONCILIATION"), "siteId", "answer.overallResult"));
            }
        }

        [Fact]
        public void WEATResetReconnectionTimer_starts_the_reconnection_at_the_mandators_interval_which_logs_a_lost_station_in_again()
        {
            using (var db = new MPPAEntities())
            {
                // Set before the login, so that the service reads 500 for this mandator.
                db.Mandators.Single().WEATInterval = 500;
                db.SaveChanges();
            }
            using (var site = LoggedInStation())
            {
                SiteSocketTests.Soap("WEATResetReconnectionTimer", "");
                try
                {
                    // The reconnect timer takes the mandator's interval.
                    Assert.Equal(500, WEATReconnectScheduler.Instance.timerForReconnectingWS.Interval);

                    // WEAT goes away; the station's own retry two seconds later finds no server
                    weat.Stop();
                    Assert.True(ServiceFixture.Eventually(() => Connected() == "false"));
                    // Three seconds is longer than the station's own two-second retry, so that
                    // retry has already failed and the login after the restart comes from the
                    // reconnect timer.
                    Thread.Sleep(3000);
                    weat.Start();
                    Assert.Equal(weatId + " SUCCESS", Text(weat.Next("LOGIN"), "siteId", "answer.overallResult"));
                    Assert.True(ServiceFixture.Eventually(() => Connected() == "true"));
                }
                finally
                {
                    // Stopped in finally, so that the static instance's timer does not keep
                    // reconnecting into later tests.
                    WEATReconnectScheduler.Instance.timerForReconnectingWS.Stop();
                }
            }
        }
    }
}
