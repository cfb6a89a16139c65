using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.SocketServer.TransactionTimers;
using com.selvenex.services.mppa.datamodel;
using MPPA.Stubs.FleetNetHandler;
using MPPA.Tests.Data;
using Xunit;
using static MPPA.Tests.Service.ServiceFixture;
using static MPPA.Tests.Service.SiteJobTests;

namespace MPPA.Tests.Service
{
    // The FleetNet jobs of the running service: a user's FleetNet card authorised at the host through the FleetNetHandler stand-in
    // (above site and indoor), the site's answers, final amount and aborts advised to the host, and the connection test to a host.
    [Collection("db")]
    public class FleetNetJobTests : IClassFixture<ServiceFixture>, IDisposable
    {
        /// <summary>
        /// The terminal's FleetNet id, expected in the host requests and in most Terminal blocks
        /// the site receives; the site-abort response carries the workstation id instead.
        /// </summary>
        private const string FleetNetTerminal = "FNT00001";
        /// <summary>
        /// One host id ties together the card layout, the Host row and the handler's host.
        /// </summary>
        private readonly Guid hostGuid = Guid.NewGuid();
        private readonly AspNetUser user;
        private readonly Card card;
        private readonly Product product;
        private readonly Station station;
        /// <summary>
        /// A new handler for every test, started by the constructor and stopped by Dispose, so its
        /// request queue starts empty.
        /// </summary>
        private readonly FleetNetHandlerServer handler = new FleetNetHandlerServer(8803);

        // An above-site station whose terminal has a FleetNet terminal id, pump 1 with product 95; a user of the mandator with a FleetNet
        // card (asking for the mileage) of a host the handler reaches, which authorises 80.00 for it
        public FleetNetJobTests(ServiceFixture service)
        {
            Db.Reset();

            var mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Mandator", HBInterval = 5, CountryGuid = Guid.NewGuid(), LastMessageRequestID = 41 };
            // Product 95 at 1.85; AboveSiteAuth passes its Guid, and the MobileAuth restricts the
            // tender to code 95.
            product = new Product { Guid = Guid.NewGuid(), ProductCode = "95", UnitPrice = 1.85m, UnitMeasure = "LTR", AdditionalProductCode = 95, AdditionalProductInfo = "Fuel95" };
            var pump = new Pump { Guid = Guid.NewGuid(), PumpNumber = 1 };
            pump.ProductPumpLinks.Add(new ProductPumpLink { Guid = Guid.NewGuid(), Sequence = 1, Product = product });
            var terminal = new Terminal { Guid = Guid.NewGuid(), WorkstationID = WorkstationId, CertificateThumbprint = ServiceFixture.Thumbprint(SiteCertificate), FleetNetTID = FleetNetTerminal };
            terminal.Pumps.Add(pump);
            station = new Station { Guid = Guid.NewGuid(), CardAcceptorID = CardAcceptorId, Name = "Alpha", MandatorGuid = mandator.Guid, AboveSite = true };
            station.Terminals.Add(terminal);
            user = new AspNetUser { Id = Guid.NewGuid().ToString(), UserName = "driver", MandatorGuid = mandator.Guid };
            // The layout's currency CHF, together with the Currency row mapping CHF to 756, gives
            // the model.Currency "756" sent in the financial advice.
            var layout = new CardLayout { Guid = Guid.NewGuid(), CardTypesGuid = Guid.NewGuid(), GroupCode = "FN", CurrencyValue = "CHF", HostGuid = hostGuid };
            // The track is sent to the host and, as "PAN;TRACK=track", to the site; RequestMileage
            // makes InString carry ";ODO=12345".
            card = new Card
            {
                Guid = Guid.NewGuid(), MandatorGuid = mandator.Guid, PAN = "7002001234567890", Track = "7002001234567890=2512", IsActive = true, RequestMileage = true,
                CardLayout = layout, CardSystemType = new CardSystemType { Guid = Guid.NewGuid(), Description = "Fleet" }
            };

            Db.Add(mandator, station, user, card, new Host { Guid = hostGuid, Name = "FleetNet" }, new Currency { Guid = Guid.NewGuid(), Value = "CHF", Code = "756" },
                new AspNetUsers_Cards { Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, IsDefault = true },
                new Session { Guid = Guid.NewGuid(), UserGuid = user.Id, DeviceIMEI = "IMEI1", AID = "A0000001", IsPSP = false, CreationTime = DateTime.UtcNow, ExpirationTime = DateTime.UtcNow.AddHours(1) },
                new StationView { StationGuid = station.Guid, StationStatus = "offline", StationInfo = "{\"IsLoggedIn\":\"false\",\"Pmp\":[]}", Products = "" },
                new StationViewApp { Guid = station.Guid, StationStatus = "offline", Products = "" });

            // M4711 is what the site later receives as the authorisation's AcquirerID.
            handler.AddHost(hostGuid, "M4711");
            // Authorises 80.00 for the user's card. The last argument is null here, and the
            // declined-PIN test calls AddCard again with a PIN block.
            handler.AddCard(user.Id, hostGuid, 80.00m, null);
            handler.Start();
        }

