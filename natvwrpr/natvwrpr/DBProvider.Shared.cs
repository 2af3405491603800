/*
 * Reads this server's settings from the single-row wu_dss_config table through several getters
 * that each take the first row. It also reads the newest sync-history row, catalogue languages,
 * products and classifications changed since a given time, and the registered console and its
 * licence. The saved sync filter is kept in pm_sync_filter as typed text rows: AddPatchSyncFilters
 * writes them with the FILTER_TYPE codes and GetSyncConfig parses them back. The methods share one
 * error pattern: a bool result plus uiErrorCode, which is success, ERROR_PELVEMEX_RECORD_NOT_FOUND
 * when no row exists, or ERROR_MYSQL_EXCEPTION when MySQL throws. Other exceptions, such as parse
 * failures, are not caught.
 */
using System;
using System.Collections.Generic;
using MySqlConnector;
using PMTypes;

/// <summary>
/// The members several programs share: this server's identity and configuration, the sync
/// history, the sync filter and its catalogue lists, the upstream server, the console (EPS) and proxy.
/// </summary>
public partial class DBProvider
{
    #region Constants

    // pm_sync_filter.FilterType
    private const int FILTER_TYPE_LANGUAGE = 1;
    /// <summary>
    /// These codes are stored in saved filter rows and read back by GetSyncConfig. Changing a value
    /// makes existing rows be ignored or misread.
    /// </summary>
    private const int FILTER_TYPE_CLASSIFICATION = 2;
    private const int FILTER_TYPE_PRODUCT = 3;

    // wu_category.CategoryType (PMTypes.EnmCatType)
    private const int CATEGORY_TYPE_CLASSIFICATION = (int)EnmCatType.CATEGORY_TYPE_CLASSIFICATION;
    /// <summary>
    /// These mirror EnmCatType, so the SQL filters stay in step with that enum.
    /// </summary>
    private const int CATEGORY_TYPE_PRODUCT_FAMILY = (int)EnmCatType.CATEGORY_TYPE_PRODUCT_FAMILY;
    private const int CATEGORY_TYPE_PRODUCT = (int)EnmCatType.CATEGORY_TYPE_PRODUCT;

    #endregion

    #region Server identity and configuration

