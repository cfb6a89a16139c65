using System.Linq;
using com.selvenex.services.mppa.datamodel;
using Npgsql;
using Xunit;

namespace MPPA.Tests.Data
{
    // All tests on the database run one after another in this collection.
    [CollectionDefinition("db", DisableParallelization = true)]
    public class DbCollection
    {
    }

    // Empties the tables the data tests use and writes rows, each through a fresh MPPAEntities.
    public static class Db
    {
        /// <summary>
        /// Every table the tests write. TRUNCATE refuses a table that an unlisted table references
        /// by foreign key, and the rows of an unlisted table would survive into the next test.
        /// </summary>
        private static readonly string[] Tables =
        {
            "Stations", "Terminals", "Pumps", "ProductPumpLinks", "Products", "SettingsForAdmins", "ChargingPoints",
            "ArticleStationMappings", "ServiceStationMappings", "AspNetUsers", "AspNetRoles", "AspNetUserRoles",
            "AspNetUsers_Cards", "Cards", "Sessions", "TransactionActiveStatus", "TransactionCompletedStatus", "Transactions", "Mandators", "Countries",
            "PaymentTransactions", "CardAlias", "UniquePrices", "ValidityDatePrices", "Hosts", "CardLayouts",
            "CardLayoutSettings", "CardTypes", "CardSystemTypes", "Functions", "MandatorFunctions", "StationViews", "StationViewApps",
            "TransactionNotFinalizedStatus", "TWINTSessions", "Currencies", "IMEIs", "CardImportHistories",
            "GroupCodeMappings", "WEATPaymentSettlements", "TWINTConfirmOrders"
        };

        // A write the service still makes for the previous test (the logoff of a site that has gone) can deadlock with the emptying:
        // PostgreSQL ends one of the two, and an emptying it ended is tried again
        public static void Reset()
        {
            // Only deadlocks (SQLSTATE 40P01) are retried, and at most four times. The fifth
            // propagates and fails the test.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (var db = new MPPAEntities())
                    {
                        // One statement covers all tables, so foreign keys among them don't block
                        // it. RESTART IDENTITY restarts their sequences.
                        db.Database.ExecuteSqlCommand("TRUNCATE " + string.Join(", ", Tables.Select(t => "\"" + t + "\"")) + " RESTART IDENTITY");
                    }
                    return;
                }
                catch (PostgresException e) when (e.SqlState == "40P01" && attempt < 5)
                {
                }
            }
        }

        public static void Add(params object[] rows)
        {
            using (var db = new MPPAEntities())
            {
                foreach (var row in rows)
                {
                    // The set is picked by the row's runtime type, so one call can mix entity
                    // types.
                    db.Set(row.GetType()).Add(row);
                }
                db.SaveChanges();
            }
        }
    }
}
