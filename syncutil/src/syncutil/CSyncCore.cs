/*
 * Reads patch synchronization settings, server details and license state through DBProvider, and
 * starts, stops or queries synchronization through SyncAgentProxy, reporting each outcome as a
 * Boolean plus, for most public methods, an error code. Each method opens its own short-lived
 * DBProvider in a using block or creates a fresh SyncAgentProxy, so calls are independent and may
 * come in any order. Exceptions are caught and reported as false. Methods that return an error
 * code then set ERR_FAILED_SYNC, while the server-info, license and in-progress queries return
 * only false. The one piece of shared state is UssTypeCurrent, which GetPatchServerInfoCore
 * writes.
 */
using System;
using System.Linq;


namespace syncutil
{
    class CSyncCore
    {
        /// <summary>
        /// Categories with either of these ids are dropped from the category list that
        /// GetPatchSyncSettingsCore returns.
        /// </summary>
        private static readonly Guid CAT_DRIVER_GUID = new Guid("ebfc1fc5-71a4-4f7b-9aca-3b9a503104a0");
        private static readonly Guid CAT_DRIVERSET_GUID = new Guid("77835c8d-62a7-41f5-82ad-f28d1af1e3b1");
        /// <summary>
        /// Error code reported when an exception is caught or the language lookup fails; other
        /// failures pass through the code that the provider or proxy returned.
        /// </summary>
        private const uint ERR_FAILED_SYNC = (uint)PELVEMEX.Data.ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
        //---------------------------------------------------------------------
        public PMTypes.USSType UssTypeCurrent;
        /// <summary>
        /// Collects the products, languages, categories and sync start configuration changed since
        /// ChangeAnchor. It stores them on SyncSettingsRes only after all four lookups succeed, so
        /// a failure leaves the caller's object untouched. ChangeAnchor is converted to a DateTime
        /// by PMUtility.time_t2DateTime before any query runs.
        /// </summary>
        public Boolean GetPatchSyncSettingsCore(SyncSettings SyncSettingsRes, long ChangeAnchor, out uint uiErrCode)
        {
            PMTypes.SyncProducts[] RetSyncProducts;
            PMTypes.SyncCategory[] RetSyncCategories;
            PMTypes.SyncLanguage[] RetSyncLanguages = null;
            PMTypes.SyncStartConfig SyncStartConfig;

            // Zero stays the result on success; each failing provider call overwrites it with its
            // own code.
            uiErrCode = 0;

            try
            {
                DateTime dtFromTime = PMUtility.time_t2DateTime(ChangeAnchor);

                using (DBProvider dbProvider = new DBProvider())
                {
                    // get matching synchronize products
                    bool bStat = dbProvider.GetSyncProductsInfoFromDate(dtFromTime, out RetSyncProducts, out uiErrCode);
                    if (!bStat)
                    {
                        return (false);
                    }
                    // get matching synchronize languages
                    bStat = GetSyncSettingLanguageCore(dtFromTime, out RetSyncLanguages);
                    if (!bStat)
                    {
                        uiErrCode = ERR_FAILED_SYNC;
                        return (false);
                    }
                    // get matching synchronize categories
                    bStat = dbProvider.GetSyncClassificationsFromDate(dtFromTime, out RetSyncCategories, out uiErrCode);
                    if (!bStat)
                    {
                        return (false);
                    }

                    // An empty result after filtering is kept as an empty array, not null.
                    RetSyncCategories = RetSyncCategories
                        .Where(a => a.CatID != CAT_DRIVER_GUID && a.CatID != CAT_DRIVERSET_GUID)
                        .ToArray();
                    bStat = dbProvider.GetSyncConfig(out SyncStartConfig, out uiErrCode);
                    if (!bStat)
                    {
                        return (false);
                    }

                    SyncSettingsRes.Products = RetSyncProducts;
                    SyncSettingsRes.Categories = RetSyncCategories;
                    SyncSettingsRes.Languages = RetSyncLanguages;
                    SyncSettingsRes.SyncConfig = SyncStartConfig;
                } // using (DBProvider dbProvider = new DBProvider())
            }
            catch (Exception)
            {
                uiErrCode = ERR_FAILED_SYNC;
                return (false);
            }

            return (true);
        }
        //---------------------------------------------------------------------
        private Boolean GetSyncSettingLanguageCore(DateTime dtFromTime, out PMTypes.SyncLanguage[] arrSyncSettingLanguages)
        {
            arrSyncSettingLanguages = null;
            Boolean bStat;

            LANGUAGE_INFO[] arrLanguageInfos;
            uint uiDbFuncResult;

            using (DBProvider objDbProvider = new DBProvider())
            {
                bStat = objDbProvider.GetAllLanguages(dtFromTime, out arrLanguageInfos, out uiDbFuncResult);
                if (!bStat)
                {
                    return (false);
                }
            }
            //==================================================================================
            // All languages are obtained
            // Now convert to SyncSetting language object
            arrSyncSettingLanguages = new PMTypes.SyncLanguage[arrLanguageInfos.Length];

            for (int i = 0; i < arrLanguageInfos.Length; i++)
            {
                arrSyncSettingLanguages[i] = new PMTypes.SyncLanguage();

                arrSyncSettingLanguages[i].LangID = arrLanguageInfos[i].iLanguageId;
                arrSyncSettingLanguages[i].LangName = arrLanguageInfos[i].strLongLang;
            } // for (int i=0; i<arrLanguageInfos.Length

            return (true);
        }
        //---------------------------------------------------------------------
        public Boolean StartPatchSyncCore(out uint uiErrorCode)
        {

            try
            {
                Boolean bStat;
                SyncAgentProxy obSyncAgentProxy = new SyncAgentProxy();

                bStat = obSyncAgentProxy.StartWUSync(out uiErrorCode);
                if (!bStat)
                {
                    return (false);
                }
            }
            catch (Exception)
            {
                uiErrorCode = ERR_FAILED_SYNC;
                return (false);
            }

            return (true);
        }
        //---------------------------------------------------------------------
        public Boolean StopPatchSyncCore(out uint uiErrorCode)
        {

            try
            {
                Boolean bStat;
                SyncAgentProxy obSyncAgentProxy = new SyncAgentProxy();

                bStat = obSyncAgentProxy.StopWUSync(out uiErrorCode);
                if (!bStat)
                {
                    return (false);
                }
            }
            catch (Exception)
            {
                uiErrorCode = ERR_FAILED_SYNC;
                return (false);
            }

            return (true);
        }
        //---------------------------------------------------------------------
        public Boolean SetSyncSettingsCore(PMTypes.SyncStartConfig SyncConfig, out uint uiErrorCode)
        {

            try
            {
                Boolean bStat;
                using (DBProvider objDbProv = new DBProvider())
                {
                    bStat = objDbProv.AddPatchSyncFilters(SyncConfig.Languages, SyncConfig.Categories, SyncConfig.Products, out uiErrorCode);
                    if (!bStat)
                    {
                        return (false);
                    }
                }
            }
            catch (Exception)
            {
                uiErrorCode = ERR_FAILED_SYNC;
                return (false);
            }

            uiErrorCode = 0;
            return (true);
        }
        //---------------------------------------------------------------------
        public Boolean GetPatchServerInfoCore(PatchServerInfo DisplayInfo)
        {
            Boolean bFnRet;
            uint uiDbFuncResult = 0;

            try
            {
                USS_CONFIG objUSS_Config = new USS_CONFIG();
                using (DBProvider objDbProvider = new DBProvider())
                {
                    bFnRet = objDbProvider.GetUSSConfig(ref objUSS_Config, ref uiDbFuncResult);
                    if (bFnRet == false)
                        return (bFnRet);
                    UssTypeCurrent = objUSS_Config.ParentServerType;
                    // An empty stored URL is shown as a fixed placeholder text instead.
                    if (objUSS_Config.strServerUrl.Equals(""))
                    {
                        DisplayInfo.UpstreamUrl = "Microsoft Server URL";
                    }
                    else
                    {
                        DisplayInfo.UpstreamUrl = objUSS_Config.strServerUrl;
                    }

                    // Any type other than MICROSOFT or WSUS is displayed as a local server.
                    if (objUSS_Config.ParentServerType == PMTypes.USSType.MICROSOFT)
                    {
                        DisplayInfo.UpstreamType = OpatchRes.STR_USS_SERVER_MS;
                    }
                    else if (objUSS_Config.ParentServerType == PMTypes.USSType.WSUS)
                    {
                        DisplayInfo.UpstreamType = OpatchRes.STR_USS_SERVER_WSUS;
                    }
                    else
                    {
                        DisplayInfo.UpstreamType = OpatchRes.STR_SERVER_LOCAL;
                    }

                    string sPMServerAddress;

                    bFnRet = objDbProvider.GetDssServiceUrl(out sPMServerAddress, out uiDbFuncResult);
                    if (bFnRet == false)
                        return (bFnRet);

                    // Only the host and port of the stored service URL are kept, so a URL with
                    // host srv and port 8530 becomes srv:8530. A URL without an explicit port gets
                    // its scheme's default port. A string that Uri cannot parse throws, and the
                    // method returns false.
                    Uri PmUrl = new Uri(sPMServerAddress);
                    DisplayInfo.PmServerUrl = PmUrl.Host + ":" + PmUrl.Port.ToString();

                    PMTypes.SyncHistory History;
                    // Without a last sync history, the anchor text is N/A and the method reports
                    // failure.
                    bFnRet = objDbProvider.GetLastSyncHistory(out History, ref uiDbFuncResult);
                    if (bFnRet == false)
                    {
                        DisplayInfo.LastSyncAnchor = "N/A";
                        return (false);
                    }
                    // Default text, replaced below when the history has a usable time.
                    DisplayInfo.LastSyncAnchor = "N/A";

                    string sStat;
                    // Every status other than ABORTED, COMPLETED and FAILED is shown with the
                    // invalid-status text.
                    switch (History.SyncStatus)
                    {
                        case PMTypes.EnmSyncStatus.ABORTED:
                            sStat = OpatchRes.SYNC_STATUS_ABORTED;
                            break;

                        case PMTypes.EnmSyncStatus.COMPLETED:
                            sStat = OpatchRes.SYNC_STATUS_COMPLETED;
                            break;

                        case PMTypes.EnmSyncStatus.FAILED:
                            sStat = OpatchRes.SYNC_STATUS_FAILED;
                            break;

                        default:
                            sStat = OpatchRes.SYNC_STATUS_INVALID;
                            break;
                    } // switch (History.SyncStatus)
                    // A sync time in year 1970 is shown as N/A. Any other time gives the status
                    // text, a space, and the local time in parentheses as two-digit day,
                    // abbreviated month and two-digit year, followed by 24-hour time in square
                    // brackets.
                    if (History.SyncTime.Year == 1970)
                    {
                        DisplayInfo.LastSyncAnchor = "N/A";
                    }
                    else
                    {
                        DisplayInfo.LastSyncAnchor = sStat + " " + History.SyncTime.ToLocalTime().ToString("(dd MMM yy, [HH:mm:ss])");
                    }
                }// using

            }
            catch (Exception)
            {
                return (false);
            }

            return (true);
        }
        //---------------------------------------------------------------------
        public Boolean IsEPSLicValidCore()
        {
            Boolean bFnRet;
            uint uiDbFuncResult;
            try
            {
                PMTypes.ProductLicenseInfo epsLicensInfo;

                using (DBProvider objDbProvider = new DBProvider())
                {
                    bFnRet = objDbProvider.GetEPSLicenseInfo(out epsLicensInfo, out uiDbFuncResult);
                    if (bFnRet == false)
                    {
                        return (false);
                    }
                    // Check whether EPS License is expired else display message And Do not Trigger a sync
                    if (epsLicensInfo.IsExpired == true)
                        return (false);
                    // CompareTo below zero means ExpiryDate is earlier than DateTime.Now; an
                    // expiry exactly equal to now still counts as valid.
                    if (epsLicensInfo.ExpiryDate.CompareTo(DateTime.Now) < 0)
                        return (false);
                }
            }
            catch (Exception)
            {
                return (false);
            }
            return (true);
        }
        //---------------------------------------------------------------------
        public Boolean IsPatchSyncInProgressCore(out Boolean IsInProgress)
        {
            Boolean bFnRet;
            IsInProgress = false;
            uint uiErrCode;
            try
            {
                SyncAgentProxy objSyncAgentProxy = new SyncAgentProxy();

                bFnRet = objSyncAgentProxy.IsWUSyncInProgress(out IsInProgress, out uiErrCode);
                if (!bFnRet)
                {
                    return (false);
                }
            }
            catch (Exception)
            {
                return (false);
            }
            return (true);
        }
    }
}
