/*
 * These tests call the service's Huth SOAP operations against a HuthServer on the port of
 * GeneralSettings.HuthWebSocketUri. They then check both the SOAP status and what the controller
 * recorded, as pairs of Message and Answer. Each test seeds a terminal and a station with its
 * token and pumps, and records fuelings; Fuel returns the index number the payment request must
 * carry. Each test instance starts its own controller and stops it in Dispose.
 */
using System;
using System.Linq;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.SocketServer.SmaPool;
using com.selvenex.services.mppa.datamodel;
using MPPA.Stubs.Huth;
using MPPA.Tests.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using static MPPA.Tests.Service.SiteJobTests;
using static MPPA.Tests.Service.SiteSocketTests;

namespace MPPA.Tests.Service
{
    // The Huth jobs of the running service at the Huth forecourt controller stand-in (GeneralSettings.HuthWebSocketUri): the mobile app's
    // and a third party's session at the controller and the payment of the pump's fueling on it; the controller refuses a payment without session.
    // Each test has a station of its own (TS number), as the service keeps a station's open session until the controller closes it.
    [Collection("db")]
    public class HuthJobTests : IClassFixture<ServiceFixture>, IDisposable
    {
        /// <summary>
        /// The port comes from the same URI the service's HuthWebSocket connects to.
        /// </summary>
        private readonly HuthServer controller = new HuthServer(new Uri(GeneralSettings.HuthWebSocketUri).Port);

        public HuthJobTests(ServiceFixture service)
        {
            // The database is reset first, so ActiveTransaction sees only the transaction this
            // test starts.
            Db.Reset();
            controller.Start();
        }

        public void Dispose()
        {
            controller.Stop();
        }

        // The payment the controller received, and its answer
        private JToken Payment(out JToken answer)
        {
            // Single requires exactly one payment request among everything the controller received
            // during the test.
            var payment = controller.Requests.Single(r => r.Message["PaymentRequest"] != null);
            // The answer is the controller's PaymentResponse object, the one HuthWebSocket passes
            // on to the waiting request.
            answer = payment.Answer["PaymentResponse"];
            return payment.Message["PaymentRequest"];
        }

        [Fact]
        public void StartHuthSession_opens_the_users_session_at_the_controller_and_SendHuthPayment_pays_the_pumps_fueling_with_the_users_card()
        {
            var user = new AspNetUser { Id = Guid.NewGuid().ToString(), UserName = "driver" };
            var card = new Card { Guid = Guid.NewGuid(), PAN = "7077000012345678" };
            Db.Add(new Terminal { Guid = Guid.NewGuid(), WorkstationID = "TS1" }, user, card,
                new AspNetUsers_Cards { Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, IsDefault = true },
                new Session { Guid = Guid.NewGuid(), UserGuid = user.Id, DeviceIMEI = "IMEI1", AID = "A0000001", IsPSP = false, CreationTime = DateTime.UtcNow, ExpirationTime = DateTime.UtcNow.AddHours(1) });
            // TS1 is registered with token-1, the token the session request sends.
            controller.AddStation("TS1", "token-1", 1, 2);
            // Pump 2 gets a fueling of 20.5 at 1.85, that is 37.925, which the controller's answer
            // gives as 37.93.
            var indexNo = controller.Fuel("TS1", 2, "Diesel", 20.5m, 1.85m);

            // Soap blocks until HuthWebSocket completes the user's request with the controller's
            // SessionResponse.
            var session = Soap("StartHuthSession", "<TSNumber>TS1</TSNumber><AuthToken>token-1</AuthToken><userId>" + user.Id + "</userId><pumpNumber>2</pumpNumber><preAuthAmount>50</preAuthAmount>");
            Assert.Equal("success 000", Status(session));
            var started = ActiveTransaction();
            // The user's session provides the AID, and TS1 serves both as card acceptor and as
            // workstation.
            Assert.Equal(new object[] { "STARTED", user.Id, 2, "TS1", "TS1", "A0000001" },
                new object[] { started.Status, started.UserId, started.PumpNumber, started.CardAcceptorID, started.WorkstationID, started.AID });

            // no PIN: the PIN encryption needs the HEC library of Windows
            Assert.Equal("success 000", Status(Soap("SendHuthPayment", "<PumpNo>2</PumpNo><userId>" + user.Id + "</userId><PIN></PIN>")));
            JToken answer;
            // The payment carries the pump, the fueling's index number and the default card's PAN.
            var payment = Payment(out answer);
            Assert.Equal(new[] { "INDOOR", "2", indexNo, card.PAN }, new[] { payment["Mode"], payment["PumpNo"], payment["IndexNo"], payment["PAN"] }.Select(v => (string)v));
            // TerminalID TS1 shows that the payment went through the session of TS1.
            Assert.Equal(new object[] { "OK", "TS1", "Diesel", 37.93m }, new object[] { (string)answer["State"], (string)answer["AuthData"]["TerminalID"], (string)answer["Positions"][0]["Text"], (decimal)answer["Positions"][0]["Amount"] });
        }

