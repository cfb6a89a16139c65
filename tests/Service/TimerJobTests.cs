/*
 * Calls the same service methods that the service's daily timers and its ping loop call, instead
 * of waiting for the times of day they fire at. Each test seeds the tables through Db after the
 * constructor has emptied them. It then checks one of three things: the export file written under
 * GeneralSettings.ExportedStationsPath, the rows the deletions leave behind, or what a logged-in
 * site receives over TLS. The deletion tests place their rows one minute either side of a cut-off
 * derived from DateTime.Today, so a single assertion shows where the cut-off lies. The "db"
 * collection keeps these tests from running in parallel with the other database tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using com.selvenex.services.mppa.core.Assets;
using com.selvenex.services.mppa.core.Sockets.MessageTypes.CommonMessages;
using com.selvenex.services.mppa.core.WCFServices;
using com.selvenex.services.mppa.datamodel;
using MPPA.Tests.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using static MPPA.Tests.Service.ServiceFixture;

namespace MPPA.Tests.Service
{
    // The jobs the running service's timers start (OnStart): the midnight station export, the deletion of not finalized transactions
    // and of TWINT sessions, each called as its Elapsed handler calls it (the timers fire at fixed times of day), and the ping loop.
    [Collection("db")]
    public class TimerJobTests : IClassFixture<ServiceFixture>
    {
        public TimerJobTests(ServiceFixture service)
        {
            // xUnit creates a new instance for every test, so this reset runs before each one. The
            // assertions below count every remaining row, so rows left by another test would
            // change their results.
            Db.Reset();
        }

        // timer_Elapsed (schedule_Timer, midnight): new MPPAServices().MandatorsForExportingStations()
        [Fact]
        public void The_station_export_writes_the_stations_of_each_mandator_with_the_Export_Stations_function()
        {
            var exporting = new Mandator { Guid = Guid.NewGuid(), Name = "Export A" };
            var other = new Mandator { Guid = Guid.NewGuid(), Name = "Export B" };
            // All four functions are stored, but only two are linked below. "Export Stations" goes
            // to the exporting mandator and "HUTH" goes to the other, which therefore has no
            // export function.
            var functions = new[] { "Export Stations", "Charging Point", "HUTH", "ChargingPointHubject" }.Select(name => new Function { FunctionName = name }).ToArray();
            var station = new Station { Guid = Guid.NewGuid(), CardAcceptorID = "A1", Name = "Alpha", MandatorGuid = exporting.Guid, Town = "Zürich" };
            // the products of the pumps of every terminal of the station
            foreach (string product in new[] { "Diesel", "Super95" })
            {
                // Each product gets its own terminal with pump 1, so both products show up only if
                // the export walks every terminal and every pump.
                var pump = new Pump { Guid = Guid.NewGuid(), PumpNumber = 1 };
                pump.ProductPumpLinks.Add(new ProductPumpLink { Guid = Guid.NewGuid(), Sequence = 1, Product = new Product { Guid = Guid.NewGuid(), ProductCode = product, AdditionalProductInfo = product } });
                var terminal = new Terminal { Guid = Guid.NewGuid(), WorkstationID = "T-" + product };
                terminal.Pumps.Add(pump);
                station.Terminals.Add(terminal);
            }
            // Concat adds the Function rows themselves, which the MandatorFunction rows refer to.
            // Station A2 belongs to the exporting mandator but has Protocol HUTH, and B1 belongs
            // to the mandator that only has HUTH.
            Db.Add(new object[] { exporting, other, station,
                new Station { Guid = Guid.NewGuid(), CardAcceptorID = "A2", Name = "Huth", MandatorGuid = exporting.Guid, Protocol = "HUTH" },
                new Station { Guid = Guid.NewGuid(), CardAcceptorID = "B1", Name = "Beta", MandatorGuid = other.Guid },
                new MandatorFunction { Function = functions[0], MandatorGuid = exporting.Guid }, new MandatorFunction { Function = functions[2], MandatorGuid = other.Guid } }.Concat(functions).ToArray());
            // Both folder paths are computed up front so that the finally block can remove them
            // whether or not an assertion failed.
            string exported = Path.Combine(GeneralSettings.ExportedStationsPath, exporting.Name), notExported = Path.Combine(GeneralSettings.ExportedStationsPath, other.Name);

            try
            {
                // Called directly, with the same call the midnight timer makes.
                new MPPAServices().MandatorsForExportingStations();

                // only the exporting mandator's own stations; without the HUTH function its HUTH station stays out
                var stations = JArray.Parse(File.ReadAllText(Path.Combine(exported, "ExportedStations.json")));
                // Each exported station is flattened to "Guid CardAcceptorID Name Town". The
                // expected array holds a single entry, so A2 and B1 must both be absent.
                Assert.Equal(new[] { station.Guid + " A1 Alpha Zürich" }, stations.Select(s => string.Join(" ", s["Guid"], s["CardAcceptorID"], s["Name"], s["Town"])));
                // ProductCode and AdditionalProductInfo are seeded with the same string, so either
                // one gives these names. Sorting makes the order in which they were written
                // irrelevant.
                Assert.Equal(new[] { "Diesel", "Super95" }, stations[0]["Products"].Select(p => (string)p["Name"]).OrderBy(name => name));
                // No folder at all for the mandator that is linked only to HUTH.
                Assert.False(Directory.Exists(notExported));
            }
            finally
            {
                // Where(Directory.Exists) skips any folder that was never created, for example B's
                // folder in a passing run.
                foreach (var directory in new[] { exported, notExported }.Where(Directory.Exists))
                {
                    Directory.Delete(directory, true);
                }
                // The base folder is deleted only when it is empty, so anything else already in it
                // stays.
                if (!Directory.EnumerateFileSystemEntries(GeneralSettings.ExportedStationsPath).Any())
                {
                    Directory.Delete(GeneralSettings.ExportedStationsPath);
                }
            }
        }

        // timer_ElapsedForDeletingTrans (schedule_TimerForDeletingTrans, on the second day of a month): new MPPAServices().DeleteNotFinalizedTransactions()
        [Fact]
        public void Deleting_not_finalized_transactions_removes_those_whose_last_message_is_older_than_yesterday()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            // For today at 00:00 the cut-off is yesterday at 00:00. Request 1 (23:59 the day
            // before yesterday) is older and is deleted. Request 2 (00:01 yesterday), request 3
            // (now) and request 4 (no time at all) remain.
            Db.Add(NotFinalized(1, yesterday.AddMinutes(-1)), NotFinalized(2, yesterday.AddMinutes(1)), NotFinalized(3, DateTime.Now), NotFinalized(4, null));

            new MPPAServices().DeleteNotFinalizedTransactions();

            using (var db = new MPPAEntities())
            {
                // ReservePumpRequestID is nullable, hence int?[]. Ordering the ids makes the
                // comparison independent of row order.
                Assert.Equal(new int?[] { 2, 3, 4 }, db.TransactionNotFinalizedStatus.Select(t => t.ReservePumpRequestID).OrderBy(id => id).ToArray());
            }
        }

        /// <summary>
        /// Only the request id and the last message time vary. The site ids are ServiceFixture's
        /// CardAcceptorId and WorkstationId.
        /// </summary>
        private static TransactionNotFinalizedStatu NotFinalized(int requestId, DateTime? lastMessageTime)
        {
            return new TransactionNotFinalizedStatu { Guid = Guid.NewGuid(), ReservePumpRequestID = requestId, CardAcceptorID = CardAcceptorId, WorkstationID = WorkstationId, LastMessageTime = lastMessageTime };
        }

        // timer_ElapsedForDeletingTWINTSessions (schedule_TimerForDeletingTWINTSessions, 05:00): new MPPAServices().DeleteSessionsForTWINT()
        [Fact]
        public void Deleting_TWINT_sessions_removes_those_that_expired_before_today()
        {
            // The three expiry times are 23:59 yesterday, 00:01 today and 00:00 tomorrow. Keeping
            // the last two places the cut-off between 23:59 yesterday and 00:01 today.
            DateTime yesterday = DateTime.Today.AddMinutes(-1), today = DateTime.Today.AddMinutes(1), tomorrow = DateTime.Today.AddDays(1);
            Db.Add(new TWINTSession { Guid = Guid.NewGuid(), ExpirationWebShopTime = yesterday }, new TWINTSession { Guid = Guid.NewGuid(), ExpirationWebShopTime = today },
                new TWINTSession { Guid = Guid.NewGuid(), ExpirationWebShopTime = tomorrow });

            new MPPAServices().DeleteSessionsForTWINT();

            using (var db = new MPPAEntities())
            {
                // Sorting by expiry lets the result be compared with the seeded values in order.
                Assert.Equal(new[] { today, tomorrow }, db.TWINTSessions.Select(s => s.ExpirationWebShopTime).OrderBy(t => t).ToArray());
            }
        }

        // the ping loop OnStart runs: SendPingMessage.SendPingMessageMethod() every SendPingToClientsTimer seconds; the site does not answer it
        [Fact]
        public void A_logged_in_site_whose_terminal_wants_pings_receives_the_ping_event_within_the_ping_interval()
        {
            var mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Mandator", HBInterval = 5 };
            var station = new Station { Guid = Guid.NewGuid(), CardAcceptorID = CardAcceptorId, Name = "Alpha", MandatorGuid = mandator.Guid };
            // The terminal stores the thumbprint of the same certificate the SiteConnection below
            // presents, and it has SendPingMessage set.
            station.Terminals.Add(new Terminal { Guid = Guid.NewGuid(), WorkstationID = WorkstationId, CertificateThumbprint = ServiceFixture.Thumbprint(SiteCertificate), SendPingMessage = true });
            Db.Add(mandator, station);

            using (var site = new SiteConnection(SiteCertificate))
            {
                var login = new ServiceRequest { RequestType = ServiceRequestType.Login, RequestID = "1", WorkstationID = WorkstationId, CardAcceptorID = CardAcceptorId, POSData = new ServiceRequestPOSData { POSTimeStamp = DateTime.UtcNow } };
                // The login must succeed before any ping is awaited.
                Assert.Equal(RequestResultType.Success, site.Request(login).OverallResult);
                // The stopwatch starts only after the login, so it measures the wait for the ping
                // alone.
                var waited = Stopwatch.StartNew();
                // ReadTimeout is in milliseconds. With a 30-second interval, for example, a read
                // that waits longer than 35 000 ms fails instead of hanging the test.
                site.Ssl.ReadTimeout = (GeneralSettings.SendPingToClientsTimer + 5) * 1000;

                var ping = site.Receive<DeviceRequest>();

                // The ping arrives as a DeviceRequest of type Event with RequestID "0", addressed
                // with the station's and the terminal's ids.
                Assert.Equal(new[] { "Event", "0", CardAcceptorId, WorkstationId }, new[] { ping.RequestType.ToString(), ping.RequestID, ping.CardAcceptorID, ping.WorkstationID });
                // The first ping must arrive within one interval plus a second of slack after the
                // login.
                Assert.InRange(waited.Elapsed.TotalSeconds, 0, GeneralSettings.SendPingToClientsTimer + 1);
            }
        }
    }
}
