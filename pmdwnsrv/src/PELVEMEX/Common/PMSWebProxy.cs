/*
 * Reports status to two remote services. NotifyDownloadStatus and NotifySyncCompleted read a base
 * URL through DBProvider, append the PM service path and an API name, call QHWebProxy, and count a
 * reply whose Status is 0 as success. ReportEventToEps builds the EPS notify URL from database
 * server information and caches the PM server record in a static field for later calls. It posts
 * the event first without setting a proxy, then retries through the configured proxy if that
 * fails, and expects a bare integer 0 in reply. The first two methods let exceptions from
 * QHWebProxy propagate, while ReportEventToEps catches them and returns false.
 */
using System;
using System.Net;
using PELVEMEX.Logging;
using PELVEMEX.Common;
using PELVEMEX.Data;
using Newtonsoft.Json;
using PMTypes;


namespace PELVEMEX.Common
{
    class PMSWebProxy
    {
        /// <summary>
        /// Relative path appended to EPSBaseUrl once a trailing slash has been ensured.
        /// </summary>
        private static readonly string WEB_SERVICE_EPS_NOTIFY_EVENT = "eps/v1/api/NotifyEventApi";
        /// <summary>
        /// Joined with an API name to give base + "pmsvc/PMInterface.svc/" + the API name, for
        /// example ending in "PMInterface.svc/NotifySyncCompleted".
        /// </summary>
        private static readonly string WEB_SERVICE_PM_NAME = "pmsvc/PMInterface.svc";
        // Web Api Implemented by remote PM Web Service
        private static readonly string WEB_API_NTF_DWNLD_STATUS = "NotifyDownloadStatus";
        private static readonly string WEB_API_NTF_SYNC_COMPLETED = "NotifySyncCompleted"; 

        /// <summary>
        /// Filled by the first ReportEventToEps call whose lookup succeeds, then reused. Later
        /// calls do not read the PM server record again.
        /// </summary>
        private static PMTypes.PMServerInfo m_PmServerInfo = null;

        /// <summary>
        /// Null or empty input returns false at once, without touching the database or the network.
        /// </summary>
        public static bool NotifyDownloadStatus(UpdateDownloadStatus[] arrDownloadUpdtResults)
        {
            if (null == arrDownloadUpdtResults || arrDownloadUpdtResults.Length == 0)
            {
                return false;
            }

            uint uiErrorCode;
            string strDssServiceUrl;

            using (DBProvider objDbHelper = new DBProvider())
             {
               // A failed lookup returns false without logging. uiErrorCode is not examined.
               if(!objDbHelper.GetDssServiceUrl(out strDssServiceUrl,out uiErrorCode))
               {
                return false;
               }
             }
                       
             // Ensures exactly one slash between the stored base and the service path when the
             // stored URL lacks one. A URL that already ends in a slash is left as it is.
             if (!strDssServiceUrl.EndsWith("/"))
             {
                    strDssServiceUrl += "/";
             }

             strDssServiceUrl += PMSWebProxy.WEB_SERVICE_PM_NAME + 
                                 "/"  + PMSWebProxy.WEB_API_NTF_DWNLD_STATUS;

             ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "PM Web API URL is ({0})", strDssServiceUrl);            
           
           string strUpdateIds = "";
           // Each result is copied into the wire type: error code, update id and revision number.
           // A space-separated list of updateID:revision pairs is also built, used only in log
           // lines. Two updates give a text like "id1:3 id2:1 " with a trailing space.
           PMSUpdateDownloadStatus[] pmsUpdateDownloadStatus = new PMSUpdateDownloadStatus[arrDownloadUpdtResults.Length];
           for (int i = 0; i < arrDownloadUpdtResults.Length; i++)
           {
                pmsUpdateDownloadStatus[i] = new PMSUpdateDownloadStatus();  
                pmsUpdateDownloadStatus[i].ErrorCode = arrDownloadUpdtResults[i].ErrorCode;
                pmsUpdateDownloadStatus[i].UpdateId = new PatchIdentity();
                pmsUpdateDownloadStatus[i].UpdateId.revisionNumber = arrDownloadUpdtResults[i].UpdateId.RevisionNumber;
                pmsUpdateDownloadStatus[i].UpdateId.updateID = arrDownloadUpdtResults[i].UpdateId.UpdateID;
                strUpdateIds += pmsUpdateDownloadStatus[i].UpdateId.updateID.ToString();
                strUpdateIds += ":";
                strUpdateIds += pmsUpdateDownloadStatus[i].UpdateId.revisionNumber.ToString();
                strUpdateIds += " ";
           }
          
