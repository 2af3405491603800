/*
 * Reads and writes the MySQL tables behind the patch-management interface: sync history, catalogue
 * metadata and EULA choices, the registered console and its licence, the sync schedule, server
 * settings, and the download queue. Every public method works the same way. It runs parameterized
 * statements through the shared Query, ExecuteScalar and ExecuteNonQuery helpers, then sets
 * ERROR_PELVEMEX_SUCCESS and returns true. If a MySqlException is thrown, it sets
 * ERROR_MYSQL_EXCEPTION and returns false; any other exception propagates to the caller. The
 * console, licence and schedule tables are written with REPLACE and a fixed Id of 1. Loops over
 * several updates issue one statement per item with no transaction opened here, so a failure
 * partway through keeps the earlier writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySqlConnector;
using PMTypes;

/// <summary>
/// The members only pmintsrv uses: sync history and filter changes, update metadata and
/// EULAs, the console (EPS) and its licence, the sync schedule, the admin settings, and the
/// download queue that DownloadProxy fills for the download service.
/// </summary>
public partial class DBProvider
{
    #region Sync history and filter

    /// <summary>The newest sync of any status and the newest successful one; with none, status INVALID at 1970-01-01 UTC.</summary>
    public bool GetSyncHistory(out SyncHistory LastSync, out SyncHistory LastSuccessfulSync, out uint uiErrorCode)
    {
        // The out values are set before the try, so on a MySqlException both stay null.
        LastSync = null;
        LastSuccessfulSync = null;
        try
        {
            // Columns are read by position, so both queries below must select Status, SyncTime and
            // ErrorCode in that order.
            Func<MySqlDataReader, SyncHistory> map = reader => new SyncHistory
            {
                SyncStatus = (EnmSyncStatus)reader.GetInt32(0),
                SyncTime = UtcFromDb(reader.GetValue(1)),
                uiErrorCode = reader.GetUInt32(2)
            };
            // A single NoSync instance serves as the fallback for both outputs. With an empty
            // table, LastSync and LastSuccessfulSync are the same object, so changing one changes
            // the other.
            SyncHistory NoSync = new SyncHistory { SyncStatus = EnmSyncStatus.INVALID, SyncTime = UtcFromDb(null), uiErrorCode = 0 };

            // The SyncId tiebreak makes the pick deterministic when two rows share a SyncTime; the
            // row with the higher SyncId wins.
            LastSync = Query("SELECT Status, SyncTime, ErrorCode FROM wu_sync_history ORDER BY SyncTime DESC, SyncId DESC LIMIT 1",
                             map).FirstOrDefault() ?? NoSync;
            LastSuccessfulSync = Query("SELECT Status, SyncTime, ErrorCode FROM wu_sync_history WHERE Status = @completed " +
                                       "ORDER BY SyncTime DESC, SyncId DESC LIMIT 1",
                                       map, "@completed", (int)EnmSyncStatus.COMPLETED).FirstOrDefault() ?? NoSync;
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>Whether the products, classifications, languages or the saved sync filter changed after dtSince.</summary>
    public bool IsNewSyncFilterAvailable(out bool bIsAvailable, DateTime dtSince)
    {
        bIsAvailable = false;
        try
        {
            // The three EXISTS tests are ORed, so one changed row in any table is enough. Each
            // comparison is strict: a change stamped exactly at dtSince does not count.
            object obj = ExecuteScalar("SELECT EXISTS (SELECT 1 FROM wu_category WHERE CategoryType IN (@classification, @family, @product) AND LastChangeTime > @since) " +
                                       "OR EXISTS (SELECT 1 FROM wu_language WHERE LastChangeTime > @since) " +
                                       "OR EXISTS (SELECT 1 FROM pm_sync_filter WHERE ChangedTime > @since)",
                                       "@classification", CATEGORY_TYPE_CLASSIFICATION, "@family", CATEGORY_TYPE_PRODUCT_FAMILY,
                                       "@product", CATEGORY_TYPE_PRODUCT, "@since", ClampDate(dtSince));
            // The scalar is 0 or 1. On a MySqlException this method returns false, but
            // bIsAvailable stays false and no error code is reported.
            bIsAvailable = Convert.ToInt32(obj) != 0;
            return true;
        }
        catch (MySqlException)
        {
            return false;
        }
    }

    #endregion

    #region Update metadata and EULA

    /// <summary>The metadata of the given updates that the catalogue holds.</summary>
    public bool GetUpdateMetadata(UpdateIdentity[] UpdateIds, ref PMUpdateInformation[] MetaData, ref uint uiErrorCode)
    {
        // MetaData and uiErrorCode are ref parameters and are only assigned on success, so after a
        // MySqlException the caller's array is unchanged.
        try
        {
            List<PMUpdateInformation> lstMetaData = new List<PMUpdateInformation>();
            foreach (UpdateIdentity UpdateId in UpdateIds)
            {
                // The row mapper below sets iRevisionId as a side effect. Later queries read it
                // only after Query has returned, and it is declared anew for each update.
                int iRevisionId = 0;
                // The last column is 1 when the revision has no linked file with IsDownloaded = 0;
                // a revision with no files at all also gives 1. Text columns that are NULL become
                // "".
                PMUpdateInformation Info = Query("SELECT RevisionId, Title, Description, EulaUrl, BulletinId, KBArticleId, MoreInfoUrl, MsrcSeverity, " +
                                                 "Vendor, MaxDownloadSize, NOT EXISTS (SELECT 1 FROM wu_file_for_revision fr JOIN wu_file f ON f.FileDigest = fr.FileDigest " +
                                                 "WHERE fr.RevisionId = r.RevisionId AND f.IsDownloaded = 0) " +
                                                 "FROM wu_revision r WHERE UpdateId = @id AND RevisionNumber = @rev",
                    reader =>
                    {
                        iRevisionId = reader.GetInt32(0);
                        return new PMUpdateInformation
                        {
                            UpdateID = UpdateId,
                            Title = reader.IsDBNull(1) ? "" : reader.GetString(1),
                            Desc = reader.IsDBNull(2) ? "" : reader.GetString(2),
                            EulaURL = reader.IsDBNull(3) ? "" : reader.GetString(3),
                            BulletinId = reader.IsDBNull(4) ? "" : reader.GetString(4),
                            KBID = reader.IsDBNull(5) ? "" : reader.GetString(5),
                            ReferenceUrl = reader.IsDBNull(6) ? "" : reader.GetString(6),
                            Severity = (UpdtSeverity)reader.GetInt32(7),
                            Vendor = reader.IsDBNull(8) ? "" : reader.GetString(8),
                            MaxDownloadSize = reader.GetInt64(9),
                            IsPatchDownloaded = reader.GetBoolean(10)
                        };
                    }, "@id", UpdateId.UpdateID.ToString(), "@rev", UpdateId.RevisionNumber).FirstOrDefault();
                // An update that is not in the catalogue is skipped silently. MetaData can
                // therefore be shorter than UpdateIds, and callers must match entries by UpdateID
                // rather than by position.
                if (Info == null)
                    continue;

                // Category names for one type, sorted by name. The helper is called once each for
                // classifications, products and product families.
                Func<int, string[]> categoryNames = iType => Query("SELECT c.Name FROM wu_revision_in_category rc JOIN wu_category c ON c.CategoryId = rc.CategoryId " +
                                                                   "WHERE rc.RevisionId = @revid AND c.CategoryType = @type ORDER BY c.Name",
                                                                   reader => reader.GetString(0), "@revid", iRevisionId, "@type", iType).ToArray();
                Info.Classifications = categoryNames(CATEGORY_TYPE_CLASSIFICATION);
                Info.Applications = categoryNames(CATEGORY_TYPE_PRODUCT);
                Info.AppFamily = categoryNames(CATEGORY_TYPE_PRODUCT_FAMILY);
                Info.CVEIDs = Query("SELECT CveId FROM wu_update_cve WHERE RevisionId = @revid ORDER BY CveId",
                                    reader => reader.GetString(0), "@revid", iRevisionId).ToArray();
                // The LEFT JOIN keeps a superseded update even when the catalogue has no latest
                // revision for it; that entry gets RevisionNumber 0 and an empty title.
                Info.Superseded = Query("SELECT s.SupersededUpdateId, r.RevisionNumber, r.Title FROM wu_supersedence s " +
                                        "LEFT JOIN wu_revision r ON r.UpdateId = s.SupersededUpdateId AND r.IsLatestRevision = 1 WHERE s.RevisionId = @revid",
                    reader => new UpdateIdTitle
                    {
                        UpdateId = new UpdateIdentity { UpdateID = reader.GetGuid(0), RevisionNumber = reader.IsDBNull(1) ? 0 : reader.GetInt32(1) },
                        Title = reader.IsDBNull(2) ? "" : reader.GetString(2)
                    }, "@revid", iRevisionId).ToArray();
                // The lookup runs by the requested UpdateId, not the revision, and keeps only
                // superseding rows whose revision is the latest. The inner join drops anything
                // without a wu_revision row.
                Info.Superseding = Query("SELECT r.UpdateId, r.RevisionNumber, r.Title FROM wu_supersedence s JOIN wu_revision r ON r.RevisionId = s.RevisionId " +
                                         "WHERE s.SupersededUpdateId = @id AND r.IsLatestRevision = 1",
                    reader => new UpdateIdTitle
                    {
                        UpdateId = new UpdateIdentity { UpdateID = reader.GetGuid(0), RevisionNumber = reader.GetInt32(1) },
                        Title = reader.IsDBNull(2) ? "" : reader.GetString(2)
                    }, "@id", UpdateId.UpdateID.ToString()).ToArray();
                lstMetaData.Add(Info);
            }
            MetaData = lstMetaData.ToArray();
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>The latest revisions of the software updates changed after dtSince.</summary>
    public bool GetUpdateIdsForMetadata(DateTime dtSince, ref UpdateIdentity[] UpdateIds, ref uint uiErrorCode)
    {
        try
        {
            // Only software updates at their latest revision qualify. Results come oldest change
            // first, with RevisionId breaking ties. A row changed exactly at dtSince is excluded.
            UpdateIds = Query("SELECT UpdateId, RevisionNumber FROM wu_revision WHERE UpdateTypeId = @software AND IsLatestRevision = 1 " +
                              "AND LastChangeTime > @since ORDER BY LastChangeTime, RevisionId",
                reader => new UpdateIdentity { UpdateID = reader.GetGuid(0), RevisionNumber = reader.GetInt32(1) },
                "@software", UPDATE_TYPE_SOFTWARE, "@since", ClampDate(dtSince)).ToArray();
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>One EULA URL per given update; ErrorCode ERROR_PELVEMEX_RECORD_NOT_FOUND for an update the catalogue lacks.</summary>
    public bool GetUpdateEulaURL(UpdateIdentity[] UpdateIds, ref UpdateEulaURLInfo[] EulaInfos, ref uint uiErrorCode)
    {
        try
        {
            // Unlike GetUpdateMetadata, this returns one entry per input, in input order, even for
            // unknown updates. The method as a whole still succeeds; each entry carries its own
            // ErrorCode.
            List<UpdateEulaURLInfo> lstEulaInfos = new List<UpdateEulaURLInfo>();
            foreach (UpdateIdentity UpdateId in UpdateIds)
            {
                // IFNULL turns a NULL EulaUrl into "", so GetString never reads a NULL. A found
                // update without a EULA then differs from a missing one only by ErrorCode.
                List<string> lstUrls = Query("SELECT IFNULL(EulaUrl, '') FROM wu_revision WHERE UpdateId = @id AND RevisionNumber = @rev",
                                             reader => reader.GetString(0), "@id", UpdateId.UpdateID.ToString(), "@rev", UpdateId.RevisionNumber);
                lstEulaInfos.Add(new UpdateEulaURLInfo
                {
                    UpdateId = UpdateId.UpdateID,
                    RevisionNumber = UpdateId.RevisionNumber,
                    EulaURL = lstUrls.Count == 0 ? "" : lstUrls[0],
                    ErrorCode = lstUrls.Count == 0 ? (int)ERROR_PELVEMEX_RECORD_NOT_FOUND : (int)ERROR_PELVEMEX_SUCCESS
                });
            }
            EulaInfos = lstEulaInfos.ToArray();
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>
    /// Stores one accept or decline per update, stamped with the database server's UTC time. It
    /// does not check that the update is in the catalogue.
    /// </summary>
    public bool SetEulaStatusForUpdateIDs(UpdateIDEulaStatus[] EulaStatus, ref uint uiErrorCode)
    {
        try
        {
            foreach (UpdateIDEulaStatus Status in EulaStatus)
            {
                // REPLACE deletes any row that clashes on a unique key and inserts the new one.
                // Repeating the call therefore leaves the latest decision and time.
                ExecuteNonQuery("REPLACE INTO pm_eula_acceptance (UpdateId, RevisionNumber, IsAccepted, ChangedTime) VALUES (@id, @rev, @accepted, UTC_TIMESTAMP())",
                                "@id", Status.UpdateId.UpdateID.ToString(), "@rev", Status.UpdateId.RevisionNumber, "@accepted", Status.IsEulaAccepted);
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

    /// <summary>Saves the console this server is registered with; null removes it.</summary>
    public bool SaveEpsServerInfo(EPSServerInfo EpsInfo, ref uint uiErrorCode)
    {
        try
        {
            if (EpsInfo == null)
            {
                // Deleting every row means GetEPSServiceUrl then returns false with
                // ERROR_PELVEMEX_NO_EPS_PM_MAPPING.
                ExecuteNonQuery("DELETE FROM pm_eps_server");
            }
            else
            {
                // Id is always 1, so REPLACE overwrites the single stored console instead of
                // adding a second row.
                ExecuteNonQuery("REPLACE INTO pm_eps_server (Id, EPSServerGuid, EPSBaseUrl, MajorVer, MinorVer, LanguageId, RebrandingId, TenantId) " +
                                "VALUES (1, @guid, @url, @major, @minor, @lang, @rebrand, @tenant)",
                                "@guid", EpsInfo.EPSServerGuid.ToString(), "@url", EpsInfo.EPSBaseUrl, "@major", EpsInfo.MajorVer,
                                "@minor", EpsInfo.MinorVer, "@lang", EpsInfo.LanguageId, "@rebrand", EpsInfo.RebrandingId, "@tenant", EpsInfo.tenantId);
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

    /// <summary>
    /// Keeps a single licence row (Id 1). A null LicenseInfo throws before any SQL runs, and that
    /// exception is not caught here.
    /// </summary>
    public bool SetEPSLicenseInfo(ProductLicenseInfo LicenseInfo, ref uint uiErrorCode)
    {
        try
        {
            ExecuteNonQuery("REPLACE INTO pm_eps_license (Id, EPSServerId, IsExpired, ExpiryDate) VALUES (1, @eps, @expired, @expiry)",
                            "@eps", LicenseInfo.EPSServerID.ToString(), "@expired", LicenseInfo.IsExpired, "@expiry", ClampDate(LicenseInfo.ExpiryDate));
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>The base URL of the console; false with ERROR_PELVEMEX_NO_EPS_PM_MAPPING when no console is registered.</summary>
    public bool GetEPSServiceUrl(out string strEpsBaseUrl, out uint uiErrorCode)
    {
        strEpsBaseUrl = null;
        try
        {
            // No ORDER BY is given, which is fine because SaveEpsServerInfo keeps at most the one
            // row with Id 1.
            object obj = ExecuteScalar("SELECT EPSBaseUrl FROM pm_eps_server LIMIT 1");
            if (obj == null)
            {
                uiErrorCode = ERROR_PELVEMEX_NO_EPS_PM_MAPPING;
                return false;
            }
            strEpsBaseUrl = obj.ToString();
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

    #region Sync schedule

    /// <summary>The sync schedule; with none stored, disabled with an empty schedule.</summary>
    public bool GetSyncShedule(out bool bIsEnabled, out EventScheduler Scheduler, out uint uiErrorCode)
    {
        // C# lambdas cannot capture out parameters, so the mapper writes to the local bEnabled,
        // which is copied to bIsEnabled afterwards.
        bool bEnabled = false;
        bIsEnabled = false;
        Scheduler = null;
        try
        {
            Scheduler = Query("SELECT Enabled, Day, StartTime, RepeatBy FROM pm_sync_schedule LIMIT 1",
                reader =>
                {
                    bEnabled = reader.GetBoolean(0);
                    return new EventScheduler { Day = reader.GetInt32(1), StartTime = reader.GetString(2), RepeatBy = (ScheduleFrequency)reader.GetInt32(3) };
                }).FirstOrDefault() ?? new EventScheduler { Day = 0, StartTime = "", RepeatBy = ScheduleFrequency.WEEKLY };
            bIsEnabled = bEnabled;
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>
    /// Saving a schedule always sets Enabled to 1 and overwrites the single row (Id 1). A null
    /// StartTime is stored as "", and a null Scheduler throws outside the catch.
    /// </summary>
    public bool AddSyncShedule(EventScheduler Scheduler, ref uint uiErrorCode)
    {
        try
        {
            ExecuteNonQuery("REPLACE INTO pm_sync_schedule (Id, Enabled, Day, StartTime, RepeatBy) VALUES (1, 1, @day, @start, @repeat)",
                            "@day", Scheduler.Day, "@start", Scheduler.StartTime ?? "", "@repeat", (int)Scheduler.RepeatBy);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>Turns the sync schedule off; its day and time stay stored.</summary>
    public bool RemoveSyncSchedule(ref uint uiErrorCode)
    {
        try
        {
            // There is no WHERE clause. With no schedule stored, nothing changes and the call
            // still reports success.
            ExecuteNonQuery("UPDATE pm_sync_schedule SET Enabled = 0");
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

    #region Admin settings

    /// <summary>Saves the admin settings; Settings.ServerGuid (always empty) leaves the server id as it is, null ProxySettings turns the proxy off.</summary>
    public bool SetPMServerSettings(PM_SERVER_SETTINGS Settings, ref uint uiErrorCode)
    {
        try
        {
            // A null Settings throws here, outside the catch.
            InetProxySettings Proxy = Settings.ProxySettings;
            // Each proxy column is wrapped in IF(@proxy, new, old). With ProxySettings null, only
            // IsProxyEnabled becomes 0 and the previous server, port, user and password stay
            // stored. There is no WHERE clause, so every config row is updated.
            ExecuteNonQuery("UPDATE wu_dss_config SET SslEnabled = @ssl, ServicePort = @port, DownloadAboveSeverity = @severity, " +
                            "UssType = @usstype, UssServerUrl = @ussurl, UssServerId = @ussid, IsProxyEnabled = @proxy, " +
                            "ProxyServer = IF(@proxy, @proxyserver, ProxyServer), ProxyPort = IF(@proxy, @proxyport, ProxyPort), " +
                            "ProxyAuthEnabled = IF(@proxy, @proxyauth, ProxyAuthEnabled), ProxyUser = IF(@proxy, @proxyuser, ProxyUser), " +
                            "ProxyPassword = IF(@proxy, @proxypassword, ProxyPassword)",
                            "@ssl", Settings.bSSLEnabled, "@port", Settings.iServicePort, "@severity", Settings.DownloadAboveSeverity,
                            "@usstype", (int)Settings.ParentSrvrType, "@ussurl", Settings.ParentUpdateServer ?? "",
                            "@ussid", Settings.ParentServerId == Guid.Empty ? null : Settings.ParentServerId.ToString(),
                            "@proxy", Proxy != null, "@proxyserver", Proxy == null ? null : Proxy.ProxyServer,
                            "@proxyport", Proxy == null ? 0 : Proxy.Port, "@proxyauth", Proxy != null && Proxy.IsProxyAuthEnabed,
                            "@proxyuser", Proxy == null ? null : Proxy.UserName, "@proxypassword", Proxy == null ? null : Proxy.Password);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>Saves the parent (upstream) server; strServerGuid is empty or a GUID.</summary>
    public bool SetUssServer(string strServerUrl, USSType ServerType, string strServerGuid, ref uint uiErrorCode)
    {
        // A null strServerGuid throws on .Length before the try. An empty string, or one that
        // parses to the all-zero Guid, stores NULL as the server id.
        Guid ServerId = Guid.Empty;
        if (strServerGuid.Length != 0 && !Guid.TryParse(strServerGuid, out ServerId))
        {
            // A non-empty string that is not a GUID is rejected before any SQL runs.
            uiErrorCode = ERROR_PELVEMEX_INVALID_PARAMETER;
            return false;
        }
        try
        {
            ExecuteNonQuery("UPDATE wu_dss_config SET UssType = @type, UssServerUrl = @url, UssServerId = @id",
                            "@type", (int)ServerType, "@url", strServerUrl, "@id", ServerId == Guid.Empty ? null : ServerId.ToString());
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>
    /// Severity is only assigned on success. With no config row, the method returns false with
    /// ERROR_PELVEMEX_RECORD_NOT_FOUND.
    /// </summary>
    public bool GetAutoDownloadAboveSeverity(ref UpdtSeverity Severity, ref uint uiErrorCode)
    {
        try
        {
            object obj = ExecuteScalar("SELECT DownloadAboveSeverity FROM wu_dss_config LIMIT 1");
            if (obj == null)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            // The stored integer is cast to UpdtSeverity without a range check, so an unlisted
            // value passes through unchanged.
            Severity = (UpdtSeverity)Convert.ToInt32(obj);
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

    #region Download queue

    /// <summary>Forgets every stored BITS job id, so that no download resumes against the old parent server.</summary>
    public bool ClearJobIdsForAll(ref uint uiErrorCode)
    {
        try
        {
            // The two tables are cleared by separate statements. If the second one fails, the
            // first stays cleared and the method returns false.
            ExecuteNonQuery("UPDATE pm_download_queue SET BitsJobId = NULL");
            ExecuteNonQuery("UPDATE pm_download_digest_queue SET BitsJobId = NULL");
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>
    /// Queues the updates the catalogue knows (a stopped or failed one again) and hands back each
    /// one's queue status (PMTypes.EnmDOWNLOAD_Q_STATUS); ltMissing gets the ones it does not know.
    /// </summary>
    public bool QueueUpdatesToDownload(UpdateIdentity[] UpdateIds, out List<UpdateIdentityStatus> ltStatus, out List<UpdateIdentity> ltMissing, out uint uiErrorCode)
    {
        // The lists are created before the try, so after a MySqlException they still hold the
        // results for the updates handled before the failure.
        ltStatus = new List<UpdateIdentityStatus>();
        ltMissing = new List<UpdateIdentity>();
        try
        {
            foreach (UpdateIdentity UpdateId in UpdateIds)
            {
                string strId = UpdateId.UpdateID.ToString();
                // Only exact (UpdateId, RevisionNumber) pairs in wu_revision are queued. Any other
                // pair goes to ltMissing with no queue row and no status entry.
                if (ExecuteScalar("SELECT 1 FROM wu_revision WHERE UpdateId = @id AND RevisionNumber = @rev", "@id", strId, "@rev", UpdateId.RevisionNumber) == null)
                {
                    ltMissing.Add(UpdateId);
                    continue;
                }
                // When the insert collides on a unique key, the existing row is reset only if it
                // is STOPPED or ERROR. For example, a STOPPED row becomes ADDED with ErrorCode 0,
                // RetryCount 0 and a fresh QueuedTime, while an ACTIVE row is left as it is. MySQL
                // applies these assignments left to right, and each one sees the values already
                // set, so Status must stay last; otherwise the earlier IF tests would see ADDED.
                ExecuteNonQuery("INSERT INTO pm_download_queue (UpdateId, RevisionNumber, Status, ErrorCode, QueuedTime) VALUES (@id, @rev, @added, 0, UTC_TIMESTAMP()) " +
                                "ON DUPLICATE KEY UPDATE ErrorCode = IF(Status IN (@stopped, @error), 0, ErrorCode), " +
                                "QueuedTime = IF(Status IN (@stopped, @error), UTC_TIMESTAMP(), QueuedTime), " +
                                "RetryCount = IF(Status IN (@stopped, @error), 0, RetryCount), " +
                                "Status = IF(Status IN (@stopped, @error), @added, Status)",
                                "@id", strId, "@rev", UpdateId.RevisionNumber, "@added", (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ADDED,
                                "@stopped", (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_STOPPED, "@error", (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ERROR);
                // The status is read back after the upsert, so it reports the row's actual state;
                // an already ACTIVE download is returned as ACTIVE, not ADDED.
                ltStatus.Add(new UpdateIdentityStatus
                {
                    UpdateID = UpdateId.UpdateID,
                    RevisionNumber = UpdateId.RevisionNumber,
                    DownloadStatus = Convert.ToInt32(ExecuteScalar("SELECT Status FROM pm_download_queue WHERE UpdateId = @id AND RevisionNumber = @rev",
                                                                   "@id", strId, "@rev", UpdateId.RevisionNumber))
                });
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

    /// <summary>Stops the given updates' downloads that are queued, suspended or active.</summary>
    public bool StopUpdatesDownload(UpdateIdentity[] UpdateIds, out uint uiErrorCode)
    {
        try
        {
            foreach (UpdateIdentity UpdateId in UpdateIds)
            {
                // Only ADDED, SUSPENDED or ACTIVE rows move to STOPPED and get a new UpdatedTime.
                // Rows in any other status, and updates that are not queued, are left alone with
                // no per-item result. A stopped row can be queued again through
                // QueueUpdatesToDownload.
                ExecuteNonQuery("UPDATE pm_download_queue SET Status = @stopped, UpdatedTime = UTC_TIMESTAMP() " +
                                "WHERE UpdateId = @id AND RevisionNumber = @rev AND Status IN (@added, @suspended, @active)",
                                "@stopped", (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_STOPPED, "@id", UpdateId.UpdateID.ToString(),
                                "@rev", UpdateId.RevisionNumber, "@added", (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ADDED,
                                "@suspended", (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_SUSPENDED, "@active", (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ACTIVE);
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
}
