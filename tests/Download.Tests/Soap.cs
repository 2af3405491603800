/*
 * Sends SOAP 1.1 and plain POST requests to a local web host and reads element text out of the XML
 * replies. Url picks the port from an environment variable. Post sends a body and returns the
 * reply text. Call wraps an operation and its arguments in an envelope, sends it through Post and
 * parses the reply. Value finds elements by local name alone. FileLocation chains GetConfig,
 * GetCookie and GetFileLocations, passing values from each reply into the next request.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;

namespace Download.Tests
{
    /// <summary>SOAP 1.1 and REST calls to the web host scripts/start-server starts.</summary>
    public static class Soap
    {
        public const string AUTH = "http://www.norlanex.com/PELVEMEX/SimpleAuthWebService";
        public const string SYNC = "http://patchsync.example/";
        public const string SD = "http://www.microsoft.com/SoftwareDistribution";
        public const string SYNC_PATH = "ServerSyncWebService/ServerSyncWebService.asmx";
        public const string CLIENT = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService";
        public const string CLIENT_PATH = "ClientWebService/client.asmx";

        public static string Url(string strPath, string strPortVar = "BACKEND_HTTP_PORT", string strPort = "8530")
        {
            return "http://127.0.0.1:" + (Environment.GetEnvironmentVariable(strPortVar) ?? strPort) + "/" + strPath;
        }

        public static string Post(string strUrl, string strContentType, string strBody, string strSoapAction = null)
        {
            HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(strUrl);
            Request.Method = "POST";
            Request.ContentType = strContentType;
            if (strSoapAction != null)
                Request.Headers["SOAPAction"] = "\"" + strSoapAction + "\"";
            // Disposing the writer flushes the body and closes the request stream before
            // GetResponse sends it.
            using (StreamWriter Writer = new StreamWriter(Request.GetRequestStream()))
                Writer.Write(strBody);
            using (WebResponse Response = Request.GetResponse())
            using (StreamReader Reader = new StreamReader(Response.GetResponseStream()))
                return Reader.ReadToEnd();
        }

        public static XmlDocument Call(string strPath, string strNs, string strOperation, string strArgs)
        {
            XmlDocument Doc = new XmlDocument();
            Doc.LoadXml(Post(Url(strPath), "text/xml; charset=utf-8",
                "<?xml version='1.0' encoding='utf-8'?><s:Envelope xmlns:s='http://schemas.xmlsoap.org/soap/envelope/'><s:Body><" + strOperation +
                " xmlns='" + strNs + "'>" + strArgs + "</" + strOperation + "></s:Body></s:Envelope>", strNs.TrimEnd('/') + "/" + strOperation));
            return Doc;
        }

        /// <summary>SimpleAuthWebService's authorization cookie for the client, as the AuthorizationCookie element GetCookie takes.</summary>
        public static string AuthCookie(string strClientId)
        {
            // The DNS name is built from the client id, e.g. "c1" gives "c1.example.test".
            XmlDocument Auth = Call("SimpleAuthWebService/SimpleAuthWebService.asmx", AUTH, "GetAuthorizationCookie",
                "<strClientId>" + strClientId + "</strClientId><strTargetGroupName>Servers</strTargetGroupName><strDNSName>" + strClientId + ".example.test</strDNSName>");
            return "<AuthorizationCookie><PlugInId xmlns='" + SD + "'>SimpleTargeting</PlugInId><CookieData xmlns='" + SD + "'>" +
                   Value(Auth, "CookieData") + "</CookieData></AuthorizationCookie>";
        }

        public static string CookieXml(XmlDocument Doc)
        {
            // Rebuilds the cookie argument GetFileLocations takes from the Expiration and
            // EncryptedData elements of a GetCookie reply.
            return "<cookie><Expiration xmlns='" + SD + "'>" + Value(Doc, "Expiration") + "</Expiration><EncryptedData xmlns='" + SD + "'>" +
                   Value(Doc, "EncryptedData") + "</EncryptedData></cookie>";
        }

        /// <summary>The URL ClientWebService's GetFileLocations gives a managed computer for the file.</summary>
        public static string FileLocation(string strClientId, byte[] arrDigest)
        {
            // The LastChange value from GetConfig is passed on to GetCookie, together with a fixed
            // current time and protocol version.
            string strLastChange = Value(Call(CLIENT_PATH, CLIENT, "GetConfig", ""), "LastChange");
            XmlDocument Cookie = Call(CLIENT_PATH, CLIENT, "GetCookie", "<authCookies>" + AuthCookie(strClientId) + "</authCookies><lastChange>" +
                strLastChange + "</lastChange><currentTime>2026-01-01T00:00:00Z</currentTime><protocolVersion>1.20</protocolVersion>");
            // Only the first Url element in the reply is returned.
            return Value(Call(CLIENT_PATH, CLIENT, "GetFileLocations", CookieXml(Cookie) + "<fileDigests><base64Binary>" +
                Convert.ToBase64String(arrDigest) + "</base64Binary></fileDigests>"), "Url");
        }

        public static string Value(XmlDocument Doc, string strElement)
        {
            // local-name() ignores namespaces and prefixes, and the first match in document order
            // wins. With no match, SelectSingleNode returns null and reading InnerText throws
            // NullReferenceException.
            return Doc.SelectSingleNode("//*[local-name()='" + strElement + "']").InnerText;
        }
    }
}