    /// <summary>
    /// ServerId is a ref parameter and is left unchanged on any failure path.
    /// </summary>
    public bool GetDssServerID(ref Guid ServerId, ref uint uiErrorCode)
    {
        try
        {
            object obj = ExecuteScalar("SELECT ServerId FROM wu_dss_config LIMIT 1");
            if (obj == null)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            // The scalar may come back as a Guid or as another value. The latter is converted
            // through its string form, so a value that is not a GUID string throws
            // FormatException, which this method does not catch.
            ServerId = obj is Guid ? (Guid)obj : new Guid(obj.ToString());
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>The time the configuration last changed: UTC, whole seconds.</summary>
    public bool GetDssConfigChangeTime(ref DateTime dtLastChange, ref uint uiErrorCode)
    {
        try
        {
            // A null scalar is treated as a missing configuration row.
            object obj = ExecuteScalar("SELECT LastChangeTime FROM wu_dss_config LIMIT 1");
            if (obj == null)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            dtLastChange = UtcFromDb(obj);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    public bool GetDSSConfig(ref DSS_CONF DssConfig, ref uint uiErrorCode)
    {
        try
        {
            // ClientServerProtocolVersion is parsed with new Version. For example, "3.2" gives
            // Major 3 and Minor 2, while a malformed string throws an exception that the catch
            // does not handle.
            List<DSS_CONF> lstConf = Query("SELECT ServerId, LastChangeTime, MaxUpdatesPerRequest, MaxExtendedUpdatesPerRequest, " +
                                           "IsRegRequired, ClientServerProtocolVersion FROM wu_dss_config LIMIT 1",
                reader => new DSS_CONF
                {
                    ServerId = reader.GetGuid(0),
                    dtLastChangeTime = UtcFromDb(reader.GetValue(1)),
                    iMaxUpdatesPerRequest = reader.GetInt32(2),
                    iMaxExtendedUpdatesPerRequest = reader.GetInt32(3),
                    bIsRegRequired = reader.GetBoolean(4),
                    verServerProtocol = new Version(reader.GetString(5))
                });
            // DssConfig keeps the caller's value when no row exists.
            if (lstConf.Count == 0)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            DssConfig = lstConf[0];
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>This server's own base URL (HTTPS when SSL is on and an HTTPS URL is set).</summary>
    public bool GetDssServiceUrl(out string strUrl, out uint uiErrorCode)
    {
        strUrl = null;
        try
        {
            // The SQL picks HttpsUrl only when SslEnabled is 1 and HttpsUrl is neither NULL nor
            // empty. For example, SslEnabled 1 with HttpsUrl '' returns HttpUrl.
            object obj = ExecuteScalar("SELECT IF(SslEnabled = 1 AND IFNULL(HttpsUrl, '') <> '', HttpsUrl, HttpUrl) FROM wu_dss_config LIMIT 1");
            if (obj == null)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            strUrl = obj.ToString();
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>The upstream server; allocates UssConfig when the caller passes null.</summary>
    public bool GetUSSConfig(ref USS_CONFIG UssConfig, ref uint uiErrorCode)
    {
        try
        {
            // UssServerId may be NULL, which maps to Guid.Empty. UssType is cast straight to
            // USSType without a range check.
            List<USS_CONFIG> lstConf = Query("SELECT UssType, UssServerUrl, UssServerId FROM wu_dss_config LIMIT 1",
                reader => new USS_CONFIG
                {
                    ParentServerType = (USSType)reader.GetInt32(0),
                    strServerUrl = reader.GetString(1),
                    ParentServerId = reader.IsDBNull(2) ? Guid.Empty : reader.GetGuid(2)
                });
            if (lstConf.Count == 0)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            UssConfig = lstConf[0];
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>This server's GUID, version, language and rebranding; allocates PmInfo.</summary>
    public bool GetPMServerInformation(ref PMServerInfo PmInfo, ref uint uiErrorCode)
    {
        try
        {
            // The whole object is replaced from the row, so the caller's existing PmInfo is not
            // updated in place.
            List<PMServerInfo> lstInfo = Query("SELECT ServerId, VersionMajor, VersionMinor, LanguageId, RebrandingId FROM wu_dss_config LIMIT 1",
                reader => new PMServerInfo
                {
                    PMServerGuid = reader.GetGuid(0),
                    MajorVer = reader.GetInt32(1),
                    MinorVer = reader.GetInt32(2),
                    LanguageId = reader.GetInt32(3),
                    RebrandingId = reader.GetInt32(4)
                });
            if (lstInfo.Count == 0)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            PmInfo = lstInfo[0];
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>The proxy for outgoing calls; allocates ProxySettings.</summary>
    public bool GetProxySettings(ref bool bIsProxyEnabled, ref InetProxySettings ProxySettings, ref uint uiErrorCode)
    {
        try
        {
            // The lambda sets this captured flag while building the row, so it reflects the single
            // row read. bIsProxyEnabled itself is written only once a row is known to exist.
            bool bEnabled = false;
            List<InetProxySettings> lstProxy = Query("SELECT IsProxyEnabled, ProxyServer, ProxyPort, ProxyAuthEnabled, ProxyUser, ProxyPassword " +
                                                     "FROM wu_dss_config LIMIT 1",
                reader =>
                {
                    bEnabled = reader.GetBoolean(0);
                    return new InetProxySettings
                    {
                        ProxyServer = reader.IsDBNull(1) ? "" : reader.GetString(1),
                        Port = reader.IsDBNull(2) ? 0 : reader.GetInt32(2),
                        IsProxyAuthEnabed = reader.GetBoolean(3),
                        UserName = reader.IsDBNull(4) ? "" : reader.GetString(4),
                        Password = reader.IsDBNull(5) ? "" : reader.GetString(5)
                    };
                });
            if (lstProxy.Count == 0)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            bIsProxyEnabled = bEnabled;
            ProxySettings = lstProxy[0];
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    #endregion

    #region Sync history

    /// <summary>The newest sync-history row; with none, SyncTime is 1970-01-01 UTC ("never synced").</summary>
    public bool GetLastSyncHistory(out SyncHistory History, ref uint uiErrorCode)
    {
        History = null;
        try
        {
            // The second sort key breaks ties between rows with the same SyncTime, so the row with
            // the highest SyncId wins.
            List<SyncHistory> lstHistory = Query("SELECT Status, SyncTime, ErrorCode FROM wu_sync_history ORDER BY SyncTime DESC, SyncId DESC LIMIT 1",
                reader => new SyncHistory
                {
                    SyncStatus = (EnmSyncStatus)reader.GetInt32(0),
                    SyncTime = UtcFromDb(reader.GetValue(1)),
                    uiErrorCode = reader.GetUInt32(2)
                });
            // An empty history still returns true, with status INVALID and error code 0. Callers
            // must test SyncStatus rather than the result to detect "never synced".
            if (lstHistory.Count == 0)
            {
                History = new SyncHistory { SyncStatus = EnmSyncStatus.INVALID, SyncTime = UtcFromDb(null), uiErrorCode = 0 };
            }
            else
            {
                History = lstHistory[0];
            }
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    #endregion

    #region Sync filter and catalogue lists

    /// <summary>Languages changed since dtFromTime.</summary>
    public bool GetAllLanguages(DateTime dtFromTime, out LANGUAGE_INFO[] Languages, out uint uiErrorCode)
    {
        Languages = null;
        try
        {
            // The comparison is inclusive: a language changed exactly at dtFromTime is returned.
            // The time is passed through ClampDate before binding.
            Languages = Query("SELECT LanguageId, ShortLanguage, LongLanguage, Enabled FROM wu_language " +
                              "WHERE LastChangeTime >= @since ORDER BY LanguageId",
                reader => new LANGUAGE_INFO
                {
                    iLanguageId = reader.GetInt32(0),
                    strShortLang = reader.GetString(1),
                    strLongLang = reader.GetString(2),
                    bIsEnabled = reader.GetBoolean(3)
                }, "@since", ClampDate(dtFromTime)).ToArray();
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>Products and product families changed since dtFromTime.</summary>
    public bool GetSyncProductsInfoFromDate(DateTime dtFromTime, out SyncProducts[] Products, out uint uiErrorCode)
    {
        Products = null;
        try
        {
            // Sorting by CategoryType first groups the rows by category type, each group in name
            // order. A NULL ParentId becomes Guid.Empty and a NULL ProdType becomes an empty
            // string.
            Products = Query("SELECT CategoryId, ParentId, Name, ProdType FROM wu_category " +
                             "WHERE CategoryType IN (@family, @product) AND LastChangeTime >= @since ORDER BY CategoryType, Name",
                reader => new SyncProducts
                {
                    ProdID = reader.GetGuid(0),
                    ParentID = reader.IsDBNull(1) ? Guid.Empty : reader.GetGuid(1),
                    ProdName = reader.GetString(2),
                    ProdType = reader.IsDBNull(3) ? "" : reader.GetString(3)
                }, "@family", CATEGORY_TYPE_PRODUCT_FAMILY, "@product", CATEGORY_TYPE_PRODUCT, "@since", ClampDate(dtFromTime)).ToArray();
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>Classifications changed since dtFromTime.</summary>
    public bool GetSyncClassificationsFromDate(DateTime dtFromTime, out SyncCategory[] Categories, out uint uiErrorCode)
    {
        Categories = null;
        try
        {
            // Only rows of the classification category type are returned, sorted by name.
            Categories = Query("SELECT CategoryId, Name FROM wu_category WHERE CategoryType = @type AND LastChangeTime >= @since ORDER BY Name",
                reader => new SyncCategory { CatID = reader.GetGuid(0), CatName = reader.GetString(1) },
                "@type", CATEGORY_TYPE_CLASSIFICATION, "@since", ClampDate(dtFromTime)).ToArray();
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>The saved sync filter; an empty list means "all".</summary>
    public bool GetSyncConfig(out SyncStartConfig SyncConfig, out uint uiErrorCode)
    {
        SyncConfig = null;
        try
        {
            // These lists stay empty when no rows of their type exist, giving empty arrays in
            // SyncConfig.
            List<int> lstLanguages = new List<int>();
            List<Guid> lstCategories = new List<Guid>();
            List<Guid> lstProducts = new List<Guid>();

            foreach (KeyValuePair<int, string> filter in Query("SELECT FilterType, FilterValue FROM pm_sync_filter",
                         reader => new KeyValuePair<int, string>(reader.GetInt32(0), reader.GetString(1))))
            {
                // Rows with any other FilterType are ignored. A FilterValue that does not parse as
                // an int or GUID throws FormatException, which this method does not catch.
                if (filter.Key == FILTER_TYPE_LANGUAGE)
                    lstLanguages.Add(int.Parse(filter.Value));
                else if (filter.Key == FILTER_TYPE_CLASSIFICATION)
                    lstCategories.Add(new Guid(filter.Value));
                else if (filter.Key == FILTER_TYPE_PRODUCT)
                    lstProducts.Add(new Guid(filter.Value));
            }

            SyncConfig = new SyncStartConfig
            {
                Languages = lstLanguages.ToArray(),
                Categories = lstCategories.ToArray(),
                Products = lstProducts.ToArray()
            };
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>Replaces the whole saved sync filter, in one transaction.</summary>
    public bool AddPatchSyncFilters(int[] iLanguages, Guid[] Categories, Guid[] Products, out uint uiErrorCode)
    {
        try
        {
            // If any step throws before Commit, disposing the uncommitted transaction rolls it
            // back, so the delete and the inserts take effect together or not at all.
            using (MySqlTransaction transaction = m_Connection.BeginTransaction())
            {
                // Clearing all rows first means the three arrays fully replace the old filter.
                // Passing null or empty for every array leaves no rows, which GetSyncConfig
                // reports as all-empty lists.
                using (MySqlCommand cmd = CreateCommand("DELETE FROM pm_sync_filter"))
                {
                    cmd.Transaction = transaction;
                    cmd.ExecuteNonQuery();
                }

                List<KeyValuePair<int, string>> lstFilters = new List<KeyValuePair<int, string>>();
                // A null array is treated as empty. Values are written as text, for example
                // language 1033 becomes the row (1, "1033"), in the forms GetSyncConfig parses
                // back.
                foreach (int iLanguage in iLanguages ?? new int[0])
                    lstFilters.Add(new KeyValuePair<int, string>(FILTER_TYPE_LANGUAGE, iLanguage.ToString()));
                foreach (Guid category in Categories ?? new Guid[0])
                    lstFilters.Add(new KeyValuePair<int, string>(FILTER_TYPE_CLASSIFICATION, category.ToString()));
                foreach (Guid product in Products ?? new Guid[0])
                    lstFilters.Add(new KeyValuePair<int, string>(FILTER_TYPE_PRODUCT, product.ToString()));

                foreach (KeyValuePair<int, string> filter in lstFilters)
                {
                    // INSERT IGNORE skips a row that collides with an existing key instead of
                    // failing. A repeated value in the input therefore does not abort the
                    // transaction.
                    using (MySqlCommand cmd = CreateCommand("INSERT IGNORE INTO pm_sync_filter (FilterType, FilterValue) VALUES (@type, @value)",
                                                            "@type", filter.Key, "@value", filter.Value))
                    {
                        // Each command must be bound to the transaction explicitly to take part in
                        // it.
                        cmd.Transaction = transaction;
                        cmd.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    #endregion

    #region Console (EPS) and licence

    /// <summary>The licence the console mapped now gave; false with ERROR_PELVEMEX_RECORD_NOT_FOUND when there is none.</summary>
    public bool GetEPSLicenseInfo(out ProductLicenseInfo LicenseInfo, out uint uiErrorCode)
    {
        LicenseInfo = null;
        try
        {
            // The join keeps only a licence whose EPSServerId matches a row in pm_eps_server, so a
            // licence for a console that is no longer registered is not returned.
            List<ProductLicenseInfo> lstLicense = Query("SELECT EPSServerId, IsExpired, ExpiryDate FROM pm_eps_license " +
                                                        "JOIN pm_eps_server ON pm_eps_server.EPSServerGuid = pm_eps_license.EPSServerId LIMIT 1",
                reader => new ProductLicenseInfo
                {
                    EPSServerID = reader.GetGuid(0),
                    IsExpired = reader.GetBoolean(1),
                    ExpiryDate = UtcFromDb(reader.GetValue(2))
                });
            // Both the missing-licence and missing-console cases end here with
            // ERROR_PELVEMEX_RECORD_NOT_FOUND and a null LicenseInfo.
            if (lstLicense.Count == 0)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            LicenseInfo = lstLicense[0];
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>The console this server is registered with; false with ERROR_PELVEMEX_RECORD_NOT_FOUND when there is none.</summary>
    public bool GetEpsServerInformation(out EPSServerInfo EpsInfo, out uint uiErrorCode)
    {
        EpsInfo = null;
        try
        {
            // A NULL TenantId is returned as null. The other text and number columns are read
            // without NULL checks.
            List<EPSServerInfo> lstEps = Query("SELECT EPSServerGuid, EPSBaseUrl, MajorVer, MinorVer, LanguageId, RebrandingId, TenantId " +
                                               "FROM pm_eps_server LIMIT 1",
                reader => new EPSServerInfo
                {
                    EPSServerGuid = reader.GetGuid(0),
                    EPSBaseUrl = reader.GetString(1),
                    MajorVer = reader.GetInt32(2),
                    MinorVer = reader.GetInt32(3),
                    LanguageId = reader.GetInt32(4),
                    RebrandingId = reader.GetInt32(5),
                    tenantId = reader.IsDBNull(6) ? null : reader.GetString(6)
                });
            // EpsInfo stays null when no console is registered.
            if (lstEps.Count == 0)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            EpsInfo = lstEps[0];
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    #endregion
}
