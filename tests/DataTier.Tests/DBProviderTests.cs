/*
 * Checks DBProvider's shared members against the seeded database: the configuration change time,
 * which sync history row counts as newest, how sync filters are replaced, which catalogue lists
 * fall after an anchor time, the not-found result when there is no console row, and the connection
 * pool limit. Sql runs raw setup and cleanup statements on a connection of its own, outside
 * DBProvider. Tests that add rows or filters remove them in finally blocks.
 */
using System;
using System.Configuration;
using MySqlConnector;
using PMTypes;
using Xunit;

namespace DataTier.Tests
{
    /// <summary>The rules DBProvider's shared members rest on, against the database scripts/start-server seeds.
    /// Every test leaves the database as the seed had it.</summary>
    public class DBProviderTests
    {
        /// <summary>
        /// The code GetEpsServerInformation and GetEPSLicenseInfo put in uiError when the seed has
        /// no console row. It is declared uint so Assert.Equal compares it with uiError without a
        /// cast.
        /// </summary>
        private const uint ERROR_PELVEMEX_RECORD_NOT_FOUND = 4020;
        /// <summary>
        /// Category and product ids given to AddPatchSyncFilters, so that the second call has a
        /// non-empty filter to replace.
        /// </summary>
        private static readonly Guid SECURITY_UPDATES = new Guid("0fa1201d-4330-4fa8-8ae9-b877473b6441");
        private static readonly Guid WINDOWS_10 = new Guid("a3c2375d-0c8a-42f9-bce0-28333e198407");