        public void Dispose()
        {
            handler.Stop();
        }

        // The one operation the handler received since the last call
        private FleetNetHandlerServer.Request Received(string operation)
        {
            FleetNetHandlerServer.Request request;
            // Exactly one operation must have arrived: dequeuing must succeed and leave the queue
            // empty, so an extra or missing host call fails the test.
            Assert.True(handler.Requests.TryDequeue(out request));
            Assert.True(handler.Requests.IsEmpty);
            Assert.Equal(operation, request.Operation);
            return request;
        }

        // The user reserves pump 1 (granted by the site) and asks for the above-site authorisation of the card with the PIN, mileage and product
        private Task<XElement> AboveSiteAuth(SiteConnection site, string pin = "")
        {
            // Asks to reserve 50, but the MobileAuth later carries the host's 80.00.
            var reservation = SiteSocketTests.SoapAsync("ReservePump", "<userGuid>" + user.Id + "</userGuid><cardAcceptorID>" + CardAcceptorId + "</cardAcceptorID><workstationID>"
                + WorkstationId + "</workstationID><pumpID>1</pumpID><preAuthAmount>50</preAuthAmount>");
            // The reservation is the site's first message; it is granted with 000 before its SOAP
            // result is read.
            Grant(site, site.Receive<UnsolicitedRequest>(), "000");
            Assert.Equal("success 000", Status(reservation.Result));

            // Returned unawaited, so the caller must handle the site's MobileAuth or the host's
            // decline before reading the result. The default empty PIN reaches the host as an
            // empty encryptedPIN.
            return SiteSocketTests.SoapAsync("AboveSiteAuth", "<userID>" + user.Id + "</userID><PIN>" + pin + "</PIN><mileage>12345</mileage><ProductGuid>" + product.Guid + "</ProductGuid>");
        }

        // The transaction started as in the AboveSiteAuth job; returns the host's authorisation
        private FleetNetHandlerServer.Request Started(SiteConnection site)
        {
            var authorization = AboveSiteAuth(site);
            // Granting the MobileAuth lets the app's call succeed; the host's AuthRequestToHost is
            // then the only queued operation.
            Grant(site, site.Receive<UnsolicitedRequest>(), null);
            Assert.Equal("success 000", Status(authorization.Result));
            return Received("AuthRequestToHost");
        }

        [Fact]
        public void ConnectToHost_from_the_app_tests_the_connection_to_the_host_through_the_handler()
        {
            // A synchronous call that needs no site connection.
            var result = SiteSocketTests.Soap("ConnectToHost", "<HostGuid>" + hostGuid + "</HostGuid><track>" + card.Track + "</track><amount>100</amount><FleetNetTID>" + FleetNetTerminal + "</FleetNetTID>");

            Assert.Equal(new[] { "success", "000", "The host " + hostGuid + " answered terminal " + FleetNetTerminal + "." },
                new[] { SiteSocketTests.Member(result, "Status"), SiteSocketTests.Member(result, "Code"), SiteSocketTests.Member(result, "Message") });
            var request = Received("ConnectionTestToHost");
            // The amount goes to the handler as the text "100", as the app sent it.
            Assert.Equal(new[] { hostGuid.ToString(), card.Track, "100", FleetNetTerminal },
                new[] { request.Parameters["hostGuid"], request.Parameters["track"], request.Parameters["amount"], request.Parameters["terminalId"] });
        }

