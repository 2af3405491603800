/*
 * Makes synchronous JSON HTTP calls with HttpWebRequest. The static constructor forces TLS 1.2 for
 * the whole process and reads cloud_support from pmconfig.ini under the install path. When that
 * value is 0, or the file is missing, it adds a certificate callback that accepts only
 * certificates with no policy errors. HttpPostAsJson repeats the same INI read and handler
 * registration on every call. Both request methods return false only for an empty URL, throw on a
 * malformed URL or any network or HTTP error, and otherwise return true with the URL-decoded
 * response body.
 */
using System;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Web;
using System.Text;
using Newtonsoft.Json;
using PELVEMEX.Logging;
using PELVEMEX.Data;
using PELVEMEX.Common;
using PMTypes;


namespace PELVEMEX.Common
{
    public class QHWebProxy
    {
        private static readonly string strAppName = "PMInst";
        private static readonly string strLogFileName = @"C:\logs\pelvemex.log";
        private static readonly TRACE_LEVEL LogTraceLevel = TRACE_LEVEL.ALL;

        /// <summary>
        /// Runs once, before the class is first used. If GetPMServerPath throws here, for example
        /// because the App Paths key is missing, the failure surfaces as a
        /// TypeInitializationException, and every later use of the class in the process fails the
        /// same way.
        /// </summary>
        static QHWebProxy()
        {
            // Assignment replaces the process-wide protocol setting, so every later
            // ServicePointManager connection in the process offers only TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Only a certificate that passes the usual checks is accepted, cloud or not
            string strPMConfigFilePath = PELVEMEX.Common.Common.GetPMServerPath();
            strPMConfigFilePath += "pmconfig.ini";
            // A missing file, section or key yields the default 0, which takes the
            // strict-validation branch below.
            uint uiCloudSupport = PELVEMEX.Common.Common.ReadIniFileSectionInt("PM_SERVER_DEPLOYEMENT",
                                                        "cloud_support", 0,
                                                        strPMConfigFilePath);
            if (uiCloudSupport == 0)
            {
                // The handler is process-wide. It returns true only when SslPolicyErrors is None.
                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            }
        }

        /// <summary>
        /// A null or empty strWebUrl returns false with ERROR_PELVEMEX_INVALID_PARAMETER. A
        /// non-empty but malformed URL makes the Uri constructor throw, and the catch passes that
        /// exception on to the caller.
        /// </summary>
        public static bool HttpGetAsJson(string strWebUrl, WebProxy PMProxy,
                                         out string strJsonResponse, out ERROR_CODE ErrorCode)
        {
            strJsonResponse = "";

            // Validate the web url
            try
            {
                if (null == strWebUrl || strWebUrl.Length == 0)
                {
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER;
                    return false;
                }

                Uri objUrl = new Uri(strWebUrl);
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                HttpWebRequest objHttpWebRequest = (HttpWebRequest)WebRequest.Create(strWebUrl);
                objHttpWebRequest.Method = WebRequestMethods.Http.Get;
                if (null != PMProxy)
                {
                    objHttpWebRequest.Proxy = PMProxy;
                }
                objHttpWebRequest.Accept = "application/json";

                // GetResponse throws WebException on connection failures and on non-success HTTP
                // statuses, so no status code ever reaches the return value.
                using (WebResponse objHttpWebResponse = objHttpWebRequest.GetResponse())
                using (Stream objResponseStream = objHttpWebResponse.GetResponseStream())
                using (StreamReader objStreamReader = new StreamReader(objResponseStream))
                {
                    // The body is URL-decoded before it is returned, so '+' becomes a space and
                    // %XX sequences are replaced; a reply containing "a+b" comes back as "a b".
                    strJsonResponse = HttpUtility.UrlDecode(objStreamReader.ReadToEnd());
                }
             }
             catch (Exception)               
             {
                throw;
             }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;

            return true;
        }

        /// <summary>
        /// Same URL validation, exception behaviour and response decoding as HttpGetAsJson. The
        /// request body is sent as UTF-8 JSON.
        /// </summary>
        public static bool HttpPostAsJson(string strWebUrl, string strJsonRequest, WebProxy PMProxy,
                                          out string strJsonResponse, out ERROR_CODE ErrorCode)
        {
            strJsonResponse = "";

            // Validate the web url
            try
            {
                if (null == strWebUrl || strWebUrl.Length == 0)
                {
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER;
                    return false;
                }

                Uri objUrl = new Uri(strWebUrl);
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                HttpWebRequest objHttpWebRequest = (HttpWebRequest)WebRequest.Create(strWebUrl);
                objHttpWebRequest.Method = WebRequestMethods.Http.Post;
                if (null != PMProxy)
                {
                    objHttpWebRequest.Proxy = PMProxy;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(strJsonRequest);
                objHttpWebRequest.ContentType = "application/json";
                // ContentLength must equal the bytes the StreamWriter below emits. Its default
                // encoding, UTF-8 without a byte-order mark, makes them match: {"a":"é"} is 9
                // characters but 10 bytes.
                objHttpWebRequest.ContentLength = bytes.Length;

                // pmconfig.ini is read again on every post. With cloud_support 0, one more copy of
                // the strict certificate handler is attached to the process-wide callback.
                string strPMConfigFilePath = PELVEMEX.Common.Common.GetPMServerPath();
                strPMConfigFilePath += "pmconfig.ini";
                uint uiCloudSupport = PELVEMEX.Common.Common.ReadIniFileSectionInt("PM_SERVER_DEPLOYEMENT",
                                                            "cloud_support", 0,
                                                            strPMConfigFilePath);
                if (uiCloudSupport == 0)
                {
                    ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                }

                // Disposing the writer closes the request stream, which has to happen before
                // GetResponse sends the request.
                using (StreamWriter objStreamWriter = new StreamWriter(objHttpWebRequest.GetRequestStream()))
                {
                    objStreamWriter.Write(strJsonRequest);
                    objStreamWriter.Flush();
                }

                using (WebResponse objHttpWebResponse = objHttpWebRequest.GetResponse())
                using (Stream objResponseStream = objHttpWebResponse.GetResponseStream())
                using (StreamReader objStreamReader = new StreamReader(objResponseStream))
                {
                    strJsonResponse = HttpUtility.UrlDecode(objStreamReader.ReadToEnd());
                }

            }
            catch (Exception)
            {
                throw;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;

            return true;
        }
    }

}