        [Fact]
        public void StartHuthSessionForThirdParty_opens_the_session_at_the_controller_and_SendHuthPaymentForThirdParty_pays_the_pumps_last_fueling()
        {
            Db.Add(new Terminal { Guid = Guid.NewGuid(), WorkstationID = "TS2" });
            controller.AddStation("TS2", "token-2", 1);
            // Of two fuelings at the same pump, SendPayment picks the one with the latest
            // Timestamp.
            controller.Fuel("TS2", 1, "Super 95", 10m, 1.99m);
            var last = controller.Fuel("TS2", 1, "Super 95", 30m, 1.99m);

            // Here no user is involved; HuthWebSocket completes the request under the TS number.
            var session = Soap("StartHuthSessionForThirdParty", "<TSNumber>TS2</TSNumber><AuthToken>token-2</AuthToken><PumpNumber>1</PumpNumber><ThirdParty>ACME</ThirdParty>");
            Assert.Equal("success 000", Status(session));
            var started = ActiveTransaction();
            // The row of a third party has no user, and its AID is "00000000".
            Assert.Equal(new object[] { "STARTED", null, 1, "TS2", "ACME", "00000000" },
                new object[] { started.Status, started.UserId, started.PumpNumber, started.CardAcceptorID, started.ThirdParty, started.AID });

            Assert.Equal("success 000", Status(Soap("SendHuthPaymentForThirdParty", "<PumpNo>1</PumpNo><TSNumber>TS2</TSNumber><ThirdParty>ACME</ThirdParty>")));
            JToken answer;
            var payment = Payment(out answer);
            // SendPaymentIndoorForThirdParty sends the third party's name in the PAN field; 30 at
            // 1.99 gives the 59.70 asserted next.
            Assert.Equal(new[] { "1", last, "ACME" }, new[] { payment["PumpNo"], payment["IndexNo"], payment["PAN"] }.Select(v => (string)v));
            Assert.Equal(new object[] { "OK", 59.70m }, new object[] { (string)answer["State"], (decimal)answer["Positions"][0]["Amount"] });
        }

        [Fact]
        public void Sessions_started_at_once_at_two_stations_each_get_their_answer_and_the_users_payment_pays_the_fueling_of_the_users_station()
        {
            var user = new AspNetUser { Id = Guid.NewGuid().ToString(), UserName = "driver" };
            var card = new Card { Guid = Guid.NewGuid(), PAN = "7077000012345678" };
            Db.Add(new Terminal { Guid = Guid.NewGuid(), WorkstationID = "TS4" }, new Terminal { Guid = Guid.NewGuid(), WorkstationID = "TS5" }, user, card,
                new AspNetUsers_Cards { Guid = Guid.NewGuid(), UserId = user.Id, CardGuid = card.Guid, IsDefault = true },
                new Session { Guid = Guid.NewGuid(), UserGuid = user.Id, DeviceIMEI = "IMEI1", AID = "A0000001", IsPSP = false, CreationTime = DateTime.UtcNow, ExpirationTime = DateTime.UtcNow.AddHours(1) });
            controller.AddStation("TS4", "token-4", 1);
            controller.AddStation("TS5", "token-5", 1);
            var indexNo = controller.Fuel("TS4", 1, "Diesel", 20.5m, 1.85m);
            controller.Fuel("TS5", 1, "Super 95", 10m, 1.99m);

            // Both sessions are started without waiting, so each station's session answers its own
            // request while the other is still open.
            var session = SoapAsync("StartHuthSession", "<TSNumber>TS4</TSNumber><AuthToken>token-4</AuthToken><userId>" + user.Id + "</userId><pumpNumber>1</pumpNumber><preAuthAmount>50</preAuthAmount>");
            var thirdParty = SoapAsync("StartHuthSessionForThirdParty", "<TSNumber>TS5</TSNumber><AuthToken>token-5</AuthToken><PumpNumber>1</PumpNumber><ThirdParty>ACME</ThirdParty>");
            Assert.Equal(new[] { "success 000", "success 000" }, new[] { Status(session.Result), Status(thirdParty.Result) });

            // SendPaymentIndoor finds the station from the user's active transaction, TS4, not
            // from the third party's TS5.
            Assert.Equal("success 000", Status(Soap("SendHuthPayment", "<PumpNo>1</PumpNo><userId>" + user.Id + "</userId><PIN></PIN>")));
            JToken answer;
            var payment = Payment(out answer);
            Assert.Equal(new[] { indexNo, card.PAN, "TS4" }, new[] { (string)payment["IndexNo"], (string)payment["PAN"], (string)answer["AuthData"]["TerminalID"] });
        }

        [Fact]
        public void The_controller_refuses_a_session_with_another_token_and_the_payment_without_session()
        {
            Db.Add(new Terminal { Guid = Guid.NewGuid(), WorkstationID = "TS3" });
            controller.AddStation("TS3", "token-3", 1);
            controller.Fuel("TS3", 1, "Diesel", 10m, 1.85m);

            // The wrong token makes the controller refuse the session, and HandleMessage then
            // answers with the ServiceUnavailable code.
            var session = Soap("StartHuthSessionForThirdParty", "<TSNumber>TS3</TSNumber><AuthToken>token-2</AuthToken><PumpNumber>1</PumpNumber><ThirdParty>ACME</ThirdParty>");
            Assert.Equal("failure " + (int)ServerErrorCodes.ServiceUnavailable, Status(session));
            // No session is kept in the pool for TS3 after the refusal.
            Assert.Null(HuthSmaPool.Get("TS3"));

            // The payment still reaches the controller, which answers ERROR, and the service
            // reports StartPaymentWSFailed.
            var refused = Soap("SendHuthPaymentForThirdParty", "<PumpNo>1</PumpNo><TSNumber>TS3</TSNumber><ThirdParty>ACME</ThirdParty>");
            Assert.Equal("failure " + (int)ServerResponseCodesEnum.StartPaymentWSFailed, Status(refused));
            JToken answer;
            Payment(out answer);
            Assert.Equal(new[] { "ERROR", "No open session." }, new[] { (string)answer["State"], (string)answer["Message"] });
        }
    }
}