           // Sent as a JSON array with one element per input entry, in input order.
           string strJsonRequest = JsonConvert.SerializeObject(pmsUpdateDownloadStatus);

           string strJsonResponse;
           ERROR_CODE ErrorCode;
           
           // A null proxy means the request is sent without setting one. HttpPostAsJson throws on
           // network and HTTP errors instead of returning false, so those exceptions leave this
           // method uncaught.
           if (false == QHWebProxy.HttpPostAsJson(strDssServiceUrl, strJsonRequest, null, out strJsonResponse, out ErrorCode))
           {
	         ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed download status web call to PM web service with error({0})", ErrorCode);
           return false;
           }

           // The reply must deserialize to WebApiResult. Only Status 0 counts as success, and a
           // null reply object would throw at the Status check.
           WebApiResult jsonResult = JsonConvert.DeserializeObject<WebApiResult>(strJsonResponse);

           if (0 != jsonResult.Status)
           {
       	       ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to notify download status to PM service for update ids ({0})", strUpdateIds);
               return false;
           }

           ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Notified download status to PM service for update ids ({0}).", strUpdateIds);
           return true;
        }

        /// <summary>
        /// Sends a GET with no body to the NotifySyncCompleted API under the same base URL. URL
        /// building and success rules match NotifyDownloadStatus.
        /// </summary>
        public static bool NotifySyncCompleted()
        {
            uint uiErrorCode;
            string strDssServiceUrl;

            using (DBProvider objDbHelper = new DBProvider())
            {
                if (false == objDbHelper.GetDssServiceUrl(out strDssServiceUrl, out uiErrorCode))
                {
                    return false;
                }
            }

            if (false == strDssServiceUrl.EndsWith("/"))
            {
                strDssServiceUrl += "/";
            }

            strDssServiceUrl += PMSWebProxy.WEB_SERVICE_PM_NAME +
                                "/" + PMSWebProxy.WEB_API_NTF_SYNC_COMPLETED;
 
            string strJsonResponse;
            ERROR_CODE ErrorCode;

            if (false == QHWebProxy.HttpGetAsJson(strDssServiceUrl, null, out strJsonResponse, out ErrorCode))
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed Sync notify web call to PM web service with error({0})",ErrorCode);
                return false;
            }

            WebApiResult jsonResult = JsonConvert.DeserializeObject<WebApiResult>(strJsonResponse);

