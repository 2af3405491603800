/*
 * Builds the SOAP responses of the client update service: configuration, cookies, cache refresh,
 * category scan, extended update info, file locations and update sync. Most public Compose methods
 * first run a matching Validate method. That method deserializes and checks the client cookie
 * through CookieHandler and throws a SOAP fault on bad input; the Compose method then reads the
 * database through short-lived CDBReader instances and, where needed, issues a refreshed cookie.
 * Settings read in the constructor sit in static fields shared by every instance. A per-client
 * list of revision ids, saved through CDBWriter, carries the unsent part of a sync from one
 * request to the next, and several other requests clear it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading;
using System.ServiceModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using PELVEMEX.SoapFault;
using PELVEMEX.CookieHandler;
using PELVEMEX.Data;
using PELVEMEX.Common;
using PMTypes;
using wyPMDataLib;
using PELVEMEX.DB;

namespace ClientWebService
{
    /// <summary>
    /// Composes the responses for the client web methods from the database and the
    /// client cookie. Every public Compose method turns a PMDBConnExceedException into an HTTP 503
    /// and returns null. It rethrows SoapException and FaultException as they are and wraps any
    /// other exception in an internal-error SOAP fault.
    /// </summary>
    public class CClientProvider
    {
        /// <summary>
        /// PLUGIN_ID_STR is both the id of the single authorization plug-in sent in the
        /// configuration and the key used to look up that plug-in's service URL in the database.
        /// </summary>
        internal const string PLUGIN_ID_STR = "SimpleTargeting";
        /// <summary>
        /// PRT_MAX_EXT_UPDTS_PER_RQST, PRT_PROTOCOL_VER, PRT_IS_INVNTRY_REQRD and
        /// PRT_CLNT_RPORTING_LVL are the names of the four configuration properties that
        /// ComposeConfigResponse sends, in that order.
        /// </summary>
        internal const string PRT_MAX_EXT_UPDTS_PER_RQST = "MaxExtendedUpdatesPerRequest";
        internal const string PRT_PKG_SRV_SHR = "PackageServerShare";
        internal const string PRT_PROTOCOL_VER = "ProtocolVersion";
        internal const string PRT_IS_INVNTRY_REQRD = "IsInventoryRequired";
        internal const string PRT_CLNT_RPORTING_LVL = "ClientReportingLevel";
        /// <summary>
        /// These three name the ini file under the server path, and the section and key that
        /// ComposeSyncUpdateResponse reads to choose how out-of-scope revisions are computed.
        /// </summary>
        internal const string PRT_PM_CONFIG_INI = "pmconfig.ini";
        internal const string PRT_SCAN_METHOD = "SCAN_METHOD";
        internal const string PRT_BY_SYNC_FILTERS = "by_sync_filters";

        /// <summary>
        /// Static, so one set of values serves every instance and request, and each constructor
        /// call overwrites all four from the database. ms_IsRegRequired and ms_verDssProtocol are
        /// sent in the configuration. ms_iMaxUpdatesPerRequest sets the half-page threshold for
        /// recomputing a sync. ms_iMaxExtendedUpdatesPerRequest is both advertised to clients and
        /// the cap on the revision count of the extended-info requests.
        /// </summary>
        private static bool ms_IsRegRequired;
        private static Version ms_verDssProtocol;
        private static int ms_iMaxUpdatesPerRequest;
        private static int ms_iMaxExtendedUpdatesPerRequest;

        //constructor
        public CClientProvider()
        {
            // Reads the DSS settings and retries only on PMDBConnExceedException: up to 180
            // attempts one second apart, about three minutes, before that exception reaches the
            // caller.
            DSS_CONF stcConfig;
            ERROR_CODE ecErrorCode;
            //Get settings from DB
            for (int iRetry = 0; iRetry < 180; iRetry++)
            {
                try
                {
                    using (CDBReader DBAccess = new CDBReader())
                    {
                        if (false == DBAccess.GetDSSConfig(out stcConfig, out ecErrorCode))
                        {
                            // A false result becomes a plain Exception, which the catch below does
                            // not match, so construction ends at once without a retry.
                            throw new Exception("Failed to get DSS settings from database.");
                        }
                    }
                    // The static fields are written only after a successful read and after the
                    // reader is disposed, so a failed attempt leaves the values from any earlier
                    // construction in place.
                    ms_iMaxUpdatesPerRequest = stcConfig.iMaxUpdatesPerRequest;
                    ms_iMaxExtendedUpdatesPerRequest = stcConfig.iMaxExtendedUpdatesPerRequest;
                    ms_IsRegRequired = stcConfig.bIsRegRequired;
                    ms_verDssProtocol = stcConfig.verServerProtocol;
                    // A successful read ends the retry loop.
                    break;
                }
                catch (PMDBConnExceedException)
                {
                    //Retry mechanism 
                    // iRetry == 179 is the last chance and we throw
                    if (iRetry + 1 >= 180)
                    {
                        // On the last attempt (iRetry 179) the pool exception is rethrown instead
                        // of sleeping; earlier attempts wait 1000 ms and loop again.
                        throw;
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Replaces the response with an empty HTTP 503. Clear drops anything already buffered,
        /// Flush sends the status and End stops further output, so the client sees an overload
        /// status and no SOAP fault. It reads HttpContext.Current directly and needs a live request
        /// context.
        /// </summary>
        private void SendServerOverloadedStatus()
        {
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.StatusCode = 503;
            HttpContext.Current.Response.StatusDescription = "Patch Server overloaded...";
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.End();
        }

        //Gets Client Config Response
        public wyPMDataLib.Config ComposeConfigResponse()
        {
            wyPMDataLib.Config retConfig;
            try
            {
                DateTime dateLastChange;
                string strServiceUrl;
                ERROR_CODE ecErrorCode;

                // Both reads share one reader. A false result from either becomes a SOAP fault
                // carrying the database's error code, raised before any Config object is built.
                using (CDBReader DBAccess = new CDBReader())
                {
                    if (false == DBAccess.GetDssConfigChangeTime(out dateLastChange, out ecErrorCode))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "DB GetDSSConfig failed");
                    }
                    if (false == DBAccess.GetServiceUrl(PLUGIN_ID_STR, out strServiceUrl, out ecErrorCode))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "DB GetServiceUrl failed.");
                    }
                }

                retConfig = new wyPMDataLib.Config();

                // LastChange is the database's configuration change time. A client that later
                // sends an earlier lastChange to ComposeCookieResponse is refused with
                // SERVER_CONFIG_CHANGED in ValidateCookieRequest.
                retConfig.LastChange = dateLastChange;
                retConfig.IsRegistrationRequired = ms_IsRegRequired;

                // Exactly one authorization plug-in entry is advertised, pairing PLUGIN_ID_STR
                // with the URL the database stored for it.
                retConfig.AuthInfo = new AuthPlugInInfo[1];
                retConfig.AuthInfo[0] = new AuthPlugInInfo();
                retConfig.AuthInfo[0].PlugInID = PLUGIN_ID_STR;
                retConfig.AuthInfo[0].ServiceUrl = strServiceUrl;

                // The property array has a fixed size of four and is filled by index, so adding a
                // property means growing both the array and the loop bound.
                retConfig.Properties = new ConfigurationProperty[4];
                for (int iCount = 0; iCount < 4; iCount++)
                    retConfig.Properties[iCount] = new ConfigurationProperty();

                retConfig.Properties[0].Name = PRT_MAX_EXT_UPDTS_PER_RQST;
                // This is the same limit that ValidateExtendedUpdtInfoRequest and
                // ValidateExtendedUpdtInfo2Request enforce, so a request with no more ids than
                // this value passes their count check.
                retConfig.Properties[0].Value = ms_iMaxExtendedUpdatesPerRequest.ToString();

                retConfig.Properties[1].Name = PRT_PROTOCOL_VER;
                retConfig.Properties[1].Value = ms_verDssProtocol.ToString();

                retConfig.Properties[2].Name = PRT_IS_INVNTRY_REQRD;
                // Inventory and client reporting are both sent as the fixed string 0, whatever the
                // database holds.
                retConfig.Properties[2].Value = "0";

                retConfig.Properties[3].Name = PRT_CLNT_RPORTING_LVL;
                retConfig.Properties[3].Value = "0";
            }
            catch (PMDBConnExceedException)
            {
                this.SendServerOverloadedStatus();
                return null;
            }
            catch (Exception e)
            {
                if (e is SoapException || e is FaultException)
                {
                    throw;
                }
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, e.Message);
                return null;
            }

            return retConfig;
        }

        /// <summary>
        /// Issues a new client cookie in exchange for one authorization cookie, after
        /// ValidateCookieRequest has checked the cookies, the protocol version and the client's
        /// configuration time.
        /// </summary>
        public Cookie ComposeCookieResponse(AuthorizationCookie[] authCookies, Cookie oldCookie, DateTime lastChange, DateTime currentTime, string protocolVersion)
        {
            // Validation runs before the try block, so none of its exceptions pass through the
            // catch clauses below. Besides checking, it clears the saved sync page of the client
            // named in the old cookie.
            if (false == this.ValidateCookieRequest(authCookies, oldCookie, lastChange, currentTime, protocolVersion))
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "");
            }
            Cookie retCookie = null;
            try
            {
                // ValidateCookieRequest accepts exactly one authorization cookie, so the last
                // index is 0. The new cookie is built from that authorization cookie's data, not
                // from oldCookie.
                CookieHandler cookieHandler = CookieHandler.DeserializCookieData(authCookies[authCookies.Length - 1].CookieData);

                byte[] buffer;
                // The handler is tagged with the version string the client sent and typed as a
                // plain client cookie before it is refreshed and serialized. ValidateCookieRequest
                // has already confirmed that the version parses.
                cookieHandler.ClientProtocolVersion = protocolVersion;
                cookieHandler.CookiesType = COOKIE_TYPE.COOKIETYPE_COOKIE;
                if (cookieHandler.RefreshCookie() == false)
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to build new Cookie.");
                }

                retCookie = new Cookie();

                if (cookieHandler.GetSerializedCookieData(out buffer) == false)
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to build new Cookie.");
                }

                retCookie.EncryptedData = buffer;
                retCookie.Expiration = cookieHandler.ExpiryTime;

                // Clearing saves a null list for the client id held in the new cookie. A failed
                // save already faults inside CacheRevisionToDatabase, so in practice this check
                // only passes.
                if (false == ClearDBClientCache(cookieHandler.ClientID))
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to clear client cache.");
                }

                // The garbage collector will be invoked every 10th call.
                Random rand = new Random();
                // rand.Next(1, 10) returns 1 through 9, so matching 8 forces a full collection on
                // about one call in nine, picked at random rather than counted. A new Random is
                // created on each call.
                int iProbability = 10;
                if (rand.Next(1, 10) == (iProbability - 2))
                {
                    System.GC.Collect();
                }
            }
            catch (PMDBConnExceedException)
            {
                this.SendServerOverloadedStatus();
                return null;
            }
            catch (Exception e)
            {
                if (e is SoapException || e is FaultException)
                {
                    throw;
                }
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, e.Message);
            }
            return retCookie;
        }

        public RefreshCacheResult[] ComposeRefreshCacheResponse(Cookie ClientCookie, UpdateIdentity[] UpdtGlobalIDs)
        {
            RefreshCacheResult[] retRefCacheResult = null;
            ERROR_CODE ecErrorCode;

            try
            {
                // Only the cookie is checked here; the update list may be null or empty.
                if (false == this.ValidateRefreshCacheRequest(ClientCookie, UpdtGlobalIDs))
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "");
                }
                if (null == UpdtGlobalIDs || 0 == UpdtGlobalIDs.Length)
                {
                    // An absent or empty list yields an empty array rather than null, and the
                    // database is not read.
                    return new RefreshCacheResult[0];
                }

                using (CDBReader DBAccess = new CDBReader())
                {
                    // retRefCacheResult stays null until GetRefreshCacheResult fills it. A false
                    // result becomes a fault with the database's error code.
                    if (false == (DBAccess.GetRefreshCacheResult(UpdtGlobalIDs, out retRefCacheResult, out ecErrorCode)))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "Refresh Cache failed.");
                    }
                }
            }
            catch (PMDBConnExceedException)
            {
                this.SendServerOverloadedStatus();
                return null;
            }
            catch (Exception e)
            {
                if (e is SoapException || e is FaultException)
                {
                    throw;
                }
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, e.Message);
            }

            return retRefCacheResult;
        }

        public Guid[] ComposeCategoryScanResponse(CategoryRelationship[] requestedCategories, out Guid[] requestedCategoryIdsInError)
        {
            // Returns the cttASPackage categories whose and-groups are valid. Through
            // requestedCategoryIdsInError it also returns the requested ids the database reports
            // as absent. Each and-group must be either a lone package or a package paired with a
            // cttProdArchEditionLang category. One invalid group empties the returned array.
            Guid[] ltRetCategoryIds = null;
            requestedCategoryIdsInError = null;
            ERROR_CODE ecErrorCode;

            try
            {
                if (null == requestedCategories)
                {
                    // A null request is an invalid-parameter fault, not an empty answer.
                    SoapFault.ThrowSoapFault(
                        ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER,
                        "Requested Categories.");
                }

                // An empty request returns null and leaves requestedCategoryIdsInError null,
                // without reading the database.
                if (0 == requestedCategories.Length)
                {
                    return null;
                }

                // ltClientCategoryIds keeps every requested id in request order, duplicates
                // included, for the single database query. andGroupsMapping groups the same ids by
                // IndexOfAndGroup. Example: A in group 0 and B, C in group 1 give {0: [A], 1: [B,
                // C]}.
                Guid[] ltClientCategoryIds = new Guid[requestedCategories.Length];

                Dictionary<int, List<Guid>> andGroupsMapping =
                    new Dictionary<int, List<Guid>>();

                for (int iIndex = 0; iIndex < requestedCategories.Length; iIndex++)
                {
                    int indexOfGroup = requestedCategories[iIndex].IndexOfAndGroup;

                    // group elements belonging to the same and grouping under the same index
                    if (!andGroupsMapping.ContainsKey(indexOfGroup))
                    {
                        List<Guid> ltGroupCategoryIds = new List<Guid>();
                        ltGroupCategoryIds.Add(requestedCategories[iIndex].CategoryId);
                        andGroupsMapping.Add(indexOfGroup, ltGroupCategoryIds);
                    }
                    else
                    {
                        andGroupsMapping[indexOfGroup].Add(
                            requestedCategories[iIndex].CategoryId);
                    }
                    ltClientCategoryIds[iIndex] = requestedCategories[iIndex].CategoryId;
                }

                // Get Category information for the requested category. This will get us
                // categories that doesn't exist as well as those needed for validation of the
                // and group.
                InfoCategory[] categoryInfo;
                using (CDBReader DBAccess = new CDBReader())
                {
                    // One query covers all ids. Each returned entry says whether its category is
                    // present and, if so, gives its type.
                    if (false == DBAccess.GetCategoryInfo(ltClientCategoryIds, out categoryInfo,
                        out ecErrorCode))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "Refresh Cache failed.");
                    }
                }

                /// Now collect the categoryId that doesn't exist and validate the and group for
                /// invalid combinations.
                HashSet<Guid> nonExistentCategories = new HashSet<Guid>();

                Dictionary<Guid, InfoCategory> existingCategories =
                    new Dictionary<Guid, InfoCategory>();

                HashSet<Guid> addServicingPackages = new HashSet<Guid>();

                foreach (InfoCategory category in categoryInfo)
                {
                    // Absent ids go to the error set, and present ones are indexed by id for the
                    // type lookups below.
                    if (false == category.bIsCategoryPresent)
                    {
                        nonExistentCategories.Add(category.CategoryGuid);
                    }
                    else
                    {
                        try
                        {
                            // Adding an id a second time throws ArgumentException, which is
                            // swallowed, so the first entry for that id is kept.
                            existingCategories.Add(category.CategoryGuid, category);
                        }
                        catch (ArgumentException) // Key [category id] Already exists
                        {
                            // Duplicate categories are filtered at the load pod. This check is
                            // also in the DB reader, but this will save the database hit.
                        }
                    }
                }

                // Now iterate through the and grouping and validate them. Collect the categories
                // which doesn't exist. Collect Add Servicing Packages and remove all the invalid
                // and entities.
                foreach (int indexOfGroup in
                          andGroupsMapping.Keys.ToList<int>())
                {
                    // The loop walks a copy of the keys (ToList) because groups are removed from
                    // the dictionary during it. Removing entries while enumerating the live key
                    // collection would throw. A group of one is accepted only when its category is
                    // a cttASPackage.
                    if (1 == andGroupsMapping[indexOfGroup].Count)
                    {
                        Guid categoryId =
                            andGroupsMapping[indexOfGroup].First<Guid>();

                        if (nonExistentCategories.Count > 0
                            && nonExistentCategories.Contains(categoryId))
                        {
                            // A group holding an absent category is dropped without error; the id
                            // still reaches the caller through requestedCategoryIdsInError.
                            andGroupsMapping.Remove(indexOfGroup);
                            continue;
                        }

                        // If a present id was not returned by GetCategoryInfo at all, this indexer
                        // throws KeyNotFoundException, which the outer catch turns into an
                        // internal fault.
                        if (existingCategories[categoryId].CategoryType ==
                            EnmCatType.cttASPackage)
                        {
                            addServicingPackages.Add(categoryId);
                        }
                        else
                        {
                            // A single group of any other type empties the whole result and ends
                            // the loop, so the method returns an empty array whatever order the
                            // groups are visited in. Example: {0: [A package], 1: [D, not a
                            // package]} returns no ids even though A alone was valid.
                            addServicingPackages.Clear();
                            break;
                        }
                    }
                    else if (2 == andGroupsMapping[indexOfGroup].Count)
                    {
                        // For a pair, First and Last are the two members in request order. The
                        // pair is valid only as one cttASPackage plus one cttProdArchEditionLang,
                        // in either order, and only the package id is returned. Example: B as the
                        // package and C as cttProdArchEditionLang in group 1 add B.
                        Guid categoryId = andGroupsMapping[indexOfGroup].First<Guid>();

                        Guid otherCategoryId = andGroupsMapping[indexOfGroup].Last<Guid>();

                        if ((nonExistentCategories.Count > 0
                             && nonExistentCategories.Contains(categoryId))
                            || nonExistentCategories.Contains(otherCategoryId))
                        {
                            // Either member being absent drops the pair, just as a lone absent
                            // category is dropped.
                            andGroupsMapping.Remove(indexOfGroup);
                            continue;
                        }

                        if (existingCategories[categoryId].CategoryType ==
                            EnmCatType.cttASPackage &&
                            existingCategories[otherCategoryId].CategoryType ==
                            EnmCatType.cttProdArchEditionLang)
                        {
                            addServicingPackages.Add(categoryId);
                            continue;
                        }

                        if (existingCategories[otherCategoryId].CategoryType ==
                            EnmCatType.cttASPackage &&
                            existingCategories[categoryId].CategoryType ==
                            EnmCatType.cttProdArchEditionLang)
                        {
                            addServicingPackages.Add(otherCategoryId);
                            continue;
                        }

                        // Any other pair of types, such as two packages, empties the result and
                        // stops the loop.
                        addServicingPackages.Clear();
                        break;
                    }
                    else // (andGroupsMapping[indexOfGroup].Count > 2)
                    {
                        // Groups of three or more categories are never valid, and they empty the
                        // result.
                        addServicingPackages.Clear();
                        break;
                    }
                }

                // Absent ids are reported even when the group checks emptied the returned array.
                // Both arrays come from hash sets, so their order is not guaranteed to follow the
                // request.
                requestedCategoryIdsInError = nonExistentCategories.ToArray<Guid>();

                ltRetCategoryIds = addServicingPackages.ToArray<Guid>();
            }
            catch (PMDBConnExceedException)
            {
                this.SendServerOverloadedStatus();
                return null;
            }
            catch (Exception e)
            {
                if (e is SoapException || e is FaultException)
                {
                    throw;
                }
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, e.Message);
            }

            return ltRetCategoryIds;
        }

        /// <summary>
        /// Implements logic to complete ComposeExtendedUpdateInfoResponse method
        /// </summary>
        /// <param name="cookie"></param>
        /// <param name="revisionIDs"></param>
        /// <param name="infoTypes"></param>
        /// <param name="locales"></param>
        /// <returns>output as composed ExtendedUpdateInfo</returns>         
        public ExtendedUpdateInfo ComposeExtendedUpdateInfoResponse(Cookie cookie,
            int[] revisionIDs, XmlUpdateFragmentType[] infoTypes, string[] locales)
        {
            ExtendedUpdateInfo info = null;
            ERROR_CODE ecErrorCode;
            try
            {
                // Validate all input parameters
                if (false == this.ValidateExtendedUpdtInfoRequest(cookie, revisionIDs, infoTypes, locales))
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "");
                }

                // Validation has already cleared this client's saved sync page and checked the
                // revision count against ms_iMaxExtendedUpdatesPerRequest. info is created here
                // and filled by reference with the requested fragments and locales.
                using (CDBReader DBAccess = new CDBReader())
                {
                    info = new ExtendedUpdateInfo();
                    if (false == DBAccess.GetExtendedInfoResult(revisionIDs, locales, infoTypes, ref info, out ecErrorCode))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "Unable to retrive Extended updt info.");
                    }
                    List<int> ltRevIds = null;

                    // A second query lists which of the requested revision ids are not the latest
                    // revisions. They are returned as OutOfScopeRevisionIDs, and a null list
                    // leaves that field null.
                    if (false == DBAccess.GetNonLatestRevIds(revisionIDs, out ltRevIds, out ecErrorCode))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "Unable to retrive EULA file locations.");
                    }
                    if (null != ltRevIds)
                    {
                        info.OutOfScopeRevisionIDs = ltRevIds.ToArray();
                    }
                    else
                    {
                        info.OutOfScopeRevisionIDs = null;
                    }
                }
            }
            catch (PMDBConnExceedException)
            {
                this.SendServerOverloadedStatus();
                return null;
            }
            catch (Exception e)
            {
                if (e is SoapException || e is FaultException)
                {
                    throw;
                }
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, e.Message);
            }

            return info;
        }

        public GetFileLocationsResults ComposeFileLocationResponse(Cookie cookie, byte[][] fileDigests)
        {
            try
            {
                if (false == this.ValidateFileLocationRequest(cookie, fileDigests))
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "");
                }

                // After validation the cookie is deserialized again, retyped as a file-location
                // cookie and refreshed. Unlike ComposeCookieResponse, no protocol version is set
                // on the handler here.
                CookieHandler cookieHandler =
                    CookieHandler.DeserializCookieData(cookie.EncryptedData);
                cookieHandler.CookiesType = COOKIE_TYPE.COOKIETYPE_FILE_LOC;
                if (cookieHandler.RefreshCookie() == false)
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to build new Cookie.");
                }

                // The client's saved sync page is cleared before the lookup, so it stays cleared
                // even if collecting the locations then fails.
                if (false == this.ClearDBClientCache(cookieHandler.ClientID))
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to clear client cache.");
                }

                FileLocation[] fileLocations;
                // CollectFileLocations faults with the database's error code on a failed read, so
                // it returns true whenever it returns.
                if (false == this.CollectFileLocations(fileDigests, out fileLocations))
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to collect file locations.");
                }

                GetFileLocationsResults results =
                    new GetFileLocationsResults();
                results.NewCookie = new Cookie();

                byte[] buffer = null;
                // The cookie is serialized after the refresh, and its expiration is read from the
                // same refreshed handler.
                if (cookieHandler.GetSerializedCookieData(out buffer) == false)
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to build new Cookie.");
                }

                results.NewCookie.EncryptedData = buffer;
                results.NewCookie.Expiration = cookieHandler.ExpiryTime;
                results.FileLocations = fileLocations;
                return results;
            }
            catch (PMDBConnExceedException)
            {
                this.SendServerOverloadedStatus();
                return null;
            }
            catch (Exception e)
            {
                if (e is SoapException || e is FaultException)
                {
                    throw;
                }
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Composes the response for SyncUpdate request
        /// </summary>
        /// <param name="cookie">Client Cookie</param>
        /// <param name="parameters">Sync parameters sent by the client</param>
        /// <returns>returns SyncInfo</returns>
        public SyncInfo ComposeSyncUpdateResponse(Cookie cookie,
            SyncUpdateParameters parameters)
        {
            // Pages the client's applicable updates across calls. The server keeps the ids not yet
            // sent per client and sync type. A call either serves the next page straight from that
            // store or, once the store is down to half a page or less, recomputes the full set,
            // appends the leftovers and serves a page from the merged list. The remainder after
            // the page is saved back at the end, and a new cookie carries this call's sync time.
            UInt32 dwError = 0;
            byte[] newCookieBuffer;
            ERROR_CODE ecErrorCode;
            string strPMConfigIniPath;
            bool bIsWUSyncInProgress = false;
            CookieHandler newCookieHandler, cookieHandler;
            UpdateInfo[] updtInfo;
            EnmSYNC_TYPE eCurSyncType;
            List<int> ltPreCachedUpdtIds = null;
            List<int> ltNewRevIds;
            List<int> ltOutOfScopeRevIds = null;
            SyncHistory syncHistory;
            SyncInfo sInfo = null;

            if (null != HttpContext.Current)
            {
                // The SOAP response is marked as not cacheable, but only when a request context
                // exists.
                HttpContext.Current.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            }

            try
            {
                if (false == this.ValidateSyncUpdateRequest(cookie, parameters))
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "");
                }

                cookieHandler = CookieHandler.DeserializCookieData(cookie.EncryptedData);
                // newCookieHandler is built from the deserialized handler, and it is the one
                // refreshed and stamped with the new sync time. The comparisons below read the
                // times held by the deserialized handler, cookieHandler.
                newCookieHandler = new CookieHandler(cookieHandler);

                // SkipSoftwareSync selects a driver sync; otherwise the call is a software sync.
                // The type keys both the saved page and the update query.
                eCurSyncType = parameters.SkipSoftwareSync ? EnmSYNC_TYPE.SYNC_TYPE_DRIVER : EnmSYNC_TYPE.SYNC_TYPE_SOFTWARE;

                using (CDBReader DBAccess = new CDBReader())
                {
                    // The saved page is used only when the client reports installed, other cached
                    // or cached driver ids. A client that reports none starts over with a cleared
                    // cache. Ids the client already has are removed from the saved page. Example:
                    // saved [1, 2, 3, 4], installed [2] and other cached [4] leave [1, 3].
                    if ((null != parameters.OtherCachedUpdateIDs && 0 < parameters.OtherCachedUpdateIDs.Length)
                        || (null != parameters.InstalledNonLeafUpdateIDs && 0 < parameters.InstalledNonLeafUpdateIDs.Length)
                        || (null != parameters.CachedDriverIDs && 0 < parameters.CachedDriverIDs.Length))
                    {
                        if (!DBAccess.GetCachedSyncUpdates(cookieHandler.ClientID, eCurSyncType, out ltPreCachedUpdtIds, out ecErrorCode))
                        {
                            // A failed read of the saved page is not a fault. It counts as having
                            // no saved page, and the cache is cleared.
                            ltPreCachedUpdtIds = null;
                            ClearDBClientCache(cookieHandler.ClientID);
                        }
                        if (null != ltPreCachedUpdtIds)
                        {
                            if (null != parameters.InstalledNonLeafUpdateIDs)
                            {
                                ltPreCachedUpdtIds = ltPreCachedUpdtIds.Except(parameters.InstalledNonLeafUpdateIDs).ToList();
                            }
                            if (null != parameters.OtherCachedUpdateIDs)
                            {
                                ltPreCachedUpdtIds = ltPreCachedUpdtIds.Except(parameters.OtherCachedUpdateIDs).ToList();
                            }
                        }
                    }
                    else
                    {
                        ClearDBClientCache(cookieHandler.ClientID);
                    }

                    // The last sync history and whether a sync is in progress decide below whether
                    // out-of-scope and changed updates must be recomputed. A failure in either
                    // check is a fault.
                    if (false == DBAccess.GetLastSyncHistory(out syncHistory, out ecErrorCode))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "Failed to get last sync history.");
                    }

                    using (SyncAgentProxy syncAgentProxy = new SyncAgentProxy())
                    {
                        if (false == syncAgentProxy.IsWUSyncInProgress(out bIsWUSyncInProgress, out dwError))
                        {
                            SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL,
                                "Failed to check sync in progress.");
                        }
                    }

                    // The set is recomputed only when the saved page is missing, empty, or at most
                    // half of ms_iMaxUpdatesPerRequest; otherwise the next page is served straight
                    // from it. Example: with a maximum of 100, 50 saved ids trigger a recompute
                    // and 51 do not. Integer division means a maximum of 101 also gives 50.
                    if (null == ltPreCachedUpdtIds ||
                        0 == ltPreCachedUpdtIds.Count ||
                        (ltPreCachedUpdtIds.Count <= (ms_iMaxUpdatesPerRequest / 2)))
                    {
                        // The leftovers move to ltNewRevIds to be appended after the recomputed
                        // set, and ltPreCachedUpdtIds is emptied to receive that set.
                        ltNewRevIds = ltPreCachedUpdtIds;
                        ltPreCachedUpdtIds = null;

                        DateTime dtLastDerivedUpdtCreateTime;

                        // If Sync Agent or client time changed need to clear cache and varify the out of scope.
                        if (false == DBAccess.GetLastDerivedUpdtCreateTime(out dtLastDerivedUpdtCreateTime, out ecErrorCode))
                        {
                            SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL,
                                "Failed to get last derived updt creation time.");
                        }

                        // Out-of-scope checks run when a sync is in progress, when the client's
                        // last sync is not after the newest derived update, or when the cookie's
                        // LastPatchSyncTime is earlier than the history's sync time converted by
                        // DateTime2time_t.
                        if (bIsWUSyncInProgress ||
                            cookieHandler.ClientLastSyncTime <= dtLastDerivedUpdtCreateTime ||
                            cookieHandler.LastPatchSyncTime <
                            PMUtility.DateTime2time_t(syncHistory.SyncTime))
                        {
                            // The parameter arrays are replaced in place. The rest of the call,
                            // including GetChangedUpdtInfo and the pmconfig.ini branch, therefore
                            // sees the lists with out-of-scope ids removed.
                            if (null != parameters.InstalledNonLeafUpdateIDs)
                            {
                                if (false == this.ProcessOutOfScopeRevisions(DBAccess,
                                    parameters.InstalledNonLeafUpdateIDs, out ltOutOfScopeRevIds))
                                {
                                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "");
                                }
                                // Out-of-scope revisions are removed from the client lists so they
                                // are not used as prerequisites; the response reports those of both lists.
                                parameters.InstalledNonLeafUpdateIDs = parameters.InstalledNonLeafUpdateIDs.Except(ltOutOfScopeRevIds).ToArray();
                            }
                            if (null != parameters.OtherCachedUpdateIDs)
                            {
                                List<int> ltOtherOutOfScopeRevIds;
                                if (false == this.ProcessOutOfScopeRevisions(DBAccess,
                                    parameters.OtherCachedUpdateIDs, out ltOtherOutOfScopeRevIds))
                                {
                                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "");
                                }
                                parameters.OtherCachedUpdateIDs = parameters.OtherCachedUpdateIDs.Except(ltOtherOutOfScopeRevIds).ToArray();
                                // The out-of-scope ids of both lists are merged without
                                // duplicates. When only OtherCachedUpdateIDs was sent, its list is
                                // used as it is.
                                ltOutOfScopeRevIds = (null == ltOutOfScopeRevIds) ? ltOtherOutOfScopeRevIds : ltOutOfScopeRevIds.Union(ltOtherOutOfScopeRevIds).ToList();
                            }
                        }

                        // Only the new handler is refreshed and restamped with the current UTC
                        // time. The old handler's times still drive the checks in the rest of this
                        // call.
                        newCookieHandler.CookiesType = COOKIE_TYPE.COOKIETYPE_SYNC_UPDATES;
                        if (newCookieHandler.RefreshCookie() == false)
                        {
                            SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to build new Cookie.");
                        }

                        newCookieHandler.ClientLastSyncTime = DateTime.UtcNow;
                        if (EnmSYNC_TYPE.SYNC_TYPE_DRIVER == eCurSyncType)
                        {
                            // Driver candidates come from the system spec and the cached driver
                            // ids, minus any ids the client reports as installed or cached.
                            // dwError carries the error code when the query fails.
                            if (false == DBAccess.GetDriverUpdates(parameters.SystemSpec,
                                parameters.CachedDriverIDs, out ltPreCachedUpdtIds,
                                out dwError))
                            {
                                SoapFault.ThrowSoapFault((ERROR_CODE)dwError, "Unable to get driver updates.");
                            }
                            if (null != ltPreCachedUpdtIds)
                            {
                                if (null != parameters.InstalledNonLeafUpdateIDs)
                                {
                                    ltPreCachedUpdtIds = ltPreCachedUpdtIds.Except(parameters.InstalledNonLeafUpdateIDs).ToList();
                                }
                                if (null != parameters.OtherCachedUpdateIDs)
                                {
                                    ltPreCachedUpdtIds = ltPreCachedUpdtIds.Except(parameters.OtherCachedUpdateIDs).ToList();
                                }
                            }
                        }
                        else
                        {
                            // Software candidates come from SyncSoftwareUpdates, which either
                            // subtracts the client's lists itself or passes them to the
                            // prerequisite query.
                            if (false == SyncSoftwareUpdates(cookieHandler.ClientID, DBAccess, parameters, out ltPreCachedUpdtIds))
                            {
                                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "");
                            }
                        }

                        // Append the cached revisions left over from the earlier page to the recomputed ones.
                        if (null != ltNewRevIds &&
                            0 != ltNewRevIds.Count)
                        {
                            if (null == ltPreCachedUpdtIds ||
                                0 == ltPreCachedUpdtIds.Count)
                            {
                                ltPreCachedUpdtIds = ltNewRevIds;
                            }
                            else
                            {
                                // Leftover ids are removed from the recomputed list and appended
                                // at its end, so each id appears once and the leftovers sit last.
                                // Example: recomputed [5, 6, 7] and leftovers [6, 9] give [5, 7,
                                // 6, 9].
                                ltPreCachedUpdtIds = (ltPreCachedUpdtIds.Except(ltNewRevIds)).ToList();
                                ltPreCachedUpdtIds.AddRange(ltNewRevIds);
                            }
                        }
                    }

                    updtInfo = null;
                    List<int> ltRemainingIds = null;
                    if (null != ltPreCachedUpdtIds && 0 != ltPreCachedUpdtIds.Count)
                    {
                        // The number of updates in ltPreCachedUpdtIds could be greater than
                        // ms_iMaxUpdatesPerRequest. The GetLtdUpdtCoreInfoReturnRemaining will
                        // return the remaining revision ids that are not part of the return
                        // "updtInfo" array.
                        if (false == DBAccess.GetLtdUpdtCoreInfoReturnRemaining(ltPreCachedUpdtIds, eCurSyncType,
                            out updtInfo, out ltRemainingIds, out ecErrorCode))
                        {
                            SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "");
                        }
                        // Only the unsent remainder survives, and it is what is saved for the next
                        // call. A null remainder is saved as null, the same value
                        // ClearDBClientCache uses.
                        ltPreCachedUpdtIds = ltRemainingIds;
                    }

                    sInfo = new SyncInfo();
                    // Truncated is true whenever a page of updates was fetched, even if no ids
                    // remain. It is false only when this call had nothing new to send.
                    if (null == updtInfo)
                    {
                        sInfo.Truncated = false;
                    }
                    else
                    {
                        sInfo.NewUpdates = updtInfo;
                        sInfo.Truncated = true;
                    }

                    // Changed updates are reported only when a sync is in progress or the sync
                    // history is newer than the cookie's patch sync time. The lookup uses the
                    // client's previous sync time from the old cookie.
                    if (bIsWUSyncInProgress ||
                        cookieHandler.LastPatchSyncTime <
                            PMUtility.DateTime2time_t(syncHistory.SyncTime))
                    {
                        if (!GetChangedUpdtInfo(cookieHandler.ClientLastSyncTime, parameters,
                            eCurSyncType, out updtInfo))
                        {
                            SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "");
                        }
                        sInfo.ChangedUpdates = updtInfo;
                    }

                    sInfo.DeployedOutOfScopeRevisionIds = null;

                    if (sInfo.Truncated == true)
                    {
                        sInfo.DriverSyncNotNeeded = "true";
                    }
                    else
                    {
                        sInfo.DriverSyncNotNeeded = "true";
                    }

                    // A null out-of-scope list, as when no check ran, is sent as null rather than
                    // as an empty array.
                    if (null != ltOutOfScopeRevIds)
                    {
                        sInfo.OutOfScopeRevisionIDs = ltOutOfScopeRevIds.ToArray();
                    }
                    else
                    {
                        sInfo.OutOfScopeRevisionIDs = null;
                    }
                }

                // The cookie is serialized after the reader is disposed. A call that took the
                // recompute branch serializes the refreshed handler. A call that served a page
                // from the saved list serializes the handler as it was built from the old cookie,
                // without RefreshCookie.
                if (false == newCookieHandler.GetSerializedCookieData(out newCookieBuffer))
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to build new Cookie.");
                }

                sInfo.NewCookie = new Cookie();
                sInfo.NewCookie.EncryptedData = newCookieBuffer;
                sInfo.NewCookie.Expiration = newCookieHandler.ExpiryTime;

                // The ini path is GetPMServerPath followed directly by pmconfig.ini, with no
                // separator added between them.
                strPMConfigIniPath = PELVEMEX.Common.Common.GetPMServerPath();
                strPMConfigIniPath += PRT_PM_CONFIG_INI;
                // With SCAN_METHOD/by_sync_filters set to 1 in pmconfig.ini, the out-of-scope list
                // is replaced by the database's filter-based computation. A failed computation is a
                // fault, and a null result keeps the earlier list.
                if ((uint)1 ==
                    PELVEMEX.Common.Common.ReadIniFileSectionInt(PRT_SCAN_METHOD, PRT_BY_SYNC_FILTERS, 0, strPMConfigIniPath))
                {
                    using (CDBReader DBAccess = new CDBReader())
                    {
                        // This query receives the parameter lists after any out-of-scope ids were
                        // removed from them earlier in this call.
                        if (false == DBAccess.GetOutOfScopeRevisionIds(parameters.InstalledNonLeafUpdateIDs, parameters.OtherCachedUpdateIDs, out ltNewRevIds))
                        {
                            SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to retrive outof scope revision ids.");
                        }
                        if (null != ltNewRevIds)
                        {
                            sInfo.OutOfScopeRevisionIDs = ltNewRevIds.ToArray();
                        }
                    }
                }

                // Cache these updates for this client.
                this.CacheRevisionToDatabase(cookieHandler.ClientID, eCurSyncType,
                    (null != ltPreCachedUpdtIds) ? ltPreCachedUpdtIds.ToArray() : null);

                // The garbage collector will be invoked every 10th call.
                Random rand = new Random();
                // This is the same random forced collection as in ComposeCookieResponse, about one
                // call in nine.
                int iProbability = 10;
                if (rand.Next(1, 10) == (iProbability - 2))
                {
                    System.GC.Collect();
                }
            }
            catch (PMDBConnExceedException)
            {
                this.SendServerOverloadedStatus();
                return null;
            }
            catch (Exception e)
            {
                if (e is SoapException || e is FaultException)
                {
                    throw;
                }
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, e.Message);
            }
            return sInfo;
        }

        /// <summary>
        /// Returns the core info of the reported revisions that changed since the client's previous
        /// sync, or null when there is nothing to check or nothing changed. Both reported lists are
        /// checked together. A database failure is a SOAP fault, so the method returns true
        /// whenever it returns.
        /// </summary>
        private bool GetChangedUpdtInfo(DateTime ClientLastSyncTime,
            SyncUpdateParameters parameters, EnmSYNC_TYPE CurSyncType, out UpdateInfo[] UpdateInfos)
        {
            UpdateInfos = null;
            if (null == parameters.InstalledNonLeafUpdateIDs &&
                null == parameters.OtherCachedUpdateIDs)
            {
                return true;
            }

            int[] iarrRevIds;
            if (null == parameters.InstalledNonLeafUpdateIDs)
            {
                iarrRevIds = parameters.OtherCachedUpdateIDs;
            }
            else if (null == parameters.OtherCachedUpdateIDs)
            {
                iarrRevIds = parameters.InstalledNonLeafUpdateIDs;
            }
            else
            {
                // Concat keeps duplicates, so an id present in both lists is passed twice.
                iarrRevIds = (parameters.InstalledNonLeafUpdateIDs.Concat(parameters.OtherCachedUpdateIDs)).ToArray();
            }

            // The client time was not changed need not to check the out of scope revisions.
            if (PMUtility.time_t2DateTime(0) == ClientLastSyncTime)
            {
                // A ClientLastSyncTime equal to what time_t2DateTime returns for 0 skips the query
                // and reports no changed updates.
                return true;
            }

            List<int> ltChangedRevIds;
            ERROR_CODE ecErrorCode;

            using (CDBReader DBAccess = new CDBReader())
            {
                if (false == DBAccess.GetChangedRevisions(ClientLastSyncTime, iarrRevIds,
                    out ltChangedRevIds, out ecErrorCode))
                {
                    SoapFault.ThrowSoapFault(ecErrorCode,
                        "Failed to retrive outof scope revision ids.");
                }
                // No changed revisions leaves UpdateInfos null, and the second query is not run.
                if (null == ltChangedRevIds || ltChangedRevIds.Count == 0)
                {
                    return true;
                }

                if (false == DBAccess.GetUpdateCoreInfo(ltChangedRevIds, CurSyncType,
                    out UpdateInfos, out ecErrorCode))
                {
                    SoapFault.ThrowSoapFault(ecErrorCode, "");
                }
            }
            return true;
        }

        /// <summary>
        /// Computes the software update set for this client. An exhausted connection pool and a SOAP
        /// fault with its specific code reach the caller; any other exception becomes false, which
        /// the caller reports as a generic internal fault.
        /// </summary>
        private bool SyncSoftwareUpdates(string ClientId, CDBReader DBAccess,
            SyncUpdateParameters parameters,
            out List<int> ltNewRevIds)
        {
            ltNewRevIds = null;
            try
            {
                Guid[] arrCategoryGuids = null;
                ERROR_CODE ecErrorCode;
                // Only the Id of each filter category is passed on. A null filter list is passed
                // as null, and an empty one as an empty array.
                if (null != parameters.FilterCategoryIds)
                {
                    arrCategoryGuids = new Guid[parameters.FilterCategoryIds.Length];
                    for (int iIndex = 0; iIndex < arrCategoryGuids.Length; iIndex++)
                    {
                        arrCategoryGuids[iIndex] = parameters.FilterCategoryIds[iIndex].Id;
                    }
                }
                else
                {
                    arrCategoryGuids = null;
                }

                // Without installed non-leaf ids, the query asks for updates with no prerequisite,
                // and other cached ids are subtracted here. With installed ids, the client id and
                // both client lists go to the prerequisite query.
                if (null == parameters.InstalledNonLeafUpdateIDs ||
                    0 == parameters.InstalledNonLeafUpdateIDs.Length)
                {
                    if (false == DBAccess.GetUpdatesWithNoPrerequisite(arrCategoryGuids,
                        out ltNewRevIds, out ecErrorCode))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "");
                    }

                    if (null != parameters.OtherCachedUpdateIDs &&
                        0 != parameters.OtherCachedUpdateIDs.Length)
                    {
                        ltNewRevIds = (ltNewRevIds.Except(parameters.OtherCachedUpdateIDs)).ToList();
                    }
                }
                else
                {
                    if (false == DBAccess.GetUpdatesWithPrerequisite(
                        ClientId,
                        parameters.InstalledNonLeafUpdateIDs,
                        parameters.OtherCachedUpdateIDs,
                        arrCategoryGuids, out ltNewRevIds,
                        out ecErrorCode))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "");
                    }
                }
            }
            catch (Exception e)
            {
                if (e is PMDBConnExceedException || e is SoapException)
                {
                    throw;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Out-of-scope here means the ids GetNonLatestRevIds reports as not the latest revision. A
        /// null input gives a null list, and a failed query faults, so the method returns true
        /// whenever it returns.
        /// </summary>
        private bool ProcessOutOfScopeRevisions(CDBReader DBAccess, int[] arrRevIds, out List<int> ltOutOfScopeRevIds)
        {
            ltOutOfScopeRevIds = null;
            if (null == arrRevIds)
            {
                return true;
            }

            ERROR_CODE ecErrorCode;
            if (false == DBAccess.GetNonLatestRevIds(arrRevIds, out ltOutOfScopeRevIds, out ecErrorCode))
            {
                SoapFault.ThrowSoapFault(ecErrorCode, "Failed to retrive outof scope revision ids.");
            }

            return true;
        }

        private bool CollectFileLocations(byte[][] FileDigests, out FileLocation[] FileLocations)
        {
            ERROR_CODE ecErrorCode;
            // Uses its own short-lived reader. A failed lookup faults with the database's error
            // code, so true is the only value this method returns.
            using (CDBReader DBAccess = new CDBReader())
            {
                if (false == DBAccess.GetLocalFileUrls(FileDigests, out FileLocations, out ecErrorCode))
                {
                    SoapFault.ThrowSoapFault(ecErrorCode, "Refresh Cache failed.");
                }
            }
            return true;
        }

        private bool ValidateSyncUpdateRequest(Cookie cookie, SyncUpdateParameters parameters)
        {
            // Each check throws a SOAP fault instead of returning false. A missing cookie, missing
            // cookie data or missing parameters all raise the same invalid-parameter fault.
            if (null == cookie ||
                null == cookie.EncryptedData ||
                null == parameters)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Cookie is null");
            }

            // A driver sync must send a non-empty SystemSpec, and a software sync must send none
            // at all. An empty but non-null SystemSpec on a software sync is refused too. Both
            // cases use ERROR_PELVEMEX_DRIVER_SYNC_NO_SYSINFO.
            if (parameters.SkipSoftwareSync)
            {
                if (null == parameters.SystemSpec ||
                    0 == parameters.SystemSpec.Length)
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_DRIVER_SYNC_NO_SYSINFO, "");
                }
            }

            if (!parameters.SkipSoftwareSync && null != parameters.SystemSpec)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_DRIVER_SYNC_NO_SYSINFO, "");
            }

            // validate the cookie.
            ERROR_CODE ecErrorCode;
            // The cookie is deserialized here only to validate it; ComposeSyncUpdateResponse
            // deserializes it again for use.
            if (false == CookieHandler.DeserializCookieData(cookie.EncryptedData).ValidateCookie(out ecErrorCode))
            {
                SoapFault.ThrowSoapFault(ecErrorCode, "Invalid Cookie");
            }

            return true;
        }

        private bool ValidateFileLocationRequest(Cookie cookie, byte[][] fileDigests)
        {
            // Digests are checked before the cookie. A null array is an invalid parameter, and
            // every entry must be exactly 20 bytes long. An empty array passes.
            if (null == fileDigests)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "file digest is null");
            }

            // validate file digests
            ERROR_CODE ecErrorCode;
            for (int iCount = 0; iCount < fileDigests.Length; iCount++)
            {
                if (null == fileDigests[iCount] || 20
                    != fileDigests[iCount].Length)
                {
                    SoapFault.ThrowSoapFault(
                        ERROR_CODE.ERROR_PELVEMEX_INVALID_FILE_DIGEST,
                        "File Digest validation failed.");
                }
            }

            if (null == cookie || null == cookie.EncryptedData)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Cookie is null");
            }
            // validate the cookie.
            if (false == CookieHandler.DeserializCookieData(cookie.EncryptedData).ValidateCookie(out ecErrorCode))
            {
                SoapFault.ThrowSoapFault(ecErrorCode, "Invalid Cookie");
            }

            return true;
        }

        private bool ValidateRefreshCacheRequest(Cookie ClientCookie, UpdateIdentity[] UpdtGlobalIDs)
        {
            // validate param data.
            if (null == ClientCookie || null == ClientCookie.EncryptedData)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Cookie is null");
            }

            // validate the cookie.
            ERROR_CODE ecErrorCode;
            if (false == CookieHandler.DeserializCookieData(ClientCookie.EncryptedData).ValidateCookie(out ecErrorCode))
            {
                SoapFault.ThrowSoapFault(ecErrorCode, "Invalid Cookie");
            }

            return true;
        }

        /// <summary>
        /// This function will validate Cookie request based on input parameter.
        /// </summary>
        /// <param name="authCookies"></param>
        /// <param name="oldCookie"></param>
        /// <param name="lastChange"></param>
        /// <param name="currentTime"></param>
        /// <param name="protocolVersion"></param>
        private bool ValidateCookieRequest(AuthorizationCookie[] authCookies, Cookie oldCookie,
            DateTime lastChange, DateTime currentTime, string protocolVersion)
        {
            // Exactly one authorization cookie is accepted. None, null or several fault with the
            // invalid auth cookie code.
            if (null == authCookies || 1 != authCookies.Length)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_AUTH_COOKIE, "authCookies");
            }
            try
            {
                // Parsing only checks the format, and the Version is discarded. Input the
                // constructor rejects with an ArgumentException, such as null or a single number,
                // becomes the protocol-version fault.
                Version verClientProtocol = new Version(protocolVersion);
            }
            catch (ArgumentException)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_PROTOCOL_VERSON, "protocolVersion");
            }

            try
            {
                ERROR_CODE ecErrorCode;
                ERROR_CODE ecError;
                // The old cookie is optional. When present, its client's saved sync page is
                // cleared before validation, so the clear happens even if the old cookie then
                // fails. An old cookie that is only expired or outdated by a configuration change
                // is accepted; any other failure code faults.
                if (null != oldCookie && null != oldCookie.EncryptedData && 0 != oldCookie.EncryptedData.Length)
                {
                    CookieHandler cookieHandler = CookieHandler.DeserializCookieData(oldCookie.EncryptedData);
                    this.ClearDBClientCache(cookieHandler.ClientID);
                    if (false == cookieHandler.ValidateCookie(out ecErrorCode) &&
                        ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CONFIG_CHANGED != ecErrorCode &&
                        ERROR_CODE.ERROR_PELVEMEX_FAULT_COOKIE_EXPIRED != ecErrorCode)
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "Invalid old Cookie");
                    }
                }

                {
                    CookieHandler cookieHandler;
                    cookieHandler = CookieHandler.DeserializCookieData(authCookies[0].CookieData);

                    // The authorization cookie must pass validation, and no failure code is
                    // tolerated for it.
                    if (false == cookieHandler.ValidateCookie(out ecErrorCode))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "Auth Cookie invalid");
                    }
                }

                DateTime configChangeTime;
                using (CDBReader DBAccess = new CDBReader())
                {
                    if (false == DBAccess.GetDssConfigChangeTime(out configChangeTime, out ecError))
                    {
                        SoapFault.ThrowSoapFault(ecError, "Auth Cookie invalid");
                        return false;
                    }
                }

                // The client's lastChange must not be earlier than the database's configuration
                // change time. Example: a client holding a LastChange taken before a later
                // configuration change sends the older time and gets SERVER_CONFIG_CHANGED.
                if (lastChange < configChangeTime)
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CONFIG_CHANGED, "Auth Cookie invalid");
                    return false;
                }
            }
            catch (Exception e)
            {
                if (e is SoapException || e is FaultException)
                {
                    throw;
                }
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, e.Message);
            }
            return true;
        }

        /// <summary>
        /// validate  ExtendedUpdtInfo to process the request from client
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="revisionIDs">RevisionIDs</param>
        /// <param name="infoTypes">types of information to return</param>
        /// <param name="locales">locales for information to return</param>
        /// <returns>true if successfully validated, else false</returns>
        private bool ValidateExtendedUpdtInfoRequest(Cookie cookie, int[] revisionIDs, XmlUpdateFragmentType[] infoTypes, string[] locales)
        {
            // Cookie data, revision ids and info types must all be non-null and non-empty. Locales
            // are checked later, and only when needed.
            if (null == cookie || null == cookie.EncryptedData ||
                0 == cookie.EncryptedData.Length ||
                null == revisionIDs ||
                0 == revisionIDs.Length ||
                null == infoTypes ||
                0 == infoTypes.Length)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid Parameter");
            }

            // validate the cookie.
            ERROR_CODE ecErrorCode;
            CookieHandler cookieHandler = CookieHandler.DeserializCookieData(cookie.EncryptedData);

            if (false == cookieHandler.ValidateCookie(out ecErrorCode))
            {
                SoapFault.ThrowSoapFault(ecErrorCode, "Invalid Cookie");
            }
            // Validation also clears the client's saved sync page, so this check writes to the
            // database.
            if (false == this.ClearDBClientCache(cookieHandler.ClientID))
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to clear client cache.");
            }

            // Example: with a limit of 50, a request for 51 revision ids faults. The code used is
            // SERVER_CONFIG_CHANGED, not an invalid-parameter code.
            if (ms_iMaxExtendedUpdatesPerRequest < revisionIDs.Length)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CONFIG_CHANGED, "Exceeds no. of request for extended update info");
            }

            // validate the requested XmlUpdateFragmentType
            for (int iFragment = 0; iFragment < infoTypes.Length; iFragment++)
            {
                // Locales are required only if Eula or LocalizedProperties is requested. The loop
                // stops at the first such type because one check settles the question.
                if (XmlUpdateFragmentType.Eula == infoTypes[iFragment]
                    || XmlUpdateFragmentType.LocalizedProperties == infoTypes[iFragment])
                {
                    if (null == locales || 0 == locales.Length)
                    {
                        SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER,
                            "Locale not specified.");
                    }
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// validate  ExtendedUpdtInfo to process the request from client
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="updateIDs">UpdtGlobalIDs</param>
        /// <param name="infoTypes">types of information to return</param>
        /// <param name="locales">locales for information to return</param>
        /// <returns>true if successfully validated, else false</returns>
        private bool ValidateExtendedUpdtInfo2Request(Cookie cookie, UpdateIdentity[] updateIDs, XmlUpdateFragmentType[] infoTypes, string[] locales)
        {
            // Unlike ValidateExtendedUpdtInfoRequest, this method checks the lists before the
            // cookie, never checks locales and does not clear the client cache.
            if (null == updateIDs || 0 == updateIDs.Length ||
                null == infoTypes || 0 == infoTypes.Length)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid Parameter");
            }

            if (null == cookie || null == cookie.EncryptedData)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Cookie is null");
            }

            // validate the cookie.
            ERROR_CODE ecErrorCode;
            if (false == CookieHandler.DeserializCookieData(cookie.EncryptedData).ValidateCookie(out ecErrorCode))
            {
                SoapFault.ThrowSoapFault(ecErrorCode, "Invalid Cookie");
            }

            if (ms_iMaxExtendedUpdatesPerRequest < updateIDs.Length)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CONFIG_CHANGED, "Exceeds no. of request for extended update info");
            }
            return true;
        }

        /// <summary>
        /// clears the ClientCachedUpdate for the client
        /// </summary>
        /// <param name="strClientID">Client Id from cookie</param>
        private bool ClearDBClientCache(string strClientID)
        {
            // Clearing means saving a null list under the software sync type through
            // CacheRevisionToDatabase.
            return this.CacheRevisionToDatabase(strClientID,
                EnmSYNC_TYPE.SYNC_TYPE_SOFTWARE, null);
        }

        /// <summary>
        /// Saves the given ids as the client's pending list for the sync type, using a new writer.
        /// A failed save faults with the database's error code, so the method returns true whenever
        /// it returns.
        /// </summary>
        private bool CacheRevisionToDatabase(string strClientId, EnmSYNC_TYPE SyncType, int[] iarrRevIdsToCache)
        {
            bool bReturn;
            ERROR_CODE ecErrorCode;
            using (CDBWriter DBWriter = new CDBWriter())
            {
                bReturn = DBWriter.SaveCachedSyncUpdates(strClientId, SyncType,
                    iarrRevIdsToCache, out ecErrorCode);
                if (!bReturn)
                {
                    SoapFault.ThrowSoapFault(ecErrorCode, "");
                }
            }
            return bReturn;
        }

        public ExtendedUpdateInfo2 ComposeExtendedUpdateInfo2Response(Cookie cookie,
            UpdateIdentity[] updateIDs, XmlUpdateFragmentType[] infoTypes, string[] locales)
        {
            ExtendedUpdateInfo2 info2 = null;
            ERROR_CODE ecErrorCode;
            try
            {
                // Validate all input parameters
                if (false == this.ValidateExtendedUpdtInfo2Request(cookie, updateIDs, infoTypes, locales))
                {
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "");
                }

                using (CDBReader DBAccess = new CDBReader())
                {
                    List<FileLocation> ltFileLocations;
                    // File locations for all given updates and locales come first. Their digests,
                    // taken in the same order, are the keys for the decryption lookup.
                    if (false == DBAccess.GetAllFileURLForUpdtes(updateIDs, locales, out ltFileLocations, out ecErrorCode))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "Unable to retrive revision ids.");
                    }

                    byte[][] arrFileDigests = new byte[ltFileLocations.Count][];
                    int iCount = 0;
                    foreach (FileLocation fileLocation in ltFileLocations)
                    {
                        arrFileDigests[iCount++] = fileLocation.FileDigest;
                    }

                    FileDecryptionKey[] arrFileDecryptKey = null;

                    // Updates without files have no keys to look up (the empty branch below).
                    if (0 != arrFileDigests.Length && false == DBAccess.GetFileDecryptionKeys(arrFileDigests,
                        out arrFileDecryptKey, out ecErrorCode))
                    {
                        SoapFault.ThrowSoapFault(ecErrorCode, "Unable to retrive File decryption keys from DB.");
                    }

                    // Updates and sampling rates are always null in this response; only file
                    // locations and decryption data are filled.
                    info2 = new ExtendedUpdateInfo2();
                    info2.FileLocations = ltFileLocations.ToArray();
                    info2.Updates = null;
                    info2.UpdateReportingSamplingRates = null;

                    // Each key becomes one FileDecryption2, whose SecurityData is a one-element
                    // array holding the same key bytes as DecryptionKey.
                    if (null != arrFileDecryptKey && 0 != arrFileDecryptKey.Length)
                    {
                        info2.FileDecryptionData2 = new FileDecryption2[arrFileDecryptKey.Length];
                        for (iCount = 0; iCount < arrFileDecryptKey.Length; iCount++)
                        {
                            info2.FileDecryptionData2[iCount] = new FileDecryption2();
                            info2.FileDecryptionData2[iCount].FileDigest = arrFileDecryptKey[iCount].FileDigest;
                            info2.FileDecryptionData2[iCount].DecryptionKey = arrFileDecryptKey[iCount].DecryptionKey;
                            info2.FileDecryptionData2[iCount].SecurityData = new byte[1][];
                            info2.FileDecryptionData2[iCount].SecurityData[0] = arrFileDecryptKey[iCount].DecryptionKey;
                        }
                    }
                    else
                    {
                        // With no files, or no keys returned, both decryption fields are null.
                        info2.FileDecryptionData = null;
                        info2.FileDecryptionData2 = null;
                    }
                }
            }
            catch (PMDBConnExceedException)
            {
                this.SendServerOverloadedStatus();
                return null;
            }
            catch (Exception e)
            {
                if (e is SoapException || e is FaultException)
                {
                    throw;
                }
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, e.Message);
            }

            return info2;
        }
    }
}
