/*
 * Implements the web service operations behind IPMInterface: reading and starting patch metadata
 * sync, queuing and stopping patch downloads, saving admin, filter, license and EPS settings, and
 * answering token and version requests from clients. Most operations open a short-lived
 * DBProvider, forward commands to SyncAgentProxy, DownloadProxy, EPSWebProxy, IISHandler or the
 * native wrapper, and turn failures into faults through FaultHandler. A
 * WebFaultException<WebApiResult> raised inside an operation is rethrown unchanged. Any other
 * exception becomes a fault with the generic exception code. Static state loaded once per process
 * (the server GUID, the token cache and the cached protocol version) is shared by every instance
 * and every call.
 */
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using natvwrpr;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web;
using System.Runtime.InteropServices;
using System.Net;
using PELVEMEX.Data;
using PELVEMEX.Common;
using PELVEMEX.Logging;
using PMTypes;
using System.ServiceModel.Activation;
using System.Security.AccessControl;
using System.Security.Principal;

namespace pmintsrv
{
    /// <summary>
    /// Allowed lets the service run whether or not the host turns on ASP.NET compatibility mode.
    /// The operations here read the caller's address from the WCF OperationContext rather than from
    /// HttpContext, so they do not depend on that mode being on.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class PMInterface : IPMInterface
    {
        static readonly TRACE_LEVEL LogTraceLevel = TRACE_LEVEL.ALL;
        static readonly String strAppName = "pmintsvc";
        static readonly String strLogFileName = "C:\\logs\\pmintsvc.log";

        /// <summary>
        /// Returned as ParentPMServerGUID by GetServerSettings when the stored parent server type
        /// is MICROSOFT, in place of a URL or GUID.
        /// </summary>
        static readonly string USS_MICROSOFT = "MICROSOFT";
        static readonly string EXE_NAME_PATCH_SYNC = "patchsync.exe";
        /// <summary>
        /// SetAdminPMSettings uses this name both to create the scheduled sync task and to delete
        /// it. Changing the name leaves any task created under the old name in place when
        /// scheduling is later turned off.
        /// </summary>
        static readonly string NAME_SCHEDULER_TASK_SYNC = "Renvovo Schedule Patch Sync";
        static readonly string DESC_SCHEDULER_TASK_SYNC = "Synchronizes the update metadata for Patch Management.";
        /// <summary>
        /// GetPatchSyncSettings removes the categories with CAT_DRIVER_GUID and CAT_DRIVERSET_GUID
        /// from the list it returns, so sync filters never offer them.
        /// </summary>
        static readonly Guid CAT_DRIVER_GUID = new Guid("ebfc1fc5-71a4-4f7b-9aca-3b9a503104a0");
        static readonly Guid CAT_UPGRADE_GUID = new Guid("3689bdc8-b205-4af4-8d4a-a63924c5e9d5");
        static readonly Guid CAT_DRIVERSET_GUID = new Guid("77835c8d-62a7-41f5-82ad-f28d1af1e3b1");

        /// <summary>
        /// Stays null until GetPMServerProtocolVersion has read both version values from the
        /// registry. It is volatile so that a fully filled cache object assigned on one thread is
        /// seen by requests on other threads.
        /// </summary>
        protected static volatile CPMSVersionCache ms_PMSVerCache = null;
        /// <summary>
        /// Filled once by the static constructor from the database. IsOnline compares it with the
        /// caller's PM server ID, the metadata anchor check compares it with the anchor's server
        /// identity, and GetServerId and GetServerSettings return it.
        /// </summary>
        public static Guid ms_PMServerGuid;
        /// <summary>
        /// Created once in the static constructor and shared by every instance. All three token
        /// operations (GetOpToken, TokenPulse and GetTokenCache) go through it.
        /// </summary>
        public static CTokenCache ms_TokenCache;

        /// <summary>
        /// Runs once per process, before the first use of the class. If the DSS server ID cannot be
        /// read, the exception escapes the type initializer. Every later use of PMInterface in that
        /// process then fails with TypeInitializationException, and the token cache is never
        /// created.
        /// </summary>
        static PMInterface()
        {
            UInt32 Status = 0;
            try
            {
                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.GetDssServerID(ref ms_PMServerGuid, ref Status))
                    {
                        throw new Exception("Failed to get DSSServerId from DB");
                    }
                }

                ms_TokenCache = new CTokenCache();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region start of HTTP APIs
        /// <summary>
        /// Builds the sync status from two database rows, the latest sync and the latest successful
        /// sync, and adds whether the sync filters changed after the caller's ChangeAnchor. The
        /// serialized result is logged before it is returned.
        /// </summary>
        public LastSyncInfo GetPatchSyncHistory(long ChangeAnchor)
        {
            UInt32 Status;
            SyncHistory LastSyncHist, LastSuccessfulSync;
            bool bIsNewFilterAvail;
            LastSyncInfo ret;


            try
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetPatchSyncHistory() input ChangeAchor={0}", ChangeAnchor);

                ret = new LastSyncInfo();

                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.GetSyncHistory(out LastSyncHist, out LastSuccessfulSync, out Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    // A sync still IN_PROGRESS is reported as failed, with its start time and
                    // error code, the same as a FAILED one. Only other statuses clear the flag and
                    // report the time converted from 0 together with error code 0.
                    if (LastSyncHist.SyncStatus == EnmSyncStatus.FAILED
                        || LastSyncHist.SyncStatus == EnmSyncStatus.IN_PROGRESS)
                    {
                        ret.IsLastSyncFailed = true;
                        ret.LastFailSyncTime = LastSyncHist.SyncTime;
                        ret.FailedErrorCode = LastSyncHist.uiErrorCode;
                    }
                    else
                    {
                        ret.IsLastSyncFailed = false;
                        ret.LastFailSyncTime = PMUtility.time_t2DateTime(0);
                        ret.FailedErrorCode = 0;
                    }

                    // The success fields are filled only when the stored last-successful row is
                    // COMPLETED. Otherwise the time converted from 0 stands for "never succeeded".
                    if (LastSuccessfulSync.SyncStatus == EnmSyncStatus.COMPLETED)
                    {
                        ret.IsLastSyncSucceeded = true;
                        ret.LastSucceedSyncTime = LastSuccessfulSync.SyncTime;
                    }
                    else
                    {
                        ret.IsLastSyncSucceeded = false;
                        ret.LastSucceedSyncTime = PMUtility.time_t2DateTime(0);
                    }

                    // ChangeAnchor comes in as a time_t-style number from the caller.
                    // IsNewSyncFilterAvailable compares the stored filter change time with it, so
                    // a caller passing 0 is told about any filter ever saved.
                    DateTime MetaSyncFilterChangeAnchor = PMUtility.time_t2DateTime(ChangeAnchor);
                    if (!DbObj.IsNewSyncFilterAvailable(out bIsNewFilterAvail, MetaSyncFilterChangeAnchor))
                    {
                        FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL);
                    }

                    ret.IsNewFilterAvailable = bIsNewFilterAvail;
                }
            }
            catch (Exception ex)
            {
                // Clearing ret keeps the method compilable on the catch path. The result is only
                // returned when no exception was caught.
                ret = null;
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.Message);
            }

            // Logging is best effort. If serialization throws, a plain success line is written
            // instead and the result is still returned.
            try
            {
                String json = JsonConvert.SerializeObject(ret);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetPatchSyncHistory() Ouput Json : ({0})", json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetPatchSyncHistory() succeeded.");
            }

            return ret;
        }

        /// <summary>
        /// Refuses to start a sync without a valid EPS license, then asks the sync agent to start.
        /// The WebApiResult only reports that the start request was accepted, not that the sync has
        /// finished.
        /// </summary>
        public WebApiResult StartWUPatchSync()
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "StartPatchSync() called.");

            UInt32 Status;
            WebApiResult ret;
            try
            {
                ret = new WebApiResult();

                ProductLicenseInfo EpsInfo;
                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.GetEPSLicenseInfo(out EpsInfo, out Status))
                    {
                        // A missing license row is reported with the no-EPS-license code rather
                        // than the generic records-not-found code, so callers can tell "never
                        // licensed" from a database failure.
                        if (Status == (uint)ERROR_CODE.ERROR_PELVEMEX_DB_RECORDS_NOT_FOUND)
                        {
                            Status = (uint)ERROR_CODE.ERROR_PELVEMEX_NO_EPS_LICENSE_INFO;
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "EPS license info not present.");
                        }
                        else
                        {
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to get EPS license info from DB.");
                        }
                        FaultHandler.ThrowFault((ERROR_CODE)Status, "Failed to get EPS license info from DB.");
                    }
                }

                // Either the stored expired flag or today's UTC date being past the expiry date
                // blocks the sync. For example, with an expiry date of the 10th, a call on the
                // 10th still passes and a call on the 11th faults with the license-expired code.
                // Only the date parts are compared.
                if (EpsInfo.IsExpired || (DateTime.UtcNow.Date > EpsInfo.ExpiryDate.Date))
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "EPS license is expired can not start patch sync.");
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_LICENSE_EXPIRED);
                }

                // The proxy is disposed at the end of the block whether or not the start request
                // succeeded.
                using (SyncAgentProxy SyncProxy = new SyncAgentProxy())
                {
                    if (!SyncProxy.StartWUSync(out Status))
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to start patch sync, error({0}).", Status);
                        FaultHandler.ThrowFault((ERROR_CODE)Status, "Failed to notify start patch sync.");
                        ret.Status = Status;
                    }
                }

                // A successful call always returns status 0 and the fixed description. The agent's
                // own status is not copied into the result.
                ret.Status = 0;
                ret.Desc = "Start patch sync notified successfully.";

                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "Patch sync started successfully.");
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }

                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Tells the sync agent to stop, with no license check. On success the result is built
        /// after the proxy has been disposed.
        /// </summary>
        public WebApiResult StopWUPatchSync()
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "StopPatchSync() called.");

            UInt32 Status;
            WebApiResult ret;
            try
            {
                using (SyncAgentProxy SyncProxy = new SyncAgentProxy())
                {
                    if (!SyncProxy.StopWUSync(out Status))
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to stop patch sync, error({0}).", Status);
                        FaultHandler.ThrowFault((ERROR_CODE)Status, "Failed to notify stop patch sync.");
                    }
                }

                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "Patch sync stopped successfully.");

                ret = new WebApiResult();
                ret.Status = 0;
                ret.Desc = "Stop patch sync notified successfully.";
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }

                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Applies admin settings in a fixed order. First it validates, then it updates the Windows
        /// scheduled task if the schedule changed, then it builds the server settings and changes
        /// the IIS binding if the port differs. After that it clears download job IDs if the parent
        /// server changed, and finally it saves the settings and the schedule. The task and binding
        /// steps act outside the database, so they have already taken effect when a later database
        /// step fails.
        /// </summary>
        public WebApiResult SetAdminPMSettings(AdminSettings AdminSettings)
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "SetAdminPMSettings() called");

            UInt32 Status;
            bool bUpdSrvrChanged;
            USS_CONFIG UpdServerCfg = new USS_CONFIG();
            WebApiResult ret;

            try
            {
                ValidateRequest(AdminSettings);

                Boolean bSchedulerConfigChanged, bScheduleSettings;
                EventScheduler SchedulerSettings;
                using (DBProvider DbObj = new DBProvider())
                {
                    // Reads the stored schedule so the Windows task is rewritten only when
                    // something actually changed. A request that repeats the current schedule
                    // leaves the task alone.
                    if (!DbObj.GetSyncShedule(out bScheduleSettings, out SchedulerSettings, out Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }
                }

                // The task changes when the enabled flag differs, or when both are enabled and
                // Day, RepeatBy or StartTime differs. For example, stored enabled weekly on Day 2
                // and requested enabled weekly on Day 3 counts as a change. Stored disabled and
                // requested disabled is no change, whatever the schedule fields hold.
                bSchedulerConfigChanged = false;
                if (bScheduleSettings == AdminSettings.EnableScheduler)
                {
                    if (bScheduleSettings)
                    {
                        if (SchedulerSettings.Day != AdminSettings.SyncSheduler.Day
                            || SchedulerSettings.RepeatBy != AdminSettings.SyncSheduler.RepeatBy
                            || SchedulerSettings.StartTime != AdminSettings.SyncSheduler.StartTime)
                        {
                            bSchedulerConfigChanged = true;
                        }
                    }
                }
                else
                {
                    bSchedulerConfigChanged = true;
                }

                if (bSchedulerConfigChanged)
                {
                    CTaskScheduler TaskScheduler = new CTaskScheduler();

                    if (AdminSettings.EnableScheduler)
                    {
                        ScheduleSettings Settings = new ScheduleSettings();

                        Settings.strTaskName = NAME_SCHEDULER_TASK_SYNC;
                        Settings.strTaskDescription = DESC_SCHEDULER_TASK_SYNC;
                        Settings.TaskFrequency = AdminSettings.SyncSheduler.RepeatBy;
                        // The schedule start time arrives as a string. ToLocalTime treats an
                        // Unspecified DateTime as UTC and leaves a Local one as it is, so the task
                        // runs at the local time that matches the converted value.
                        Settings.dtStartTime = PMUtility.StringTime2DateTime(AdminSettings.SyncSheduler.StartTime);
                        Settings.dtStartTime = Settings.dtStartTime.ToLocalTime();
                        Settings.Day = AdminSettings.SyncSheduler.Day;
                        // The scheduled task runs the patch sync executable from the PM server
                        // folder; see GetPatchSyncExePath.
                        Settings.strExePath = GetPatchSyncExePath();

                        TaskScheduler.AddTaskToScheduler(Settings);
                    }
                    else
                    {
                        TaskScheduler.DeleteTaskFromScheduler(NAME_SCHEDULER_TASK_SYNC);
                    }
                }

                PM_SERVER_SETTINGS PmServerCfg = new PM_SERVER_SETTINGS();
                PmServerCfg.ServerGuid = Guid.Empty;

                // With the proxy turned off, a null ProxySettings is stored. Proxy details sent
                // together with ProxyEnabled false are therefore dropped, not kept for later.
                if (AdminSettings.ProxyEnabled)
                {
                    PmServerCfg.ProxySettings = AdminSettings.ProxySettings;
                }
                else
                {
                    PmServerCfg.ProxySettings = null;
                }

                PmServerCfg.bSSLEnabled = AdminSettings.SSLEnabled;
                PmServerCfg.DownloadAboveSeverity = (Int32)AdminSettings.DownloadAboveSeverity;
                PmServerCfg.iServicePort = AdminSettings.ServicePort;
                PmServerCfg.ParentSrvrType = AdminSettings.ParentServerType;
                if (AdminSettings.ParentServerType == USSType.MICROSOFT)
                {
                    PmServerCfg.ParentUpdateServer = "";
                    PmServerCfg.ParentServerId = Guid.Empty;
                }
                else
                {
                    PmServerCfg.ParentUpdateServer = AdminSettings.ParentUpdateServer;
                    if (!PmServerCfg.ParentUpdateServer.EndsWith("/")) PmServerCfg.ParentUpdateServer += "/";
                    if (USSType.PMFABRIC == AdminSettings.ParentServerType)
                    {
                        PmServerCfg.ParentServerId = Guid.Parse(AdminSettings.ParentServerGUID);
                    }
                    else
                    {
                        PmServerCfg.ParentServerId = Guid.Empty;
                    }
                }

                // The current binding is compared per protocol: SSLEnabled picks which binding's
                // port is read, and a new one is added only when the port differs. Any failure
                // here is logged and turned into a fault with the internal error code, unless it
                // is already a WebApiResult fault.
                try
                {
                    IISHandler oIis = new IISHandler();
                    int curPort = oIis.GetCurrentPort(AdminSettings.SSLEnabled);
                    if (curPort != AdminSettings.ServicePort)
                    {
                        oIis.AddPMSiteBinding(AdminSettings.ServicePort, AdminSettings.SSLEnabled);
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "Site port changed to ({0}) successfully.", AdminSettings.ServicePort);
                    }
                }
                catch (Exception ex)
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to change port with new value ({0})", AdminSettings.ServicePort);
                    if (ex is WebFaultException<WebApiResult>)
                    {
                        throw;
                    }
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, ex.Message);
                }

                // From here on, database save failures return a WebApiResult with the database
                // status and a message instead of raising a fault. Callers must check Status as
                // well as catching faults.
                ret = new WebApiResult();
                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.GetUSSConfig(ref UpdServerCfg, ref Status))
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to get USS info from database, error({0})", Status);
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    // if parent server or server url changed then clear jobIDS
                    bUpdSrvrChanged = false;
                    // The parent server counts as changed when its type differs from the stored
                    // one, or when the type is the same and the PMS URL (compared ignoring case)
                    // or the PMFABRIC GUID differs. A MICROSOFT parent with an unchanged type
                    // never counts as a change.
                    if (UpdServerCfg.ParentServerType != AdminSettings.ParentServerType)
                    {
                        bUpdSrvrChanged = true;
                    }
                    else if (USSType.PMS == AdminSettings.ParentServerType)
                    {
                        // The stored URL is the "/"-normalised one, so it is compared with that form.
                        if (!String.Equals(UpdServerCfg.strServerUrl, PmServerCfg.ParentUpdateServer, StringComparison.CurrentCultureIgnoreCase))
                        {
                            bUpdSrvrChanged = true;
                        }
                    }
                    else if (USSType.PMFABRIC == AdminSettings.ParentServerType)
                    {
                        if (UpdServerCfg.ParentServerId != new Guid(AdminSettings.ParentServerGUID))
                        {
                            bUpdSrvrChanged = true;
                        }
                    }

                    // if BITS job ids are their and parent server url is changed clear all job ids associated downloads
                    if (bUpdSrvrChanged)
                    {
                        // Stored BITS job IDs belong to downloads from the old parent. Clearing
                        // them for every download task when the parent changes stops later
                        // downloads from resuming against a server that no longer applies.
                        if (!DbObj.ClearJobIdsForAll(ref Status))
                        {
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to clear BITS job IDs for all download tasks, error({0})", Status);
                            FaultHandler.ThrowFault((ERROR_CODE)Status);
                        }
                    }

                    // The server settings are written before the schedule row. If this save fails,
                    // the method returns at once and the schedule row keeps its previous value.
                    if (!DbObj.SetPMServerSettings(PmServerCfg, ref Status))
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to save admin settings in database, error({0})", Status);
                        ret.Status = Status;
                        ret.Desc = "Internal error: Could not add admin settings in database.";
                        return ret;
                    }

                    // The database schedule follows EnableScheduler: it is added when scheduling
                    // is enabled and removed otherwise. This happens even when the scheduled task
                    // itself was left unchanged above.
                    if (AdminSettings.EnableScheduler)
                    {
                        if (!DbObj.AddSyncShedule(AdminSettings.SyncSheduler, ref Status))
                        {
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to save sync scheduler settings in database, error({0})", Status);
                            ret.Status = Status;
                            ret.Desc = "Internal error: Could not add schedule settings in database.";
                            return ret;
                        }
                    }
                    else
                    {
                        if (!DbObj.RemoveSyncSchedule(ref Status))
                        {
                            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to delete sync scheduler settings in database, error({0})", Status);
                            ret.Status = Status;
                            ret.Desc = "Internal error: Could not disable schedule settings in database.";
                            return ret;
                        }
                    }
                }

                ret.Status = 0;
                ret.Desc = "Successfully added admin settings.";
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.Message);
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "SetAdminPMSettings() successful.");
            return ret;
        }

        /// <summary>
        /// Removes the IIS binding only when the registry holds an old port binding, then refreshes
        /// the inbound firewall exception for the current ports. A firewall failure is only logged,
        /// so the call still reports success.
        /// </summary>
        public WebApiResult RemoveOldPort()
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "RemovePMPortBinding() called");

            UInt32 Status;

            PortBinding OldPortBinding;

            WebApiResult ret;

            try
            {
                IISHandler oIis = new IISHandler();
                OldPortBinding = oIis.GetOldPortBindingFromRegistry();
                if (OldPortBinding != null)
                {
                    oIis.RemovePMSiteBinding();
                }

                // Runs whether or not a binding was removed, so the firewall exception always
                // lists the ports that are in use after this call.
                if (!AddInboundFirewallException(out Status))
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to configure SYRIZA firewall exception for inbound connections. Error = ({0})", Status);
                }
                
                ret = new WebApiResult();
                ret.Status = 0;
                ret.Desc = "Successfully removed port binding.";
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }

                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.Message);
            }

            try
            {
                String json;
                json = JsonConvert.SerializeObject(ret);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "RemovePMPortBinding() Ouput Json : ({0})", json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "RemovePMPortBinding() sucessfull.");
            }

            return ret;
        }

        /// <summary>
        /// Returns the products and languages changed after ChangeAnchor, together with the full
        /// category list, and a fresh anchor the caller can send next time. GetFiltersWithSelection
        /// calls this with 0 to get everything.
        /// </summary>
        public SyncSettings GetPatchSyncSettings(long ChangeAnchor)
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetPatchSyncSettings() called with ChangeAnchor=({0}).", ChangeAnchor);

            UInt32 Status;
            DateTime ChngAnchorTime;
            SyncProducts[] Products;
            SyncLanguage[] Langs;
            SyncCategory[] Cats = null;
            SyncSettings ret = null;
            try
            {
                ChngAnchorTime = PMUtility.time_t2DateTime(ChangeAnchor);

                ret = new SyncSettings();

                // now time as Anchor
                ret.Anchor = PMUtility.DateTime2time_t(DateTime.UtcNow);

                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.GetSyncProductsInfoFromDate(ChngAnchorTime, out Products, out Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    Langs = GetSyncSettingLanguage(ChngAnchorTime);

                    // Categories are read from DateTime.MinValue, so every category is returned
                    // whatever ChangeAnchor is, while products and languages are filtered by it.
                    if (!DbObj.GetSyncClassificationsFromDate(DateTime.MinValue, out Cats, out Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }
                    // Drops the driver and driver-set categories by GUID. An empty category list
                    // stays empty.
                    Cats = Cats.Where(a => (a.CatID != CAT_DRIVER_GUID) && (a.CatID != CAT_DRIVERSET_GUID)).ToArray();

                    ret.Products = Products;
                    ret.Categories = Cats;
                    ret.Languages = Langs;
                }
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.Message);
            }

            // Counts of 0 are logged for null arrays. If a fault was raised above, control never
            // reaches this line.
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetPatchSyncSettings() succeeded #products ({0}), #Categories({1}), #Languages({2})",
                                                        (ret.Products == null ? 0 : ret.Products.Length),
                                                        (ret.Categories == null ? 0 : ret.Categories.Length),
                                                        (ret.Languages == null ? 0 : ret.Languages.Length));
            return ret;
        }

        /// <summary>
        /// Queues the given update IDs with the download service. If some IDs are unknown, the
        /// result is not a normal WebApiResult: the missing IDs are sent back as a
        /// WebFaultException&lt;UpdateIdentity[]&gt; with HTTP status 200.
        /// </summary>
        public WebApiResult DownloadPatches(DownloadUpdateInfo DownloadUpdtInfo)
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "DownloadPatches() called with ({0}) updates to download.",
                (DownloadUpdtInfo == null || DownloadUpdtInfo.UpdateIdsToDownload == null) ? 0 : DownloadUpdtInfo.UpdateIdsToDownload.Length);

            UInt32 Status = 0;
            WebApiResult ret;
            UpdateIdentity[] UpdateIdsMissing = null;
            UpdateIdentity[] UpdateIds;

            try
            {
                // A null DownloadUpdtInfo throws here. That exception is not a WebApiResult fault,
                // so the catch turns it into the generic exception fault; an empty or null ID
                // array gets the invalid-parameter fault instead.
                UpdateIds = DownloadUpdtInfo.UpdateIdsToDownload;
                if (UpdateIds == null || UpdateIds.Length == 0)
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Empty updates provided for download.");
                }

                using (DownloadProxy DownloaderProxy = new DownloadProxy())
                {
                    if (!DownloaderProxy.QueueUpdatesToDownload(UpdateIds, ref UpdateIdsMissing, ref Status))
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to queue given update ids for downloading in download queue, error({0})", Status);
                        FaultHandler.ThrowFault((ERROR_CODE)Status, "Failed to start patch download.");
                    }
                }

                if (UpdateIdsMissing != null && UpdateIdsMissing.Length != 0)
                {
                	ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to queue following missing update ids for downloading in download queue, ({0})", JsonConvert.SerializeObject(UpdateIdsMissing)); 

                    // The HTTP status is OK, so clients read the body as a list of missing IDs
                    // rather than as an error. The catch below must let this exception type
                    // through, or it would be rewrapped as the generic fault.
                    throw new WebFaultException<UpdateIdentity[]>(UpdateIdsMissing, HttpStatusCode.OK);
                }

                ret = new WebApiResult();
                ret.Status = 0;
                ret.Desc = "Successfully notified to download patches.";
            }
            catch (Exception ex)
            {
                // Both fault types pass through: the WebApiResult faults raised above and the
                // missing-ID list thrown just before.
                if (ex is WebFaultException<WebApiResult>
                    || ex is WebFaultException<UpdateIdentity[]>)
                {
                    throw;
                }

                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.Message);
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "Successfully queued given update ids for downloading.");

            return ret;
        }

        /// <summary>
        /// Like DownloadPatches, but the proxy returns a status for each ID, and that array is
        /// returned as the result instead of being thrown. Whatever the proxy leaves in
        /// UpdateIdsMissing, null included, reaches the caller.
        /// </summary>
        public UpdateIdentityStatus[] DownloadPatchesWithStatus(DownloadUpdateInfo DownloadUpdtInfo)
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "DownloadPatchesWithStatus() called with ({0}) updates to download.",
                (DownloadUpdtInfo == null || DownloadUpdtInfo.UpdateIdsToDownload == null) ? 0 : DownloadUpdtInfo.UpdateIdsToDownload.Length);

            UInt32 Status = 0;
            UpdateIdentity[] UpdateIds;
            UpdateIdentityStatus[] UpdateIdsMissing = null;

            try
            {
                UpdateIds = DownloadUpdtInfo.UpdateIdsToDownload;
                if (UpdateIds == null || UpdateIds.Length == 0)
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Empty updates provided for download.");
                }

                using (DownloadProxy DownloaderProxy = new DownloadProxy())
                {
                    if (!DownloaderProxy.QueueUpdatesToDownloadWithStat(UpdateIds, ref UpdateIdsMissing, ref Status))
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to queue given update ids for downloading in download queue, error({0})", Status);
                        FaultHandler.ThrowFault((ERROR_CODE)Status, "Failed to start patch download.");
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>
                    || ex is WebFaultException<UpdateIdentity[]>)
                {
                    throw;
                }

                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.Message);
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "Successfully queued given update ids for downloading.");


            try
            {
                String json = JsonConvert.SerializeObject(UpdateIdsMissing);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "DownloadPatchesWithStatus() Output Json : ({0})", json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "DownloadPatchesWithStatus() called");
            }

            // The array comes straight from the download proxy with no filtering, so its order and
            // contents are whatever QueueUpdatesToDownloadWithStat produced.
            return UpdateIdsMissing;
        }

        /// <summary>
        /// Logs the input, checks that at least one ID was given, and asks the download service to
        /// stop those downloads. Serialization of the input is best effort and cannot stop the
        /// call.
        /// </summary>
        public WebApiResult StopPatchDownload(UpdateIdentity[] UpdateIds)
        {
            UInt32 Status = 0;

            WebApiResult ret;

            try
            {
                String json = JsonConvert.SerializeObject(UpdateIds);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "StopPatchDownload() Input Json : ({0})", json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "StopPatchDownload() called");
            }

            try
            {
                // Validation comes after the logging block, so even a rejected empty request
                // leaves an input line in the log.
                if (UpdateIds == null || UpdateIds.Length == 0)
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Empty updates provided for stop download.");
                }
                using (DownloadProxy DownloaderProxy = new DownloadProxy())
                {
                    if (!DownloaderProxy.StopDownload(UpdateIds, ref Status))
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to stop downloading, with error({0})", Status);
                        FaultHandler.ThrowFault((ERROR_CODE)Status, "Failed to notify stop patch download.");
                    }
                }

                ret = new WebApiResult();
                ret.Status = 0;
                ret.Desc = "Successully notify stop patch download.";
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.Message);
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "Stopped downloading successfully.");
            return ret;
        }

        /// <summary>
        /// Answers an EPS registration. It gathers this server's GUID, proxy, filter selections,
        /// schedule, severity and host name from the database, then stores the calling EPS through
        /// SetEPSInfo. If a different EPS was registered before, it tells the old one that PM has
        /// moved.
        /// </summary>
        public PMServerSettings GetServerSettings(EPSServerInfo EpsServInfo)
        {
            UInt32 Status = 0;
            USS_CONFIG UssServInfo = default(USS_CONFIG);
            EPSServerInfo OldEpsServInfo;
            string Url = null;
            PMServerSettings PMServerConfig;

            try
            {
                String json = JsonConvert.SerializeObject(EpsServInfo);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetServerSettings() Input Json : ({0})", json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetServerSettings() called");
            }

            PMServerConfig = null;
            OldEpsServInfo = null;
            try
            {
                //Validate the request
                if (EpsServInfo == null || EpsServInfo.EPSBaseUrl == null || EpsServInfo.EPSBaseUrl.Length == 0)
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid EPS info provided.");
                }

                PMServerConfig = new PMServerSettings();
                using (DBProvider DbObj = new DBProvider())
                {
                    // The returned GUID is the one cached by the static constructor, not a value
                    // re-read from the database.
                    PMServerConfig.PMServerGUID = ms_PMServerGuid;
                    if (!DbObj.GetUSSConfig(ref UssServInfo, ref Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    if (!DbObj.GetProxySettings(ref PMServerConfig.ProxyEnabled, ref PMServerConfig.ProxySettings, ref Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    // Filters are built with this same DBProvider for the saved configuration,
                    // while GetPatchSyncSettings inside opens its own connections.
                    PMServerConfig.SyncConfig = GetFiltersWithSelection(DbObj);

                    if (!DbObj.GetSyncShedule(out PMServerConfig.EnableScheduler, out PMServerConfig.SyncScheduler, out Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    if (!DbObj.GetAutoDownloadAboveSeverity(ref PMServerConfig.DownloadAboveSeverity, ref Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    // A missing EPS row is allowed, since the first registration has none. Any
                    // other failure faults. The old info must be read here, before SetEPSInfo
                    // below overwrites it.
                    if (!DbObj.GetEpsServerInformation(out OldEpsServInfo, out Status) && ((UInt32)ERROR_CODE.ERROR_PELVEMEX_DB_RECORDS_NOT_FOUND) != Status)
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    if (!DbObj.GetDssServiceUrl(out Url, out Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status, "Failed to get Service url from DB.");
                    }
                }

                // PrivateIPOrHost is the host part of the stored service URL. A URL that Uri
                // cannot parse turns into a fault carrying the parser's message.
                try
                {
                    Uri ServiceUrl = new Uri(Url);
                    PMServerConfig.PrivateIPOrHost = ServiceUrl.Host;
                }
                catch (Exception ex)
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_MYSQL_INTERNAL, ex.Message);
                }

                // ParentPMServerGUID holds "MICROSOFT", the PMS URL or the fabric GUID text,
                // depending on the parent type. Any other stored type faults with an invalid USS
                // type message.
                PMServerConfig.ParentServerType = UssServInfo.ParentServerType;
                if (UssServInfo.ParentServerType == USSType.MICROSOFT)
                {
                    PMServerConfig.ParentPMServerGUID = USS_MICROSOFT;
                }
                else if (USSType.PMS == UssServInfo.ParentServerType)
                {
                    PMServerConfig.ParentPMServerGUID = UssServInfo.strServerUrl;
                }
                else if (USSType.PMFABRIC == UssServInfo.ParentServerType)
                {
                    PMServerConfig.ParentPMServerGUID = UssServInfo.ParentServerId.ToString();
                }
                else
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Invalid USS type");
                }

                // Saves the new EPS and sets up the outbound firewall exception. Its faults pass
                // through the catch below, so a failed save fails the whole registration.
                SetEPSInfo(EpsServInfo);

                // The old EPS is notified only when its GUID differs from the new one.
                // Re-registering the same EPS sends nothing, and any failure or exception during
                // the notification is logged or ignored, so it never fails the registration.
                if (OldEpsServInfo != null)
                {
                    if (OldEpsServInfo.EPSServerGuid != EpsServInfo.EPSServerGuid)
                    {
                        // try to notify the old eps that PM has been moved to new server.
                        try
                        {
                            if (!EPSWebProxy.NotifyPMUninstalled(UninstallReason.RemovedFromEPS, OldEpsServInfo.EPSBaseUrl, OldEpsServInfo.tenantId))
                            {
                                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to notify remove from old eps with url({0})", OldEpsServInfo.EPSBaseUrl);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetServerSettings() succeeded.");
            return PMServerConfig;
        }

        /// <summary>
        /// Confirms that the caller is talking to the PM server registered to it. The request's EPS
        /// GUID must match the stored EPS, and its PM GUID must match this server, for IsOnline to
        /// be true.
        /// </summary>
        public ServerStatus IsOnline(EPS_PM_IDS EpsPmIds)
        {
            UInt32 Status;
            ServerStatus ret;
            EPSServerInfo DBEpsServInfo;

            try
            {
                String Json = JsonConvert.SerializeObject(EpsPmIds);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "IsOnline() Input Json : ({0})", Json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "IsOnline() called");
            }

            try
            {
                using (DBProvider DbObj = new DBProvider())
                {
                    // A records-not-found result is tolerated here. With no EPS row, the check
                    // below faults with the invalid-EPS code instead of a database error.
                    if (!DbObj.GetEpsServerInformation(out DBEpsServInfo, out Status) && ((UInt32)ERROR_CODE.ERROR_PELVEMEX_DB_RECORDS_NOT_FOUND) != Status)
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status, "Failed to retrive EPS info from database.");
                    }
                }

                // Both the stored console GUID and this server's GUID must match the request; any
                // mismatch gives ERROR_PELVEMEX_PORT_INVALID_EPS.
                if ((DBEpsServInfo == null) || (DBEpsServInfo.EPSServerGuid != EpsPmIds.EPSServerID))
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_PORT_INVALID_EPS);
                }

                ret = new ServerStatus();
                if (ms_PMServerGuid == EpsPmIds.PMServerID)
                {
                    ret.IsOnline = true;
                }
                else
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_PORT_INVALID_EPS);
                }
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            try
            {
                String json = JsonConvert.SerializeObject(ret);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "IsOnline() Ouput Json : ({0})", json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "IsOnline() succeeded.");
            }

            return ret;
        }

        /// <summary>
        /// Returns stored metadata for the requested update IDs. ValidateRequest rejects an empty
        /// list and any list longer than the configured maximum per request before the query runs.
        /// </summary>
        public PMUpdateInformation[] GetPatchMetadata(PMUpdateIDs UpdateIds)
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetPatchMetadata() called with input #UpdateIds({0})",
                (UpdateIds == null || UpdateIds.UpdateIDs == null) ? 0 : UpdateIds.UpdateIDs.Length);

            UInt32 Status = 0;
            PMUpdateInformation[] MetaData = null;
            try
            {
                ValidateRequest(UpdateIds);

                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.GetUpdateMetadata(UpdateIds.UpdateIDs, ref MetaData, ref Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }

                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetPatchMetadata() succeeded.");
            return MetaData;
        }

        /// <summary>
        /// Forwards download results to the EPS. A false return from the proxy becomes the
        /// EPS-API-failed fault.
        /// </summary>
        public WebApiResult NotifyDownloadStatus(UpdateDownloadStatus[] UpdtDownloadResult)
        {
            WebApiResult ret;

            try
            {

                if (!EPSWebProxy.NotifyDownloadStatusToEPS(UpdtDownloadResult))
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EPS_API_FAILED);
                }

                ret = new WebApiResult(0, "Download status notified successfully.");
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            return ret;
        }

        public WebApiResult NotifySyncCompleted()
        {
            WebApiResult ret;

            try
            {
                // Same forwarding pattern as NotifyDownloadStatus, with no payload.
                if (!EPSWebProxy.NotifySyncCompleted())
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EPS_API_FAILED);
                }

                ret = new WebApiResult(0, "Sync completed status notified successfully.");
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            return ret;
        }

        public WebApiResult NotifyPMUninstall()
        {
            WebApiResult ret;

            try
            {

                // Empty URL and tenant are passed with the Uninstall reason. GetServerSettings, by
                // contrast, passes the old EPS's URL and tenant with RemovedFromEPS.
                if (!EPSWebProxy.NotifyPMUninstalled(UninstallReason.Uninstall, "", ""))
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EPS_API_FAILED);
                }

                ret = new WebApiResult(0, "PM uninstall notified successfully.");
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Stores the EPS record, then adds an outbound firewall exception for its host and port.
        /// Both the web API and GetServerSettings call this, so its faults end either call.
        /// </summary>
        public WebApiResult SetEPSInfo(EPSServerInfo EpsServInfo)
        {
            UInt32 Status = 0;
            WebApiResult ret;

            try
            {
                String Json = JsonConvert.SerializeObject(EpsServInfo);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "SetEPSInfo() input Json : ({0})", Json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "SetEPSInfo() called.");
            }

            try
            {
                if (EpsServInfo == null || EpsServInfo.EPSBaseUrl == null || EpsServInfo.EPSBaseUrl.Length == 0)
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid EPS info provided.");
                }

                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.SaveEpsServerInfo(EpsServInfo, ref Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }
                }

                // configure firewall exception for outbound connection to eps
                if (!AddOutboundFirewallException(EpsServInfo.EPSBaseUrl, out Status))
                {
                    // A firewall failure is logged but does not fail the call. The EPS info is
                    // already saved by this point.
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to configure SYRIZA firewall exception for outbound connection. Error = ({0})", Status);
                }

                ret = new WebApiResult(0, "EPP Info saved successfully.");
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }

                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "SetEPSInfo() succeeded.");
            return ret;
        }

        /// <summary>
        /// Replaces the saved sync filters with the given languages, categories and products. The
        /// language rules checked by ValidateRequest apply; categories and products may be empty.
        /// </summary>
        public WebApiResult SetPatchSyncFilters(SyncStartConfig SyncSettings)
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "SetPatchSyncFilters() called with filters: #Products({0}), #Categories({1}), #Languages({2}))",
                                                        (SyncSettings == null || SyncSettings.Products == null) ? 0 : SyncSettings.Products.Length,
                                                        (SyncSettings == null || SyncSettings.Categories == null) ? 0 : SyncSettings.Categories.Length,
                                                        (SyncSettings == null || SyncSettings.Languages == null) ? 0 : SyncSettings.Languages.Length);

            UInt32 Status;
            WebApiResult ret;

            try
            {
                ValidateRequest(SyncSettings);

                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.AddPatchSyncFilters(SyncSettings.Languages, SyncSettings.Categories, SyncSettings.Products, out Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }
                }

                ret = new WebApiResult(0, "Sync filters saved successfully.");
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "SetPatchSyncFilters() succeeded.");
            return ret;
        }

        /// <summary>
        /// Returns the update IDs changed since the caller's anchor, plus a new Base64 anchor and
        /// the per-request maximum the caller must respect when it later asks for metadata.
        /// </summary>
        public MetadataUpdateIdList GetPatchIdList(MetadataSyncFilter MetadataFilter)
        {
            UInt32 Status = 0;
            DSS_CONF ConfigInfo = default(DSS_CONF);

            MetadataAnchor MetadataInitAnchor, NewMetadataAnchor;
            MetadataUpdateIdList ret = null;
            try
            {
                ValidateRequest(MetadataFilter);

                // input anchor validation
                if (MetadataFilter.Anchor != null && MetadataFilter.Anchor.Length != 0)
                {
                    // ValidateRequest has already decoded this anchor and checked its server
                    // identity and time. It is decoded again here to get AnchorTime.
                    MetadataInitAnchor = MetadataAnchor.DeserializeFromBase64(MetadataFilter.Anchor);
                    if (MetadataInitAnchor == null)
                    {
                        FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INVALID_ANCHOR, "Sync filter is invalid.");
                    }
                }
                else
                {
                    // With no anchor, time 0 is used, so the first call returns every update ID.
                    MetadataInitAnchor = new MetadataAnchor();
                    MetadataInitAnchor.AnchorTime = 0;
                    MetadataInitAnchor.ServerIdentity = Guid.Empty;
                }

                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetPatchIdList() called with Anchor ({0}), ServerIdentity ({1})",
                    MetadataInitAnchor.AnchorTime, MetadataInitAnchor.ServerIdentity);

                ret = new MetadataUpdateIdList();

                NewMetadataAnchor = new MetadataAnchor();
                // The new anchor time is taken before the query runs, as in GetPatchSyncSettings.
                NewMetadataAnchor.AnchorTime = PMUtility.DateTime2time_t(DateTime.UtcNow);

                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.GetUpdateIdsForMetadata(PMUtility.time_t2DateTime(MetadataInitAnchor.AnchorTime), ref ret.UpdateIds, ref Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    if (!DbObj.GetDSSConfig(ref ConfigInfo, ref Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }
                }

                // The server identity in the new anchor comes from the DSS config row.
                // ValidateRequest compares a returned anchor against ms_PMServerGuid on the next
                // call.
                NewMetadataAnchor.ServerIdentity = ConfigInfo.ServerId;

                ret.NewAnchor = NewMetadataAnchor.SerializeToBase64();
                ret.MaxUpdatesPerRequest = ConfigInfo.iMaxUpdatesPerRequest;
                // The database may leave UpdateIds null when nothing matched, and the count is
                // then 0 rather than an exception.
                if (ret.UpdateIds == null)
                {
                    ret.UpdateIdCount = 0;
                }
                else
                {
                    ret.UpdateIdCount = ret.UpdateIds.Length;
                }
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetPatchIdList() Ouput number of patch ids: ({0})", ret.UpdateIdCount);
            return ret;
        }

        public Guid GetServerId()
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetServerId() called, output ServerId is ({0}).", ms_PMServerGuid);

            return ms_PMServerGuid;
        }

        /// <summary>
        /// Returns the EPS info, which may be absent, together with this PM server's information
        /// from the database.
        /// </summary>
        public ServerVersionInfo GetVersionInfo()
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetVersionInfo() called.");

            UInt32 Status;
            PMServerInfo PmInfo = default(PMServerInfo);
            EPSServerInfo EpsInfo;
            ServerVersionInfo ret = null;
            try
            {
                using (DBProvider DbObj = new DBProvider())
                {
                    // With no EPS registered, EPSVersionInfo in the result is whatever the
                    // provider left in EpsInfo.
                    if (!DbObj.GetEpsServerInformation(out EpsInfo, out Status) && ((UInt32)ERROR_CODE.ERROR_PELVEMEX_DB_RECORDS_NOT_FOUND) != Status)
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    if (!DbObj.GetPMServerInformation(ref PmInfo, ref Status))
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }
                }

                ret = new ServerVersionInfo();
                ret.EPSVersionInfo = EpsInfo;
                ret.PMVersionInfo = PmInfo;
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            try
            {
                String json = JsonConvert.SerializeObject(ret);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetVersionInfo() Ouput Json : ({0})", json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "GetVersionInfo() succeeded.");
            }

            return ret;
        }

        /// <summary>
        /// Clears the stored EPS record when its GUID matches the caller's, then removes the
        /// firewall exceptions. The firewall step runs even when the GUID did not match or no EPS
        /// was stored.
        /// </summary>
        public WebApiResult RemoveClientInfo(EPSBasicInfo EpsServInfo)
        {
            UInt32 Status;
            WebApiResult ret;
            EPSServerInfo dbEpsInfo;

            try
            {
                String Json = JsonConvert.SerializeObject(EpsServInfo);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "RemoveClientInfo() Input Json : ({0})", Json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "RemoveClientInfo() called");
            }

            try
            {
                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.GetEpsServerInformation(out dbEpsInfo, out Status) && ((UInt32)ERROR_CODE.ERROR_PELVEMEX_DB_RECORDS_NOT_FOUND) != Status)
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    // Saving null removes the mapping. A request from any other EPS leaves the
                    // stored one in place, but the call still returns success.
                    if (dbEpsInfo != null && dbEpsInfo.EPSServerGuid == EpsServInfo.EPSServerGuid)
                    {
                        if (!DbObj.SaveEpsServerInfo(null, ref Status))
                        {
                            FaultHandler.ThrowFault((ERROR_CODE)Status);
                        }
                    }
                }

                RemoveAndNotifyFirewallExcListChange();

                ret = new WebApiResult();
                ret.Status = 0;
                ret.Desc = "Removed client info successfully.";
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }

                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "RemoveClientInfo() succeeded.");
            return ret;
        }

        /// <summary>
        /// Stores license info only for the EPS that this server is registered to. Any other EPS,
        /// or no stored EPS, gets the no-mapping fault.
        /// </summary>
        public WebApiResult SetEPSLicenseInfo(ProductLicenseInfo EPSLicenseInfo)
        {
            UInt32 Status;
            WebApiResult ret;
            EPSServerInfo DbEpsInfo;

            try
            {
                String Json = JsonConvert.SerializeObject(EPSLicenseInfo);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "SetEPSLicenseInfo() Input Json : ({0})", Json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "SetEPSLicenseInfo() called");
            }
            try
            {
                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.GetEpsServerInformation(out DbEpsInfo, out Status) && ((UInt32)ERROR_CODE.ERROR_PELVEMEX_DB_RECORDS_NOT_FOUND) != Status)
                    {
                        FaultHandler.ThrowFault((ERROR_CODE)Status);
                    }

                    if (DbEpsInfo != null && DbEpsInfo.EPSServerGuid == EPSLicenseInfo.EPSServerID)
                    {
                        if (!DbObj.SetEPSLicenseInfo(EPSLicenseInfo, ref Status))
                        {
                            FaultHandler.ThrowFault((ERROR_CODE)Status);
                        }
                    }
                    else
                    {
                        FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_NO_EPS_PM_MAPPING);
                    }
                }

                ret = new WebApiResult();
                ret.Status = 0;
                ret.Desc = "License info successfully saved.";
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }

                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "SetEPSLicenseInfo() succeeded.");
            return ret;
        }

        /// <summary>
        /// Applies one generic setting given as JSON. Only USS_Change is handled: its Settings
        /// string is deserialized into ParentServerInfo and saved as the parent update server. Any
        /// other type gets an invalid-parameter fault.
        /// </summary>
        public WebApiResult UpdateSettings(GenericSettings Settings)
        {
            UInt32 Status = 0;
            WebApiResult ret;

            try
            {
                String Json = JsonConvert.SerializeObject(Settings);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "UpdateSettings() Input Json : ({0})", Json);
            }
            catch (Exception)
            {
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "UpdateSettings() called");
            }

            try
            {
                if (Settings == null)
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER, "Invalid input for UpdateSettings().");
                }

                if (Settings.SettingType == SETTING_TYPE.USS_Change)
                {
                    try
                    {
                        // Deserialization errors, such as malformed JSON, are caught by the inner
                        // handler and reported with the internal error code and the exception
                        // text.
                        ParentServerInfo UssInfo = JsonConvert.DeserializeObject<ParentServerInfo>(Settings.Settings);
                        // A missing GUID or URL is rejected. Faults raised inside this block pass
                        // through; other exceptions become ERROR_PELVEMEX_INTERNAL with the full
                        // exception text.
                        if (UssInfo == null || UssInfo.ParentServerGUID == null || UssInfo.ParentUpdateServer == null)
                        {
                            FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to deserialize ParentServerInfo.");
                        }

                        using (DBProvider Db = new DBProvider())
                        {
                            if (!Db.SetUssServer(UssInfo.ParentUpdateServer, UssInfo.ParentServerType, UssInfo.ParentServerGUID, ref Status))
                            {
                                FaultHandler.ThrowFault((ERROR_CODE)Status);
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        if (Ex is WebFaultException<WebApiResult>)
                        {
                            throw;
                        }
                        FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, Ex.ToString());
                    }
                }
                else
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER, "Invalid setting type.");
                }

                ret = new WebApiResult();
                ret.Status = 0;
                ret.Desc = "Settings successfully saved.";
            }
            catch (Exception ex)
            {
                if (ex is WebFaultException<WebApiResult>)
                {
                    throw;
                }

                ret = null;
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, ex.ToString());
            }

            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "UpdateSettings() succeeded.");
            return ret;
        }
        #endregion start of HTTP APIs

        #region start of HTTPS APIs
        /// <summary>
        /// Fallback token for a null request or any failure: empty cookie, failed grant type, and
        /// the configured time slot size as twt_value. WebOpToken is set to null first so the out
        /// parameter is assigned even if construction throws.
        /// </summary>
        private void DefaultWebOpToken(out web_op_token WebOpToken)
        {
            WebOpToken = null;
            try
            {
                WebOpToken = new web_op_token();
                WebOpToken.cookie = "";
                WebOpToken.grant_type = TOKEN_GRANT_TYPE.TOKEN_GRANT_TYPE_FAILED;
                WebOpToken.twt_value = CTokenCache.ms_WebConfig.TIME_SLOTSIZE;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fallback pulse reply with the error response. It stays null only if construction throws.
        /// </summary>
        private void DefaultTokenPulseResponse(out token_pulse_response TokenPulse)
        {
            TokenPulse = null;
            try
            {
                TokenPulse = new token_pulse_response();
                TokenPulse.pulse_response = TOKEN_PULSE_RESPONSE.TOKEN_PULSE_RESPONSE_ERROR;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fallback cache snapshot: empty IP lists and zero-length OS summaries for both allocated
        /// and waiting machines, so clients never see null members. The catch assigns null, which
        /// meets the out rule if a step throws.
        /// </summary>
        private void DefaultTokenCacheResponse(out token_cache_response TokenCache)
        {
            try
            {
                TokenCache = new token_cache_response();
                TokenCache.allocated_machines = new machine_statistics();
                TokenCache.allocated_machines.machine_ip = new ip_addresses();
                TokenCache.allocated_machines.summary = new os[0];
                TokenCache.waiting_machines = new machine_statistics();
                TokenCache.waiting_machines.machine_ip = new ip_addresses();
                TokenCache.waiting_machines.summary = new os[0];

            }
            catch (Exception)
            {
                TokenCache = null;
            }
        }

        /// <summary>
        /// Version 0.0 marks "unknown" for clients, used whenever the registry values cannot be
        /// read.
        /// </summary>
        private void DefaultVersionInfo(out version_info Version)
        {
            Version = null;
            try
            {
                Version = new version_info();
                Version.version_major = 0;
                Version.version_minor = 0;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hands the token request and the caller's IP to the shared token cache. A null request, a
        /// false return or any exception, including a missing remote endpoint property, gives the
        /// default failed token instead of a fault.
        /// </summary>
        public web_op_token GetOpToken(op_token_param Token)
        {
            String strClientIp;
            web_op_token op_token;

            if (Token == null)
            {
                DefaultWebOpToken(out op_token);
                return op_token;
            }
            try
            {
                // The client IP comes from the WCF remote endpoint property of the current
                // message. When the property is missing, the as-cast yields null, the next line
                // throws, and the default token is returned.
                RemoteEndpointMessageProperty remoteEndpointProperty = OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                strClientIp = remoteEndpointProperty.Address;
                if (!ms_TokenCache.ProcessTokenReq(Token, strClientIp, out op_token))
                {
                    DefaultWebOpToken(out op_token);
                    return op_token;
                }
            }
            catch (Exception)
            {
                DefaultWebOpToken(out op_token);
                return op_token;
            }
            return op_token;
        }

        /// <summary>
        /// Same pattern as GetOpToken: an invalid or null pulse type gets the error response
        /// without touching the cache, and any failure falls back to the default reply.
        /// </summary>
        public token_pulse_response TokenPulse(token_pulse_type PulseType)
        {
            String Ip;
            token_pulse_response Response;

            if (PulseType == null || PulseType.pulse_type == TOKEN_PULSE_TYPE.TOKEN_PULSE_TYPE_INVALID)
            {
                DefaultTokenPulseResponse(out Response);
                return Response;
            }
            try
            {
                RemoteEndpointMessageProperty remoteEndpointProperty = OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                Ip = remoteEndpointProperty.Address;
                if (!ms_TokenCache.ProcessTokenPulse(PulseType, Ip, out Response))
                {
                    DefaultTokenPulseResponse(out Response);
                };
            }
            catch (Exception)
            {
                DefaultTokenPulseResponse(out Response);
            }
            return Response;
        }

        /// <summary>
        /// Returns the cache's snapshot, or the empty default when the cache reports failure or
        /// throws.
        /// </summary>
        public token_cache_response GetTokenCache()
        {
            token_cache_response TokenCache;
            try
            {
                if (!ms_TokenCache.GetTokenCache(out TokenCache))
                {
                    DefaultTokenCacheResponse(out TokenCache);
                    return TokenCache;
                }
            }
            catch (Exception)
            {
                DefaultTokenCacheResponse(out TokenCache);
            }
            return TokenCache;
        }

        /// <summary>
        /// Reports the PM server protocol version from the VersionMajor and VersionMinor values
        /// under the PM application registry key. A missing key or value gives 0.0. A value that is
        /// not an Int32 makes the cast throw, which also gives 0.0.
        /// </summary>
        public version_info GetPMServerProtocolVersion()
        {
            Int32 Major;
            Int32 Minor;
            version_info Version;

            try
            {
                Version = new version_info();
                // The version is read from the registry once and then cached for the life of the
                // process. The cache object is assigned only once both values are read, so a
                // missing registry value is read again by the next call.
                if (ms_PMSVerCache == null)
                {
                    CPMSVersionCache PMSVerCache = new CPMSVersionCache();
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Common.KEY_PM_APP_PATH);
                    try
                    {
                        if (key != null)
                        {
                            // The default of -1 marks a missing value. A stored -1 is therefore
                            // treated as missing as well.
                            Major = (Int32)key.GetValue("VersionMajor", -1);
                            if (Major == -1)
                            {
                                DefaultVersionInfo(out Version);
                                return Version;
                            }
                            PMSVerCache.uiMajorVersion = (UInt32)Major;

                            Minor = (Int32)key.GetValue("VersionMinor", -1);
                            if (Minor == -1)
                            {
                                DefaultVersionInfo(out Version);
                                return Version;
                            }
                            PMSVerCache.uiMinorVersion = (UInt32)Minor;
                            ms_PMSVerCache = PMSVerCache;
                        }
                        else
                        {
                            DefaultVersionInfo(out Version);
                            return Version;
                        }
                    }
                    finally
                    {
                        if (key != null)
                            key.Dispose();
                    }
                }
                // Read from the shared cache, which a concurrent call may have filled first.
                Version.version_major = ms_PMSVerCache.uiMajorVersion;
                Version.version_minor = ms_PMSVerCache.uiMinorVersion;
            }
            catch (Exception)
            {
                DefaultVersionInfo(out Version);
            }
            return Version;
        }
        #endregion end of HTTPS APIs

        #region private functions
        /// <summary>
        /// Looks up EULA URLs for the given updates. There is no catch here, so validation and
        /// database faults reach the caller as raised, and other exceptions are not converted.
        /// </summary>
        public UpdateEulaURLInfo[] GetEulaInformation(UpdateIdentity[] UpdateIDs)
        {
            if (UpdateIDs == null || UpdateIDs.Length == 0)
            {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid inputs.");
            }

            UInt32 uiReturnStatus = 0;
            UpdateEulaURLInfo[] ret = null;

            using (DBProvider DbObj = new DBProvider())
            {
                if (!DbObj.GetUpdateEulaURL(UpdateIDs, ref ret, ref uiReturnStatus))
                {
                	FaultHandler.ThrowFault((ERROR_CODE)uiReturnStatus);
                }
            }

            return ret;

        }

        /// <summary>
        /// Saves the EULA status for each given update and reports success as a boolean. Every
        /// exception, including the faults raised for empty input or a failed save, is caught and
        /// returned as false.
        /// </summary>
        public Boolean UpdateEulaStatus(UpdateIDEulaStatus[] UpdateIDs)
        {
            ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "UpdateEulaStatus() called with ({0}) update IDs.", UpdateIDs == null ? 0 : UpdateIDs.Length);

            UInt32 uiReturnStatus = 0;
            try
            {
                if (UpdateIDs == null || UpdateIDs.Length == 0 )
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Empty update Ids provided.");
                }

                string sJsonConvert = JsonConvert.SerializeObject(UpdateIDs);
                ModLogger.WriteLog(MOD_TRACE_LEVEL.INFO, "UpdateIDEulaStatus() Update IDs received : ({0})", sJsonConvert);

                using (DBProvider DbObj = new DBProvider())
                {
                    if (!DbObj.SetEulaStatusForUpdateIDs(UpdateIDs, ref uiReturnStatus))
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to set the status of UpdateIds, error({0})", uiReturnStatus);
                        FaultHandler.ThrowFault((ERROR_CODE)uiReturnStatus, "Failed to set the Eula status of UpdateIDs.");
                    }
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the database language rows changed since dtFromTime to SyncLanguage, keeping ID and
        /// long name. The array keeps the database order.
        /// </summary>
        private SyncLanguage[] GetSyncSettingLanguage(DateTime dtFromTime)
        {
            uint i;
            uint uiErrCode;

            LANGUAGE_INFO[] Langs;
            SyncLanguage[] SyncLangs;

            using (DBProvider DbObj = new DBProvider())
            {
                if (!DbObj.GetAllLanguages(dtFromTime, out Langs, out uiErrCode))
                {
                    FaultHandler.ThrowFault((ERROR_CODE)uiErrCode);
                }
            }

            SyncLangs = new SyncLanguage[Langs.Length];
            for (i = 0; i < Langs.Length; i++)
            {
                SyncLangs[i] = new SyncLanguage();
                SyncLangs[i].LangID = Langs[i].iLanguageId;
                SyncLangs[i].LangName = Langs[i].strLongLang;
            }

            return SyncLangs;
        }

        /// <summary>
        /// Plain concatenation: GetPMServerPath's value must already end with a directory separator
        /// for this to name the file inside that folder.
        /// </summary>
        private String GetPatchSyncExePath()
        {
            return Common.GetPMServerPath() + EXE_NAME_PATCH_SYNC;
        }

        /// <summary>
        /// Builds the filter list shown to the EPS. Every product, category and language known to
        /// the server is listed, each marked IsSelected from the saved sync configuration.
        /// </summary>
        private SyncFilterMetadata GetFiltersWithSelection(DBProvider DbProxy)
        {
            int i;
            UInt32 Status;
            Boolean bAllCheck;
            SyncSettings ServSyncSettings;
            SyncStartConfig SavedSyncConfig;
            SyncFilterMetadata Filters = new SyncFilterMetadata();

            Filters.Anchor = PMUtility.DateTime2time_t(DateTime.UtcNow);

            // Get saved sync filter configuration from DB
            if (!DbProxy.GetSyncConfig(out SavedSyncConfig, out Status))
            {
                FaultHandler.ThrowFault((ERROR_CODE)Status);
            }

            // get sync settings (products, categories, ...) and prepare filters with selections of products and cat info
            ServSyncSettings = GetPatchSyncSettings(0);
            // GetPatchSyncSettings(0) returns every product and language and the full category
            // list minus driver categories. Only those can be shown as selectable.
            if (ServSyncSettings == null)
            {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL);
            }

            Boolean bMarkAll;

            // No saved categories means everything is selected. For example, a saved list of one
            // category GUID marks only that category, and an empty or null list marks them all.
            if (SavedSyncConfig.Categories == null || SavedSyncConfig.Categories.Length == 0)
            {
                bMarkAll = true;
            }
            else
            {
                bMarkAll = false;
            }
            Filters.Categories = new SyncFilterMetadata.SyncFilterCategory[ServSyncSettings.Categories.Length];
            for (i = 0; i < ServSyncSettings.Categories.Length; i++)
            {
                Filters.Categories[i] = new SyncFilterMetadata.SyncFilterCategory();
                Filters.Categories[i].CatID = ServSyncSettings.Categories[i].CatID;
                Filters.Categories[i].CatName = ServSyncSettings.Categories[i].CatName;
                if (bMarkAll)
                {
                    Filters.Categories[i].IsSelected = true;
                }
                else
                {
                    Filters.Categories[i].IsSelected = SavedSyncConfig.Categories.Contains(ServSyncSettings.Categories[i].CatID);
                }
            }

            // Products follow the same rule as categories: an empty saved list selects every
            // product, otherwise only saved product IDs.
            if (SavedSyncConfig.Products == null || SavedSyncConfig.Products.Length == 0)
            {
                bMarkAll = true;
            }
            else
            {
                bMarkAll = false;
            }
            Filters.Products = new SyncFilterMetadata.SyncFilterProduct[ServSyncSettings.Products.Length];
            for (i = 0; i < ServSyncSettings.Products.Length; i++)
            {
                Filters.Products[i] = new SyncFilterMetadata.SyncFilterProduct();
                Filters.Products[i].ProdID = ServSyncSettings.Products[i].ProdID;
                Filters.Products[i].ParentID = ServSyncSettings.Products[i].ParentID;
                Filters.Products[i].ProdName = ServSyncSettings.Products[i].ProdName;
                Filters.Products[i].ProdType = ServSyncSettings.Products[i].ProdType;
                if (bMarkAll)
                {
                    Filters.Products[i].IsSelected = true;
                }
                else
                {
                    Filters.Products[i].IsSelected = SavedSyncConfig.Products.Contains(ServSyncSettings.Products[i].ProdID);
                }
            }

            // No saved languages is treated as a saved list holding only Language_All. Only a
            // language entry whose LangID equals that value is then marked selected, not every
            // language.
            if (SavedSyncConfig.Languages == null || SavedSyncConfig.Languages.Length == 0)
            {
                SavedSyncConfig.Languages = new Int32[1];
                SavedSyncConfig.Languages[0] = (Int32)LANGUAGE.Language_All;
            }

            Filters.Languages = new SyncFilterMetadata.SyncFilterLanguage[ServSyncSettings.Languages.Length];
            for (i = 0; i < ServSyncSettings.Languages.Length; i++)
            {
                Filters.Languages[i] = new SyncFilterMetadata.SyncFilterLanguage();
                Filters.Languages[i].LangID = ServSyncSettings.Languages[i].LangID;
                Filters.Languages[i].LangName = ServSyncSettings.Languages[i].LangName;
                // Selection is exact ID membership in the saved array.
                Filters.Languages[i].IsSelected = SavedSyncConfig.Languages.Contains(ServSyncSettings.Languages[i].LangID);
            }

            return Filters;
        }

        /// <summary>
        /// Checks a sync filter request: it must exist and name at least one language, and
        /// Language_All may not be mixed with other languages.
        /// </summary>
        private void ValidateRequest(SyncStartConfig SyncSettings)
        {
            if (SyncSettings == null)
            {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid Sync settings provided.");
            }

            if (SyncSettings.Languages == null || SyncSettings.Languages.Length == 0)
            {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Sync filter language is empty.");
            }

            // Distinct is applied first, so duplicates do not count. For example, [All, All] and
            // [1033, 1033] pass, while [All, 1033] faults.
            if (SyncSettings.Languages.Distinct().Count() > 1 && SyncSettings.Languages.Contains((Int32)LANGUAGE.Language_All))
            {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Sync filter language 'All' is specified along with other languages.");
            }
        }

        /// <summary>
        /// Checks admin settings before anything is changed: the parent server fields, a defined
        /// parent type, the schedule fields when scheduling is enabled, and the port range. If the
        /// port differs from the current binding, it also checks that the IIS version supports a
        /// change and that the port is free.
        /// </summary>
        private void ValidateRequest(AdminSettings AdminSettings)
        {
            if (AdminSettings == null)
            {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Admin settings can not be empty.");
            }

            // Every non-MICROSOFT type needs a URL, and PMFABRIC also needs a GUID that Guid.Parse
            // accepts. A null or malformed GUID gives the invalid parent ID fault.
            if (AdminSettings.ParentServerType != USSType.MICROSOFT)
            {
                if (AdminSettings.ParentUpdateServer == null || AdminSettings.ParentUpdateServer.Length == 0)
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid parent server provided.");
                }

                if (USSType.PMFABRIC == AdminSettings.ParentServerType)
                {
                    try
                    {
                        Guid.Parse(AdminSettings.ParentServerGUID);
                    }
                    catch (Exception)
                    {
                        FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid parent server ID provided.");
                    }
                }
            }

            // This runs after the type-specific checks, so an undefined type is first checked for
            // a URL as a non-MICROSOFT type and then rejected here.
            if (!Enum.IsDefined(typeof(USSType), AdminSettings.ParentServerType))
            {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid ParentServerType provided.");
            }

            if (AdminSettings.EnableScheduler)
            {
                if (AdminSettings.SyncSheduler == null)
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Sync scheduler settings is empty.");
                }

                // For Weekly, Day must be 1..7; for Monthly, Day must be 0..31.
                if ((AdminSettings.SyncSheduler.RepeatBy == ScheduleFrequency.WEEKLY && (AdminSettings.SyncSheduler.Day < 1 || AdminSettings.SyncSheduler.Day > 7))
                    || (AdminSettings.SyncSheduler.RepeatBy == ScheduleFrequency.MONTHLY && (AdminSettings.SyncSheduler.Day < 0 || AdminSettings.SyncSheduler.Day > 31)))
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Sync scheduler settings are invalid.");
                }
            }

            // Allowed ports are 1024 to 65535, plus 80 and 443. For example, 8080, 80 and 443
            // pass, while 1023, 21 and 70000 fault with the invalid-port code. Zero and negative
            // values fall under the below-1024 rule.
            if (AdminSettings.ServicePort > 65535 ||
                (AdminSettings.ServicePort < 1024 && 80 != AdminSettings.ServicePort && 443 != AdminSettings.ServicePort))
            {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INVALID_PORT, "Invalid port number.");
            }

            IISHandler oIis = new IISHandler();

            // check if port has changed
            int currPort = oIis.GetCurrentPort(AdminSettings.SSLEnabled);
            // The current port is read for the same protocol the request selects, so switching SSL
            // on compares against the HTTPS binding's port.
            if (currPort != AdminSettings.ServicePort)
            {
                // A port change is refused on IIS versions below 6.0 and on Windows XP, before any
                // availability test.
                if (IISManager.GetIISVersion() < new Version(6, 0) || Common.IsWindowsXP())
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_PORT_CHANGE_NOT_SUPPORTED);
                }

                // Check if port available or not
                if (!Common.IsPortAvailable(AdminSettings.ServicePort))
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_PORT_ALREADY_IN_USE);
                }
            }               
        }

        /// <summary>
        /// Checks a metadata anchor only when one is given. The anchor must decode, must carry this
        /// server's GUID, and must not be later than now; an empty anchor passes and means "from
        /// the start".
        /// </summary>
        private void ValidateRequest(MetadataSyncFilter MetadataFilter)
        {
            if (MetadataFilter == null)
            {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid metadata inputs.");
            }

            if (MetadataFilter.Anchor != null && MetadataFilter.Anchor.Length != 0)
            {
                MetadataAnchor Anchor = MetadataAnchor.DeserializeFromBase64(MetadataFilter.Anchor);
                if (Anchor == null)
                {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INVALID_ANCHOR, "Sync anchor invalid.");
                }

                // check if server has changed.
                if (ms_PMServerGuid != Anchor.ServerIdentity)
                {
                    // An anchor issued by a different server is rejected with the server-changed
                    // code, so the client can restart from an empty anchor.
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CHANGED, "Invalid Server.");
                }

                // anchor cannot be in future.
                if (Anchor.AnchorTime > PMUtility.DateTime2time_t(DateTime.UtcNow))
                {
                    // Compared in the same time_t units the anchor was issued in. Any future
                    // value, for example from a client clock or a forged anchor, is rejected.
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INVALID_ANCHOR, "Sync filter is invalid.");
                }
            }
        }

        /// <summary>
        /// Besides rejecting an empty list, this reads the DSS config and caps the count. For
        /// example, with a maximum of 100, a request of 101 IDs faults with the exceeds-max-updates
        /// code and 100 pass.
        /// </summary>
        private void ValidateRequest(PMUpdateIDs UpdateIdList)
        {
            if (UpdateIdList == null || UpdateIdList.UpdateIDs == null || UpdateIdList.UpdateIDs.Length == 0)
            {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid or empty UpdateIds provided.");
            }

            UInt32 Status = 0;
            DSS_CONF ConfigInfo = default(DSS_CONF);
            using (DBProvider DbObj = new DBProvider())
            {
                if (!DbObj.GetDSSConfig(ref ConfigInfo, ref Status))
                {
                    FaultHandler.ThrowFault((ERROR_CODE)Status);
                }
            }

            if (UpdateIdList.UpdateIDs.Length > ConfigInfo.iMaxUpdatesPerRequest)
            {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_EXCEEDS_MAX_UPDATES_COUNT);
            }
        }

        /// <summary>
        /// Collects the HTTP port and, when available, the HTTPS port as a comma list such as
        /// "80,443", and passes it to the native wrapper as an inbound exception. Any exception
        /// gives the internal error code and false.
        /// </summary>
        private bool AddInboundFirewallException(out UInt32 uiErrCode)
        {
            try
            {
                UInt32 uiPortNumber;
                string strPorts;
                IISHandler oIIS = new IISHandler();

                uiPortNumber = (UInt32)oIIS.GetCurrentPort(false);
                strPorts = uiPortNumber.ToString();

                try
                {
                    uiPortNumber = (UInt32)oIIS.GetCurrentPort(true);
                    strPorts += ",";
                    strPorts += uiPortNumber.ToString();
                }
                catch (WebFaultException<WebApiResult> ex)
                {
                    // Only the SSL-not-supported fault is absorbed, leaving just the HTTP port,
                    // for example "80". Any other fault is rethrown to the outer catch.
                    if ((UInt32)ERROR_CODE.ERROR_PELVEMEX_SSL_NOT_SUPPORTED != ex.Detail.Status)
                    {
                        // SSL not enabled, ignore the error
                        // rethrow exception in other cases.
                        throw;
                    }
                }

                // The true flag marks the inbound case. The wrapper's status is passed back in
                // uiErrCode when it reports failure.
                using (CNatvWrpr Inst = new CNatvWrpr())
                {
                    if (!Inst.ConfigureAVFirewallException(strPorts, true, out uiErrCode))
                    {
                        return false;
                    }
                }
            }
            catch (System.Exception)
            {
                uiErrCode = (UInt32)ERROR_CODE.ERROR_SYRIZA_INTERNAL;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns the EPS base URL into a "host:port" string for an outbound exception. A URL that
        /// Uri cannot parse gives the internal error code and false.
        /// </summary>
        private bool AddOutboundFirewallException(string EPSBaseUrl, out UInt32 uiErrCode)
        {
            try
            {
                string strPorts;
                Uri EpsUri = new Uri(EPSBaseUrl);

                // Uri.Port supplies the scheme default when the URL has no port. For example, an
                // https base URL on a host with no explicit port gives "host:443", and an explicit
                // :8443 gives "host:8443".
                strPorts = EpsUri.Host + ":" + EpsUri.Port.ToString();
                using (CNatvWrpr Inst = new CNatvWrpr())
                {
                    if (!Inst.ConfigureAVFirewallException(strPorts, false, out uiErrCode))
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                uiErrCode = (UInt32)ERROR_CODE.ERROR_SYRIZA_INTERNAL;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the native wrapper to clear the firewall exceptions by passing null ports with the
        /// outbound flag. RemoveClientInfo uses this after unmapping an EPS.
        /// </summary>
        private void RemoveAndNotifyFirewallExcListChange()
        {
            UInt32 uiErrCode;
            try
            {
                using (CNatvWrpr Inst = new CNatvWrpr())
                {
                    Inst.ConfigureAVFirewallException(null, false, out uiErrCode);
                    // A status equal to ERROR_SYRIZA_NATV_ENTERPRISE is not logged; every other
                    // status, including zero, is logged as a failure. Exceptions are swallowed, so
                    // removing client info never fails because of the firewall.
                    if ((UInt32)ERROR_CODE.ERROR_SYRIZA_NATV_ENTERPRISE != uiErrCode)
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to notify SYRIZA for firewall exception change. Error = ({0})", uiErrCode);
                    }
                }
            }
            catch (Exception)
            {
            }
            return;
        }

        #endregion private functions
    }
}