            if (0 != jsonResult.Status)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to notify PM web service about Sync completed.");
                return false;
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Notified PM web service about Sync completed successfully.");
            return true;
        }

        /// <summary>
        /// DBProxy belongs to the caller and is not disposed here. Before anything is sent, three
        /// lookups must succeed in this order: EPS server info, PM server info (only while the
        /// cache is empty) and proxy settings. Any failed lookup returns false without logging.
        /// </summary>
        public static bool ReportEventToEps(DBProvider DBProxy, PMTypes.PmEventInfo EventInfoData)
        {
            bool isSuccess;
            int RespBody;
            uint uiErrorCode;
            ERROR_CODE ErrorCode;

            var Proxy = default(WebProxy);
            var EpsServerInfo = default(PMTypes.EPSServerInfo);
            bool ProxyUsageReqd = false;
            var ProxySettings = default(PMTypes.InetProxySettings);
            String strExceptionMessage = "None";

            // Get EPS server address
            isSuccess = DBProxy.GetEpsServerInformation(out EpsServerInfo, out uiErrorCode); 

            if (false == isSuccess)
            {
                return false;
            }

            // GetPMServerInformation fills the static cache through ref, so once it has succeeded
            // every later call skips this lookup.
            if (null == m_PmServerInfo)
            {
                // Get PMS GUID
                isSuccess = DBProxy.GetPMServerInformation(ref m_PmServerInfo, ref uiErrorCode);

                if (false == isSuccess)
                {
                    return false;
                }
            }

            isSuccess = DBProxy.GetProxySettings(ref ProxyUsageReqd, ref ProxySettings, ref uiErrorCode);
            if (false == isSuccess)
            {
                return false;
            }

            // EPSBaseUrl is extended in place to hold the full notify URL. Both post attempts
            // below use it.
            if (!EpsServerInfo.EPSBaseUrl.EndsWith("/"))
            {
                EpsServerInfo.EPSBaseUrl += "/";
            }
            EpsServerInfo.EPSBaseUrl += WEB_SERVICE_EPS_NOTIFY_EVENT;
          
            // A WebProxy is built only when the database requires one, and it gets credentials
            // only when proxy authentication is enabled. It is used only for the retry.
            if (ProxyUsageReqd)
            {
                Proxy = new WebProxy(ProxySettings.ProxyServer, ProxySettings.Port);

                if (ProxySettings.IsProxyAuthEnabed)
                {
                    Proxy.Credentials = new NetworkCredential(ProxySettings.UserName, ProxySettings.Password);
                }
            }
            else
            {
                Proxy = null;
            }


            // The incident time is formatted with 24-hour hours and without fractions or a time
            // zone. PMSGuid comes from the cached record, so the cache must be filled before this
            // point.
            string reqMsg = JsonConvert.SerializeObject(new NotifyEventInfo
            {
                ErrorCode = EventInfoData.uiEventErrorCode,
                EventCode = EventInfoData.uiEventCode,
                PMSGuid = m_PmServerInfo.PMServerGuid,
                IncDateTime = EventInfoData.dtIncidentDate.ToString("yyyy-MM-dd HH:mm:ss"),
                tenantId = EpsServerInfo.tenantId
            });

            string jsonResult = "";
            // To Call EPS with local options
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            try
            {
                // The first attempt sets no proxy. Exceptions are caught so that the proxy retry
                // can still run, and the message is kept for the log.
                isSuccess = QHWebProxy.HttpPostAsJson(
                    EpsServerInfo.EPSBaseUrl,
                    reqMsg,
                    null,
                    out jsonResult,
                    out ErrorCode
                    );
            }
            catch (Exception e)
            {
                isSuccess = false;
                strExceptionMessage = e.Message;
            }
            

            // To Call EPS with external proxy options
            if (!isSuccess && Proxy != null)
            {
                // Runs only when the first attempt failed and a proxy is configured. If it throws,
                // isSuccess keeps the false value from the first attempt.
                try
                {
                    isSuccess = QHWebProxy.HttpPostAsJson(
                    EpsServerInfo.EPSBaseUrl,
                    reqMsg,
                    Proxy,
                    out jsonResult,
                    out ErrorCode
                    );
                }
                catch (Exception e)
                {
                    strExceptionMessage = e.Message;
                }
                
            }

          
            if (!isSuccess)
            {
                // When an attempt throws, ErrorCode keeps the value it held before that attempt,
                // so strExceptionMessage is the part of the line that carries the cause.
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed notify current events to EPS web service with error:({0}). Exception Message:"+ strExceptionMessage, ErrorCode);
                return false;
            }

            // EPS answers with a bare JSON integer rather than a WebApiResult. 0 means the event
            // was accepted; any other value returns false.
            RespBody = JsonConvert.DeserializeObject<int>(jsonResult);

            if (0 != RespBody)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to notify EPS web service about current events on PM.");
                return false;
            }
            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Notified EPS about current events.");
            return true;

        }
    }
}
