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

        public static string Value(XmlDocument Doc, string strElement)
        {
            return Doc.SelectSingleNode("//*[local-name()='" + strElement + "']").InnerText;
        }
    }
}
