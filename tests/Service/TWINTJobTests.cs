/*
 * Exercises the TWINT jobs of the running service against a local TWINTServer with a server
 * certificate the test makes: enrolling the station's cash register, starting an order for a pump
 * a third party reserved, the payer confirming or declining it, the reservation and order
 * timeouts, confirming the final amount at the site's card financial advice, and checking a
 * customer in. The constructor seeds the mandator and stations, writes the merchant certificate to
 * a temporary file, points GeneralSettings at it, makes the process accept the server's
 * certificate and starts the server; Dispose undoes each of these and restores the timeout
 * settings tests change. Helpers build on one another: ReleasedPump enrols, reserves through
 * ReservedForTWINT, starts the order through StartedOrder, confirms it and grants the site's
 * MobileAuth. Received returns the latest request the server recorded for an operation and checks
 * it came with the merchant's client certificate.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml.Linq;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.datamodel;
using MPPA.Stubs.TWINT;
using MPPA.Tests.Data;
using Xunit;
using static MPPA.Tests.Service.ServiceFixture;
using static MPPA.Tests.Service.SiteJobTests;
using static MPPA.Tests.Service.SiteSocketTests;

namespace MPPA.Tests.Service
{
    // The TWINT jobs of the running service against the TWINT stand-in (the merchant service at the address of the client endpoint
    // TWINTMerchantIntPort, with the merchant's client certificate the test makes): the cash register's enrolment, the order a third
    // party starts for its pump reservation and the payer confirms in the TWINT app, its confirmation at the site's card financial
    // advice, and the check-in of a customer.
    [Collection("db")]
    public class TWINTJobTests : IClassFixture<ServiceFixture>, IDisposable
    {
        /// <summary>
        /// The merchant every test enrols, and the MerchantUuid or MerchantId expected in each
        /// request the server records and in kept confirmations.
        /// </summary>
        private const string MerchantId = "7c9a4b8e-0d2f-4e51-9a3c-2b1f6d8e4a70";
        // TWINT's server certificate: a self-signed one the test makes and the service trusts (TrustStandIn)
        private static readonly X509Certificate2 ServerCertificate = ClientCertificate("TWINT stand-in");
        /// <summary>
        /// These are read once when the class loads, so Dispose puts back the values from before
        /// any test changed them.
        /// </summary>
        private static readonly int ReservePumpTimeout = GeneralSettings.ReservePumpTimeoutInSeconds;
        private static readonly int AbortTimeout = GeneralSettings.AbortTransactionTimeoutInSeconds;
        private static readonly string MonitorOrderTimeout = GeneralSettings.TWINTMonitorOrderRequestTimer;
        private static readonly string MonitorOrderPolling = GeneralSettings.TWINTMonitorOrderRequestPoolingTimer;
        /// <summary>
        /// A new temporary path for each test instance; the constructor fills it and Dispose
        /// deletes it.
        /// </summary>
        private readonly string certificateFile = Path.GetTempFileName();
        /// <summary>
        /// A new server for each test instance, started in the constructor and stopped in Dispose;
        /// tests read its recorded Requests and drive its orders through Confirm and Decline.
        /// </summary>
        private readonly TWINTServer twint = new TWINTServer(8802, ServerCertificate, 8812);

        // A mandator with its TWINT service agent, a pre-authorisation and 2 CHF it keeps back from TWINT's authorised amount;
        // its station with the site's terminal and pumps 1 and 2
        public TWINTJobTests(ServiceFixture service)
        {
            Db.Reset();
            // TwintPreAmount 50 and DecreasingAmount 2 give the amount the site is released for:
            // 50 authorised less 2 is 48; TwintServiceAgentID is expected as ServiceAgentUuid in
            // every request.
            var mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Mandator", HBInterval = 5, CountryGuid = Guid.NewGuid(), LastMessageRequestID = 41, TwintServiceAgentID = "agent-1", TwintPreAmount = 50m, DecreasingAmount = 2m };
            var terminal = new Terminal { Guid = Guid.NewGuid(), WorkstationID = WorkstationId, CertificateThumbprint = ServiceFixture.Thumbprint(SiteCertificate) };
            terminal.Pumps.Add(new Pump { Guid = Guid.NewGuid(), PumpNumber = 1 });
            terminal.Pumps.Add(new Pump { Guid = Guid.NewGuid(), PumpNumber = 2 });
            var station = new Station { Guid = Guid.NewGuid(), CardAcceptorID = CardAcceptorId, Name = "Alpha", MandatorGuid = mandator.Guid };
            station.Terminals.Add(terminal);
            // Station CA2 has no terminal and is never enrolled, so the check-in test uses it for
            // the refusal.
            Db.Add(mandator, station, new Station { Guid = Guid.NewGuid(), CardAcceptorID = "CA2", Name = "Beta", MandatorGuid = mandator.Guid });

            // the merchant's certificate, PKCS#12 as Mono reads it
            File.WriteAllBytes(certificateFile, Pkcs12("Merchant Alpha", "twint"));
            // GeneralSettings is static, so these values hold for the whole process until Dispose
            // resets the changed timeouts.
            GeneralSettings.TWINTCertificate = certificateFile;
            GeneralSettings.TWINTCertificatePassword = "twint";
            // A polling value of "1" keeps MonitorOrder requests frequent enough for a test to see
            // two of them while it waits.
            GeneralSettings.TWINTMonitorOrderRequestPoolingTimer = "1";
            // ServicePointManager is process-wide: every HttpWebRequest in the process uses this
            // callback until Dispose clears it.
            ServicePointManager.ServerCertificateValidationCallback = TrustStandIn;
            twint.Start();
        }

        public void Dispose()
        {
            twint.Stop();
            ServicePointManager.ServerCertificateValidationCallback = null;
            GeneralSettings.ReservePumpTimeoutInSeconds = ReservePumpTimeout;
            GeneralSettings.AbortTransactionTimeoutInSeconds = AbortTimeout;
            GeneralSettings.TWINTMonitorOrderRequestTimer = MonitorOrderTimeout;
            GeneralSettings.TWINTMonitorOrderRequestPoolingTimer = MonitorOrderPolling;
            File.Delete(certificateFile);
        }

        private static bool TrustStandIn(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a certificate that passes normal validation, or else one whose hash equals
            // the server certificate's whatever the errors; the self-signed server certificate
            // fails chain validation but matches by hash.
            return errors == SslPolicyErrors.None || certificate.GetCertHashString() == ServerCertificate.GetCertHashString();
        }

        private static string Value(XElement body, string name)
        {
            // Searches all descendants, not only children, so a field nested anywhere in a
            // recorded SOAP body is found; Single requires the name to occur exactly once.
            return body.Descendants().Single(e => e.Name.LocalName == name).Value;
        }

        private TWINTServer.Request Received(string operation)
        {
            // Last picks the most recent request of that operation, so with repeated MonitorOrder
            // polls the latest one is checked; it throws if none was recorded.
            var request = twint.Requests.Last(r => r.Operation == operation);
            Assert.Equal("CN=Merchant Alpha", request.ClientCertificate);
            return request;
        }

        private static XElement EnrollCashRegister()
        {
            // The station's CardAcceptorID doubles as the cash register ID at TWINT.
            return Soap("EnrollCashRegister", "<MerchantId>" + MerchantId + "</MerchantId><CashRegisterId>" + CardAcceptorId + "</CashRegisterId>");
        }

        private static Station StoredStation()
        {
            using (var db = new MPPAEntities())
            {
                // Include loads the terminals and their pumps before the context is disposed, so
                // their QR codes can be read afterwards.
                return db.Stations.Include("Terminals.Pumps").Single(s => s.CardAcceptorID == CardAcceptorId);
            }
        }

        [Fact]
        public void EnrollCashRegister_enrolls_the_station_at_TWINT_and_keeps_its_beacon_for_the_station_and_its_pumps()
        {
            Assert.Equal("success 0000", Status(EnrollCashRegister()));

            // The beacon string the server issued for this merchant and register, which the
            // service must store.
            var beacon = twint.BeaconInitString(MerchantId, CardAcceptorId);
            Assert.NotNull(beacon);
            var enroll = Received("EnrollCashRegister").Body;
            // The enrol request must carry the merchant, the station as cash register, the
            // mandator's service agent and the self-service register type.
            Assert.Equal(new[] { MerchantId, CardAcceptorId, "agent-1", "POS-Selfservice" },
                new[] { "MerchantUuid", "CashRegisterId", "ServiceAgentUuid", "CashRegisterType" }.Select(name => Value(enroll, name)));
            var station = StoredStation();
            Assert.Equal(new[] { beacon, MerchantId }, new[] { station.TwintStationQRCode, station.MerchantID });
            // Each pump's code is the beacon followed by "#", the CardAcceptorID, "&" and the pump
            // number, e.g. beacon + "#CA1&2" for pump 2.
            Assert.Equal(new[] { beacon + "#CA1&1", beacon + "#CA1&2" }, station.Terminals.Single().Pumps.OrderBy(p => p.PumpNumber).Select(p => p.TwintPumpQRCode));
        }

        // A third party reserves pump 1 for TWINT (ReservePumpAcq) and the site grants it; the answer names the transaction
        private static string ReservedForTWINT(SiteConnection site)
        {
            // The reservation call waits for the site's answer, so it runs through SoapAsync while
            // this thread reads the site's UnsolicitedRequest and grants it with "000"; Result is
            // read only afterwards, otherwise the two would block each other.
            var reservation = SiteSocketTests.SoapAsync("ReservePumpAcq", "<cardAcceptorID>" + CardAcceptorId + "</cardAcceptorID><workstationID>" + WorkstationId
                + "</workstationID><pumpID>1</pumpID><Correlation_ID>C1</Correlation_ID><ThirdParty>TWINT</ThirdParty>");
            Grant(site, site.Receive<UnsolicitedRequest>(), "000");
            var reserved = reservation.Result;
            Assert.Equal("success 000", Status(reserved));
            // The answer's TransactionGuid is the reference StartedOrder passes on for the order.
            return Member(reserved, "TransactionGuid");
        }

        // StratOrder for the reserved transaction: the order of 50 TWINT keeps for it, whose token the answer gives to the payer
        private TWINTServer.Order StartedOrder(string transactionGuid)
        {
            var started = Soap("StratOrder", "<MerchantId>" + MerchantId + "</MerchantId><CashRegisterId>" + CardAcceptorId + "</CashRegisterId><Amount>50</Amount><PairingUuid>P1</PairingUuid>"
                + "<TransationGuid>" + transactionGuid + "</TransationGuid><OrderURL>http://127.0.0.1/order</OrderURL><StationQR>false</StationQR>");
            Assert.Equal("success", Member(started, "Status"));
            using (var db = new MPPAEntities())
            {
                // The stored transaction's TWINTOrderId names the server's order; Single relies on
                // this being the only transaction, and the token the answer gave must be that
                // order's.
                var order = twint.FindOrder(db.Transactions.Single().TWINTOrderId);
                Assert.Equal(Member(started, "Token"), order.Token.ToString());
                return order;
            }
        }

        // The order of the reserved pump 1 the payer confirms in the TWINT app: the site gets the MobileAuth and grants it
        private TWINTServer.Order ReleasedPump(SiteConnection site)
        {
            // Enrolment comes first, since the order is started for the enrolled merchant and
            // register.
            EnrollCashRegister();
            var order = StartedOrder(ReservedForTWINT(site));
            twint.Confirm(order.Token);
            // After Confirm the service sends the site a MobileAuth, granted here with no result
            // code; STARTED marks the pump as released.
            Grant(site, site.Receive<UnsolicitedRequest>(), null);
            Assert.True(Eventually(() => ActiveTransaction().Status == "STARTED"));
            return order;
        }

        [Fact]
        public void StratOrder_starts_the_order_at_TWINT_and_when_the_payer_confirms_it_the_site_releases_the_pump()
        {
            EnrollCashRegister();
            using (var site = LoggedInSite())
            {
                var transactionGuid = ReservedForTWINT(site);
                var reserved = ActiveTransaction();
                // The reservation arms a timer keyed by the transaction's Guid; it is gone once
                // the payer answers or once it fires.
                Assert.True(TWINTReservePumpTimeoutTimerPool._timerPool.ContainsKey(reserved.Guid));

                var order = StartedOrder(transactionGuid);
                Assert.Equal(new object[] { MerchantId, CardAcceptorId, "agent-1", transactionGuid, 50m, "CHF", true, "IN_PROGRESS", "ORDER_RECEIVED" },
                    new object[] { order.MerchantUuid, order.CashRegisterId, order.ServiceAgentUuid, order.Reference, order.RequestedAmount, order.Currency, order.ConfirmationNeeded, order.Status, order.Reason });
                // PRE_AUTH means the order only authorises now; the final amount is confirmed
                // later at the card financial advice.
                Assert.Equal("PRE_AUTH", Value(Received("StartOrder").Body, "PaymentAuthorizationType"));
                // the service polls the order until the payer confirms it, within the time TWINTMonitorOrderTimeoutTimer gives
                Assert.True(Eventually(() => twint.Requests.Count(r => r.Operation == "MonitorOrder") >= 2));
                Assert.Equal(order.Uuid, Value(Received("MonitorOrder").Body, "OrderUuid"));
                Assert.True(TWINTMonitorOrderTimeoutTimerPool._timerPool.ContainsKey(Guid.Parse(transactionGuid)));

                twint.Confirm(order.Token);

                // the pump is released for TWINT's authorised 50 less the mandator's 2
                var mobileAuth = site.Receive<UnsolicitedRequest>();
                // ReferenceNumber ties the MobileAuth to the reservation's request ID, and the
                // order's Uuid travels as ThirdPartyTransactionID.
                Assert.Equal(new object[] { UnsolicitedRequestType.MobileAuth, reserved.ReservePumpRequestID.ToString(), "1", "TWINT", 48m, order.Uuid },
                    new object[] { mobileAuth.RequestType, mobileAuth.ReferenceNumber, mobileAuth.POSData.PumpNumber, mobileAuth.CardValues[0].CardCircuit, mobileAuth.Tender.TotalAmount.Value, mobileAuth.Tender.Authorization.ThirdPartyTransactionID });
                // Both the order timer and the reservation timer are already gone when the
                // MobileAuth arrives.
                Assert.False(TWINTMonitorOrderTimeoutTimerPool._timerPool.ContainsKey(Guid.Parse(transactionGuid)));
                Assert.False(TWINTReservePumpTimeoutTimerPool._timerPool.ContainsKey(reserved.Guid));

                Grant(site, mobileAuth, null);
                Assert.True(Eventually(() => ActiveTransaction().Status == "STARTED"));
                // The order stays in progress awaiting confirmation with all 50 authorised; only
                // the card financial advice sets the paid amount.
                Assert.Equal(new object[] { "IN_PROGRESS", "ORDER_CONFIRMATION_PENDING", 50m }, new object[] { order.Status, order.Reason, order.AuthorizedAmount });
                // the server now waits for the site's card financial advice (stopped here, it would time out)
                Assert.True(TransactionTimeoutTimerPool.RemoveElement(Guid.Parse(transactionGuid)));
            }
        }

        // The site's answer to the AbortRequest the service sends for the reserved pump 1; the reservation ends
        private static void Aborted(SiteConnection site)
        {
            var abort = site.Receive<UnsolicitedRequest>();
            // The abort must name pump 1, the reserved pump.
            Assert.Equal(new[] { UnsolicitedRequestType.AbortRequest.ToString(), "1" }, new[] { abort.RequestType.ToString(), abort.POSData.PumpNumber });
            Grant(site, abort, null);
            // Granting the abort ends the reservation, seen as no active transaction remaining.
            Assert.True(Eventually(() => ActiveTransaction() == null));
        }

        [Fact]
        public void StratOrder_refused_by_the_payer_in_the_TWINT_app_aborts_the_reservation_at_the_site()
        {
            EnrollCashRegister();
            using (var site = LoggedInSite())
            {
                var transactionGuid = ReservedForTWINT(site);
                var reserved = ActiveTransaction();
                var order = StartedOrder(transactionGuid);

                // A declined order makes the service abort at the site and clear both timers; the
                // order ends as a client abort.
                twint.Decline(order.Token);

                Aborted(site);
                Assert.False(TWINTReservePumpTimeoutTimerPool._timerPool.ContainsKey(reserved.Guid));
                Assert.False(TWINTMonitorOrderTimeoutTimerPool._timerPool.ContainsKey(Guid.Parse(transactionGuid)));
                Assert.Equal(new[] { "FAILURE", "CLIENT_ABORT" }, new[] { order.Status, order.Reason });
            }
        }

        [Fact]
        public void An_order_the_payer_does_not_confirm_in_time_is_cancelled_at_TWINT_and_the_reservation_ends()
        {
            // With both times at 1 the order timer fires and the site's unanswered abort expires
            // within the test's wait.
            GeneralSettings.TWINTMonitorOrderRequestTimer = "1";
            GeneralSettings.AbortTransactionTimeoutInSeconds = 1;
            EnrollCashRegister();
            using (var site = LoggedInSite())
            {
                var transactionGuid = ReservedForTWINT(site);
                var order = StartedOrder(transactionGuid);

                // TWINTMonitorOrderTimeoutTimer ends the wait: it asks the site to abort (the site does not answer in time either,
                // so the service ends the reservation itself), then the service cancels the order at TWINT and the transaction
                Assert.Equal(UnsolicitedRequestType.AbortRequest, site.Receive<UnsolicitedRequest>().RequestType);
                // The AbortRequest is never answered, so the reservation ends through the abort
                // timeout.
                Assert.True(Eventually(() => ActiveTransaction() == null));
                Assert.True(Eventually(() => order.Reason == "MERCHANT_ABORT"));
                // The service cancels the same order it started, with the order marked as a
                // merchant abort.
                Assert.Equal(new[] { "FAILURE", order.Uuid }, new[] { order.Status, Value(Received("CancelOrder").Body, "OrderUuid") });
                using (var db = new MPPAEntities())
                {
                    // AsNoTracking rereads the row on each poll; a tracked entity would keep
                    // returning the first status loaded.
                    Assert.True(Eventually(() => db.Transactions.AsNoTracking().Single().Status == "ABORTED"));
                }
            }
        }

        [Fact]
        public void A_reservation_for_which_no_order_starts_in_time_is_aborted()
        {
            // A 2-second reservation timeout, with neither enrolment nor StratOrder in this test.
            GeneralSettings.ReservePumpTimeoutInSeconds = 2;
            using (var site = LoggedInSite())
            {
                ReservedForTWINT(site);

                // TWINTReservePumpTimeoutTimer ends the reservation
                Aborted(site);
                Assert.Empty(TWINTReservePumpTimeoutTimerPool._timerPool);
                // No request reached TWINT: the reservation expired before any order existed.
                Assert.Empty(twint.Requests);
            }
        }

        // The site's card financial advice for pump 1 (fuelling ended at 42.37), answered with success
        private static void FinancialAdviceAnswered(SiteConnection site)
        {
            var response = FinancialAdvice(site);
            // The response must echo request ID "9" and report success.
            Assert.Equal(new object[] { CardRequestType.CardFinancialAdvice, "9", RequestResultType.Success }, new object[] { response.RequestType, response.RequestID, response.OverallResult });
        }

        [Fact]
        public void CardFinancialAdvice_from_the_site_confirms_the_final_amount_of_the_order_at_TWINT()
        {
            using (var site = LoggedInSite())
            {
                var order = ReleasedPump(site);

                FinancialAdviceAnswered(site);

                // PaidAmount is the fuelled 42.37, not the 48 released or the 50 authorised;
                // ConfirmOrder sends it as the text "42.37" in CHF.
                Assert.Equal(new object[] { "SUCCESS", "ORDER_OK", 42.37m }, new object[] { order.Status, order.Reason, order.PaidAmount });
                Assert.Equal(new[] { order.Uuid, "42.37", "CHF" }, new[] { "OrderUuid", "Amount", "Currency" }.Select(name => Value(Received("ConfirmOrder").Body, name)));
                Assert.Equal("COMPLETED", ActiveTransaction().Status);
                using (var db = new MPPAEntities())
                {
                    // No kept row means the confirmation went through at once and nothing waits to
                    // be resent.
                    Assert.Empty(db.TWINTConfirmOrders);
                    Assert.True(TransactionTimeoutTimerPool.RemoveElement(db.Transactions.Single().Guid));
                }
            }
        }

        [Fact]
        public void CardFinancialAdvice_while_TWINT_cannot_be_reached_keeps_the_confirmation_which_the_resend_timer_sends_later()
        {
            using (var site = LoggedInSite())
            {
                var order = ReleasedPump(site);
                // With the service stopped, ConfirmOrder fails, yet the site's advice is still
                // answered with success and the confirmation is stored instead.
                twint.StopService();

                FinancialAdviceAnswered(site);

                TWINTConfirmOrder kept;
                using (var db = new MPPAEntities())
                {
                    kept = db.TWINTConfirmOrders.Single();
                    Assert.True(TransactionTimeoutTimerPool.RemoveElement(db.Transactions.Single().Guid));
                }
                Assert.Equal(new object[] { "agent-1", CardAcceptorId, MerchantId, order.Uuid, 42.37m },
                    new object[] { kept.ServiceAgentUuid, kept.CashRegisterId, kept.MerchantId, kept.OrderId, kept.Amount });
                // The order at TWINT stays pending while the confirmation is only stored.
                Assert.Equal("ORDER_CONFIRMATION_PENDING", order.Reason);

                // the service's ResendTWINTConfirmOrderTimer, once TWINT answers again
                twint.StartService();
                // Runs the resend job directly instead of waiting for its timer; the kept row
                // should then be sent and deleted.
                new TWINTClass().ResendConfirmOrder();

                Assert.True(Eventually(() => order.Status == "SUCCESS"));
                Assert.Equal(42.37m, order.PaidAmount);
                using (var db = new MPPAEntities())
                {
                    // One context is used across polls, but Any queries the database each time, so
                    // the deletion becomes visible.
                    Assert.True(Eventually(() => !db.TWINTConfirmOrders.Any()));
                }
            }
        }

        private static XElement RequestCheckin(string cashRegisterId)
        {
            // The customer relation and loyalty fields reach TWINT under their own element names,
            // checked below.
            return Soap("RequestCheckin", "<MerchantId>" + MerchantId + "</MerchantId><CashRegisterId>" + cashRegisterId + "</CashRegisterId><CustomerRelationId>cr-7</CustomerRelationId>"
                + "<LoyaltyProgram>Bonus</LoyaltyProgram><LoyaltyReference>4711</LoyaltyReference><LoyaltyExtendedReference>Gold member</LoyaltyExtendedReference>");
        }

        [Fact]
        public void RequestCheckin_checks_the_customer_in_at_TWINT_with_the_loyalty_data_and_is_refused_for_a_station_not_enrolled()
        {
            EnrollCashRegister();

            // Check-in works only after enrolment, which stored the merchant ID on the station.
            Assert.Equal("success 0000", Status(RequestCheckin(CardAcceptorId)));
            Assert.Equal(new[] { MerchantId, CardAcceptorId, "agent-1", "cr-7", "Bonus", "4711", "Gold member" },
                new[] { "MerchantUuid", "CashRegisterId", "ServiceAgentUuid", "CustomerRelationUuid", "Program", "Reference", "ExtendedReferenceDescription" }.Select(name => Value(Received("RequestCheckIn").Body, name)));

            // CA2 exists but was never enrolled and has no merchant ID, so the service answers
            // with failure.
            Assert.Equal("failure", Member(RequestCheckin("CA2"), "Status"));
        }
    }
}
