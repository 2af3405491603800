/*
 * Provides the read-side database access for the web service by wrapping a DBProvider instance and
 * converting its boolean-plus-numeric-code results into ERROR_CODE values. Most methods follow one
 * pattern: check the input, short-circuit empty requests, call the provider, and turn any thrown
 * exception into ERROR_PELVEMEX_EXCEPTION_OCCURED. A static CDataCache shared by every instance
 * keeps the DSS configuration, service URLs keyed by plugin id, and update core-info records keyed
 * as "CIC" plus the revision id. The DSS configuration methods call each other, and the two
 * core-info readers fill the same cache. Each instance opens its own provider in the constructor
 * and releases it through Dispose or the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PMTypes;
using PELVEMEX.Data;
using System.Threading;

namespace PELVEMEX.DB
{
   /// <summary>
   /// Class providing all the Read access to the database via database
   /// provider tier. 
   /// </summary>

    public class CDBReader : IDisposable
    {
        /// <summary>
        /// Public limit readable by other classes; nothing in this class reads it.
        /// </summary>
        public static int MAX_TMP_INSERT_REVID = 500;
        /// <summary>
        /// Public limit readable by other classes; nothing in this class reads it.
        /// </summary>
        public static int MAX_TMP_INSERT_UPDTID = 100;
        /// <summary>
        /// Caps how many cache-missed revisions GetLtdUpdtCoreInfoReturnRemaining sends to the
        /// database in one call; misses past this count go straight to the remaining list.
        /// </summary>
        private static int MAX_UPDT_INFO_GET_FROM_DB = 100;
        /// <summary>
        /// Total number of attempts the constructor makes to open the provider, not the number of
        /// retries after the first try.
        /// </summary>
        private static int RETRY_FOR_MYSQL_CONNECTION = 5;
        /// <summary>
        /// Timeout in milliseconds for acquiring the core-info cache reader and writer locks.
        /// </summary>
        private static int TIMEOUT_30_SEC = 30000; //30 seconds
        /// <summary>
        /// Soft cap on the summed Xml.Length of records returned by
        /// GetLtdUpdtCoreInfoReturnRemaining. The cap is checked before each record is added, so
        /// the total can go over it by up to one record.
        /// </summary>
        private static long MAX_ALLOWED_XML_SIZE = 1000000L;
        /// <summary>
        /// Static, so one cache is shared by every CDBReader and CDBWriter in the process;
        /// concurrent access is guarded by the locks the cache exposes.
        /// </summary>
        protected static volatile CDataCache ms_DataCache = new CDataCache();

        /// <summary>
        /// Created in the constructor and owned by this instance, which disposes it; derived
        /// writers use it for their own calls.
        /// </summary>
        protected DBProvider m_DBInterface;

        /// <summary>
        /// Class Constructor. Initializes the database.
        /// </summary>
        public CDBReader()
        {
            // Sometimes, we will get 'PMDBConnExceedException' when
            // we have tried to create a number of concurrent connections
            // with the database more than the thread pool limit (100, typically)
            // When we get this exception, we will retry for 'RETRY_FOR_MYSQL_CONNECTION'
            // number of times and the finally throw the exception, as usual.

            for (int i = 0; i < RETRY_FOR_MYSQL_CONNECTION; i++)
            {
                // With five attempts, i runs from 0 to 4. Attempts 0 to 3 sleep 100 ms and try
                // again, so at most 400 ms is spent waiting, and a failure at i = 4 rethrows. Any
                // other exception type leaves the constructor at once.
                try
                {
                    m_DBInterface = new DBProvider();
                    // Stops the loop on the first success so no second provider is created.
                    break;
                }
                catch (PMDBConnExceedException)
                {
                    // True for every attempt except the last one.
                    if (i != (RETRY_FOR_MYSQL_CONNECTION - 1))
                    {
                        // Sleep for a while
                        Thread.Sleep(100);
                        continue;
                    }

                    // Rethrows the original connection-limit exception with its stack trace, so
                    // the caller sees the same failure the provider raised.
                    throw;
                }
            }
        }

        public void Dispose()
        {
            // Explicit disposal releases the provider now, and SuppressFinalize stops the
            // finalizer from running a second time later.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// CDBReader Destructor.
        /// </summary>
        ~CDBReader()
        {
            // Runs only when Dispose was never called.
            Dispose(false);
        }

        /// <summary>
        /// Does not read bDisposing, so explicit disposal and finalization both dispose the
        /// provider.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            // The field stays null if every constructor attempt threw, and the finalizer still
            // runs on that partly built object, so the check keeps it from dereferencing null.
            if (m_DBInterface != null)
            {
                m_DBInterface.Dispose();
            }
        }

        /// <summary>
        /// Returns the shared cached DSS_CONF when there is one, after refreshing its change time
        /// from the database; otherwise it loads the configuration once and stores it in the cache.
        /// </summary>
        public bool GetDSSConfig(out DSS_CONF DssConfig, out ERROR_CODE ErrorCode)
        {
            DssConfig = null;
            UInt32 uiDBErrorCode = default(UInt32);

            // Cached path: only the change time is read again, not the whole configuration.
            if (ms_DataCache.DssConfig != null)
            {
                DateTime LstChgTime;

                // GetDssConfigChangeTime sees a non-null cache here, so it queries the database
                // and writes the time into the cache itself; the two methods do not recurse into
                // each other on this path.
                if (!GetDssConfigChangeTime(out LstChgTime, out ErrorCode))
                {
                    return false;
                }

                lock (ms_DataCache.LockDssConfig)
                {
                    // Writes the same value GetDssConfigChangeTime has just stored, under the same
                    // lock.
                    ms_DataCache.DssConfig.dtLastChangeTime = LstChgTime;
                }

                // Callers get the shared cached object itself, so changes they make to it are seen
                // by every instance.
                DssConfig = ms_DataCache.DssConfig;
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
                return true;
            }

            DssConfig = null;
            // Cache-miss path: the provider fills DssConfig by ref, or sets uiDBErrorCode on
            // failure.
            if (!m_DBInterface.GetDSSConfig(ref DssConfig, ref uiDBErrorCode))
            {
                ErrorCode = (ERROR_CODE)uiDBErrorCode;
                return false;
            }

            // Two threads that both miss the cache can both reach this point; the lock orders
            // their writes, and the last one stays in the cache.
            lock (ms_DataCache.LockDssConfig)
            {
                ms_DataCache.DssConfig = DssConfig;
            }
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Direct pass-through to the provider with no catch block, so exceptions from the provider
        /// reach the caller unchanged.
        /// </summary>
        public bool GetChangedRevisions(DateTime dtFromTime, int[] iarrInputRevIds, out List<int> LtUpdateRevIds, out ERROR_CODE ErrorCode)
        {
            UInt32 uiDBErrorCode = default(UInt32);

            if (!m_DBInterface.GetChangedRevisions(dtFromTime, iarrInputRevIds, out LtUpdateRevIds, ref uiDBErrorCode))
            {
                ErrorCode = (ERROR_CODE)uiDBErrorCode;
                return false;
            }
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Unlike most methods here, ErrorCode comes from the provider's code on success as well as
        /// on failure, and the provider's boolean result is returned as is.
        /// </summary>
        public bool GetAllFileURLForUpdtes(PMTypes.UpdateIdentity[] arrUpdtIds, string[] strLocales, out List<PMTypes.FileLocation> ltAllFileLocations, out ERROR_CODE ErrorCode)
        {
            UInt32 uiDBErrorCode = default(UInt32);
            bool result = false;
            ltAllFileLocations = null;

            try
            {
                // Example: en and fr become "en,fr"; no locales give "".
                string strCommaSplitLocales = String.Join(",", strLocales ?? new string[0]);

                // Passes the array of update identities through unchanged; the locales travel as a
                // single comma-separated string.
                result = m_DBInterface.ExecuteSPGetUpdateAllFiles(arrUpdtIds, strCommaSplitLocales, out ltAllFileLocations, ref uiDBErrorCode);
                ErrorCode = (ERROR_CODE)uiDBErrorCode;
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }

            return result;
        }

        /// <summary>
        /// Null or empty input is answered with an empty array and success, without touching the
        /// database.
        /// </summary>
        public bool GetRefreshCacheResult(PMTypes.UpdateIdentity[] arrUpdtIds, out PMTypes.RefreshCacheResult[] arrUpdtCoreInfo, out ERROR_CODE ErrorCode)
        {
            UInt32 uiDBErrorCode = default(UInt32);
            arrUpdtCoreInfo = null;

            try
            {
                // If incoming query is empty, don't go for database call.
                if (null == arrUpdtIds || 0 == arrUpdtIds.Length)
                {
                    arrUpdtCoreInfo = new PMTypes.RefreshCacheResult[0];
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
                    return true;
                }

                // The provider's code is passed back as ErrorCode whatever the result.
                bool bRet = m_DBInterface.ExecuteSPRefreshCache(arrUpdtIds, out arrUpdtCoreInfo, ref uiDBErrorCode);
                ErrorCode = (ERROR_CODE)uiDBErrorCode;
                return bRet;
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }
        }

        /// <summary>
        /// Returns true when every byte is zero, including for an empty array, because the loop
        /// then never runs. A null array throws.
        /// </summary>
        private bool IsNullDigest(byte[] byarrDigest)
        {
            foreach (byte by in byarrDigest)
            {
                if (by != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// This function will return XML + Files + Localized Files
        /// </summary>
        public bool GetExtendedInfoResult(int[] iarrRevisionIDs, string[] strLocales,
                                            PMTypes.XmlUpdateFragmentType[] arrXmlUpdtFragmentType, 
                                            ref ExtendedUpdateInfo ExtUpdtInfoResponse, out ERROR_CODE ErrorCode)
        {
            // Fills the caller's ExtendedUpdateInfo with update XML data and file locations for
            // the given revisions, locales and fragment types.
            UInt32 uiDBErrorCode = default(UInt32);

            try
            {
                // Both revision ids and fragment types are required; a missing locale list is
                // allowed and becomes an empty string.
                if (null == iarrRevisionIDs || 0 == iarrRevisionIDs.Length ||
                    null == arrXmlUpdtFragmentType || 0 == arrXmlUpdtFragmentType.Length)
                {
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INTERNAL;
                    return false;
                }


                string strQuotedLocales;
                // Each locale is wrapped in single quotes after backslashes are doubled and single
                // quotes are doubled. For example, en and O'x give 'en','O''x'. A null entry is
                // kept as null, and String.Join turns it into an empty value, so en and null give
                // 'en',''.
                if ((null != strLocales) && (0 != strLocales.Length))
                {
                    strQuotedLocales = "'" + String.Join("','", strLocales.Select(s => s == null ? s : s.Replace("\\", "\\\\").Replace("'", "''"))) + "'";
                }
                else
                {
                    strQuotedLocales = "";
                }

                // WARNING : WebServices xml serializer does not serialize 'XmlType[]' to an int array
                // It is therefore required to convert the array to an int array, prior to call the
                // function which expects int[]
                string strFragmentType = string.Join(",", arrXmlUpdtFragmentType.Cast<int>());
                // Both outputs are filled by the provider call that follows.
                List<PMTypes.FileLocation> ltFileLocation;
                PMTypes.UpdateData[] arrUpdtData;

                // The provider receives the revision ids as an array and the locales and fragment
                // types as prepared strings.
                bool bRet = m_DBInterface.ExecuteSPGetXMLnFileInfo(iarrRevisionIDs, strQuotedLocales, strFragmentType,
                                                        out arrUpdtData, out ltFileLocation, ref uiDBErrorCode);

                // The response object is changed only on success, so a failed call leaves its
                // earlier contents as they were.
                if (bRet)
                {
                    ExtUpdtInfoResponse.Updates = arrUpdtData;
                    // If the provider succeeded but returned a null list, ToArray throws, and the
                    // catch below reports ERROR_PELVEMEX_EXCEPTION_OCCURED.
                    ExtUpdtInfoResponse.FileLocations = ltFileLocation.ToArray();
                }

                ErrorCode = (ERROR_CODE)uiDBErrorCode;
                return bRet;
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }
        }

        /// <summary>
        /// Retrieves File URLs for a given File digest (hash)
        /// </summary>
        public bool GetLocalFileUrls(byte[][] byarrDigest, out PMTypes.FileLocation[] arrFileLocations, out ERROR_CODE ErrorCode)
        {
            // Looks up file locations for the given digests through the provider.
            UInt32 uiDBErrorCode = default(UInt32);
            arrFileLocations = null;

            try
            {
                List<PMTypes.FileLocation> ltFileLocations;

                if (!m_DBInterface.GetLocalFileUrls(byarrDigest, out ltFileLocations, ref uiDBErrorCode))
                {
                    ErrorCode = (ERROR_CODE)uiDBErrorCode;
                    return false;
                }
                // A successful call with a null list still gives callers an empty array rather
                // than null.
                if (null != ltFileLocations)
                {
                    arrFileLocations = ltFileLocations.ToArray();
                }
                else
                {
                    arrFileLocations = new PMTypes.FileLocation[0];
                }

            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Get DSS Server ID from the database.
        /// </summary>
        /// <param name="ServerId">Server ID is returned through this
        /// out paramter.</param>
        /// <returns>True is query successful; false otherwise.</returns>
        public bool GetDssServerID(out Guid ServerId, out ERROR_CODE ErrorCode)
        {
            // Reads the server id from the cached configuration without taking its lock. Only the
            // first call, when the cache is still empty, reaches the database through
            // GetDSSConfig.
            ServerId = default(Guid);
            if (ms_DataCache.DssConfig != null)
            {
                ServerId = ms_DataCache.DssConfig.ServerId;
            }
            else
            {
                DSS_CONF DssConfig;
                // Loading through GetDSSConfig also fills the shared cache, so later calls take
                // the cached branch.
                if (!GetDSSConfig(out DssConfig, out ErrorCode))
                {
                    return false;
                }
                ServerId = DssConfig.ServerId;
            }
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Get Last Sync history from the database.
        /// </summary>
        /// <param name="LastSyncHist">Last sync history is returned in this
        /// out parameter.</param>
        /// <returns>True if query successful, False otherwise.</returns>

        public bool GetLastSyncHistory(out PMTypes.SyncHistory LastSyncHist, out ERROR_CODE ErrorCode)
        {
            // Pass-through to the provider, which fills LastSyncHist; any exception becomes
            // ERROR_PELVEMEX_EXCEPTION_OCCURED.
            LastSyncHist = null;
            UInt32 uiDBErrorCode = default(UInt32);

            try
            {
                if (!m_DBInterface.GetLastSyncHistory(out LastSyncHist, ref uiDBErrorCode))
                {
                    ErrorCode = (ERROR_CODE)uiDBErrorCode;
                    return false;
                }
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Cold cache: loads the full configuration and returns the change time stored in it. Warm
        /// cache: asks the database for the current change time and writes it into the cached
        /// configuration.
        /// </summary>
        public bool GetDssConfigChangeTime(out DateTime LastConfigChangeTime, out ERROR_CODE ErrorCode)
        {
            LastConfigChangeTime = default(DateTime);
            UInt32 uiDBError = default(UInt32);

            try
            {
                // Loading through GetDSSConfig on a cold cache only reaches the branch that reads
                // the whole record, so the two methods never loop on each other.
                if (ms_DataCache.DssConfig == null)
                {
                    DSS_CONF DssConf;
                    if (!GetDSSConfig(out DssConf, out ErrorCode))
                    {
                        return false;
                    }
                    // DSS Config does not change over the lifetime
                    // of DSS process. Therefore, here, return the 
                    // last change time read form the database
                    LastConfigChangeTime = DssConf.dtLastChangeTime;
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
                    return true;
                }

                // Reached only when the cache is already filled, which is why the cached object
                // below can be dereferenced.
                if (!m_DBInterface.GetDssConfigChangeTime(ref LastConfigChangeTime, ref uiDBError))
                {
                    ErrorCode = (ERROR_CODE)uiDBError;
                    return false;
                }

                // DSS Config may have changed, update cached copy.
                lock (ms_DataCache.LockDssConfig)
                {
                    ms_DataCache.DssConfig.dtLastChangeTime = LastConfigChangeTime;
                }
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Get non-latest RevisionIds.
        /// </summary>
        /// <param name="RevisionIDs">RevisionIDs to check.</param>
        /// <param name="LtNonLatestRevIds">Returned list of non-latest RevisionIDs.</param>
        /// <param name="ErrorCode">ErrorCode, if call is not successful.</param>
        /// <returns>True on success, false otherwise.</returns>
        public bool GetNonLatestRevIds(int[] RevisionIDs, out List<int> LtNonLatestRevIds, out ERROR_CODE ErrorCode)
        {
            // Returns the subset of the given revision ids that the provider reports as not being
            // the latest.
            LtNonLatestRevIds = null;
            UInt32 uiDBErrorCode = 0;

            try
            {
                // Null or empty input gives an empty list and success, so callers never get a null
                // list from this early exit.
                if ((null == RevisionIDs) || (0 == RevisionIDs.Length))
                {
                    // Nothing to do.
                    LtNonLatestRevIds = new List<int>();
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
                    return true;
                }
                
                if (!m_DBInterface.GetNonLatestRevIds(RevisionIDs, out LtNonLatestRevIds, ref uiDBErrorCode))
                {
                    ErrorCode = (ERROR_CODE)uiDBErrorCode;
                    return false;
                }

            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Get Sync updates cached in the database.
        /// </summary>
        /// <param name="strClientId">Client GUID as string by which to
        /// filter the revision ids</param>
        /// <param name="LtRevIds">RevisionIDs from cache, returned through
        /// this out parameter.</param>
        /// <returns>True if query successful; False otherwise.</returns>
        /// 
        public bool GetCachedSyncUpdates(string strClientId, PMTypes.EnmSYNC_TYPE SyncType, out List<int> LtRevIds, out ERROR_CODE ErrorCode)
        {
            // Reads the revision ids stored for this client and sync type, as written by
            // CDBWriter.SaveCachedSyncUpdates.
            LtRevIds = null;
            UInt32 uiDBErrorCode = default(UInt32);

            try
            {
                // A null or empty client id is rejected before any database work is done.
                if ((null == strClientId) || (0 == strClientId.Length))
                {
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER;
                    return false;
                }

                // Try to get cached revisions for given clientGUID, sync type
                if (!m_DBInterface.GetCachedSyncUpdates(strClientId, SyncType, out LtRevIds, ref uiDBErrorCode))
                {
                    ErrorCode = (ERROR_CODE)uiDBErrorCode;
                    return false;
                }
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Get driver updates.
        /// </summary>
        /// <param name="HWDevices">Client installed devices.</param>
        /// <param name="CachedDriverRevIDs">Driver updates cached on client.</param>
        /// <param name="LtDriverUpdates">Driver updates returned through this out parameter.</param>
        /// <param name="ErrorCode">Error Code, if query is unsuccessful.</param>
        /// <returns>True on success; False otherwise.</returns>
        public bool GetDriverUpdates(PMTypes.Device[] HWDevices, int[] CachedDriverRevIDs, out List<int> LtDriverUpdates, out UInt32 ErrorCode)
        {
            LtDriverUpdates = null;
            ErrorCode = (UInt32)ERROR_CODE.ERROR_PELVEMEX_NO_UPDATES_AVAILABLE;

            return true;
        }

        /// <summary>
        /// Looks up category details for the given category ids.
        /// </summary>
        public bool GetCategoryInfo(Guid[] ltInCatIds, out PMTypes.InfoCategory[] arrOutCatInfo, out ERROR_CODE ErrorCode)
        {
            arrOutCatInfo = null;
            UInt32 uiDBErrorCode = default(UInt32);

            try
            {
                // Null or empty input gives an empty array and success without a database call.
                if ((null == ltInCatIds) || (0 == ltInCatIds.Length))
                {
                    arrOutCatInfo = new PMTypes.InfoCategory[0];
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
                    return true;
                }

                if (!m_DBInterface.GetCategoryInfo(ltInCatIds, out arrOutCatInfo, ref uiDBErrorCode))
                {
                    ErrorCode = (ERROR_CODE)uiDBErrorCode;
                    return false;
                }
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Read-through cache: a URL is read from the database once per plugin id, then served from
        /// the shared cache.
        /// </summary>
        public bool GetServiceUrl(string strPluginId, out string strServiceUrl, out ERROR_CODE ErrorCode)
        {
            strServiceUrl = null;
            UInt32 uiDBErrorCode = default(UInt32);

            try
            {
                // The plugin id is used as the cache key, so it must be non-empty.
                if ((null == strPluginId) || (0 == strPluginId.Length))
                {
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER;
                    return false;
                }

                // First try to get in cache

                object objCachedUrl = ms_DataCache.htAuthSrvURL[strPluginId];
                // A null lookup result counts as a miss. A null URL stored after a database call
                // is therefore fetched again on the next request.
                if (null != objCachedUrl)
                {
                    strServiceUrl = (string)objCachedUrl;
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
                    return true;
                }

                // Get from DB, if no record found with valid access
                if (!m_DBInterface.GetServiceUrl(strPluginId, out strServiceUrl, ref uiDBErrorCode))
                {
                    ErrorCode = (ERROR_CODE)uiDBErrorCode;
                    return false;
                }

                // Update cache
                ms_DataCache.htAuthSrvURL[strPluginId] = strServiceUrl;
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }


        /// <summary>
        /// Get Updates which have no prerequisite
        /// This is used during sync to get a list of updates which will serve
        /// as the starting point from which the set of applicable updates will
        /// be determined.
        /// </summary>
        public bool GetUpdatesWithNoPrerequisite(Guid[] FilterCatIds, out List<int> ltNewRevIds, out ERROR_CODE ErrorCode)
        {
            // Passes the category filter, which may be null, straight to the provider.
            ltNewRevIds = null;
            UInt32 uiDBErrorCode = default(UInt32);

            try
            {
                if (!m_DBInterface.GetUpdatesWithNoPrerequisite(FilterCatIds, out ltNewRevIds, ref uiDBErrorCode))
                {
                    ErrorCode = (ERROR_CODE)uiDBErrorCode;
                    return false;
                }
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;    
        }

        /// <summary>
        /// Get the UpdtCoreInfo (XML) from the DataCache or database and return UpdtCoreInfo for
        /// as many updates as possible from <paramref name="ltUpdtRevIds"/>
        /// and return remaining updates in, <paramref name="ltRemainingRevIds"/>
        /// This may be useful to serve updates payload-wise in smaller chunks
        /// </summary>
        public bool GetLtdUpdtCoreInfoReturnRemaining(List<int> ltUpdtRevIds, PMTypes.EnmSYNC_TYPE CurSyncType,
                                    out PMTypes.UpdateInfo[] UpdateInfos, out List<int> ltRemainingRevIds, out ERROR_CODE ErrorCode)
        {
            // On success, each input id is either in UpdateInfos, or in ltRemainingRevIds, or, if
            // the database did not return it, in neither. The caller's list is sorted in place.
            UpdateInfos = null;
            ltRemainingRevIds = null;

            try
            {
                // The caller's list is sorted in place, so the caller sees it in ascending order
                // after the call, and both outputs follow that order.
                ltUpdtRevIds.Sort();
                List<PMTypes.UpdateInfo> ltLocUpdateInfos = new List<PMTypes.UpdateInfo>(ltUpdtRevIds.Count);

                List<int> ltUncachedUpdateRevisions = new List<int>(ltUpdtRevIds.Count);
                ltRemainingRevIds = new List<int>();
                // Running total of the returned records' Xml.Length, checked against
                // MAX_ALLOWED_XML_SIZE.
                long ltLocUpdateInfoSize = 0;

                // First check cache
                for (int i = 0; i < ltUpdtRevIds.Count; ++i)
                {
                    int iRevId = ltUpdtRevIds[i];
                    object objCachedUpdateInfo = null;

                    // If the cache lock cannot be acquired within the timeout, the cache is
                    // skipped for this revision and it is served from the database instead.
                    try
                    {
                        ms_DataCache.LockCoreInfo.AcquireReaderLock(TIMEOUT_30_SEC);
                        try
                        {
                            // Cache key example: revision 42 becomes "CIC42". GetUpdateCoreInfo
                            // uses the same keys, so both methods share the same entries.
                            objCachedUpdateInfo = ms_DataCache.CoreInfoCache["CIC" + iRevId.ToString()];
                        }
                        finally
                        {
                            ms_DataCache.LockCoreInfo.ReleaseReaderLock();
                        }
                    }
                    catch (ApplicationException) { }

                    // Once the total is over the cap, even cached records are treated as misses,
                    // so they move to the uncached or remaining lists. For example, with a running
                    // total of 999,000 and a cached 5,000-length record, the record is added and
                    // the total becomes 1,004,000; every later cached hit then goes to the else
                    // branch.
                    if (objCachedUpdateInfo != null && ltLocUpdateInfoSize <= MAX_ALLOWED_XML_SIZE)
                    {
                        ltLocUpdateInfos.Add((PMTypes.UpdateInfo)objCachedUpdateInfo);
                        ltLocUpdateInfoSize += ((PMTypes.UpdateInfo)objCachedUpdateInfo).Xml.Length;
                    }
                    else 
                    {
                        // Only the first 100 misses, counting in sorted order, are queued for the
                        // database; the rest go straight to the remaining list.
                        if (ltUncachedUpdateRevisions.Count >= MAX_UPDT_INFO_GET_FROM_DB)
                        {
                            ltRemainingRevIds.Add(iRevId);
                        }
                        else
                        {
                            ltUncachedUpdateRevisions.Add(iRevId);
                        }
                    }
                }

                // Reduce the amount of information we shove off down the pipe.
                if (ltLocUpdateInfoSize > MAX_ALLOWED_XML_SIZE || ltUncachedUpdateRevisions.Count == 0)
                {
                    UpdateInfos = ltLocUpdateInfos.ToArray();
                    ltRemainingRevIds.AddRange(ltUncachedUpdateRevisions);
                }
                else 
                {
                    UInt32 uiDBErrorCode;
                    PMTypes.UpdateInfo[] tempUpdtInfo;

                    // Now check database for whichever revids are not found in cache
                    if (!m_DBInterface.ExecuteSPGetUpdateCoreInfo(ltUncachedUpdateRevisions.ToArray(), out tempUpdtInfo, out uiDBErrorCode))
                    {
                        // On a database failure all outputs are cleared, including the remaining
                        // list, so the caller gets no partial result.
                        ltLocUpdateInfos = null;
                        ltUncachedUpdateRevisions = null;
                        ltRemainingRevIds = null;
                        ErrorCode = (ERROR_CODE)uiDBErrorCode;
                        return false;
                    }

                    //Reduce the amount of information to send
                    foreach (PMTypes.UpdateInfo obj in tempUpdtInfo)
                    {
                        if (ltLocUpdateInfoSize <= MAX_ALLOWED_XML_SIZE)
                        {
                            ltLocUpdateInfos.Add(obj);
                            ltLocUpdateInfoSize += obj.Xml.Length;
                        }
                        else {
                            ltRemainingRevIds.Add(obj.ID);
                        }
                    }

                    // Cache these updates
                    try
                    {
                        // Every fetched record is cached, including those sent to the remaining
                        // list, so the next call for them can be served from the cache.
                        ms_DataCache.LockCoreInfo.AcquireWriterLock(TIMEOUT_30_SEC);
                        try
                        {
                            foreach (PMTypes.UpdateInfo objUpdateInfo in tempUpdtInfo)
                            {
                                // A later write for the same key replaces the earlier entry.
                                ms_DataCache.CoreInfoCache["CIC" + objUpdateInfo.ID.ToString()] = objUpdateInfo;
                            }
                        }
                        finally
                        {
                            ms_DataCache.LockCoreInfo.ReleaseWriterLock();
                        }
                    }
                    catch (ApplicationException) { }

                    // UpdateInfos holds the cached hits first, in sorted order, followed by the
                    // database results in the order the provider returned them.
                    UpdateInfos = ltLocUpdateInfos.ToArray();
                }
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                // Clears the remaining list so an exception cannot leave a partial list that looks
                // valid.
                ltRemainingRevIds = null;
                return false;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

  
        /// <summary>
        /// Get the UpdtCoreInfo (XML) from the DataCache or database
        /// </summary>
        public bool GetUpdateCoreInfo(List<int> ltUpdtRevIds, PMTypes.EnmSYNC_TYPE CurSyncType,
                                        out PMTypes.UpdateInfo[] UpdateInfos, out ERROR_CODE ErrorCode)
        {
            // Returns core info for every requested revision with no size or count limit. A null
            // input list throws, and the catch reports ERROR_PELVEMEX_EXCEPTION_OCCURED.
            UpdateInfos = null;

            try
            {
                // Unlike GetLtdUpdtCoreInfoReturnRemaining, the input list is not sorted or
                // changed.
                List<PMTypes.UpdateInfo> ltLocUpdateInfos = new List<PMTypes.UpdateInfo>(ltUpdtRevIds.Count);
                List<int> ltUncachedUpdateRevisions = new List<int>(ltUpdtRevIds.Count);

                // First check cache
                for (int i = 0; i < ltUpdtRevIds.Count; ++i)
                {
                    int iRevId = ltUpdtRevIds[i];
                    object objCachedUpdateInfo = null;

                    // If the cache lock cannot be acquired within the timeout, the cache is
                    // skipped for this revision and it is served from the database instead.
                    try
                    {
                        ms_DataCache.LockCoreInfo.AcquireReaderLock(TIMEOUT_30_SEC);
                        try
                        {
                            // Uses the same "CIC" plus revision id key as the limited variant.
                            objCachedUpdateInfo = ms_DataCache.CoreInfoCache["CIC" + iRevId.ToString()];
                        }
                        finally
                        {
                            ms_DataCache.LockCoreInfo.ReleaseReaderLock();
                        }
                    }
                    catch (ApplicationException) { }

                    // Every miss goes to the database list here, since no cap applies.
                    if (objCachedUpdateInfo != null)
                    {
                        ltLocUpdateInfos.Add((PMTypes.UpdateInfo)objCachedUpdateInfo);
                    }
                    else
                    {
                        ltUncachedUpdateRevisions.Add(iRevId);
                    }
                }

                // Now check database for whichever revids are not found in cache
                if (ltUncachedUpdateRevisions.Count != 0)
                {
                    UInt32 uiDBErrorCode;
                    PMTypes.UpdateInfo[] tempUpdtInfo;

                    // Now check database for whichever revids are not found in cache
                    if (!m_DBInterface.ExecuteSPGetUpdateCoreInfo(ltUncachedUpdateRevisions.ToArray(), out tempUpdtInfo, out uiDBErrorCode))
                    {
                        ErrorCode = (ERROR_CODE)uiDBErrorCode;
                        return false;
                    }

                    // append val into 'ltLocUpdateInfos'
                    foreach (PMTypes.UpdateInfo obj in tempUpdtInfo)
                    {
                        // Database results are appended after the cached hits, so the output order
                        // can differ from the input order.
                        ltLocUpdateInfos.Add(obj);
                    }

                    // Cache these updates
                    try
                    {
                        // A writer-lock timeout only skips caching; the records already collected
                        // are still returned.
                        ms_DataCache.LockCoreInfo.AcquireWriterLock(TIMEOUT_30_SEC);
                        try
                        {
                            foreach (PMTypes.UpdateInfo objUpdateInfo in tempUpdtInfo)
                            {
                                ms_DataCache.CoreInfoCache["CIC" + objUpdateInfo.ID.ToString()] = objUpdateInfo;
                            }
                        }
                        finally
                        {
                            ms_DataCache.LockCoreInfo.ReleaseWriterLock();
                        }
                    }
                    catch (ApplicationException) { }
                }

                // Duplicate input ids that were cache hits each produce their own entry in the
                // result.
                UpdateInfos = ltLocUpdateInfos.ToArray();
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

    
        /// <summary>
        /// Null or empty digest input is rejected with ERROR_PELVEMEX_INVALID_PARAMETER before the
        /// try block, so no provider call is made.
        /// </summary>
        public bool GetFileDecryptionKeys(byte[][] byarrFileDigests, out FileDecryptionKey[] arrFileDecryptKeys, out ERROR_CODE ErrorCode)
        {
            arrFileDecryptKeys = null;

            if ((null == byarrFileDigests) || (0 == byarrFileDigests.Length))
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER;
                return false;
            }

            UInt32 uiError = default(UInt32);

            try
            {
                // The provider fills the key array or sets uiError.
                if (!m_DBInterface.GetFileDecryptionKeys(byarrFileDigests, out arrFileDecryptKeys, ref uiError))
                {
                    ErrorCode = (ERROR_CODE)uiError;
                    return false;
                }
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Sends the provider only the installed non-leaf revisions that are new since the previous
        /// call for this client, along with the full list, and then stores the full list for the
        /// next call.
        /// </summary>
        public bool GetUpdatesWithPrerequisite(string strClientId, int[] iarrInstalledNonLeafRevIDs,
                                                int[] iarrOtherCachedRevIDs, Guid[] arrFilterCategories, out List<int> LtUpdateRevIds, out ERROR_CODE ErrorCode)
        {
            LtUpdateRevIds = null;

            // The client id keys the stored installed list, so it must be non-empty.
            if ((null == strClientId) || (0 == strClientId.Length))
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER;
                return false;
            }

            UInt32 uiDBErrorCode = default(UInt32);
            int[] iarrDeltaInstalledNonLeafs = null;

            try
            {
                // Get already installed on client information from database
                int[] iarrAlreadyInstalled;
                // Reads the installed list saved for this client by an earlier call.
                if (!m_DBInterface.GetCashedInstalledNonLeafRevisions(strClientId, out iarrAlreadyInstalled, out uiDBErrorCode))
                {
                    ErrorCode = (ERROR_CODE)uiDBErrorCode;
                    return false;
                }
                else if ((null != iarrAlreadyInstalled) && (0 != iarrAlreadyInstalled.Length))
                {
                    // Remove already installed from the list of incoming installed list
                    iarrDeltaInstalledNonLeafs = iarrInstalledNonLeafRevIDs.Except(iarrAlreadyInstalled).ToArray();
                    iarrAlreadyInstalled = null;
                }
                else
                {
                    // With nothing stored, the whole incoming list is treated as new, and it is
                    // passed to the provider without removing duplicates.
                    iarrDeltaInstalledNonLeafs = iarrInstalledNonLeafRevIDs;
                }
          
                // Evaluate all the revision ids, using only installed-reference updates
                string strFilterCatIDsQuoted = "";
                if ((null != arrFilterCategories) && (0 != arrFilterCategories.Length))
                {
                    // Guids are joined in their default string form, separated by commas and not
                    // quoted; no filter gives an empty string.
                    strFilterCatIDsQuoted = String.Join(",", arrFilterCategories);
                }

                // Both the full incoming list and the delta are passed, together with the other
                // cached revisions and the category filter.
                if (!m_DBInterface.ExecuteSPGetUpdateWithPrerequisite(iarrInstalledNonLeafRevIDs,iarrDeltaInstalledNonLeafs, 
                                                                    iarrOtherCachedRevIDs,strFilterCatIDsQuoted,
                                                                    out LtUpdateRevIds, out uiDBErrorCode))
                {
                    ErrorCode = (ERROR_CODE)uiDBErrorCode;
                    return false;
                }

                // Save already installed on client information to database
                using (CDBWriter writer = new CDBWriter())
                {
                    // The full incoming list is saved only after evaluation succeeds. If
                    // evaluation fails, the previous stored list stays, and the next call computes
                    // its delta against it.
                    if (!m_DBInterface.SaveCashedInstalledNonLeafRevisions(strClientId, iarrInstalledNonLeafRevIDs, out uiDBErrorCode))
                    {
                        ErrorCode = (ERROR_CODE)uiDBErrorCode;
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }


        /// <summary>
        /// Pass-through to the provider; any exception becomes ERROR_PELVEMEX_EXCEPTION_OCCURED.
        /// </summary>
        public bool GetLastDerivedUpdtCreateTime(out DateTime dtLstDrivdCrtTime, out ERROR_CODE ErrorCode)
        {
            dtLstDrivdCrtTime = default(DateTime);
            UInt32 uiDBErrorCode = default(UInt32);

            try
            {
                if (!m_DBInterface.GetLastDerivedUpdtCreateTime(out dtLstDrivdCrtTime, out uiDBErrorCode))
                {
                    ErrorCode = (ERROR_CODE)uiDBErrorCode;
                    return false;
                }
            }
            catch (Exception)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED;
                return false;
            }
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Takes no ERROR_CODE output and has no catch block, so exceptions reach the caller.
        /// </summary>
        public bool GetOutOfScopeRevisionIds(int[] InstalledNonLeafNodes, int[] OtherCache, out List<int> outofscopeRevisionIDs)
        {
            outofscopeRevisionIDs = null;
            UInt32 uiDBErrorCode = default(UInt32);

            // If both inputs are null, returns true with a null list and makes no database call;
            // otherwise the provider's boolean is returned and its numeric code is dropped.
            if (InstalledNonLeafNodes != null || OtherCache != null)
            {
                return m_DBInterface.GetOutOfScopeRevisionIDs(InstalledNonLeafNodes, OtherCache, out outofscopeRevisionIDs, out uiDBErrorCode);
            }

            return true;
        }
    };
}