        [Fact]
        public void AboveSiteAuth_from_the_app_authorises_the_card_at_the_host_and_the_site_starts_the_transaction()
        {
            using (var site = LoggedInSite())
            {
                var authorization = AboveSiteAuth(site);
                // Received here, the MobileAuth shows that the host was asked before the site.
                var mobileAuth = site.Receive<UnsolicitedRequest>();

                var auth = Received("AuthRequestToHost");
                var reserved = ActiveTransaction();
                // retryCount 0, isRepeat false and no originalSTAN; encryptedPIN is empty because
                // no PIN was given.
                Assert.Equal(new[] { user.Id, "", FleetNetTerminal, "0", "false", null },
                    new[] { auth.Parameters["userId"], auth.Parameters["encryptedPIN"], auth.Parameters["terminalId"], auth.Parameters["retryCount"], auth.Parameters["isRepeat"], auth.Parameters["originalSTAN"] });
                // The host's local transaction time is the reservation's request time.
                Assert.Equal(reserved.ReservePumpRequestTime, DateTime.Parse(auth.Parameters["localTransactionDateTime"]));
                // the host's authorisation is kept with the reservation and told to the site with the card, mileage and product
                Assert.Equal(new[] { auth.Answer["STAN"], auth.Answer["ApprovalCode"], "WAITING_FOR_MOBILEAUTH_RESPONSE", "12345" }, new[] { reserved.STAN, reserved.ApprovalCode, reserved.Status, reserved.Odometer });
                Assert.Equal(80.00m, reserved.AuthorizedAmount);
                Assert.Equal(UnsolicitedRequestType.MobileAuth, mobileAuth.RequestType);
                // RequestID 43 follows the reservation's 42, and ReferenceNumber 42 points back at
                // it; the Terminal carries the host's batch and STAN.
                Assert.Equal(new[] { "43", "42", "1", FleetNetTerminal, auth.Answer["TerminalBatch"], auth.Answer["STAN"], "M4711", auth.Answer["ApprovalCode"] },
                    new[] { mobileAuth.RequestID, mobileAuth.ReferenceNumber, mobileAuth.POSData.PumpNumber, mobileAuth.Terminal.TerminalID, mobileAuth.Terminal.TerminalBatch, mobileAuth.Terminal.STAN,
                        mobileAuth.Tender.Authorization.AcquirerID, mobileAuth.Tender.Authorization.ApprovalCode });
                // The tender holds the host's 80.00, not the 50 asked in the reservation.
                Assert.Equal(new object[] { 80.00m, CurrencyCode.CHF, "95" },
                    new object[] { mobileAuth.Tender.TotalAmount.Value, mobileAuth.Tender.TotalAmount.Currency, mobileAuth.Tender.ProductRestrictions.Single().RestrictionCodes });
                // Compared in yyMMddHHmmss form, so fractions of a second are ignored.
                Assert.Equal(auth.Answer["TimeStamp"], mobileAuth.Tender.Authorization.TimeStamp.ToString("yyMMddHHmmss"));
                // Here InString starts with a semicolon.
                Assert.Equal(new object[] { card.PAN + ";TRACK=" + card.Track, "FN", CardEntryModeType.MPPA, ";ODO=12345" },
                    new object[] { mobileAuth.CardValues[0].CardID, mobileAuth.CardValues[0].CardCircuit, mobileAuth.CardValues[0].CardEntryMode, mobileAuth.CardValues[0].InString });

                Grant(site, mobileAuth, null);

                Assert.Equal("success 000", Status(authorization.Result));
                // Granting the MobileAuth causes no further host call.
                Assert.True(handler.Requests.IsEmpty);
                var started = ActiveTransaction();
                Assert.Equal("STARTED", started.Status);
                using (var db = new MPPAEntities())
                {
                    var transaction = db.Transactions.Single();
                    // The AID comes from the driver's session.
                    Assert.Equal(new object[] { started.TransactionGuid, "IN_PROGRESS", card.Guid, hostGuid, FleetNetTerminal, auth.Answer["STAN"], 80.00m, "A0000001" },
                        new object[] { transaction.Guid, transaction.Status, transaction.CardGuid, transaction.HostGuid, transaction.FleetNetTID, transaction.STAN, transaction.AuthorizedAmount, transaction.AID });
                    // the server now waits for the site's card financial advice (stopped here, it would time out)
                    Assert.True(ServiceFixture.Eventually(() => TransactionTimeoutTimerPool._timerPool.ContainsKey(transaction.Guid)));
                    TransactionTimeoutTimerPool.RemoveElement(transaction.Guid);
                }
            }
        }

