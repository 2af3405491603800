/*
 * Bundles host helpers with the outbound JSON calls made to an EPS web service. Common finds the
 * install folder through an App Paths registry key, tests the Windows version, starts child
 * processes, checks TCP listeners and reads integers from INI files. QHWebProxy sends single GET
 * or POST requests. Its static constructor sets TLS 1.2 for the whole process and reads
 * pmconfig.ini, so the first use of QHWebProxy needs that registry key. EPSWebProxy's three
 * notifiers share one path: read the service URL, proxy and tenant data through DBProvider, build
 * the api URL, serialize a payload, post it through QHWebProxy first without and then with the
 * proxy, and act on an integer reply.
 */
using System;
using System.Net;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security;
using System.Security.Authentication;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;
using PELVEMEX.Data;
using PELVEMEX.EPSWebTypes;
using pmintsrv;
using Microsoft.Win32.TaskScheduler;

namespace PELVEMEX.Common
{
    /// <summary>
    /// Holds no state; the empty constructor adds nothing, so callers use the static members
    /// through the class name.
    /// </summary>
    public class Common
    {

        /// <summary>
        /// App Paths subkey under HKLM whose Path and ContentPath values the two getters read;
        /// OpenSubKey with just a name opens it read-only.
        /// </summary>
        public static readonly string KEY_PM_APP_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\patchsync.exe";


        /// <summary>
        /// Passed to the shlwapi IsOS export so the version checks can exclude server editions that
        /// share a client version number.
        /// </summary>
        private const int OS_ANYSERVER = 29;

        //  PInvoke
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        static extern bool IsOS(int os);


        /// <summary>
        /// Returns the key's value as an unsigned integer, or the default when the section or key
        /// is missing. Within this class it is called only from ReadIniFileSectionInt, which first
        /// checks that the file exists.
        /// </summary>
        [DllImport("kernel32")]
        private static extern uint GetPrivateProfileInt(string section, string key, int iDefaultValue, string filePath);

        /// <summary>
        /// A missing key throws the "not installed" exception; a missing Path value makes GetValue
        /// return null, so ToString throws NullReferenceException. QHWebProxy appends
        /// "pmconfig.ini" directly to the result, so the stored path has to end with a separator.
        /// </summary>
        public static string GetPMServerPath()
        {
            using (RegistryKey pPatchsyncPathKey = Registry.LocalMachine.OpenSubKey(KEY_PM_APP_PATH))
            {
                if (pPatchsyncPathKey == null) //key is null do not proceed.
                {
                    throw new Exception("Patch Management is not installed.");
                }

                return pPatchsyncPathKey.GetValue("Path").ToString();
            }
        }

