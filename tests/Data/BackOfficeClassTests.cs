/*
 * Checks the back-office business classes against the database. Each test adds rows, calls a
 * class, and then reads the result back through another class or a new MPPAEntities context. Every
 * call gets a context of its own, so a read reports what was saved and not what an earlier context
 * still holds. The add, edit and delete methods return a JObject that Ok checks, and the getters
 * return models that are compared field by field.
 */
using System;
using System.Linq;
using com.selvenex.services.mppa.businessLayer;
using com.selvenex.services.mppa.businessLayer.Models;
using com.selvenex.services.mppa.businessLayer.Models.BusinessLogic;
using com.selvenex.services.mppa.businessLayer.Models.Models;
using com.selvenex.services.mppa.datamodel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MPPA.Tests.Data
{
    // The 001 business classes that serve a back office (the service itself does not call them), on the PostgreSQL database.
    [Collection("db")]
    public class BackOfficeClassTests
    {
        /// <summary>
        /// xUnit makes a new instance for each Fact, so Db.Reset runs before every test. The db
        /// collection keeps these tests from running in parallel with the others in that
        /// collection.
        /// </summary>
        public BackOfficeClassTests()
        {
            Db.Reset();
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
        public void CardLayoutSettingClass_adds_lists_edits_and_deletes_the_settings_of_a_layout()
        {
            var type = new CardType { Guid = Guid.NewGuid() };
            // The layout refers to the type by CardTypesGuid, and the setting added below refers
            // to the layout by its Guid.
            var layout = new CardLayout { Guid = Guid.NewGuid(), CardTypesGuid = type.Guid, Number = 7 };
            Db.Add(type, layout);

            Ok(new CardLayoutSettingClass(new MPPAEntities()).AddCardLayoutSettings(new CardLayoutSettingsModel { CardLayoutsGuid = layout.Guid, Description = "CardNo", Position = 7, Length = 6 }));
            var setting = new CardLayoutSettingClass(new MPPAEntities()).GetCardLayoutSettings().Single();
            // The expected values are cast to byte because boxed values are equal only when their
            // types match, so the listed model's Position and Length must be bytes.
            Assert.Equal(new object[] { layout.Guid, "CardNo", (byte)7, (byte)6 }, new object[] { setting.CardLayoutsGuid, setting.Description, setting.Position, setting.Length });

            // The listed model is changed in memory and sent back as it is, so it keeps its Guid
            // and its Length of 6.
            setting.Description = "CardIssuer";
            setting.Position = 1;
            Ok(new CardLayoutSettingClass(new MPPAEntities()).EditCardLayoutSettings(setting));
            using (var db = new MPPAEntities())
            {
                var saved = db.CardLayoutSettings.Single();
                // Both sides are cast to short, so the check holds whatever integer type the
                // entity uses. The matching Guid shows that the edit updated the same row and did
                // not add one.
                Assert.Equal(new object[] { setting.Guid, "CardIssuer", (short)1, (short)6 }, new object[] { saved.Guid, saved.Description, (short)saved.Position, (short)saved.Length });
            }

            Ok(new CardLayoutSettingClass(new MPPAEntities()).DeleteCardLayoutSettings(setting.Guid));
            // The one setting was deleted by its Guid, so the list is now empty.
            Assert.Empty(new CardLayoutSettingClass(new MPPAEntities()).GetCardLayoutSettings());
        }

        [Fact]
        public void PumpClass_FindPumpByStationGuid_gives_the_pumps_of_all_terminals_of_the_station_with_their_products()
        {
            // Station Alpha has two terminals, and only pump 3 on the first terminal carries a
            // product. Station Beta's pump 2 must not appear.
            var station = new Station { Guid = Guid.NewGuid(), CardAcceptorID = "CA1", Name = "Alpha" };
            var first = new Terminal { Guid = Guid.NewGuid(), WorkstationID = "01" };
            var second = new Terminal { Guid = Guid.NewGuid(), WorkstationID = "02" };
            var pump3 = new Pump { Guid = Guid.NewGuid(), PumpNumber = 3, PumpIdentifier = "P3" };
            pump3.ProductPumpLinks.Add(new ProductPumpLink { Guid = Guid.NewGuid(), Product = new Product { Guid = Guid.NewGuid(), ProductCode = "95", UnitPrice = 1.85m, UnitMeasure = "LTR", AdditionalProductCode = 95, AdditionalProductInfo = "Super95" } });
            first.Pumps.Add(pump3);
            second.Pumps.Add(new Pump { Guid = Guid.NewGuid(), PumpNumber = 1, PumpIdentifier = "P1" });
            station.Terminals.Add(first);
            station.Terminals.Add(second);
            var other = new Station { Guid = Guid.NewGuid(), CardAcceptorID = "CA2", Name = "Beta" };
            other.Terminals.Add(new Terminal { Guid = Guid.NewGuid(), WorkstationID = "01", Pumps = { new Pump { Guid = Guid.NewGuid(), PumpNumber = 2 } } });
            Db.Add(station, other);

            var pumps = new PumpClass(new MPPAEntities()).FindPumpByStationGuid(station.Guid).ToList();

            // Pump 1 is expected before pump 3 even though its terminal was added second. Each
            // pump carries the Guid of the terminal it belongs to.
            Assert.Equal(new[] { "1 P1 " + second.Guid, "3 P3 " + first.Guid }, pumps.Select(p => p.PumpNumber + " " + p.PumpIdentifier + " " + p.TerminalGuid));
            Assert.Empty(pumps[0].Products);
            var product = pumps[1].Products.Single();
            // UnitPrice is expected as the decimal's ToString in the current culture, so the model
            // holds the price as text. AdditionalProductText carries the product's
            // AdditionalProductInfo.
            Assert.Equal(new object[] { "95", "LTR", 1.85m.ToString(), 95L, "Super95" }, new object[] { product.ProductCode, product.UnitMeasure, product.UnitPrice, (long)product.AdditionalProductCode, product.AdditionalProductText });
            // A station Guid that is not stored gives an empty sequence and not null.
            Assert.Empty(new PumpClass(new MPPAEntities()).FindPumpByStationGuid(Guid.NewGuid()));
        }

        [Fact]
        public void CardImportHistoryClass_adds_an_import_and_lists_the_imports_with_their_mandator()
        {
            var mandator = new Mandator { Guid = Guid.NewGuid(), Name = "Fleet" };
            Db.Add(mandator);
            var date = new DateTime(2024, 5, 1, 8, 30, 0);

            // NumberOfCardsImported is given as a string. The listing below fills in MandatorName
            // from the Name of the stored mandator.
            Ok(new CardImportHistoryClass(new MPPAEntities()).AddCardImportHistory(new CardImportHistoryModel { MandatorGuid = mandator.Guid, Date = date, Status = "Success", NumberOfCardsImported = "12", FileName = "cards.csv" }));

            var import = new CardImportHistoryClass(new MPPAEntities()).GetCardImportHistories().Single();
            Assert.Equal(new object[] { mandator.Guid, "Fleet", date, "Success", "12", "cards.csv" },
                new object[] { import.MandatorGuid, import.MandatorName, import.Date, import.Status, import.NumberOfCardsImported, import.FileName });
        }

        [Fact]
        public void CountryClass_GetCountries_gives_all_countries()
        {
            Db.Add(new Country { Guid = Guid.NewGuid(), Name = "Switzerland" }, new Country { Guid = Guid.NewGuid(), Name = "Germany" });

            // The names are sorted before comparing, because the order GetCountries returns is not
            // part of the check.
            Assert.Equal(new[] { "Germany", "Switzerland" }, new CountryClass(new MPPAEntities()).GetCountries().Select(c => c.Name).OrderBy(n => n).ToArray());
        }
    }
}