        [Fact]
        public void AboveSiteAuth_declined_by_the_host_for_an_incorrect_PIN_keeps_the_pump_reserved()
        {
            // the host expects the PIN block of PIN 1234; the app sends 4321
            handler.AddCard(user.Id, hostGuid, 80.00m, "241234FFFFFFFFFF");
            using (var site = LoggedInSite())
            {
                // The host's decline 117 is what the app gets.
                Assert.Equal("failure 117", Status(AboveSiteAuth(site, "4321").Result));

                var auth = Received("AuthRequestToHost");
                // The app's PIN, in the form sent to the host.
                Assert.Equal("244321FFFFFFFFFF", auth.Parameters["encryptedPIN"]);
                Assert.Equal(new[] { "failure", "117" }, new[] { auth.Answer["Status"], auth.Answer["Code"] });
                var reserved = ActiveTransaction();
                // The row returns to PUMP_RESERVED with no MobileAuth id, STAN or transaction, and
                // ErrorDescription takes the form errorCodes.<code>.
                Assert.Equal(new object[] { "PUMP_RESERVED", null, "errorCodes.117", null, null }, new object[] { reserved.Status, reserved.MobileAuthRequestID, reserved.ErrorDescription, reserved.STAN, reserved.TransactionGuid });
                // the reservation waits for the app's next try (stopped here, it would abort after its timeout)
                Assert.True(AuthorizeMileageTimeoutTimerPool.RemoveElement(user.Id));
            }
        }

        // A reversal the server sent: of the authorisation of the transaction, with reason code 4000
        private void Reversed(FleetNetHandlerServer.Request auth, Guid? transactionGuid, string amount)
        {
            // Expects exactly one reversal and reads its parameters by name in the listed order.
            // The transaction guid is null when no transaction exists, and each caller passes the
            // amount it expects, null or empty.
            var reversal = Received("ReversallAdviceRequestToHost");
            Assert.Equal(new[] { user.Id, auth.Parameters["localTransactionDateTime"], auth.Answer["STAN"], auth.Answer["ApprovalCode"], "A0000001", transactionGuid?.ToString(), amount, "4000", FleetNetTerminal },
                new[] { "userId", "model.LocalTransactionDateTime", "model.STAN", "model.ApprovalCode", "model.AID", "model.TransactionGuid", "model.TransactionAmount", "messageReasonCode", "terminalId" }.Select(name => reversal.Parameters[name]));
            Assert.Equal("success", reversal.Answer["Status"]);
        }

