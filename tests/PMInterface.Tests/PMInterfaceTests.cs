/*
 * Integration tests that drive a JSON REST service over HTTP and check its replies, rows in a
 * MySQL database, and files under the var directory. Call sends a request and parses the reply, Db
 * runs one scalar SQL statement, and Console and Licence build request bodies. ConsoleReceived
 * captures the lines appended to a log file while an action runs. All tests share one server,
 * database and var directory, so any test that changes state undoes it in a finally block with
 * RemoveConsole, RestoreSettings or DELETE statements.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Backend.Tests.Shared;
using Xunit;

namespace PMInterface.Tests
{
    /// <summary>pmintsrv's REST service at /pmsvc/PMInterface.svc through the web host scripts/start-server starts.</summary>
    public class PMInterfaceTests
    {
        /// <summary>
        /// The server GUID the tests expect from GetServerId and inside anchors and notifications.
        /// </summary>
        const string SERVER_ID = "5e0c3d9a-8b21-4f47-a6d3-7c1e2b9f4a60";
        /// <summary>
        /// Two console server ids; registering the second one replaces the first.
        /// </summary>
        const string EPS1 = "11111111-1111-1111-1111-111111111111", EPS2 = "22222222-2222-2222-2222-222222222222";
        /// <summary>
        /// Update identities in the JSON shape the service takes. The tests expect U_UNKNOWN to be
        /// reported back as missing or given an error code.
        /// </summary>
        const string U_CU = "{\"updateID\":\"c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02\",\"revisionNumber\":201}";
        const string U_TOOL = "{\"updateID\":\"f3b6e2d8-9a14-4c70-8f53-1b7d4e9a2f05\",\"revisionNumber\":1}";
        const string U_UNKNOWN = "{\"updateID\":\"99999999-0000-0000-0000-000000000001\",\"revisionNumber\":1}";
        const string SITE = "EPS Patch Mgt 8.5.bindings";

        /// <summary>
        /// The default is used only when the variable is unset.
        /// </summary>
        static string Env(string strName, string strDefault) { return Environment.GetEnvironmentVariable(strName) ?? strDefault; }

        static string VarFile(params string[] parts)
        {
            // Without BACKEND_VAR, the var directory is taken as four levels above the test
            // assembly's folder.
            string strVar = Env("BACKEND_VAR", Path.Combine(Path.GetDirectoryName(typeof(PMInterfaceTests).Assembly.Location), "../../../../var"));
            return Path.Combine(new[] { strVar }.Concat(parts).ToArray());
        }

        static JToken Call(string strRoute, string strBody = null)
        {
            // The route may carry a query string, e.g. "GetPatchSyncHistory?anchor=0".
            WebRequest request = WebRequest.Create("http://127.0.0.1:" + Env("BACKEND_HTTP_PORT", "8530") + "/pmsvc/PMInterface.svc/" + strRoute);
            request.Timeout = 120000;
            // Without a body the request keeps the default GET method.
            if (strBody != null)
            {
                request.Method = "POST";
                request.ContentType = "application/json";
                using (Stream stream = request.GetRequestStream())
                    stream.Write(Encoding.UTF8.GetBytes(strBody), 0, Encoding.UTF8.GetByteCount(strBody));
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string strReply = reader.ReadToEnd();
                // Replies that start with "<" are kept as one string value, e.g. the GetTokenCache
                // XML, so a (string) cast returns that text.
                if (strReply.StartsWith("<"))
                    return new JValue(strReply);
                // DateParseHandling.None keeps "/Date(ms)/" values as strings, so tests can match
                // the milliseconds in them.
                return JToken.ReadFrom(new JsonTextReader(new StringReader(strReply)) { DateParseHandling = DateParseHandling.None });
            }
        }

        /// <summary>
        /// Many operations return an object whose Status field is 0 on success or a numeric code
        /// the tests compare.
        /// </summary>
        static long Status(JToken reply) { return (long)reply["Status"]; }

        static object Db(string strSql, params object[] args)
        {
            using (MySqlConnection conn = new MySqlConnection("Server=127.0.0.1;Port=" + Env("BACKEND_DB_PORT", "3307") + ";Database=" + Env("BACKEND_DB_NAME", "pmdb") +
                                                              ";User ID=" + Env("BACKEND_DB_USER", "pmuser") + ";Password=" + Env("BACKEND_DB_PASSWORD", "pmpass") + ";"))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(strSql, conn);
                for (int i = 0; i + 1 < args.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)args[i], args[i + 1]);
                // ExecuteScalar returns the first column of the first row; COUNT(*) comes back as
                // a long, hence the 2L and 0L in the tests.
                object obj = cmd.ExecuteScalar();
                // A database NULL becomes null, which is what the MAX(SyncId) value passed back as
                // @id can be.
                return obj == DBNull.Value ? null : obj;
            }
        }

        static string Console(string strGuid, string strPath, string strTenant)
        {
            // EPSBaseUrl joins the console port and strPath, so "/one/" makes the notifications
            // arrive as "/one/eps/v1/api/...".
            return "{\"EPSServerGuid\":\"" + strGuid + "\",\"EPSBaseUrl\":\"http://127.0.0.1:" + Env("BACKEND_CONSOLE_PORT", "8540") + strPath +
                   "\",\"MajorVer\":8,\"MinorVer\":5,\"LanguageId\":1033,\"RebrandingId\":0,\"tenantId\":\"" + strTenant + "\"}";
        }

        static string Licence(string strEps, bool bExpired, DateTime dtExpiry)
        {
            // ExpiryDate uses the "\/Date(ms)\/" form with milliseconds since the Unix epoch: one
            // second after 1970-01-01T00:00:00Z gives "\/Date(1000)\/".
            return "{\"EPSServerID\":\"" + strEps + "\",\"IsExpired\":" + (bExpired ? "true" : "false") + ",\"ExpiryDate\":\"\\/Date(" +
                   (long)(dtExpiry - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds + ")\\/\"}";
        }

        /// <summary>The lines the console stand-in received while action ran.</summary>
        static string[] ConsoleReceived(Action action)
        {
            string strFile = VarFile("console", "received.txt");
            // The file's length before the action marks where the new lines start; if the file
            // does not exist yet, reading starts at 0.
            long lStart = File.Exists(strFile) ? new FileInfo(strFile).Length : 0;
            action();
            // FileShare.ReadWrite lets the file be opened while another process may still have it
            // open for writing. If the file still does not exist after the action, FileMode.Open
            // throws.
            using (FileStream stream = new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(lStart, SeekOrigin.Begin);
                // Splitting on '\n' with RemoveEmptyEntries drops the empty entry after the final
                // newline.
                return new StreamReader(stream).ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        static void RemoveConsole()
        {
            // Licence rows are deleted first, then server rows. File.Delete does not throw when
            // the firewall file is missing.
            Db("DELETE FROM pm_eps_license");
            Db("DELETE FROM pm_eps_server");
            File.Delete(VarFile("natvwrpr", "av-firewall.txt"));
        }

        #region Sync, filters, metadata, EULA, tokens

        [Fact]
        public void GetServerId_IsTheSeededGuid()
        {
            Assert.Equal(SERVER_ID, (string)Call("GetServerId"));
        }

        [Fact]
        public void UnreadableBody_Gets400_AndTheHostStaysUp()
        {
            // A "{}" body sent to TokenPulse must get HTTP 400. The GetServerId call after it
            // shows the host still answers.
            WebException ex = Assert.Throws<WebException>(() => Call("TokenPulse", "{}"));
            Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)ex.Response).StatusCode);
            Assert.Equal(SERVER_ID, (string)Call("GetServerId"));
        }

        [Fact]
        public void GetPMServerProtocolVersion_IsTheRegistryVersion()
        {
            JToken reply = Call("GetPMServerProtocolVersion");
            Assert.Equal(1, (int)reply["version_major"]);
            Assert.Equal(0, (int)reply["version_minor"]);
        }

        [Fact]
        public void GetPatchSyncHistory_ReportsTheLastSuccessfulSync()
        {
            // The newest successful sync is read from the database to compute the timestamp
            // expected in the reply.
            DateTime dtLast = (DateTime)Db("SELECT MAX(SyncTime) FROM wu_sync_history WHERE Status = 0");
            JToken reply = Call("GetPatchSyncHistory?anchor=0");
            Assert.True((bool)reply["IsLastSyncSucceeded"]);
            // SpecifyKind treats the database time as UTC before subtracting the epoch, so the
            // milliseconds match the "/Date(ms)/" text.
            Assert.Contains("(" + (long)(DateTime.SpecifyKind(dtLast, DateTimeKind.Utc) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds + ")",
                            (string)reply["LastSucceedSyncTime"]);
        }

        [Fact]
        public void StartAndStopPatchSync_WithoutLicenceOrSync_Fault()
        {
            // With no console or licence registered, StartPatchSync and StopPatchSync must return
            // these two fault statuses.
            RemoveConsole();
            Assert.Equal(133, Status(Call("StartPatchSync")));
            Assert.Equal(1307, Status(Call("StopPatchSync")));
        }

        [Fact]
        public void GetPatchSyncSettings_ListsCatalogueWithoutDrivers()
        {
            JToken reply = Call("GetPatchSyncSettings?anchor=0");
            Assert.Contains("Security Updates", reply["Categories"].Select(c => (string)c["CatName"]));
            // This category id must be left out of the list.
            Assert.DoesNotContain("ebfc1fc5-71a4-4f7b-9aca-3b9a503104a0", reply["Categories"].Select(c => (string)c["CatID"]));
            Assert.Contains("Windows 10", reply["Products"].Select(p => (string)p["ProdName"]));
            Assert.Contains(1033, reply["Languages"].Select(l => (int)l["LangID"]));
        }

        [Fact]
        public void SetPatchSyncFilters_SavesAndIsReportedByAnchor()
        {
            // Two seconds before now, so the filter saved just after it counts as newer than this
            // anchor.
            long lBefore = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 2;
            try
            {
                Assert.Equal(0, Status(Call("SetPatchSyncFilters", "{\"Languages\":[1033],\"Categories\":[\"0fa1201d-4330-4fa8-8ae9-b877473b6441\"],\"Products\":[]}")));
                // One language plus one category make two filter rows.
                Assert.Equal(2L, Db("SELECT COUNT(*) FROM pm_sync_filter"));
                Assert.True((bool)Call("GetPatchSyncHistory?anchor=" + lBefore)["IsNewFilterAvailable"]);
                // An anchor a minute after the save must not report a new filter.
                Assert.False((bool)Call("GetPatchSyncHistory?anchor=" + (lBefore + 60))["IsNewFilterAvailable"]);
                // An empty filter set and a language id of 0 are both rejected with status 102.
                Assert.Equal(102, Status(Call("SetPatchSyncFilters", "{\"Languages\":[],\"Categories\":[],\"Products\":[]}")));
                Assert.Equal(102, Status(Call("SetPatchSyncFilters", "{\"Languages\":[0,1033]}")));
            }
            finally { Db("DELETE FROM pm_sync_filter"); }
        }

        [Fact]
        public void GetPatchMetadata_GivesTitleKbAndLimit()
        {
            JToken meta = Call("GetPatchMetadata", "{\"UpdateIDs\":[" + U_CU + "]}")[0];
            Assert.Equal("Cumulative Update for Windows 10 (KB5000102)", (string)meta["Title"]);
            Assert.Equal("5000102", (string)meta["KBID"]);
            Assert.Equal(3, (int)meta["Severity"]);
            Assert.Contains("Security Updates", meta["Classifications"].Select(c => (string)c));
            // One copy more than MaxUpdatesPerRequest allows, with the same update repeated, must
            // fail with 1503.
            string strTooMany = string.Join(",", Enumerable.Repeat(U_CU, Convert.ToInt32(Db("SELECT MaxUpdatesPerRequest FROM wu_dss_config")) + 1));
            Assert.Equal(1503, Status(Call("GetPatchMetadata", "{\"UpdateIDs\":[" + strTooMany + "]}")));
        }

        [Fact]
        public void GetPatchIdList_AnchorRules()
        {
            // An empty anchor lists all five updates, and NewAnchor is Base64 of
            // "<seconds>#<server GUID>".
            JToken all = Call("GetPatchIdList", "{\"Anchor\":\"\"}");
            Assert.Equal(5, (int)all["UpdateIdCount"]);
            string strAnchor = Encoding.UTF8.GetString(Convert.FromBase64String((string)all["NewAnchor"]));
            Assert.EndsWith("#" + SERVER_ID, strAnchor);

            Func<string, string> anchor = s => "{\"Anchor\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(s)) + "\"}";
            // An anchor at 1747000000 seconds lists the three updates the test expects to have
            // changed after it.
            JToken changed = Call("GetPatchIdList", anchor("1747000000#" + SERVER_ID));
            Assert.Equal(3, (int)changed["UpdateIdCount"]);
            // Reusing the anchor just returned lists nothing, because nothing has changed since.
            Assert.Equal(0, (int)Call("GetPatchIdList", "{\"Anchor\":\"" + all["NewAnchor"] + "\"}")["UpdateIdCount"]);
            // An anchor carrying another server's GUID fails with 1021, and one an hour in the
            // future fails with 1502.
            Assert.Equal(1021, Status(Call("GetPatchIdList", anchor("1747000000#" + EPS1))));
            Assert.Equal(1502, Status(Call("GetPatchIdList", anchor((DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600) + "#" + SERVER_ID))));
        }

        [Fact]
        public void Eula_UrlAndAcceptance()
        {
            try
            {
                // Results come back in request order: the known update gets its EULA URL and
                // ErrorCode 0, and the unknown one gets a nonzero code.
                JToken eula = Call("GetEulaInformation", "[" + U_TOOL + "," + U_UNKNOWN + "]");
                Assert.EndsWith("/contoso-tool-eula.txt", (string)eula[0]["EulaURL"]);
                Assert.Equal(0, (int)eula[0]["ErrorCode"]);
                Assert.NotEqual(0, (int)eula[1]["ErrorCode"]);
                Assert.True((bool)Call("UpdateEulaStatus", "[{\"IsEulaAccepted\":true,\"UpdateId\":" + U_TOOL + "}]"));
                Assert.Equal(1, Convert.ToInt32(Db("SELECT IsAccepted FROM pm_eula_acceptance WHERE UpdateId = 'f3b6e2d8-9a14-4c70-8f53-1b7d4e9a2f05'")));
                // An empty list must return false.
                Assert.False((bool)Call("UpdateEulaStatus", "[]"));
            }
            finally { Db("DELETE FROM pm_eula_acceptance"); }
        }

        [Fact]
        public void TokenCache_AcceptPulseListAndDrop()
        {
            // Getting a token, pulse type 1 adds this machine to the cache and pulse type 2
            // removes it, as GetTokenCache shows.
            Assert.Equal(1, (int)Call("GetOpToken", "{\"os_id\":7,\"cookie\":\"\"}")["grant_type"]);
            Assert.Equal(1, (int)Call("TokenPulse", "{\"pulse_type\":1}")["pulse_response"]);
            Assert.Contains("<machine_ip>127.0.0.1</machine_ip>", (string)Call("GetTokenCache"));
            Assert.Equal(1, (int)Call("TokenPulse", "{\"pulse_type\":2}")["pulse_response"]);
            Assert.DoesNotContain("<machine_ip>127.0.0.1</machine_ip>", (string)Call("GetTokenCache"));
        }

        #endregion

        #region Console, licence, settings, downloads

        [Fact]
        public void ConsoleMapping_RegisterReplaceCheckRemove()
        {
            try
            {
                // RemoveConsole starts the test with no console, so EPSVersionInfo is null and
                // IsOnline fails with 1033.
                RemoveConsole();
                JToken versions = Call("GetVersionInfo");
                Assert.Equal(SERVER_ID, (string)versions["PMVersionInfo"]["PMServerGuid"]);
                Assert.Equal(JTokenType.Null, versions["EPSVersionInfo"].Type);
                Assert.Equal(1033, Status(Call("IsOnline", "{\"EPSServerID\":\"" + EPS1 + "\",\"PMServerID\":\"" + SERVER_ID + "\"}")));
                Assert.Equal(SERVER_ID, (string)Call("GetServerSettings", Console(EPS1, "/one/", "t1"))["PMServerGUID"]);
                Assert.Equal(EPS1, Db("SELECT EPSServerGuid FROM pm_eps_server").ToString());
                // Registering a console writes an outbound firewall line for the console port.
                Assert.Contains("Outbound 127.0.0.1:" + Env("BACKEND_CONSOLE_PORT", "8540"), File.ReadAllLines(VarFile("natvwrpr", "av-firewall.txt")));

                // Registering EPS2 replaces EPS1 and sends one uninstall notice to EPS1's base
                // path, with Reason 2 and EPS1's tenant t1.
                string[] received = ConsoleReceived(() => Call("GetServerSettings", Console(EPS2, "/two/", "t2")));
                Assert.Equal("/one/eps/v1/api/NotifyPMServerUninstallApi\t{\"PMServerId\":\"" + SERVER_ID + "\",\"Reason\":2,\"tenantId\":\"t1\"}", received.Single());
                Assert.Equal(EPS2, (string)Call("GetVersionInfo")["EPSVersionInfo"]["EPSServerGuid"]);
                Assert.True((bool)Call("IsOnline", "{\"EPSServerID\":\"" + EPS2 + "\",\"PMServerID\":\"" + SERVER_ID + "\"}")["IsOnline"]);
                // After the replacement, the old console id is refused by IsOnline (1033) and by
                // SetEPSLicenseInfo (1031).
                Assert.Equal(1033, Status(Call("IsOnline", "{\"EPSServerID\":\"" + EPS1 + "\",\"PMServerID\":\"" + SERVER_ID + "\"}")));
                Assert.Equal(1031, Status(Call("SetEPSLicenseInfo", Licence(EPS1, false, DateTime.UtcNow.AddDays(30)))));

                // Removing the current console leaves no server rows.
                Assert.Equal(0, Status(Call("RemoveClientInfo", "{\"EPSServerGuid\":\"" + EPS2 + "\"}")));
                Assert.Equal(0L, Db("SELECT COUNT(*) FROM pm_eps_server"));
            }
            finally { RemoveConsole(); }
        }

        [Fact]
        public void Licence_GatesStartPatchSync()
        {
            // The current highest SyncId, so the cleanup deletes only the sync rows this test
            // adds.
            object objLastSync = Db("SELECT MAX(SyncId) FROM wu_sync_history");
            try
            {
                Call("GetServerSettings", Console(EPS1, "/", ""));
                Assert.Equal(0, Status(Call("SetEPSLicenseInfo", Licence(EPS1, false, DateTime.UtcNow.AddDays(30)))));
                // Start succeeds, a second start while running fails with 2004, and stop then
                // succeeds.
                Assert.Equal(0, Status(Call("StartPatchSync")));
                Assert.Equal(2004, Status(Call("StartPatchSync")));
                Assert.Equal(0, Status(Call("StopPatchSync")));
                Call("SetEPSLicenseInfo", Licence(EPS1, true, DateTime.UtcNow.AddDays(30)));
                // An expired flag or an expiry date in the past both block the start with 132.
                Assert.Equal(132, Status(Call("StartPatchSync")));
                Call("SetEPSLicenseInfo", Licence(EPS1, false, DateTime.UtcNow.AddDays(-2)));
                Assert.Equal(132, Status(Call("StartPatchSync")));
            }
            finally
            {
                RemoveConsole();
                Db("DELETE FROM wu_sync_history WHERE SyncId > @id", "@id", objLastSync);
            }
        }

        [Fact]
        public void Licence_GoesWithItsConsole()
        {
            try
            {
                Call("GetServerSettings", Console(EPS1, "/", ""));
                Assert.Equal(0, Status(Call("SetEPSLicenseInfo", Licence(EPS1, false, DateTime.UtcNow.AddDays(30)))));
                Call("GetServerSettings", Console(EPS2, "/", ""));
                // The licence belonged to EPS1, so once EPS2 replaces it, start fails with 133, as
                // when no licence exists.
                Assert.Equal(133, Status(Call("StartPatchSync")));
            }
            finally { RemoveConsole(); }
        }

        [Fact]
        public void Notifications_ReachTheConsole()
        {
            try
            {
                Call("GetServerSettings", Console(EPS1, "/", "t1"));
                // With base path "/" the received paths start at "/eps/". The download error 3010
                // is expected to reach the console as ErrorCode 0, and the uninstall notice
                // carries Reason 1.
                string[] received = ConsoleReceived(() =>
                {
                    Assert.Equal(0, Status(Call("NotifySyncCompleted")));
                    Assert.Equal(0, Status(Call("NotifyDownloadStatus", "[{\"ErrorCode\":3010,\"UpdateId\":" + U_CU + "}]")));
                    Assert.Equal(0, Status(Call("NotifyPMUninstall")));
                });
                Assert.Equal(new[]
                {
                    "/eps/v1/api/NotifyPatchSyncApi\t{\"PMSGuid\":\"" + SERVER_ID + "\",\"tenantId\":\"t1\"}",
                    "/eps/v1/api/NotifyPatchDownloadApi\t{\"PMServerId\":\"" + SERVER_ID + "\",\"Patches\":[{\"PatchGuid\":\"c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02\",\"RevisionNumber\":201,\"ErrorCode\":0}]}",
                    "/eps/v1/api/NotifyPMServerUninstallApi\t{\"PMServerId\":\"" + SERVER_ID + "\",\"Reason\":1,\"tenantId\":\"t1\"}"
                }, received);

                // A console whose certificate this machine does not trust is not sent the notification.
                using (UntrustedHttpsConsole Https = new UntrustedHttpsConsole())
                {
                    // Points the stored base URL at an HTTPS listener whose certificate is not
                    // trusted. The call must return a nonzero status and the listener must receive
                    // no request.
                    Db("UPDATE pm_eps_server SET EPSBaseUrl = @url", "@url", Https.Url);
                    Assert.NotEqual(0, Status(Call("NotifySyncCompleted")));
                    Assert.Empty(Https.Requests);
                }
            }
            finally { RemoveConsole(); }
        }

        /// <summary>
        /// Joins the settings with '|' and turns a NULL UssServerId into '', so the string always
        /// splits into six parts for RestoreSettings.
        /// </summary>
        const string SETTINGS_COLUMNS = "CONCAT_WS('|', SslEnabled, ServicePort, DownloadAboveSeverity, UssType, UssServerUrl, IFNULL(UssServerId, ''))";

        static void RestoreSettings(string strSettings, string[] arrBindings)
        {
            string[] parts = strSettings.Split('|');
            // NULLIF turns the saved '' back into NULL.
            Db("UPDATE wu_dss_config SET SslEnabled = @ssl, ServicePort = @port, DownloadAboveSeverity = @sev, UssType = @type, UssServerUrl = @url, UssServerId = NULLIF(@id, '')",
               "@ssl", parts[0], "@port", parts[1], "@sev", parts[2], "@type", parts[3], "@url", parts[4], "@id", parts[5]);
            // Rewrites the site bindings file with the lines saved before the test.
            File.WriteAllLines(VarFile("iis", SITE), arrBindings);
        }

        static string Admin(int iPort, bool bSsl, int iParentType, string strParent, string strSchedule = "\"EnableScheduler\":false")
        {
            // strSchedule is inserted as raw JSON; by default it turns the scheduler off, or it
            // can carry a scheduler object.
            return "{\"ServicePort\":" + iPort + ",\"SSLEnabled\":" + (bSsl ? "true" : "false") + ",\"ParentServerType\":" + iParentType +
                   ",\"ParentUpdateServer\":\"" + strParent + "\",\"ParentServerGUID\":\"\",\"DownloadAboveSeverity\":2,\"ProxyEnabled\":false," + strSchedule + "}";
        }

        [Fact]
        public void SetAdminPMSettings_MovesPortAndParent_RemoveOldPortDropsOldBinding()
        {
            string strSettings = (string)Db("SELECT " + SETTINGS_COLUMNS + " FROM wu_dss_config");
            string[] arrBindings = File.ReadAllLines(VarFile("iis", SITE));
            // The old SSL port is the second ':' field of the first "https," binding:
            // "https,*:8531:,,My" gives 8531, and the new port is 8541.
            int iOldSsl = int.Parse(arrBindings.First(b => b.StartsWith("https,")).Split(':')[1]), iNewSsl = iOldSsl + 10;
            try
            {
                Assert.Equal(0, Status(Call("SetAdminPMSettings", Admin(iNewSsl, true, 2, "http://parent.example:8530"))));
                Assert.Contains("https,*:" + iNewSsl + ":,,My", File.ReadAllLines(VarFile("iis", SITE)));
                // Expected values: SSL on, new port, severity 2, USS type 2 from ParentServerType,
                // the parent URL with a trailing slash added, and an empty server id.
                Assert.Equal("1|" + iNewSsl + "|2|2|http://parent.example:8530/|", Db("SELECT " + SETTINGS_COLUMNS + " FROM wu_dss_config"));
                Assert.Equal("http://parent.example:8530/", (string)Call("GetServerSettings", Console(EPS1, "/", ""))["ParentPMServerGUID"]);

                // After RemoveOldPort, no binding line may still name the old SSL port.
                Assert.Equal(0, Status(Call("RemoveOldPort")));
                Assert.DoesNotContain(File.ReadAllLines(VarFile("iis", SITE)), b => b.Contains(":" + iOldSsl + ":"));
            }
            finally
            {
                // Restores both the database settings and the bindings file, then removes the
                // console that GetServerSettings registered.
                RestoreSettings(strSettings, arrBindings);
                RemoveConsole();
            }
        }

        [Fact]
        public void SetAdminPMSettings_ValidationFaults()
        {
            // Port 1000 fails with 1008, a schedule day of 9 and parent type 3 with this URL fail
            // with 102, and the database's own port fails with 1030.
            Assert.Equal(1008, Status(Call("SetAdminPMSettings", Admin(1000, false, 0, ""))));
            Assert.Equal(102, Status(Call("SetAdminPMSettings", Admin(80, false, 0, "", "\"EnableScheduler\":true,\"SyncSheduler\":{\"Day\":9,\"StartTime\":\"02:00\",\"RepeatBy\":0}"))));
            Assert.Equal(102, Status(Call("SetAdminPMSettings", Admin(80, false, 3, "http://fabric.example/"))));
            Assert.Equal(1030, Status(Call("SetAdminPMSettings", Admin(int.Parse(Env("BACKEND_DB_PORT", "3307")), false, 0, ""))));
        }

        [Fact]
        public void UpdateSettings_StoresTheNewParent()
        {
            string strSettings = (string)Db("SELECT " + SETTINGS_COLUMNS + " FROM wu_dss_config");
            try
            {
                // Settings is itself a JSON string nested inside the outer JSON body.
                string strUss = JsonConvert.SerializeObject(new { ParentServerType = 3, ParentUpdateServer = "http://fabric.example/", ParentServerGUID = EPS2 });
                Assert.Equal(0, Status(Call("UpdateSettings", JsonConvert.SerializeObject(new { SettingType = 1, Settings = strUss }))));
                Assert.EndsWith("|3|http://fabric.example/|" + EPS2, (string)Db("SELECT " + SETTINGS_COLUMNS + " FROM wu_dss_config"));
                // SettingType 2 with empty Settings is rejected with 102.
                Assert.Equal(102, Status(Call("UpdateSettings", "{\"SettingType\":2,\"Settings\":\"\"}")));
            }
            finally { RestoreSettings(strSettings, File.ReadAllLines(VarFile("iis", SITE))); }
        }

        [Fact]
        public void DownloadQueue_QueueStatusStop()
        {
            const string QUEUE = "SELECT Status FROM pm_download_queue WHERE UpdateId = 'c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02' AND RevisionNumber = 201";
            try
            {
                // Queuing the update stores queue status 0.
                Assert.Equal(0, Status(Call("DownloadPatches", "{\"DownloadType\":0,\"UpdateIdsToDownload\":[" + U_CU + "]}")));
                Assert.Equal(0, Convert.ToInt32(Db(QUEUE)));
                // When the request includes an unknown update, only the unknown one is returned in
                // the reply.
                JToken missing = Call("DownloadPatches", "{\"DownloadType\":0,\"UpdateIdsToDownload\":[" + U_CU + "," + U_UNKNOWN + "]}");
                Assert.Equal("99999999-0000-0000-0000-000000000001", (string)missing.Single()["updateID"]);
                Assert.Equal(102, Status(Call("DownloadPatches", "{\"DownloadType\":0,\"UpdateIdsToDownload\":[]}")));

                // Stopping the download sets queue status 3.
                Assert.Equal(0, Status(Call("StopPatchDownload", "[" + U_CU + "]")));
                Assert.Equal(3, Convert.ToInt32(Db(QUEUE)));
                // Per-update statuses come back in request order, 0 and 4, and the stopped update
                // is queued again with status 0.
                JToken status = Call("DownloadPatchesWithStatus", "{\"DownloadType\":0,\"UpdateIdsToDownload\":[" + U_CU + "," + U_UNKNOWN + "]}");
                Assert.Equal(new[] { 0, 4 }, status.Select(s => (int)s["downloadStatus"]));
                Assert.Equal(0, Convert.ToInt32(Db(QUEUE)));
            }
            finally { Db("DELETE FROM pm_download_queue WHERE UpdateId = 'c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02'"); }
        }

        #endregion
    }
}