        /// <summary>
        /// Runs one statement and returns ExecuteScalar's value, which is the first column of the
        /// first row. DBNull is returned as it is.
        /// </summary>
        private static object Sql(string strSql, params object[] args)
        {
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["PMDB"].ConnectionString))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
                {
                    // args are name/value pairs. ("@id", 5) adds one parameter, and a trailing
                    // name with no value is dropped because i + 1 must still be in range.
                    for (int i = 0; i + 1 < args.Length; i += 2)
                        cmd.Parameters.AddWithValue((string)args[i], args[i + 1]);
                    return cmd.ExecuteScalar();
                }
            }
        }

        [Fact]
        public void ConfigChangeTimeIsUtcToTheSecond()
        {
            using (DBProvider db = new DBProvider())
            {
                // Starts at 1, so the final check for 0 proves that one of the calls wrote it.
                uint uiError = 1;
                DateTime dtChange = DateTime.MinValue;
                DSS_CONF conf = null;
                // Both reads must succeed and must agree on the same instant.
                Assert.True(db.GetDssConfigChangeTime(ref dtChange, ref uiError));
                Assert.True(db.GetDSSConfig(ref conf, ref uiError));
                Assert.Equal(0u, uiError);

                // DateTime equality compares ticks only, so the Kind is checked separately on the
                // next line.
                Assert.Equal(new DateTime(2025, 6, 1, 12, 0, 0, DateTimeKind.Utc), dtChange);
                Assert.Equal(DateTimeKind.Utc, dtChange.Kind);
                // Cookies carry it as time_t and compare it exactly.
                Assert.Equal(dtChange, PMUtility.time_t2DateTime(PMUtility.DateTime2time_t(dtChange)));
                // The change time inside the full configuration must be the same value that
                // GetDssConfigChangeTime returns.
                Assert.Equal(dtChange, conf.dtLastChangeTime);
            }
        }

        [Fact]
        public void NewestSyncHistoryRowWins()
        {
            // The id the first inserted row will get. Ids from here on are deleted in finally. For
            // example, if the seed's largest id is 3, the inserts get 4 and 5 and nothing older is
            // touched.
            object objFirstId = Sql("SELECT MAX(SyncId) + 1 FROM wu_sync_history");
            try
            {
                // The newer sync is written first: the time decides, not the row order.
                Sql("INSERT INTO wu_sync_history (Status, SyncTime, ErrorCode) VALUES (0, '2031-01-01 10:00:00', 0)");
                // An older failed sync inserted after the newer one. If insertion order decided
                // the result, this row would be returned.
                Sql("INSERT INTO wu_sync_history (Status, SyncTime, ErrorCode) VALUES (2, '2030-01-01 10:00:00', 7004)");
                using (DBProvider db = new DBProvider())
                {
                    uint uiError = 1;
                    SyncHistory history;
                    Assert.True(db.GetLastSyncHistory(out history, ref uiError));
                    // Status 0 of the 2031 row comes back as COMPLETED, with that row's time and
                    // error code.
                    Assert.Equal(EnmSyncStatus.COMPLETED, history.SyncStatus);
                    Assert.Equal(new DateTime(2031, 1, 1, 10, 0, 0, DateTimeKind.Utc), history.SyncTime);
                    Assert.Equal(0u, history.uiErrorCode);
                }
            }
            finally
            {
                Sql("DELETE FROM wu_sync_history WHERE SyncId >= @id", "@id", objFirstId);
            }
        }

        [Fact]
        public void AddPatchSyncFiltersReplacesTheWholeFilter()
        {
            using (DBProvider db = new DBProvider())
            {
                uint uiError;
                SyncStartConfig config;
                try
                {
                    // The first call sets two languages, a category and a product. The second
                    // passes all-languages, an empty category array and a null product list; it
                    // must discard the first filter, not merge with it.
                    Assert.True(db.AddPatchSyncFilters(new[] { 1033, 1031 }, new[] { SECURITY_UPDATES }, new[] { WINDOWS_10 }, out uiError));
                    Assert.True(db.AddPatchSyncFilters(new[] { (int)LANGUAGE.Language_All }, new Guid[0], null, out uiError));
                    Assert.True(db.GetSyncConfig(out config, out uiError));
                    // The all-languages choice reads back as the single value 0.
                    Assert.Equal(new[] { 0 }, config.Languages);
                    // Both the empty array and null leave no categories or products; the earlier
                    // ones are not kept.
                    Assert.Empty(config.Categories);
                    Assert.Empty(config.Products);
                }
                finally
                {
                    // The seed has no filter (all).
                    db.AddPatchSyncFilters(null, null, null, out uiError);
                }
            }
        }

        [Fact]
        public void CatalogueListsAreThoseChangedSinceTheAnchor()
        {
            using (DBProvider db = new DBProvider())
            {
                uint uiError;
                SyncProducts[] products;
                SyncCategory[] classifications;
                LANGUAGE_INFO[] languages;
                // DateTime.MinValue (before MariaDB's first date) means everything.
                Assert.True(db.GetSyncProductsInfoFromDate(DateTime.MinValue, out products, out uiError));
                Assert.True(db.GetSyncClassificationsFromDate(DateTime.MinValue, out classifications, out uiError));
                // The Unix epoch serves as the anchor for languages, and it also returns every
                // row.
                Assert.True(db.GetAllLanguages(PMUtility.time_t2DateTime(0), out languages, out uiError));
                // The seed's products in the order returned: one family, then two products.
                Assert.Equal(new[] { "Product Family", "Product", "Product" }, Array.ConvertAll(products, p => p.ProdType));
                Assert.Equal(3, classifications.Length);
                Assert.Equal(4, languages.Length);

                // The anchor comes after every seeded change, so all three lists must come back
                // empty rather than null.
                DateTime dtAfterSeed = new DateTime(2025, 6, 1, 0, 0, 0, DateTimeKind.Utc);
                Assert.True(db.GetSyncProductsInfoFromDate(dtAfterSeed, out products, out uiError));
                Assert.True(db.GetSyncClassificationsFromDate(dtAfterSeed, out classifications, out uiError));
                Assert.True(db.GetAllLanguages(dtAfterSeed, out languages, out uiError));
                Assert.Empty(products);
                Assert.Empty(classifications);
                Assert.Empty(languages);
            }
        }

        [Fact]
        public void WithoutConsoleRowsEpsAndLicenceAreNotFound()
        {
            using (DBProvider db = new DBProvider())
            {
                uint uiError;
                EPSServerInfo eps;
                ProductLicenseInfo licence;
                // With no console row the call fails, sets the not-found code and leaves eps null.
                Assert.False(db.GetEpsServerInformation(out eps, out uiError));
                Assert.Equal(ERROR_PELVEMEX_RECORD_NOT_FOUND, uiError);
                Assert.Null(eps);
                Assert.False(db.GetEPSLicenseInfo(out licence, out uiError));
                Assert.Equal(ERROR_PELVEMEX_RECORD_NOT_FOUND, uiError);
            }
        }

        [Fact]
        public void ExhaustingThePoolRaisesPMDBConnExceedException()
        {
            // App.config allows two pooled connections.
            using (new DBProvider())
            using (new DBProvider())
                Assert.Throws<PMDBConnExceedException>(() => new DBProvider());
            // Once the first two are disposed, a new provider can be built, so disposal gives the
            // connections back to the pool.
            using (new DBProvider()) { }
        }
    }
}