        [Fact]
        public void MobileAuth_refused_by_the_site_reverses_the_authorisation_at_the_host()
        {
            using (var site = LoggedInSite())
            {
                var authorization = AboveSiteAuth(site);
                var mobileAuth = site.Receive<UnsolicitedRequest>();
                var auth = Received("AuthRequestToHost");

                // The site refuses the MobileAuth with action code 105 instead of granting it.
                site.Send(new UnsolicitedResponse
                {
                    RequestType = UnsolicitedRequestType.MobileAuth, RequestID = mobileAuth.RequestID, CardAcceptorID = CardAcceptorId, WorkstationID = WorkstationId,
                    OverallResult = RequestResultType.Failure, POSData = new UnsolicitedResponsePOSData { POSTimeStamp = DateTime.UtcNow, UnsolicitedActionCode = "105" }
                });

                // The site's code 105 is passed on to the app.
                Assert.Equal("failure 105", Status(authorization.Result));
                // No transaction exists yet, so the reversal carries neither guid nor amount.
                Reversed(auth, null, null);
                Assert.Equal("errorCodes.105", ActiveTransaction().ErrorDescription);
            }
        }

        /// <summary>
        /// A financial advice for MobileAuth 43 on pump 1, with the given amount as both total and
        /// item amount. Its one Fuel95 item is 22.9 L at 1.85, which is 42.365.
        /// </summary>
        private static CardServiceRequest CardFinancialAdvice(string requestId, decimal amount)
        {
            return new CardServiceRequest
            {
                RequestType = CardRequestType.CardFinancialAdvice, RequestID = requestId, ReferenceNumber = "43", WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                POSData = new CardServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow, PumpNumber = "1" },
                TotalAmount = new CardServiceRequestTotalAmount { Currency = CurrencyCode.CHF, Value = amount },
                SaleItem = new[] { new SaleItemType { ProductCode = "95", Amount = amount, UnitMeasure = "LTR", UnitPrice = 1.85m, Quantity = 22.9m, AdditionalProductCode = "95", AdditionalProductInfo = "Fuel95" } }
            };
        }

        [Fact]
        public void CardFinancialAdvice_from_the_site_advises_the_final_amount_to_the_host_and_completes_the_transaction()
        {
            using (var site = LoggedInSite())
            {
                var auth = Started(site);

                site.Send(CardFinancialAdvice("9", 42.37m));
                var response = site.Receive<CardServiceResponse>();

                // The final amount goes to the host as one FinancialAdviceRequestToHost.
                var advice = Received("FinancialAdviceRequestToHost");
                var started = ActiveTransaction();
                // Amounts are sent as decimal text such as "42.37", "1.85" and "22.9", and the
                // currency as 756.
                Assert.Equal(new[] { user.Id, auth.Parameters["localTransactionDateTime"], auth.Answer["STAN"], auth.Answer["ApprovalCode"], "42.37", "756", "95", "42.37", "1.85", "22.9", "95", "A0000001", started.TransactionGuid.ToString(), FleetNetTerminal },
                    new[] { "userId", "model.LocalTransactionDateTime", "model.STAN", "model.ApprovalCode", "model.TotalAmount", "model.Currency", "model.ProductCode", "model.Amount", "model.UnitPrice", "model.Quantity", "model.AdditionalProductCode", "model.AID", "model.TransactionGuid", "terminalId" }
                        .Select(name => advice.Parameters[name]));
                // the site gets the host's terminal, batch and the advice's STAN
                Assert.Equal(new object[] { CardRequestType.CardFinancialAdvice, "9", RequestResultType.Success, FleetNetTerminal, advice.Answer["TerminalBatch"], advice.Answer["STAN"] },
                    new object[] { response.RequestType, response.RequestID, response.OverallResult, response.Terminal.TerminalID, response.Terminal.TerminalBatch, response.Terminal.STAN });
                // The advice gets a STAN of its own, distinct from the authorisation's.
                Assert.NotEqual(auth.Answer["STAN"], advice.Answer["STAN"]);
                // The row is read after the response, so it shows the state the advice left.
                Assert.Equal("COMPLETED", started.Status);
                using (var db = new MPPAEntities())
                {
                    var transaction = db.Transactions.Single();
                    Assert.Equal(new object[] { "SUCCEEDED", 42.37m, "CHF", "95" }, new object[] { transaction.Status, transaction.TotalAmount, transaction.Currency, transaction.ProductCode });
                    // the server now waits for the site's receipt (stopped here, it would time out)
                    Assert.True(TransactionTimeoutTimerPool.RemoveElement(transaction.Guid));
                }
            }
        }