        /// <summary>
        /// Same lookup as GetPMServerPath, for the ContentPath value, with the same exceptions for
        /// a missing key or value.
        /// </summary>
        public static string GetPMContentFolderPath()
        {
            using (RegistryKey pPatchsyncPathKey = Registry.LocalMachine.OpenSubKey(KEY_PM_APP_PATH))
            {
                if (pPatchsyncPathKey == null) //key is null do not proceed.
                {
                    throw new Exception("Patch Management is not installed.");
                }

                return pPatchsyncPathKey.GetValue("ContentPath").ToString();
            }
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits in order, so {0x0A, 0xFF} becomes "0aff"
        /// and an empty array gives "". The builder is sized to twice the byte count, and a null
        /// array throws at arrByte.Length.
        /// </summary>
        public static string ByteArrayToString(byte[] arrByte)
        {
            StringBuilder hexString = new StringBuilder(arrByte.Length * 2);
            foreach (byte b in arrByte)
            {
                hexString.AppendFormat("{0:x2}", b);
            }

            return hexString.ToString();
        }

        public Common()
        {

        }

        public static bool IsWindowsXP()
        {
            //NOTE: Previously the assumption was that we consider the OS to be Windows XP if the OS is
            //set to return the Windows Version as 5. After updating the code so that the Dev Env is Windows 8
            //or Windows 10, we saw that they can also sometimes return 5. Hence we changed the logic to account
            //for more conditions that need to be true for us to consider the OS as Windows XP.
            //That is why an additional check to the minor version has also been added because Windows XP
            //has minor version 1 or 2.

            if (Environment.OSVersion.Version.Major == 5)
            {
                if (Environment.OSVersion.Version.Minor == 1)
                {
                    return true;
                }
                else if (Environment.OSVersion.Version.Minor == 2)
                {
                    // 5.2 is shared with server editions, so it counts only when IsOS reports no
                    // server OS; any other major or minor value falls through to false.
                    if (!IsOS(OS_ANYSERVER))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches version 6.0 only when IsOS reports a non-server edition; a 6.0 server build or
        /// any other version returns false.
        /// </summary>
        public static bool IsWindowsVista()
        {
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)
            {
                if (!IsOS(OS_ANYSERVER))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Launches through the shell, so strExePath may be anything the shell can open. A throw or
        /// a null process gives false with iExitCode 0. Waiting gives true with the real exit code;
        /// not waiting gives true with iExitCode 0, which says nothing about how the child ends.
        /// </summary>
        public static bool ShellExecProcess(string strExePath, string strParams, bool bHideWindow, bool bWaitForCompletion, string strWorkingDir, out int iExitCode)
        {
            try
            {
                ProcessStartInfo pProcStartInfo = new ProcessStartInfo(strExePath, strParams);
                pProcStartInfo.UseShellExecute = true;

                if (bHideWindow)
                {
                    // CreateNoWindow is ignored when UseShellExecute is true, so the hidden
                    // WindowStyle is what hides the window here.
                    pProcStartInfo.CreateNoWindow = true;
                    pProcStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                if (strWorkingDir != null && strWorkingDir.Length > 0)
                {
                    pProcStartInfo.WorkingDirectory = strWorkingDir;
                }

                // Disposing the Process object only releases the handle; if the method does not
                // wait, the child keeps running after this block.
                using (Process pChildProc = Process.Start(pProcStartInfo))
                {
                    // With shell execution, Process.Start returns null when no new process is
                    // started, for example when an existing process is reused.
                    if (pChildProc == null)
                    {
                        iExitCode = 0;
                        return false;
                    }

                    if (bWaitForCompletion)
                    {
                        pChildProc.WaitForExit();
                        iExitCode = pChildProc.ExitCode;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                iExitCode = 0;
                return false;
            }

            iExitCode = 0;
            return true;
        }

        /// <summary>
        /// Same contract and return values as ShellExecProcess, but the process is created
        /// directly, so strExePath must be an executable and CreateNoWindow takes effect.
        /// </summary>
        public static bool ExecProcess(string strExePath, string strParams, bool bHideWindow, bool bWaitForCompletion, string strWorkingDir, out int iExitCode)
        {
            try
            {
                ProcessStartInfo pProcStartInfo = new ProcessStartInfo(strExePath, strParams);
                pProcStartInfo.UseShellExecute = false;

                if (bHideWindow)
                {
                    pProcStartInfo.CreateNoWindow = true;
                    pProcStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                if (strWorkingDir != null && strWorkingDir.Length > 0)
                {
                    pProcStartInfo.WorkingDirectory = strWorkingDir;
                }

                using (Process pChildProc = Process.Start(pProcStartInfo))
                {
                    if (pChildProc == null)
                    {
                        iExitCode = 0;
                        return false;
                    }

                    if (bWaitForCompletion)
                    {
                        pChildProc.WaitForExit();
                        iExitCode = pChildProc.ExitCode;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                iExitCode = 0;
                return false;
            }

            iExitCode = 0;
            return true;
        }

        /// <summary>
        /// Checks only active TCP listeners; established connections and UDP sockets are not
        /// checked. If the listener table cannot be read, the exception is swallowed and the port
        /// is reported as available.
        /// </summary>
        public static bool IsPortAvailable(int iPort)
        {
            bool bIsAvailable = true;

            try
            {
                // Evaluate current system tcp listeners. This is the same information provided
                // by the netstat command line application, just in .Net strongly-typed object
                // form.  We will look through the list, and if our port we would like to use
                // in our TcpClient is occupied, we will set bIsAvailable to false.
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpListeners();

                foreach (IPEndPoint tcpi in tcpConnInfoArray)
                {
                    // Only the port number is compared, so a listener on any local address marks
                    // the port as taken.
                    if (tcpi.Port == iPort)
                    {
                        bIsAvailable = false;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                return true;
            }

            return bIsAvailable;
        }

        /// <summary>
        /// Returns iDefaultValue cast to uint when the file is absent, and otherwise the value from
        /// GetPrivateProfileInt, which also falls back to the default. A negative default wraps in
        /// the cast, so -1 comes back as 4294967295.
        /// </summary>
        public static uint ReadIniFileSectionInt(string Section, string Key, int iDefaultValue, string IniFilePath)
        {
            uint uiValue = (uint)iDefaultValue;

            if (System.IO.File.Exists(IniFilePath))
            {
                uiValue = GetPrivateProfileInt(Section, Key, iDefaultValue, IniFilePath);
            }

            return uiValue;
        }
    }

    /// <summary>
    /// Both methods return false only for a null or empty URL. In every other case they either
    /// return true or let the exception from URI parsing or the web request reach the caller.
    /// </summary>
    public class QHWebProxy
    {
        static readonly string strAppName = "PMInst";
        static readonly string strLogFileName = (@"C:\logs\pelvemex.log");
        static readonly PELVEMEX.Logging.TRACE_LEVEL LogTraceLevel = PELVEMEX.Logging.TRACE_LEVEL.ALL;

        /// <summary>
        /// Runs once, before the first use of QHWebProxy, and changes process-wide
        /// ServicePointManager state so that TLS 1.2 is the only protocol for later HTTPS requests.
        /// If GetPMServerPath throws here, every later access to QHWebProxy throws
        /// TypeInitializationException.
        /// </summary>
        static QHWebProxy()
        {
            // This is done to prevent error while accessing https urls in sync service with error
            // System.Net.WebException: The request was aborted: Could not create SSL/TLS secure channel.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            string strPMConfigFilePath = Common.GetPMServerPath();
            // The file name is joined with no separator added, so a Path of "X\" gives
            // "X\pmconfig.ini", while "X" would give "Xpmconfig.ini".
            strPMConfigFilePath += "pmconfig.ini";
            uint cloudSupportValue = 0;
            // If pmconfig.ini is absent, the default 0 comes back and the callback is added. Any
            // non-zero cloud_support value leaves validation as it is.
            cloudSupportValue = Common.ReadIniFileSectionInt("PM_SERVER_DEPLOYEMENT", "cloud_support", 0, strPMConfigFilePath);

            //The callback accepts only a certificate that passes the usual checks, cloud or not.
            if (cloudSupportValue == 0)
            {
                // ServerCertificateValidationCallback is a static, process-wide delegate, so this
                // handler takes part in every HTTPS request the process makes.
                System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
                {
                    return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                };
            }
        }

        /// <summary>
        /// Sends a GET asking for application/json, through PMProxy when one is given, and returns
        /// the whole decoded body. A non-success HTTP status comes out of GetResponse as a
        /// WebException.
        /// </summary>
        public static bool HttpGetAsJson(string strWebUrl, WebProxy PMProxy, out string strJsonResponse, out ERROR_CODE ErrorCode)
        {
            strJsonResponse = "";

            try
            {
                if (strWebUrl == null || strWebUrl.Length == 0)
                {
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER;
                    return false;
                }
                try
                {
                    // Parsing the URL here makes a malformed one throw UriFormatException to the
                    // caller before any request is created.
                    Uri httpUri = new Uri(strWebUrl);
                }
                catch (Exception)
                {
                    throw;
                }
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(strWebUrl);

                webRequest.Method = "GET";

                // A null PMProxy leaves the request's default proxy in place. EPSWebProxy's first
                // attempt relies on this when it passes null.
                if (PMProxy != null)
                {
                    webRequest.Proxy = PMProxy;
                }

                webRequest.Accept = "application/json";
                using (WebResponse webResponse = webRequest.GetResponse())
                using (Stream webStream = webResponse.GetResponseStream())
                using (StreamReader responseReader = new StreamReader(webStream))
                {
                    // The body is URL-decoded before it is returned, so percent escapes become
                    // characters and each '+' becomes a space before any JSON parsing.
                    strJsonResponse = System.Web.HttpUtility.UrlDecode(responseReader.ReadToEnd());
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
        /// Posts strJsonRequest as application/json under the same false-or-throw rules as
        /// HttpGetAsJson. On every call it reads pmconfig.ini again and, when cloud_support is 0,
        /// adds the validation handler again. A null strJsonRequest throws from GetBytes.
        /// </summary>
        public static bool HttpPostAsJson(string strWebUrl, string strJsonRequest, WebProxy PMProxy, out string strJsonResponse, out ERROR_CODE ErrorCode)
        {
            strJsonResponse = "";

            try
            {
                if (strWebUrl == null || strWebUrl.Length == 0)
                {
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER;
                    return false;
                }

                try
                {
                    Uri httpUri = new Uri(strWebUrl);
                }
                catch (Exception)
                {
                    throw;
                }
                WebRequest webRequest = WebRequest.Create(strWebUrl);

                webRequest.Method = "POST";

                if (PMProxy != null)
                {
                    webRequest.Proxy = PMProxy;
                }

                // ContentLength uses the UTF-8 byte count, not the character count, so "é" counts
                // as 2. StreamWriter writes UTF-8 without a BOM by default, so the bytes sent
                // match that length.
                byte[] requestData = System.Text.Encoding.UTF8.GetBytes(strJsonRequest);
                webRequest.ContentType = "application/json";
                webRequest.ContentLength = requestData.Length;

                // Because this runs on every call, a registry key removed after type
                // initialization makes this call throw.
                string strPMConfigFilePath = Common.GetPMServerPath();
                strPMConfigFilePath += "pmconfig.ini";
                uint cloudSupportValue = 0;
                cloudSupportValue = Common.ReadIniFileSectionInt("PM_SERVER_DEPLOYEMENT", "cloud_support", 0, strPMConfigFilePath);

                //The callback accepts only a certificate that passes the usual checks, cloud or not.
                if (cloudSupportValue == 0)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                    };
                }

                // Disposing the writer closes the request stream and completes the body, which is
                // why GetResponse comes after this block.
                using (var writer = new StreamWriter(webRequest.GetRequestStream()))
                {
                    writer.Write(strJsonRequest);
                    writer.Flush();
                }

                using (WebResponse webResponse = webRequest.GetResponse())
                using (Stream webStream = webResponse.GetResponseStream())
                using (StreamReader responseReader = new StreamReader(webStream))
                {
                    strJsonResponse = System.Web.HttpUtility.UrlDecode(responseReader.ReadToEnd());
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

    /// <summary>
    /// Each notifier reads its settings inside a using block that disposes the DBProvider before
    /// any network call. It then posts once with no proxy and, if that fails and a proxy is
    /// configured, once through it. A reply of 0 means success.
    /// </summary>
    class EPSWebProxy
    {
        /// <summary>
        /// Joined as base + "/" + WEB_SERVICE_EPS_NAME + "/" + API name; a "/" is added only when
        /// the base lacks one, so base "B" gives "B/eps/v1/api/NotifyPatchSyncApi".
        /// </summary>
        static readonly string WEB_SERVICE_EPS_NAME = "eps/v1/api";
        static readonly string EPS_API_EPS_RPT_DWNLD_STATUS = "NotifyPatchDownloadApi";
        static readonly string EPS_API_NOTIFY_UNINSTALLED = "NotifyPMServerUninstallApi";
        static readonly string EPS_API_NOTIFY_SYNC_STATUS = "NotifyPatchSyncApi";

        /// <summary>
        /// Returns false for a null or empty list, and true without sending when the DB reports no
        /// EPS mapping. Otherwise it returns true only for a reply of 0 or the removed-at-EPS code.
        /// Failures to read from the DB are logged and return false.
        /// </summary>
        public static bool NotifyDownloadStatusToEPS(PMTypes.UpdateDownloadStatus[] arrDownloadUpdtResults)
        {
            if (arrDownloadUpdtResults == null || arrDownloadUpdtResults.Length == 0)
            {
                return false;
            }

            bool bStatus;
            uint nError;
            string strEPSApiUrl;
            PELVEMEX.Data.ERROR_CODE ErrorCode;

            PMTypes.InetProxySettings ProxySettings = default(PMTypes.InetProxySettings);
            bool bIsProxyEnabled = false;

            using (DBProvider DbProvider = new DBProvider())
            {
                // get EPS service Url from DB...
                bStatus = DbProvider.GetEPSServiceUrl(out strEPSApiUrl, out nError);
                if (!bStatus)
                {
                    if ((uint)ERROR_CODE.ERROR_PELVEMEX_NO_EPS_PM_MAPPING == nError)
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, 
                                           "This PM server is not added in any EPS console.");
                        return true;
                    }
                    else
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                           "Failed to get EPS service URL from DB with error({0}).", nError);
                        return false;
                    }
                }

                // get proxy settings, if any
                bStatus = DbProvider.GetProxySettings(ref bIsProxyEnabled, ref ProxySettings, ref nError);
                if (!bStatus)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                       "Failed to get proxy settings from DB with error({0}).", nError);
                    return false;
                }
            }

            if (!strEPSApiUrl.EndsWith("/"))
            {
                strEPSApiUrl += "/";
            }

            strEPSApiUrl += (WEB_SERVICE_EPS_NAME + "/" +
                             EPS_API_EPS_RPT_DWNLD_STATUS);

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, 
                               "EPS Web API URL is ({0})", strEPSApiUrl);

            // Prepare the paramter for sending the notification to EPS
            PatchDownloadStatus objPatchDownloadStatus = new PatchDownloadStatus();

            objPatchDownloadStatus.PMServerId = pmintsrv.PMInterface.ms_PMServerGuid.ToString();
            objPatchDownloadStatus.Patches = new System.Collections.Generic.List<PatchForDownload>();

            // Used only in log lines; each update adds "guid:revision ", so two updates give "g1:5
            // g2:7 " with a trailing space.
            string sUpdateList = "";

            foreach (PMTypes.UpdateDownloadStatus UpdateDownloadResult in arrDownloadUpdtResults)
            {
                PatchForDownload objPatchForDownload = new PatchForDownload();

                // convert Update ID to Patch GUID, it's same
                objPatchForDownload.PatchGuid = UpdateDownloadResult.UpdateId.StrUpdateID;
                objPatchForDownload.RevisionNumber = UpdateDownloadResult.UpdateId.RevisionNumber;
                // Goes through SanitizeErrorCodes, so a download code of 3010 is sent as 0.
                objPatchForDownload.ErrorCode = SanitizeErrorCodes(UpdateDownloadResult.ErrorCode);
                sUpdateList += objPatchForDownload.PatchGuid;
                sUpdateList += ":";
                sUpdateList += objPatchForDownload.RevisionNumber.ToString();
                sUpdateList += " ";
                objPatchDownloadStatus.Patches.Add(objPatchForDownload);
            }

            string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(objPatchDownloadStatus);
            WebProxy pEpsProxySettings;

            // The proxy object is built only when the DB enables a proxy, and gets credentials
            // only when proxy auth is on. It is used only by the retry.
            if (bIsProxyEnabled)
            {
                pEpsProxySettings = new WebProxy(ProxySettings.ProxyServer, ProxySettings.Port);
                if (ProxySettings.IsProxyAuthEnabed)
                {
                    pEpsProxySettings.Credentials = new System.Net.NetworkCredential(ProxySettings.UserName, ProxySettings.Password);
                }
            }
            else
            {
                pEpsProxySettings = null;
            }

            string strJsonResponse = "";
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;

            try
            {
                // Any exception here, including one for a malformed URL, only marks the first
                // attempt as failed so the proxy retry can run.
                bStatus = QHWebProxy.HttpPostAsJson(strEPSApiUrl, strJson, null, out strJsonResponse, out ErrorCode);
            }
            catch (Exception)
            {
                bStatus = false;
            }

            try
            {
                // An exception from the proxy retry is caught below, logged with the URL and
                // message, and returns false.
                if (!bStatus && pEpsProxySettings != null)
                {
                    bStatus = QHWebProxy.HttpPostAsJson(strEPSApiUrl, strJson, pEpsProxySettings, out strJsonResponse, out ErrorCode);
                }

                if (!bStatus)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                               "Failed download status web call to EPS web service with error({0})", ErrorCode);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                           "Failed call web api of EPS on url ({0}) with exception ({1})", strEPSApiUrl, ex.Message);
                return false;
            }

            // This runs outside both try blocks, so a body that is not a JSON integer throws out
            // of this method instead of returning false.
            int nResponse = JsonConvert.DeserializeObject<int>(strJsonResponse);

            // 8001 It means this PM is removed from EPS console
            if ((int)EPS_ERROR_CODE.ERROR_EPSPM_PM_REMOVED_AT_EPS == nResponse)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                           "Got error code ({0}), It means this PM is removed from EPS console hence removing EPS info from PM DB.", nResponse);
                using (DBProvider DbProvider = new DBProvider())
                {
                    // Saving null EPS server info is how the removal is recorded. If that save
                    // fails, nError goes to FaultHandler.ThrowFault instead of the method
                    // returning false.
                    bStatus = DbProvider.SaveEpsServerInfo(null, ref nError);
                    if (!bStatus)
                    {
                        pmintsrv.FaultHandler.ThrowFault((ERROR_CODE)nError, "");
                    }
                }

                return true;
            }

            if (nResponse != 0)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                           "Failed to notify download status to EPS web service for update ids ({0} with response ({1}))", sUpdateList, nResponse);
                return false;
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                       "Notified download status to EPS web service for update ids ({0}) successfully.", sUpdateList);

            return true;
        }

        /// <summary>
        /// Turns 3010 into 0 and casts every other code to int. In the default unchecked context,
        /// values above int.MaxValue wrap to negative numbers, so 4294967295 becomes -1.
        /// </summary>
        private static Int32 SanitizeErrorCodes(uint DownloadErrCode)
        {
            Int32 sanitizedUpdDwnldErrCode;

            if (DownloadErrCode == 3010)
            {
                sanitizedUpdDwnldErrCode = 0;
            }
            else
            {
                sanitizedUpdDwnldErrCode = (int)DownloadErrCode;
            }

            return sanitizedUpdDwnldErrCode;
        }

        /// <summary>
        /// An empty EPSBaseUrl or TenantID means the DB value is used. A supplied base URL skips
        /// the DB lookup and its no-mapping shortcut. The proxy settings and EPS server info are
        /// still read from the DB, and a failure in either read returns false even when both
        /// overrides are given.
        /// </summary>
        public static bool NotifyPMUninstalled(pmintsrv.UninstallReason UninstReason,
                                            string EPSBaseUrl = "",
                                            string TenantID = "")
        {
            bool boolStatus = false;
            int nResponse;
            string strEpsApiUrl;
            uint nError = 0;
            ERROR_CODE ErrorCode;

            PMTypes.InetProxySettings ProxySettings = default(PMTypes.InetProxySettings);
            bool bIsProxyEnabled = false;
            PMTypes.EPSServerInfo epsServerInfo;

            using (DBProvider DbProvider = new DBProvider())
            {
                if (EPSBaseUrl == "")
                {
                    // get EPS service Url from DB...
                    boolStatus = DbProvider.GetEPSServiceUrl(out strEpsApiUrl, out nError);
                    if (!boolStatus)
                    {
                        if ((uint)ERROR_CODE.ERROR_PELVEMEX_NO_EPS_PM_MAPPING == nError)
                        {
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, 
                                                       "This PM server is not added in any EPS console.");
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                } else
                {
                    strEpsApiUrl = EPSBaseUrl;
                }

                // get proxy settings, if any
                boolStatus = DbProvider.GetProxySettings(ref bIsProxyEnabled, ref ProxySettings, ref nError);
                if (!boolStatus)
                {
                    return false;
                }

                boolStatus = DbProvider.GetEpsServerInformation(out epsServerInfo, out nError);
                if (!boolStatus)
                {
                    return false;
                }
            }

            // Prepare the paramter for sending the notification to EPS
            PMUninstallData objUninstData = new PMUninstallData();

            objUninstData.PMServerId = pmintsrv.PMInterface.ms_PMServerGuid;
            objUninstData.Reason = UninstReason;

            if (TenantID == "")
            {
                objUninstData.tenantId = epsServerInfo.tenantId;
            }
            else {
                objUninstData.tenantId = TenantID;
            }

            if (!strEpsApiUrl.EndsWith("/"))
            {
                strEpsApiUrl += "/";
            }

            strEpsApiUrl += (WEB_SERVICE_EPS_NAME + "/" +
                                  EPS_API_NOTIFY_UNINSTALLED);

            string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(objUninstData);
            WebProxy pEpsProxySettings;

            if (bIsProxyEnabled)
            {
                pEpsProxySettings = new WebProxy(ProxySettings.ProxyServer, ProxySettings.Port);
                if (ProxySettings.IsProxyAuthEnabed)
                {
                    pEpsProxySettings.Credentials = new System.Net.NetworkCredential(ProxySettings.UserName, ProxySettings.Password);
                }
            }
            else
            {
                pEpsProxySettings = null;
            }

            // Send the notification to EPS
            string strJsonResponse = "";
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;

            try
            {
                boolStatus = QHWebProxy.HttpPostAsJson(strEpsApiUrl, strJson, null, out strJsonResponse, out ErrorCode);
            }
            catch (Exception)
            {
                boolStatus = false;
            }

            try
            {
                if (!boolStatus && pEpsProxySettings != null)
                {
                    boolStatus = QHWebProxy.HttpPostAsJson(strEpsApiUrl, strJson, pEpsProxySettings, out strJsonResponse, out ErrorCode);
                }

                if (!boolStatus)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                               "Failed uninstall notification web call to EPS web service with error({0})", ErrorCode);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                           "Failed call web api of EPS on url ({0}) with exception ({1})", strEpsApiUrl, ex.Message);
                return false;
            }

            // Here the removed-at-EPS reply counts as success, and unlike the other notifiers the
            // stored EPS info is left unchanged.
            nResponse = JsonConvert.DeserializeObject<int>(strJsonResponse);

            // It turns out we can ignore 8001 errors as well.
            if (nResponse != 0 && nResponse != (int)EPS_ERROR_CODE.ERROR_EPSPM_PM_REMOVED_AT_EPS)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                           "Failed to notify uninstall to PM service, Response is ({0}).", nResponse);
                return false;
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Notified uninstalled status to EPS service successfully.");
            return true;
        }

        /// <summary>
        /// Follows the same flow as NotifyDownloadStatusToEPS. The payload holds only the server
        /// GUID and the tenant ID from the DB, and GetEpsServerInformation must also succeed before
        /// anything is sent.
        /// </summary>
        public static bool NotifySyncCompleted()
        {
            bool bStatus;
            int nResponse;
            uint nError;
            string strEPSApiUrl;
            PELVEMEX.Data.ERROR_CODE ErrorCode;

            bool bIsProxyEnabled;
            PMTypes.InetProxySettings ProxySettings = default(PMTypes.InetProxySettings);

            PMTypes.EPSServerInfo epsServerInfo;

            using (DBProvider DbProvider = new DBProvider())
            {
                // get EPS service Url from DB...
                bStatus = DbProvider.GetEPSServiceUrl(out strEPSApiUrl, out nError);
                if (!bStatus)
                {
                    if ((uint)ERROR_CODE.ERROR_PELVEMEX_NO_EPS_PM_MAPPING == nError)
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, 
                                           "This PM server is not added in any EPS console.");
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                // A ref argument must be definitely assigned, so it is set to false before
                // GetProxySettings is called.
                bIsProxyEnabled = false;
                // get proxy settings, if any
                bStatus = DbProvider.GetProxySettings(ref bIsProxyEnabled, ref ProxySettings, ref nError);
                if (!bStatus)
                {
                    return false;
                }

                bStatus = DbProvider.GetEpsServerInformation(out epsServerInfo, out nError);
                if (!bStatus)
                {
                    return false;
                }
            }

            if (!strEPSApiUrl.EndsWith("/"))
            {
                strEPSApiUrl += "/";
            }

            strEPSApiUrl += (WEB_SERVICE_EPS_NAME + "/" +
                             EPS_API_NOTIFY_SYNC_STATUS);

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "EPS Absolute API Url is ({0})", strEPSApiUrl);

            // Prepare the paramter for sending the notification to EPS
            CPMNotifyPatchSync objSyncStatus = new CPMNotifyPatchSync();

            objSyncStatus.PMSGuid= pmintsrv.PMInterface.ms_PMServerGuid;
            objSyncStatus.tenantId = epsServerInfo.tenantId;
            string strJson = Newtonsoft.Json.JsonConvert.SerializeObject(objSyncStatus);
            WebProxy pEpsProxySettings;

            if (bIsProxyEnabled)
            {
                pEpsProxySettings = new WebProxy(ProxySettings.ProxyServer, ProxySettings.Port);
                if (ProxySettings.IsProxyAuthEnabed)
                {
                    pEpsProxySettings.Credentials = new System.Net.NetworkCredential(ProxySettings.UserName, ProxySettings.Password);
                }
            }
            else
            {
                pEpsProxySettings = null;
            }

            // Send the notification to EPS
            string strJsonResponse = "";
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;

            try
            {
                bStatus = QHWebProxy.HttpPostAsJson(strEPSApiUrl, strJson, null, out strJsonResponse, out ErrorCode);
            }
            catch (Exception)
            {
                bStatus = false;
            }

            try
            {
                if (!bStatus && pEpsProxySettings != null)
                {
                    bStatus = QHWebProxy.HttpPostAsJson(strEPSApiUrl, strJson, pEpsProxySettings, out strJsonResponse, out ErrorCode);
                }

                if (!bStatus)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                               "Failed Sync notify web call to EPS web service with error({0})", ErrorCode);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                           "Failed call web api of EPS on url ({0}) with exception ({1})", strEPSApiUrl, ex.Message);
                return false;
            }

            // As in the download notifier, a body that is not an integer throws from here.
            nResponse = JsonConvert.DeserializeObject<int>(strJsonResponse);

            // 8001 It means this PM is removed from EPS console
            if ((int)EPS_ERROR_CODE.ERROR_EPSPM_PM_REMOVED_AT_EPS == nResponse)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                           "Got error code ({0}), It means this PM is removed from EPS console hence removing EPS info from PM DB.", nResponse);
                using (DBProvider DbProvider = new DBProvider())
                {
                    bStatus = DbProvider.SaveEpsServerInfo(null, ref nError);
                    if (!bStatus)
                    {
                        pmintsrv.FaultHandler.ThrowFault((ERROR_CODE)nError, "");
                    }
                }
                return true;
            }

            if (nResponse != 0)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                           "Failed to notify EPS web service about Sync completed, Response is ({0}).", nResponse);
                return false;
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, 
                                       "Notified EPS web service about Sync completed.");
            return true;
        }
    }
}
