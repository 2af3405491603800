/*
 * Calls the auth service's GetAuthorizationCookie over SOAP 1.1 with a hand-written envelope and
 * checks both outcomes. A valid client id and DNS name give a cookie; the test decodes it with the
 * shared cookie library and validates it locally, so the test process must use the same server
 * identity and configuration as the host. A client id with a space or a DNS name with angle
 * brackets must instead give a 500 status with a server fault and the InternalServerError code,
 * and no result element. Both tests share one namespace manager whose prefixes the XPath queries
 * use.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Xml;
using PELVEMEX.CookieHandler;
using PELVEMEX.Data;
using Xunit;

namespace SimpleAuth.Tests
{
    /// <summary>SimpleAuthWebService.asmx through the web host that scripts/start-server starts (SOAP 1.1 over HTTP).</summary>
    public class SimpleAuthTests
    {
        private const string NS = "http://www.norlanex.com/PELVEMEX/SimpleAuthWebService";

        /// <summary>
        /// The prefixes are the test's own; the XPath queries match on the namespace URIs, whatever
        /// prefixes the reply uses.
        /// </summary>
        private static XmlNamespaceManager ms_Ns = new XmlNamespaceManager(new NameTable());

        static SimpleAuthTests()
        {
            ms_Ns.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
            ms_Ns.AddNamespace("a", NS);
            ms_Ns.AddNamespace("c", "http://www.microsoft.com/SoftwareDistribution/Server/SimpleAuthWebService");   // AuthorizationCookie's members
        }

        /// <summary>
        /// Builds the envelope as a string. The inputs go through SecurityElement.Escape, so
        /// characters such as '&lt;' reach the server as text inside the element rather than
        /// breaking the XML. Status returns the HTTP status, including 500 for faults.
        /// </summary>
        private static XmlDocument GetAuthorizationCookie(string strClientId, string strDNSName, out HttpStatusCode Status)
        {
            string strPort = Environment.GetEnvironmentVariable("BACKEND_HTTP_PORT") ?? "8530";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + strPort + "/SimpleAuthWebService/SimpleAuthWebService.asmx");
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers["SOAPAction"] = "\"" + NS + "/GetAuthorizationCookie\"";
            using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                writer.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                             "<GetAuthorizationCookie xmlns=\"" + NS + "\"><strClientId>" + SecurityElement.Escape(strClientId) +
                             "</strClientId><strTargetGroupName>Servers</strTargetGroupName><strDNSName>" + SecurityElement.Escape(strDNSName) +
                             "</strDNSName></GetAuthorizationCookie></s:Body></s:Envelope>");
            HttpWebResponse response;
            // A fault comes back as status 500 and makes GetResponse throw; the response inside
            // the exception is used so the fault document can still be loaded.
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            {
                Status = response.StatusCode;
                XmlDocument doc = new XmlDocument();
                doc.Load(response.GetResponseStream());
                return doc;
            }
        }

        [Fact]
        public void GetAuthorizationCookie_GivesCookieForTheDnsName()
        {
            HttpStatusCode status;
            XmlDocument doc = GetAuthorizationCookie("PC-0001", "pc1.example.test", out status);

            Assert.Equal(HttpStatusCode.OK, status);
            // The result is found anywhere in the document; its members are in the separate "c"
            // namespace.
            XmlNode result = doc.SelectSingleNode("//a:GetAuthorizationCookieResult", ms_Ns);
            Assert.Equal("SimpleTargeting", result.SelectSingleNode("c:PlugInId", ms_Ns).InnerText);
            byte[] barrCookieData = Convert.FromBase64String(result.SelectSingleNode("c:CookieData", ms_Ns).InnerText);
            Assert.NotEmpty(barrCookieData);

            // The cookie records the DNS name, not the client id.
            CookieHandler cookie = CookieHandler.DeserializCookieData(barrCookieData);
            Assert.Equal("pc1.example.test", cookie.ClientDns);
            Assert.Equal(COOKIE_TYPE.COOKIETYPE_AUTHCOOKIE, cookie.CookiesType);
            ERROR_CODE ErrorCode;
            Assert.True(cookie.ValidateCookie(out ErrorCode), ErrorCode.ToString());   // this server's ID and config change time
        }

        [Fact]
        public void GetAuthorizationCookie_InvalidClientIdOrDnsName_IsSoapFault()
        {
            // The first input has a space in the client id; the second has angle brackets in the
            // DNS name.
            foreach (string[] input in new[] { new[] { "PC 0001", "pc1.example.test" }, new[] { "PC-0001", "pc<1>.example.test" } })
            {
                HttpStatusCode status;
                XmlDocument doc = GetAuthorizationCookie(input[0], input[1], out status);

                Assert.Equal(HttpStatusCode.InternalServerError, status);
                // faultcode and the detail's ErrorCode are unqualified elements under the
                // namespaced Fault.
                Assert.Equal("soap:Server", doc.SelectSingleNode("//s:Fault/faultcode", ms_Ns).InnerText);
                Assert.Equal("InternalServerError", doc.SelectSingleNode("//s:Fault/detail/ErrorCode", ms_Ns).InnerText);
                Assert.Null(doc.SelectSingleNode("//a:GetAuthorizationCookieResult", ms_Ns));
            }
        }
    }
}