        [Fact]
        public void CardFinancialAdvice_above_the_authorised_amount_is_refused_by_the_host_and_the_transaction_is_fleet_aborted()
        {
            using (var site = LoggedInSite())
            {
                Started(site);

                // 80.01 is one cent above the 80.00 the host authorised.
                site.Send(CardFinancialAdvice("9", 80.01m));
                var response = site.Receive<CardServiceResponse>();

                var advice = Received("FinancialAdviceRequestToHost");
                Assert.Equal(new[] { "failure", "121" }, new[] { advice.Answer["Status"], advice.Answer["Code"] });
                // The host's code 121 becomes the site's ActionCode, with the text "FleetNet
                // Error.".
                Assert.Equal(new object[] { RequestResultType.Failure, "121", "FleetNet Error." },
                    new object[] { response.OverallResult, response.Tender.Authorization.ActionCode, response.Tender.Authorization.ActionCodeText });
                // A refused advice marks the row FLEET_ABORTED, not ABORTED.
                Assert.Equal("FLEET_ABORTED", ActiveTransaction().Status);
                using (var db = new MPPAEntities())
                {
                    // The transaction's timer is still running after the refused advice.
                    Assert.True(TransactionTimeoutTimerPool.RemoveElement(db.Transactions.Single().Guid));
                }
            }
        }

        // The transaction is aborted; the server's wait for the site's card financial advice stays (stopped here, it would time out)
        private static void Aborted()
        {
            using (var db = new MPPAEntities())
            {
                var transaction = db.Transactions.Single();
                Assert.Equal("ABORTED", transaction.Status);
                // Returns true only if the timer was still present.
                Assert.True(TransactionTimeoutTimerPool.RemoveElement(transaction.Guid));
            }
        }

        [Fact]
        public void AbortTransaction_from_the_app_aborts_at_the_site_and_reverses_the_authorisation_at_the_host()
        {
            using (var site = LoggedInSite())
            {
                var auth = Started(site);
                // Read before the abort, because the app's abort removes the row.
                var started = ActiveTransaction();

                var abort = SiteSocketTests.SoapAsync("AbortTransaction", "<userID>" + user.Id + "</userID><cardAcceptorID>" + CardAcceptorId
                    + "</cardAcceptorID><workstationID>" + WorkstationId + "</workstationID><pumpID>1</pumpID>");
                // The app's abort reaches the site as an AbortRequest, which is granted here.
                var request = site.Receive<UnsolicitedRequest>();
                Assert.Equal(UnsolicitedRequestType.AbortRequest, request.RequestType);
                Grant(site, request, null);

                Assert.Equal("success 000", Status(abort.Result));
                // The app's abort reverses with the transaction guid and a null amount.
                Reversed(auth, started.TransactionGuid, null);
                // the server answers the app before it deletes the row
                Assert.True(ServiceFixture.Eventually(() => ActiveTransaction() == null));
                Aborted();
            }
        }

