/*
 * Integration tests that call the client SOAP service over plain HTTP and check its replies
 * against the database the server reads. Requests are built as strings: Soap wraps an operation
 * body in a SOAP 1.1 envelope, and small helpers produce the parameter XML. Most calls need a
 * session cookie, which Cookie gets in two steps: an authorization cookie from the auth service,
 * then GetCookie with the current LastChange. Tests that add revisions or make the server cache
 * updates for a client undo that in finally through Cleanup, keyed by the Title MARK and the
 * cookie's ClientID.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;
using MySqlConnector;
using PELVEMEX.CookieHandler;
using Xunit;

namespace ClientSync.Tests
{
    /// <summary>ClientWebService (client.asmx) over SOAP 1.1 through the web host scripts/start-server starts.
    /// Every test leaves the database as the seed had it.</summary>
    public class ClientSyncTests
    {
        /// <summary>
        /// Namespace of the operation elements; XPath queries use it as prefix c.
        /// </summary>
        private const string NS = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService";
        /// <summary>
        /// Namespace of shared types such as EncryptedData, PlugInID and Expiration; XPath prefix
        /// d.
        /// </summary>
        private const string SD = "http://www.microsoft.com/SoftwareDistribution";
        /// <summary>
        /// These ids are expected to exist in the database before the tests run; the revision ids
        /// in the comments are what the assertions look for.
        /// </summary>
        private const string U1 = "b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01";      // root, revision 101
        private const string U2 = "c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02";      // needs U1: revisions 102 (old), 103
        private const string U4 = "d1a5b8e4-7c29-4f63-a0d4-2e8f6b1c7e03";      // revision 104
        private const string U5 = "e7c3f1b9-4d82-4a15-b6e9-9d2a5c8f0e04";      // revision 105
        private const string PACKAGE = "9b4e1a27-3c58-4d6f-8e90-1a2b3c4d5e61";  // add-servicing package
        private const string PAEL = "4d7c2e19-8a36-4b51-9f02-6e5d4c3b2a17";     // product/arch/edition/language
        private const string MARK = "ClientSync.Tests";                         // Title of the revisions a test adds

        /// <summary>
        /// Filled once by the static constructor and shared by every XPath query in Values.
        /// </summary>
        private static readonly XmlNamespaceManager ms_Ns = new XmlNamespaceManager(new NameTable());

        static ClientSyncTests()
        {
            ms_Ns.AddNamespace("c", NS);
            ms_Ns.AddNamespace("d", SD);
        }

        #region Helpers

        private static object Sql(string strSql, params object[] args)
        {
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["PMDB"].ConnectionString))
            using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
            {
                conn.Open();
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, args[i]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Adds root revisions (MARK) with core XML of the given size; returns their ids; Cleanup removes them.</summary>
        private static int[] AddRevisions(int iCount, int iXmlSize)
        {
            // The sequence table yields one row per number from 1 to iCount, so one statement adds
            // iCount revisions, all with RevisionNumber 1 and Title MARK.
            Sql("INSERT INTO wu_revision (UpdateId, RevisionNumber, LastChangeTime, Title) SELECT UUID(), 1, UTC_TIMESTAMP(), @p0 FROM seq_1_to_" + iCount, MARK);
            // Gives every MARK revision one fragment of type 1 with iXmlSize characters, so it
            // relies on no MARK rows being left from before.
            Sql("INSERT INTO wu_revision_xml (RevisionId, FragmentType, Xml) SELECT RevisionId, 1, REPEAT('x', @p1) FROM wu_revision WHERE Title = @p0", MARK, iXmlSize);
            // GROUP_CONCAT orders the ids ascending, e.g. "501,502" becomes {501, 502}.
            return ((string)Sql("SELECT GROUP_CONCAT(RevisionId ORDER BY RevisionId) FROM wu_revision WHERE Title = @p0", MARK)).Split(',').Select(int.Parse).ToArray();
        }

        private static void Cleanup(string strClientId)
        {
            // The client's cached updates go first, so the next test's first SyncUpdates starts
            // from an empty cache.
            Sql("DELETE FROM wu_cached_updates WHERE ClientId = @p0", strClientId);
            // Prerequisites and XML are deleted before the revisions they join on, since the joins
            // find them by the revision's Title.
            Sql("DELETE p FROM wu_prerequisite p JOIN wu_revision r ON r.RevisionId = p.RevisionId WHERE r.Title = @p0", MARK);
            Sql("DELETE x FROM wu_revision_xml x JOIN wu_revision r ON r.RevisionId = x.RevisionId WHERE r.Title = @p0", MARK);
            Sql("DELETE FROM wu_revision WHERE Title = @p0", MARK);
        }

        private static XmlDocument Soap(string strPath, string strNs, string strOp, string strBody)
        {
            // The port comes from BACKEND_HTTP_PORT, 8530 when unset.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" +
                (Environment.GetEnvironmentVariable("BACKEND_HTTP_PORT") ?? "8530") + strPath);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // SOAP 1.1 routes on the quoted action namespace/operation, e.g. "<NS>/GetConfig".
            request.Headers["SOAPAction"] = "\"" + strNs + "/" + strOp + "\"";
            using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                writer.Write("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + strOp + " xmlns=\"" + strNs + "\">" +
                             strBody + "</" + strOp + "></s:Body></s:Envelope>");
            WebResponse response;
            try { response = request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = e.Response; }
            using (response)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(response.GetResponseStream());
                return doc;
            }
        }

        private static XmlDocument Client(string strOp, string strBody)
        {
            return Soap("/ClientWebService/client.asmx", NS, strOp, strBody);
        }

        private static string[] Values(XmlDocument doc, string strXPath)
        {
            return doc.SelectNodes(strXPath, ms_Ns).Cast<XmlNode>().Select(node => node.InnerText).ToArray();
        }

        /// <summary>The ErrorCode of the SOAP fault's detail (null when the call did not fault).</summary>
        private static string Fault(XmlDocument doc)
        {
            // The detail element has no namespace, so no prefix is used; null when the reply has
            // no fault.
            return Values(doc, "//detail/ErrorCode").FirstOrDefault();
        }

        private static string AuthCookie()
        {
            // The auth service answers with an authorization cookie; only its CookieData text is
            // kept.
            XmlDocument doc = Soap("/SimpleAuthWebService/SimpleAuthWebService.asmx", "http://www.norlanex.com/PELVEMEX/SimpleAuthWebService",
                "GetAuthorizationCookie", "<strClientId>PC-0001</strClientId><strTargetGroupName>g</strTargetGroupName><strDNSName>pc1.example.test</strDNSName>");
            // Wraps CookieData in the AuthorizationCookie shape GetCookie takes, with PlugInId
            // SimpleTargeting, the plug-in GetConfig reports.
            return "<AuthorizationCookie><PlugInId xmlns=\"" + SD + "\">SimpleTargeting</PlugInId><CookieData xmlns=\"" + SD + "\">" +
                   doc.SelectSingleNode("//*[local-name()='CookieData']").InnerText + "</CookieData></AuthorizationCookie>";
        }

        private static XmlDocument GetCookie(string strAuthCookies, string strLastChange)
        {
            // currentTime and protocolVersion are fixed; the cookie is expected to carry "1.20"
            // back.
            return Client("GetCookie", "<authCookies>" + strAuthCookies + "</authCookies><lastChange>" + strLastChange +
                "</lastChange><currentTime>2026-01-01T00:00:00Z</currentTime><protocolVersion>1.20</protocolVersion>");
        }

        private static string LastChange()
        {
            return Values(Client("GetConfig", ""), "//c:LastChange")[0];
        }

        private static string CookieXml(string strEncryptedData)
        {
            return "<cookie><EncryptedData xmlns=\"" + SD + "\">" + strEncryptedData + "</EncryptedData></cookie>";
        }

        /// <summary>A session cookie from GetCookie, and what it holds (ClientID is the client's cache key).</summary>
        private static string Cookie(out CookieHandler Handler)
        {
            // EncryptedData is base64; decoding it lets a test read the cookie's fields, above all
            // ClientID for Cleanup.
            string strData = Values(GetCookie(AuthCookie(), LastChange()), "//d:EncryptedData")[0];
            Handler = CookieHandler.DeserializCookieData(Convert.FromBase64String(strData));
            return CookieXml(strData);
        }

        private static string Ints(string strName, params int[] arrValues)
        {
            // E.g. Ints("ids", 1, 2) gives "<ids><int>1</int><int>2</int></ids>"; with no values
            // it gives an empty element.
            return "<" + strName + ">" + string.Concat(arrValues.Select(i => "<int>" + i + "</int>")) + "</" + strName + ">";
        }

        private static string Identity(string strUpdateId, int iRevisionNumber)
        {
            return "<UpdateIdentity><UpdateID>" + strUpdateId + "</UpdateID><RevisionNumber>" + iRevisionNumber + "</RevisionNumber></UpdateIdentity>";
        }

        private static string InfoTypes(params string[] arrTypes)
        {
            return "<infoTypes>" + string.Concat(arrTypes.Select(s => "<XmlUpdateFragmentType>" + s + "</XmlUpdateFragmentType>")) + "</infoTypes>";
        }

        private static XmlDocument Sync(string strCookie, int[] arrInstalled, int[] arrCached)
        {
            // Installed ids go in InstalledNonLeafUpdateIDs, ids the client already holds in
            // OtherCachedUpdateIDs; SkipSoftwareSync is always false.
            return Client("SyncUpdates", strCookie + "<parameters>" + Ints("InstalledNonLeafUpdateIDs", arrInstalled) +
                Ints("OtherCachedUpdateIDs", arrCached) + "<SkipSoftwareSync>false</SkipSoftwareSync></parameters>");
        }

        private static int[] NewIds(XmlDocument doc)
        {
            return Values(doc, "//c:NewUpdates/c:UpdateInfo/c:ID").Select(int.Parse).ToArray();
        }

        private static XmlDocument Scan(params string[] arrCategories)   // "group:category id"
        {
            // Each "group:id" is split at the colon, e.g. "1:<guid>" becomes IndexOfAndGroup 1
            // with that CategoryId.
            return Client("StartCategoryScan", "<requestedCategories>" + string.Concat(arrCategories.Select(s => "<CategoryRelationship><IndexOfAndGroup>" +
                s.Split(':')[0] + "</IndexOfAndGroup><CategoryId>" + s.Split(':')[1] + "</CategoryId></CategoryRelationship>")) + "</requestedCategories>");
        }

        #endregion

        #region Part 1: GetConfig, GetCookie, RefreshCache, StartCategoryScan, GetFileLocations

        [Fact]
        public void GetConfig_GivesChangeTimeAuthPlugInAndProperties()
        {
            XmlDocument doc = Client("GetConfig", "");

            // LastChange must equal the stored time as UTC text to the second, e.g.
            // 2025-06-01T08:30:00Z.
            Assert.Equal(((DateTime)Sql("SELECT LastChangeTime FROM wu_dss_config")).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"), Values(doc, "//c:LastChange")[0]);
            Assert.Equal(new[] { "SimpleTargeting" }, Values(doc, "//c:AuthPlugInInfo/d:PlugInID"));
            Assert.EndsWith("/SimpleAuthWebService/SimpleAuthWebService.asmx", Values(doc, "//c:AuthPlugInInfo/d:ServiceUrl")[0]);
            // Names are compared in order, and the first Value must be
            // MaxExtendedUpdatesPerRequest from the config row.
            Assert.Equal(new[] { "MaxExtendedUpdatesPerRequest", "ProtocolVersion", "IsInventoryRequired", "ClientReportingLevel" },
                Values(doc, "//c:ConfigurationProperty/c:Name"));
            Assert.Equal(Sql("SELECT MaxExtendedUpdatesPerRequest FROM wu_dss_config").ToString(), Values(doc, "//c:ConfigurationProperty/c:Value")[0]);
            Assert.Equal(4, Values(doc, "//c:ConfigurationProperty").Length);                                   // no empty fifth
        }

        [Fact]
        public void GetCookie_TradesTheAuthorizationCookieForASessionCookie()
        {
            XmlDocument doc = GetCookie(AuthCookie(), LastChange());

            CookieHandler cookie = CookieHandler.DeserializCookieData(Convert.FromBase64String(Values(doc, "//d:EncryptedData")[0]));
            Assert.Equal(COOKIE_TYPE.COOKIETYPE_COOKIE, cookie.CookiesType);
            Assert.Equal("1.20", cookie.ClientProtocolVersion);
            // Expiration is parsed and turned to UTC before it is compared with now.
            Assert.True(DateTime.Parse(Values(doc, "//d:Expiration")[0]).ToUniversalTime() > DateTime.UtcNow);
        }

        [Fact]
        public void CookieRules()
        {
            string strAuth = AuthCookie();
            CookieHandler handler;
            string strCookie = Cookie(out handler);

            // A lastChange older than the configuration's change time gives ConfigChanged.
            Assert.Equal("ConfigChanged", Fault(GetCookie(strAuth, "2025-01-01T00:00:00Z")));                       // older than the config change
            // Two authorization cookies in one request give InvalidAuthorizationCookie.
            Assert.Equal("InvalidAuthorizationCookie", Fault(GetCookie(strAuth + strAuth, LastChange())));          // exactly one
            // Extra base64 in CookieData gives data the server cannot read back, so the reply is
            // InvalidCookie.
            Assert.Equal("InvalidCookie", Fault(GetCookie(strAuth.Replace("</CookieData>", "AAAA</CookieData>"), LastChange())));  // not ours
            // A previous session cookie passed as oldCookie next to a valid authorization cookie
            // must not make GetCookie fail.
            Assert.Null(Fault(Client("GetCookie", "<authCookies>" + strAuth + "</authCookies>" + strCookie.Replace("cookie>", "oldCookie>") +
                "<lastChange>" + LastChange() + "</lastChange><currentTime>2026-01-01T00:00:00Z</currentTime><protocolVersion>1.20</protocolVersion>")));
            // Sixteen zero bytes are no cookie the server issued.
            Assert.Equal("InvalidCookie", Fault(Client("RefreshCache", CookieXml("AAAAAAAAAAAAAAAAAAAAAA==") + "<globalIDs />")));
        }

        [Fact]
        public void RefreshCache_GivesTheRevisionIdsOfKnownIdentities()
        {
            CookieHandler handler;
            // The empty Guid is no known update, so only two results come back.
            XmlDocument doc = Client("RefreshCache", Cookie(out handler) + "<globalIDs>" + Identity(U2, 201) + Identity(U1, 200) +
                Identity(Guid.Empty.ToString(), 1) + "</globalIDs>");

            // Both lists are sorted before comparing, as the reply's order is not asserted; U1 is
            // non-leaf because U2 depends on it.
            Assert.Equal(new[] { "101", "103" }, Values(doc, "//c:RefreshCacheResult/c:RevisionID").OrderBy(s => s));
            Assert.Equal(new[] { "false", "true" }, Values(doc, "//c:RefreshCacheResult/c:IsLeaf").OrderBy(s => s));
        }

        [Fact]
        public void StartCategoryScan_GivesThePackagesOfValidGroupsAndTheUnknownIds()
        {
            string strUnknown = Guid.NewGuid().ToString();
            // Group 0 has the package, group 1 the package with its PAEL, and group 2 an id nobody
            // knows; only the package is returned and the unknown id is listed in error.
            XmlDocument doc = Scan("0:" + PACKAGE, "1:" + PAEL, "1:" + PACKAGE, "2:" + strUnknown);

            Assert.Equal(new[] { PACKAGE }, Values(doc, "//c:StartCategoryScanResult/c:guid"));
            Assert.Equal(new[] { strUnknown }, Values(doc, "//c:requestedCategoryIdsInError/c:guid"));
        }

        [Fact]
        public void CategoryRules_AnInvalidGroupEmptiesTheResult()
        {
            string strWindows10 = "a3c2375d-0c8a-42f9-bce0-28333e198407";
            // Each variant adds one group-1 set to a valid group 0: PAEL without a package, a
            // package with another category id, and PAEL given twice; every variant must empty the
            // result.
            foreach (string[] arrGroup in new[] { new[] { "1:" + PAEL }, new[] { "1:" + PACKAGE, "1:" + strWindows10 },
                                                   new[] { "1:" + PACKAGE, "1:" + PAEL, "1:" + PAEL } })
                Assert.Empty(Values(Scan(new[] { "0:" + PACKAGE }.Concat(arrGroup).ToArray()), "//c:StartCategoryScanResult/c:guid"));
        }

        [Fact]
        public void GetFileLocations_GivesContentUrlsAndANewCookie()
        {
            CookieHandler handler;
            string strCookie = Cookie(out handler);
            XmlDocument doc = Client("GetFileLocations", strCookie + "<fileDigests><base64Binary>9pQBS/96mX4BTOUzZnumEkrvoZs=</base64Binary></fileDigests>");

            // The URL is FileServerUrl from the config row followed by the content path.
            Assert.Equal(new[] { Sql("SELECT FileServerUrl FROM wu_dss_config") + "/Content/win10-ssu-x64.cab" }, Values(doc, "//c:FileLocation/c:Url"));
            Assert.Equal(COOKIE_TYPE.COOKIETYPE_FILE_LOC,
                CookieHandler.DeserializCookieData(Convert.FromBase64String(Values(doc, "//c:NewCookie/d:EncryptedData")[0])).CookiesType);
            // A shortened digest must give InvalidParameter with that fault text.
            XmlDocument fault = Client("GetFileLocations", strCookie + "<fileDigests><base64Binary>9pQBS/96</base64Binary></fileDigests>");
            Assert.Equal("InvalidParameter", Fault(fault));
            Assert.Equal("Invalid file digest specified.", Values(fault, "//faultstring").Single());
        }

        #endregion

        #region Part 2: SyncUpdates, GetExtendedUpdateInfo, GetExtendedUpdateInfo2

        [Fact]
        public void SyncUpdates_GivesRootsFirstThenTheUpdatesWhosePrerequisitesAreMet()
        {
            CookieHandler handler;
            string strCookie = Cookie(out handler);
            try
            {
                // With nothing installed, every root is expected, and 103 not yet, as it needs U1.
                int[] arrFirst = NewIds(Sync(strCookie, new int[0], new int[0]));
                // Except yields the expected ids missing from the reply, so it must be empty;
                // other ids may come too.
                Assert.Empty(new[] { 1, 2, 3, 4, 5, 6, 101, 104, 105, 106 }.Except(arrFirst));
                Assert.DoesNotContain(103, arrFirst);                                   // U1 is not installed

                // With U1 (101) and the other roots reported, the only new id is 103; 102 is an
                // older revision of U2 and is never sent.
                int[] arrSecond = NewIds(Sync(strCookie, new[] { 1, 2, 3, 4, 5, 6, 101 }, new[] { 104, 105, 106 }));
                Assert.Equal(new[] { 103 }, arrSecond);                                // 102 is not the latest revision
            }
            finally
            {
                Cleanup(handler.ClientID);
            }
        }

        [Fact]
        public void PrerequisiteRules()
        {
            CookieHandler handler;
            string strCookie = Cookie(out handler);
            try
            {
                // One revision needs U1 and one of U4 or U5; another needs an update the catalogue lacks.
                int[] arrIds = AddRevisions(2, 10);
                // Prerequisites are listed by group: within a group one update is enough, and each
                // group must be met.
                Sql("UPDATE wu_revision SET HasPrerequisite = 1 WHERE Title = @p0", MARK);
                // The first revision gets group 1 = U1 and group 2 = U4 or U5; the second gets a
                // random id no revision has, so it can never be offered.
                Sql("INSERT INTO wu_prerequisite (RevisionId, GroupNo, PrereqUpdateId) VALUES (@p0, 1, @p1), (@p0, 2, @p2), (@p0, 2, @p3), (@p4, 1, UUID())",
                    arrIds[0], U1, U4, U5, arrIds[1]);

                int[] arrFirst = NewIds(Sync(strCookie, new[] { 101 }, new int[0]));
                Assert.Contains(103, arrFirst);
                Assert.DoesNotContain(arrIds[0], arrFirst);                            // group 2 unmet
                // With 105 installed both groups of the first revision are met; 103 is not
                // repeated, as the server cached it for this client on the first call.
                int[] arrSecond = NewIds(Sync(strCookie, new[] { 101, 105 }, new int[0]));
                Assert.Equal(new[] { arrIds[0] }, arrSecond);                          // only what 105 (new since the last call) opens
            }
            finally
            {
                Cleanup(handler.ClientID);
            }
        }

        [Fact]
        public void SyncUpdates_MoreThanOnePage_IsTruncatedAndTheNextCallGivesTheRest()
        {
            CookieHandler handler;
            string strCookie = Cookie(out handler);
            try
            {
                // Three revisions of 600,000 characters each; the test expects the first two on
                // page one and the third on the next call.
                int[] arrBig = AddRevisions(3, 600000);                                // a page holds about 1,000,000 characters of XML

                XmlDocument page = Sync(strCookie, new int[0], new int[0]);
                int[] arrPage1 = NewIds(page);
                Assert.Equal("true", Values(page, "//c:Truncated")[0]);
                Assert.Equal(arrBig.Take(2), arrPage1.Intersect(arrBig));

                // The next page is asked with the NewCookie the truncated reply carries and the
                // first page's ids as cached.
                page = Sync(CookieXml(Values(page, "//c:NewCookie/d:EncryptedData")[0]), new int[0], arrPage1);
                Assert.Equal(new[] { arrBig[2] }, NewIds(page));
            }
            finally
            {
                Cleanup(handler.ClientID);
            }
        }

        [Fact]
        public void PagingRules()
        {
            CookieHandler handler;
            string strCookie = Cookie(out handler);
            try
            {
                // 120 revisions are more than one page can take from the database, so some must be
                // left over.
                int[] arrNew = AddRevisions(120, 10);                                  // at most 100 from the database per page

                int[] arrPage1 = NewIds(Sync(strCookie, new int[0], new int[0]));
                int[] arrRest = arrNew.Except(arrPage1).ToArray();
                Assert.NotEmpty(arrRest);
                // arrRest keeps the ascending order of arrNew, so the reply is sorted before
                // comparing.
                Assert.Equal(arrRest, NewIds(Sync(strCookie, new int[0], arrPage1)).OrderBy(i => i));  // the cached rest
            }
            finally
            {
                Cleanup(handler.ClientID);
            }
        }

        [Fact]
        public void GetExtendedUpdateInfo_GivesTheXmlForTheLocaleAndTheFileLocations()
        {
            CookieHandler handler;
            string strCookie = Cookie(out handler);
            // Revision 104 asked for Extended and LocalizedProperties in locale de; the two
            // fragments are expected in that order.
            XmlDocument doc = Client("GetExtendedUpdateInfo", strCookie + Ints("revisionIDs", 104) + InfoTypes("Extended", "LocalizedProperties") +
                "<locales><string>de</string></locales>");

            string[] arrXml = Values(doc, "//c:Update/c:Xml");
            Assert.Equal(2, arrXml.Length);
            Assert.StartsWith("<ExtendedProperties", arrXml[0]);
            Assert.Contains("<Language>de</Language>", arrXml[1]);
            Assert.EndsWith("/Content/win11-security-x64.cab", Values(doc, "//c:FileLocation/c:Url").Single());

            // The cast needs the column to come back as a 32-bit int.
            int iMax = (int)Sql("SELECT MaxExtendedUpdatesPerRequest FROM wu_dss_config");
            // One id more than MaxExtendedUpdatesPerRequest, e.g. 101 ids for a limit of 100, is
            // answered with ConfigChanged.
            Assert.Equal("ConfigChanged", Fault(Client("GetExtendedUpdateInfo", strCookie + Ints("revisionIDs", Enumerable.Range(1, iMax + 1).ToArray()) + InfoTypes("Core"))));
        }

        [Fact]
        public void GetExtendedUpdateInfo2_GivesFileUrlsAndDecryptionKeys()
        {
            CookieHandler handler;
            XmlDocument doc = Client("GetExtendedUpdateInfo2", Cookie(out handler) + "<updateIDs>" + Identity(U2, 201) + Identity(U4, 200) + "</updateIDs>" + InfoTypes("FileUrl"));

            Assert.Equal(2, Values(doc, "//c:FileLocation/c:Url").Count(s => s.Contains("/Content/")));
            // Keys are base64 in the reply; they are compared as hex strings without dashes,
            // sorted.
            Assert.Equal(new[] { "5A1C9E07B3D24F8196A0E2C47B3F8D15", "C03B7E5D19A846F2B8E1047D6A93C25E" },
                Values(doc, "//c:FileDecryption2/c:DecryptionKey").Select(s => BitConverter.ToString(Convert.FromBase64String(s)).Replace("-", "")).OrderBy(s => s));
        }

        [Fact]
        public void SyncUpdates_ExpiredOrForeignCookie_IsACookieFault()
        {
            CookieHandler handler;
            Cookie(out handler);
            // The private expiry field is zeroed by reflection and the cookie serialized again, so
            // the server gets a cookie it issued but already expired.
            typeof(CookieHandler).GetField("m_tmtExpiry", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(handler, 0L);
            byte[] barrExpired;
            handler.GetSerializedCookieData(out barrExpired);

            Assert.Equal("CookieExpired", Fault(Sync(CookieXml(Convert.ToBase64String(barrExpired)), new int[0], new int[0])));
            // A cookie the server never issued gives InvalidCookie, not CookieExpired.
            Assert.Equal("InvalidCookie", Fault(Sync(CookieXml("AAAAAAAAAAAAAAAAAAAAAA=="), new int[0], new int[0])));
        }

        #endregion
    }
}
