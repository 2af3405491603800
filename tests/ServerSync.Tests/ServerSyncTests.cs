/*
 * Runs the SOAP sync service end to end over HTTP against a running host. Each test builds its
 * request elements with the helpers below, sends them through Call and Post, and reads the reply
 * element or its soap:Fault. Most tests first get a session cookie from GetCookie, which feeds an
 * authorization cookie from the auth service into the sync service's GetCookie operation, so both
 * services must be up. The expected counts, revisions, digests and keys are fixed values that the
 * server's catalogue must return. The DownloadFiles test also reads the download queue table
 * directly and afterwards removes any row it added.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using MySqlConnector;
using Xunit;

namespace ServerSync.Tests
{
    /// <summary>ServerSyncWebService.asmx through the web host that scripts/start-server starts (SOAP 1.1 over HTTP).</summary>
    public class ServerSyncTests
    {
        /// <summary>
        /// Operation elements and their parameters are built in T, while the data members inside
        /// them (identities, filter fields, cookie fields) are built in S; the helpers mix the two
        /// on purpose.
        /// </summary>
        private static readonly XNamespace T = "http://patchsync.example/";
        private static readonly XNamespace S = "http://www.microsoft.com/SoftwareDistribution";
        /// <summary>
        /// Loopback only; the port comes from BACKEND_HTTP_PORT and falls back to 8530 when the
        /// variable is not set.
        /// </summary>
        private static readonly string ms_strHost = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("BACKEND_HTTP_PORT") ?? "8530");
        /// <summary>
        /// Category, classification and update ids that the catalogue is expected to hold; tests
        /// add a revision as "id/rev" before passing them to Ids.
        /// </summary>
        private const string WIN10 = "a3c2375d-0c8a-42f9-bce0-28333e198407", WIN11 = "72e7624a-5b00-45d2-b92f-e561c0a6a160";
        private const string SECURITY = "0fa1201d-4330-4fa8-8ae9-b877473b6441", UPDATES = "cd5ffd1e-e932-4e3a-bf74-18bf0b1bbd83";
        private const string CU = "c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02", SEC11 = "d1a5b8e4-7c29-4f63-a0d4-2e8f6b1c7e03";
        /// <summary>
        /// Base64 digest of the single file expected for the update; the update data, the URL data
        /// and the decryption data must each report this same value.
        /// </summary>
        private const string CU_DIGEST = "oajLad8LqMicRJNAHqCNUP4R0AQ=";

        /// <summary>Posts a SOAP 1.1 request; returns the body's first element (the response or the soap:Fault).</summary>
        private static XElement Post(string strUrl, string strAction, XElement Request)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ms_strHost + strUrl);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            // SOAP 1.1 carries the action in a quoted SOAPAction header, so the quotes are part of
            // the value.
            request.Headers["SOAPAction"] = "\"" + strAction + "\"";
            XNamespace env = "http://schemas.xmlsoap.org/soap/envelope/";
            // The envelope has a Body and no Header, and the request element is its only child.
            using (Stream stream = request.GetRequestStream())
                new XDocument(new XElement(env + "Envelope", new XElement(env + "Body", Request))).Save(stream);
            HttpWebResponse response;
            // GetResponse throws a WebException on a 500 status, which is how SOAP faults arrive;
            // taking e.Response lets the fault body be parsed like any reply. Failures with no
            // response at all, such as a refused connection, still propagate.
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
                return XDocument.Load(response.GetResponseStream()).Root.Elements().First().Elements().First();
        }

        /// <summary>
        /// The SOAPAction is the namespace joined directly to the method name, which works because
        /// T ends in '/'. XElement skips null content, so a null argument drops its parameter from
        /// the request.
        /// </summary>
        private static XElement Call(string strMethod, params object[] Parameters)
        {
            return Post("/ServerSyncWebService/ServerSyncWebService.asmx", T.NamespaceName + strMethod, new XElement(T + strMethod, Parameters));
        }

        private static string FaultCode(XElement Reply)
        {
            // The Fault's detail and ErrorCode elements are unqualified, so they are looked up
            // without a namespace. A non-fault reply gives "no fault", so a failed Assert.Equal
            // shows that a normal response came back instead.
            return Reply.Name.LocalName == "Fault" ? (string)Reply.Element("detail").Element("ErrorCode") : "no fault";
        }

        private static XElement AuthCookie(byte[] barrCookieData)
        {
            // The wrapper element is in T and its members are in S; the bytes travel as base64
            // under the plug-in id "SimpleTargeting".
            return new XElement(T + "authCookies", new XElement(T + "AuthorizationCookie",
                new XElement(S + "PlugInId", "SimpleTargeting"), new XElement(S + "CookieData", Convert.ToBase64String(barrCookieData))));
        }

        /// <summary>An authorization cookie from SimpleAuthWebService.</summary>
        private static byte[] GetAuthorizationCookie()
        {
            XNamespace A = "http://www.norlanex.com/PELVEMEX/SimpleAuthWebService";
            // The auth service uses its own namespace without a trailing slash, so the action here
            // adds "/GetAuthorizationCookie" explicitly. The client id, target group and DNS name
            // are fixed values.
            XElement reply = Post("/SimpleAuthWebService/SimpleAuthWebService.asmx", A.NamespaceName + "/GetAuthorizationCookie",
                new XElement(A + "GetAuthorizationCookie", new XElement(A + "strClientId", "child-1"),
                    new XElement(A + "strTargetGroupName", "Servers"), new XElement(A + "strDNSName", "child.example.test")));
            // CookieData is found by local name because it may sit in a different namespace from
            // the request element.
            return Convert.FromBase64String(reply.Descendants().First(e => e.Name.LocalName == "CookieData").Value);
        }

        /// <summary>The session cookie element (name "cookie") GetCookie hands out for protocol 1.20.</summary>
        private static XElement GetCookie()
        {
            // The result's children are re-parented under an element named "cookie", so the same
            // element can be passed as the cookie parameter of later calls.
            XElement result = Call("GetCookie", AuthCookie(GetAuthorizationCookie()), new XElement(T + "protocolVersion", "1.20")).Element(T + "GetCookieResult");
            return new XElement(T + "cookie", result.Elements());
        }

        private static XElement Ids(params string[] UpdateIdAndRevision)
        {
            // Each argument must be "id/rev"; an argument without a '/' throws
            // IndexOutOfRangeException. No arguments give an empty updateIds element.
            return new XElement(T + "updateIds", UpdateIdAndRevision.Select(id => new XElement(T + "UpdateIdentity",
                new XElement(S + "UpdateID", id.Split('/')[0]), new XElement(S + "RevisionNumber", id.Split('/')[1]))));
        }

        private static XElement Filter(string strAnchor, bool bGetConfig, int[] Languages, string[] Classifications, string[] Categories)
        {
            // A null list leaves its element out entirely instead of sending an empty one; the
            // rules test relies on this to send "no languages" or "no categories".
            Func<string, string[], XElement> idList = (name, ids) => ids == null ? null :
                new XElement(S + name, ids.Select(id => new XElement(S + "IdAndDelta", new XElement(S + "Id", id), new XElement(S + "Delta", false))));
            // Every Delta and Get63LanguageOnly are always false. For example, Filter(null, true,
            // null, null, null) sends only GetConfig=true and Get63LanguageOnly=false.
            return new XElement(T + "filter", strAnchor == null ? null : new XElement(S + "Anchor", strAnchor),
                new XElement(S + "GetConfig", bGetConfig), new XElement(S + "Get63LanguageOnly", false),
                idList("Categories", Categories), idList("Classifications", Classifications),
                Languages == null ? null : new XElement(S + "Languages", Languages.Select(id =>
                    new XElement(S + "LanguageAndDelta", new XElement(S + "Id", id), new XElement(S + "Delta", false)))));
        }

        private static string[] Revisions(XElement Reply)
        {
            // Collects every UpdateIdentity anywhere in the reply as "id/rev". A fault reply has
            // none, so it yields an empty array.
            return Reply.Descendants(S + "UpdateIdentity").Select(id => (string)id.Element(S + "UpdateID") + "/" + (string)id.Element(S + "RevisionNumber")).ToArray();
        }

        [Fact]
        public void GetAuthConfig_NamesTheAuthPlugIn()
        {
            // Single requires the reply to describe exactly one auth plug-in.
            XElement info = Call("GetAuthConfig").Descendants(S + "AuthPlugInInfo").Single();
            Assert.Equal("DssTargeting", (string)info.Element(S + "PlugInID"));
            Assert.Equal("DssAuthWebService/DssAuthWebService.asmx", (string)info.Element(S + "ServiceUrl"));
        }

        [Fact]
        public void GetCookie_TradesTheAuthorizationCookie()
        {
            XElement cookie = GetCookie();
            DateTime dtExpiration = (DateTime)cookie.Element(S + "Expiration");
            // The expiration must fall about a day ahead, with an hour of slack either way.
            // ToUniversalTime normalises whatever offset the XML value was parsed with.
            Assert.InRange(dtExpiration.ToUniversalTime(), DateTime.UtcNow.AddHours(23), DateTime.UtcNow.AddHours(25));
            // EncryptedData must be valid base64 and decode to at least one byte.
            Assert.NotEmpty(Convert.FromBase64String((string)cookie.Element(S + "EncryptedData")));
        }

        [Fact]
        public void GetConfigData_ReturnsLimitsAndLanguages()
        {
            XElement config = Call("GetConfigData", GetCookie()).Element(T + "GetConfigDataResult");
            Assert.Equal(100, (int)config.Element(S + "MaxNumberOfUpdatesPerRequest"));
            Assert.Equal(50, (int)config.Element(S + "MaxUpdatesPerRequestInGetUpdateDecryptionData"));
            Assert.Equal("1.20", (string)config.Element(S + "ProtocolVersion"));
            // The short language names are compared in the order the reply lists them.
            Assert.Equal(new[] { "all", "de", "en", "fr" }, config.Descendants(S + "ShortLanguage").Select(e => e.Value).ToArray());
        }

        [Fact]
        public void GetRevisionIdList_ConfigThenFilteredSoftwareThenNothingNew()
        {
            XElement cookie = GetCookie();
            // A config request needs no languages or categories and returns six revisions.
            Assert.Equal(6, Revisions(Call("GetRevisionIdList", cookie, Filter(null, true, null, null, null))).Length);

            // English (1033), one classification and one product narrow the result to two
            // revisions of the same update.
            XElement result = Call("GetRevisionIdList", cookie, Filter(null, false, new[] { 1033 }, new[] { SECURITY }, new[] { WIN10 }));
            Assert.Equal(new[] { CU + "/200", CU + "/201" }, Revisions(result));

            // Single requires exactly one Anchor in the reply. Sending it back with an identical
            // filter must yield no revisions, because nothing changed since that anchor.
            string strAnchor = (string)result.Descendants(S + "Anchor").Single();
            Assert.Empty(Revisions(Call("GetRevisionIdList", cookie, Filter(strAnchor, false, new[] { 1033 }, new[] { SECURITY }, new[] { WIN10 }))));
        }

        [Fact]
        public void GetUpdateData_ReturnsXmlAndFiles()
        {
            XElement data = Call("GetUpdateData", GetCookie(), Ids(CU + "/201")).Element(T + "GetUpdateDataResult");
            XElement update = data.Descendants(S + "ServerSyncUpdateData").Single();
            // XmlUpdateBlob is a string of XML, so the revision is checked as text inside it.
            Assert.Contains("RevisionNumber=\"201\"", (string)update.Element(S + "XmlUpdateBlob"));
            // With one file, the digest list's text value equals that file's digest.
            Assert.Equal(CU_DIGEST, update.Element(S + "FileDigestList").Value);
            XElement url = data.Descendants(S + "ServerSyncUrlData").Single();
            Assert.Equal(CU_DIGEST, (string)url.Element(S + "FileDigest"));
            Assert.EndsWith("/win10-cu-x64.cab", (string)url.Element(S + "MUUrl"));
        }

        [Fact]
        public void GetUpdateDecryptionData_ReturnsTheKeys()
        {
            // Two updates are requested at once, and the keys are expected to come back in request
            // order.
            XElement[] keys = Call("GetUpdateDecryptionData", GetCookie(), Ids(CU + "/201", SEC11 + "/200")).Descendants(S + "ServerSyncFileDecryption").ToArray();
            Assert.Equal(new[] { CU_DIGEST, "wfgdxFr59ccpDBSJye6Eeoxb9Tw=" }, keys.Select(k => (string)k.Element(S + "FileDigest")).ToArray());
            // The base64 key is compared as uppercase hex without dashes; 16 bytes give the 32 hex
            // characters.
            Assert.Equal("5A1C9E07B3D24F8196A0E2C47B3F8D15", BitConverter.ToString(Convert.FromBase64String((string)keys[0].Element(S + "DecryptionKey"))).Replace("-", ""));
        }

        [Fact]
        public void DownloadFiles_QueuesKnownDigestsAndFaultsOnUnknown()
        {
            XElement cookie = GetCookie();
            byte[] barrDigest = Convert.FromBase64String(CU_DIGEST);
            using (MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["PMDB"].ConnectionString))
            {
                conn.Open();
                // FileDigest is matched on the raw digest bytes, passed as a parameter.
                MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM pm_download_digest_queue WHERE FileDigest = @digest", conn);
                cmd.Parameters.AddWithValue("@digest", barrDigest);
                // Records whether the digest was already queued, so the cleanup deletes the row
                // only if this test added it.
                bool bQueuedBefore = Convert.ToInt32(cmd.ExecuteScalar()) != 0;
                try
                {
                    XElement reply = Call("DownloadFiles", cookie, new XElement(T + "fileDigestList", new XElement(T + "base64Binary", CU_DIGEST)));
                    Assert.Equal("DownloadFilesResponse", reply.Name.LocalName);
                    // Exactly one row is expected whether or not the digest was queued before, so
                    // a repeat request must not add a duplicate.
                    Assert.Equal(1, Convert.ToInt32(cmd.ExecuteScalar()));
                }
                finally
                {
                    if (!bQueuedBefore)
                    {
                        cmd.CommandText = "DELETE FROM pm_download_digest_queue WHERE FileDigest = @digest";
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            // A 20-byte all-zero digest that the catalogue does not know; the fault message
            // reports it back as forty '0' characters.
            XElement fault = Call("DownloadFiles", cookie, new XElement(T + "fileDigestList", new XElement(T + "base64Binary", Convert.ToBase64String(new byte[20]))));
            Assert.Equal("InternalServerError", FaultCode(fault));
            Assert.Equal(new string('0', 40), (string)fault.Element("detail").Element("Message"));
        }

        [Fact]
        public void CookieRules()
        {
            // An authorization cookie that does not decode; a protocol whose major version is not 1.
            Assert.Equal("InvalidAuthorizationCookie", FaultCode(Call("GetCookie", AuthCookie(new byte[32]), new XElement(T + "protocolVersion", "1.20"))));
            // A valid authorization cookie paired with major protocol version 2 must be refused.
            Assert.Equal("IncompatibleProtocolVersion", FaultCode(Call("GetCookie", AuthCookie(GetAuthorizationCookie()), new XElement(T + "protocolVersion", "2.0"))));
            // A session cookie that does not decode.
            XElement cookie = GetCookie();
            // Only EncryptedData is replaced; the Expiration from the real cookie stays.
            cookie.Element(S + "EncryptedData").Value = Convert.ToBase64String(new byte[32]);
            Assert.Equal("InvalidCookie", FaultCode(Call("GetConfigData", cookie)));
            // The authorization cookie itself carries no protocol version.
            XElement authAsCookie = new XElement(T + "cookie", new XElement(S + "Expiration", DateTime.UtcNow), new XElement(S + "EncryptedData", Convert.ToBase64String(GetAuthorizationCookie())));
            Assert.Equal("InvalidParameter", FaultCode(Call("GetUpdateData", authAsCookie, Ids(CU + "/201"))));
        }

        [Fact]
        public void RequestAndFilterRules()
        {
            XElement cookie = GetCookie();
            // Languages: the Contoso tool is English only, the other revisions are language neutral; 0 is all.
            Assert.Equal(new[] { "f3b6e2d8-9a14-4c70-8f53-1b7d4e9a2f05/1" }, Revisions(Call("GetRevisionIdList", cookie, Filter(null, false, new[] { 1033 }, new[] { UPDATES }, new[] { WIN11 }))));
            // German (1031) alone matches nothing for the same classification and product.
            Assert.Empty(Revisions(Call("GetRevisionIdList", cookie, Filter(null, false, new[] { 1031 }, new[] { UPDATES }, new[] { WIN11 }))));
            // Adding language 0 next to German brings back the one revision.
            Assert.Single(Revisions(Call("GetRevisionIdList", cookie, Filter(null, false, new[] { 1031, 0 }, new[] { UPDATES }, new[] { WIN11 }))));
            // No filter on classifications and categories: every software revision.
            Assert.Equal(6, Revisions(Call("GetRevisionIdList", cookie, Filter(null, false, new[] { 1033 }, null, null))).Length);
            // A software sync needs languages; classifications need categories; the anchor must be a time.
            Assert.Equal("InvalidParameter", FaultCode(Call("GetRevisionIdList", cookie, Filter(null, false, null, null, null))));
            // Classifications without categories must be refused.
            Assert.Equal("InvalidParameter", FaultCode(Call("GetRevisionIdList", cookie, Filter(null, false, new[] { 1033 }, new[] { SECURITY }, null))));
            // An anchor that does not parse as a time must be refused.
            Assert.Equal("InvalidParameter", FaultCode(Call("GetRevisionIdList", cookie, Filter("not a time", false, new[] { 1033 }, null, null))));
            // More ids than MaxUpdatesPerRequest (100); no ids at all for the keys.
            Assert.Equal("InvalidParameter", FaultCode(Call("GetUpdateData", cookie, Ids(Enumerable.Repeat(CU + "/201", 101).ToArray()))));
            Assert.Equal("InvalidParameter", FaultCode(Call("GetUpdateDecryptionData", cookie, Ids())));
        }
    }
}