        [Fact]
        public void AbortRequest_from_the_site_reverses_the_authorisation_at_the_host_and_aborts_the_transaction()
        {
            using (var site = LoggedInSite())
            {
                var auth = Started(site);
                var started = ActiveTransaction();

                // The site aborts on its own with request id 10, referring to MobileAuth 43.
                site.Send(new CardServiceRequest
                {
                    RequestType = CardRequestType.AbortRequest, RequestID = "10", ReferenceNumber = "43", WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                    POSData = new CardServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow }
                });
                var response = site.Receive<CardServiceResponse>();

                // This response's TerminalID is the workstation id, not the FleetNet terminal.
                Assert.Equal(new object[] { CardRequestType.AbortRequest, "10", RequestResultType.Success, WorkstationId },
                    new object[] { response.RequestType, response.RequestID, response.OverallResult, response.Terminal.TerminalID });
                // After the site's abort, the reversal amount is empty rather than null.
                Reversed(auth, started.TransactionGuid, "");
                // The active row stays, marked ABORTED, whereas the app's abort removes it.
                Assert.Equal("ABORTED", ActiveTransaction().Status);
                Aborted();
            }
        }

        [Fact]
        public void AboveSiteAuthIndoor_from_the_app_pays_the_sites_card_transaction_at_the_host_and_answers_the_site()
        {
            using (var db = new MPPAEntities())
            {
                // The terminal is switched to Indoor before the site logs in.
                db.Terminals.Single().EnviromentInUse = "Indoor";
                db.SaveChanges();
            }
            using (var site = LoggedInSite())
            {
                // the app reserves at the indoor terminal; the cashier's card transaction of 42.37 carries the match code the app shows
                var reservation = SiteSocketTests.Soap("ReserveIndoor", "<userID>" + user.Id + "</userID><cardAcceptorID>" + CardAcceptorId + "</cardAcceptorID><stationGuid>" + station.Guid + "</stationGuid>");
                Assert.Equal("success 000", Status(reservation));
                // The site's card transaction has ReferenceNumber 0 and no MobileAuth before it;
                // the match code from the app's reservation links the two.
                site.Send(new CardServiceRequest
                {
                    RequestType = CardRequestType.CardTransaction, RequestID = "20", ReferenceNumber = "0", WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId,
                    POSData = new CardServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow, TransactionMatchCode = SiteSocketTests.Member(reservation, "TransactionMatchCode") },
                    TotalAmount = new CardServiceRequestTotalAmount { Currency = CurrencyCode.CHF, Value = 42.37m }
                });
                // Polls until the service has matched the card transaction to the reservation.
                Assert.True(ServiceFixture.Eventually(() => ActiveTransaction().Status == "WAITING_FOR_MOBILEAUTH_RESPONSE"));

                // Unlike AboveSiteAuth, no product is given; the amount comes from the site's card
                // transaction.
                var authorization = SiteSocketTests.SoapAsync("AboveSiteAuthIndoor", "<userID>" + user.Id + "</userID><PIN></PIN><mileage>12345</mileage>");
                // The site's card transaction is answered only after the host has been paid.
                var response = site.Receive<CardServiceResponse>();

                Assert.Equal("success 000", Status(authorization.Result));
                // Indoor payment uses a single FinancialRequestToHost instead of an authorisation
                // followed by an advice.
                var financial = Received("FinancialRequestToHost");
                var paid = ActiveTransaction();
                // No STAN is sent, and encryptedPIN is empty for the empty PIN.
                Assert.Equal(new[] { user.Id, "42.37", "CHF", paid.TransactionGuid.ToString(), null, "", FleetNetTerminal },
                    new[] { "userId", "model.TotalAmount", "model.Currency", "model.TransactionGuid", "model.STAN", "encryptedPIN", "terminalId" }.Select(name => financial.Parameters[name]));
                Assert.Equal(paid.ReservePumpRequestTime, DateTime.Parse(financial.Parameters["localTransactionDateTime"]));
                // the site's card transaction is answered with the host's terminal, batch and STAN and the user's card with the mileage
                Assert.Equal(new object[] { CardRequestType.CardTransaction, "20", FleetNetTerminal, financial.Answer["TerminalBatch"], financial.Answer["STAN"] },
                    new object[] { response.RequestType, response.RequestID, response.Terminal.TerminalID, response.Terminal.TerminalBatch, response.Terminal.STAN });
                // CardEntryMode is compared here as the string "MPPA".
                Assert.Equal(new[] { card.PAN + ";TRACK=" + card.Track, ";ODO=12345", "FN", "MPPA" },
                    new[] { response.CardValues.CardID, response.CardValues.InString, response.CardValues.CardCircuit, response.CardValues.CardEntryMode });
                // The row waits for the receipt and keeps the host's STAN.
                Assert.Equal(new object[] { "WAITING_FOR_RECEIPT", financial.Answer["STAN"] }, new object[] { paid.Status, paid.STAN });
                // the server now waits for the site's receipt (stopped here, it would time out)
                Assert.True(TransactionTimeoutTimerPool.RemoveElement(paid.TransactionGuid.Value));
            }
        }
    }
}
