/*
 * Backs a download service and its queue worker with MySQL reads and writes. These cover the
 * settings in wu_dss_config, the notify flags for sync history and events, and two download
 * queues, one keyed by update identity and one by file digest. Queue rows move between status
 * values in SQL. TakeQueuedDownloads marks Added rows Active, and SetStatus or SetDigestStatus
 * records a status with NotifyPending set. RetryDownloadLater either returns a row to Added or
 * ends it in Error. GetNotifyPendingDownloads then lists finished rows for ClearNotifyPending or
 * RemoveFinishedDigests. Database exceptions are caught and returned as false.
 */
using System;
using System.Collections.Generic;
using PMTypes;

/// <summary>
/// The download service's (pmdwnsrv) members, and the download-queue reads and writes DownloadProxy makes.
/// </summary>
public partial class DBProvider
{
    #region Constants

    // PMTypes.EnmSyncStatus values kept in wu_sync_history.Status.
    private const int SYNC_STATUS_ABORTED = (int)EnmSyncStatus.ABORTED;
    /// <summary>
    /// These are the ints that ModifySyncHistory writes to and matches in wu_sync_history.Status.
    /// </summary>
    private const int SYNC_STATUS_IN_PROGRESS = (int)EnmSyncStatus.IN_PROGRESS;

    // A client's cached sync state outlives its cookie (24 hours) by nothing.
    private const int CLIENT_CACHE_MAX_AGE_HOURS = 24;

    #endregion

    #region Download service settings

    /// <summary>
    /// iThreadCount is passed by ref and changes only on success, so the caller's value stays when
    /// the row is missing or the read fails.
    /// </summary>
    public bool GetDownloadThreadCount(ref int iThreadCount, ref uint uiErrorCode)
    {
        try
        {
            object obj = ExecuteScalar("SELECT SrvThreadCount FROM wu_dss_config LIMIT 1");
            if (obj == null)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            iThreadCount = Convert.ToInt32(obj);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>Seconds the download service waits between checks of the queue.</summary>
    public bool GetDownloadCheckTimeout(ref uint uiTimeout)
    {
        // There is no error code here: a missing row, a failure, or a value that Convert cannot
        // turn into a uint, such as a negative one, all return false and leave uiTimeout as it
        // was.
        try
        {
            object obj = ExecuteScalar("SELECT DownloadCheckMaxTimeout FROM wu_dss_config LIMIT 1");
            if (obj == null)
            {
                return false;
            }
            uiTimeout = Convert.ToUInt32(obj);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    #endregion

    #region Sync history

    /// <summary>Closes, as aborted, the syncs left in progress when no sync is running.</summary>
    public bool ModifySyncHistory(ref uint uiErrorCode)
    {
        try
        {
            // Every in-progress row is closed, whichever sync it belongs to, so a call made while
            // a sync runs would mark that sync aborted as well.
            ExecuteNonQuery("UPDATE wu_sync_history SET Status = @aborted WHERE Status = @inProgress",
                            "@aborted", SYNC_STATUS_ABORTED, "@inProgress", SYNC_STATUS_IN_PROGRESS);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXECUTE_NONQUERY;
            return false;
        }
    }

    /// <summary>True when a completed sync is still to be reported; iSyncId names it for SetSyncNotified.</summary>
    public bool GetSyncNotifyPending(ref int iSyncId, ref uint uiErrorCode)
    {
        try
        {
            // Only the newest pending sync is returned. Because SetSyncNotified clears every id up
            // to that one, a single report also covers the older ones. Example: pending syncs 4
            // and 7 return 7, and SetSyncNotified(7) clears both.
            object obj = ExecuteScalar("SELECT SyncId FROM wu_sync_history WHERE Notify = 1 ORDER BY SyncId DESC LIMIT 1");
            if (obj == null)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            iSyncId = Convert.ToInt32(obj);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>Marks the given sync, and any older one still pending, as reported.</summary>
    public bool SetSyncNotified(int iSyncId)
    {
        try
        {
            // This returns true even when no row matched.
            ExecuteNonQuery("UPDATE wu_sync_history SET Notify = 0 WHERE Notify = 1 AND SyncId <= @id", "@id", iSyncId);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    #endregion

    #region Events

    public bool GetEventsToNotify(List<PmEventInfo> lstEvents, out uint uiErrorCode)
    {
        try
        {
            // Incidents come back oldest first. Query returns a complete list before AddRange
            // runs, so after a failure lstEvents holds only what the caller put in. Entries are
            // appended and never cleared, and a null list throws, so the call returns false.
            lstEvents.AddRange(Query("SELECT EventCode, EventErrorCode, IncidentDate FROM pm_event WHERE Notified = 0 ORDER BY IncidentDate",
                                     r => new PmEventInfo
                                     {
                                         uiEventCode = Convert.ToUInt32(r["EventCode"]),
                                         uiEventErrorCode = Convert.ToUInt32(r["EventErrorCode"]),
                                         dtIncidentDate = UtcFromDb(r["IncidentDate"])
                                     }));
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    public bool SetEventNotified(uint uiEventCode, ref uint uiErrorCode)
    {
        try
        {
            // Every row with this event code is marked, not a single incident. No matching row
            // still counts as success.
            ExecuteNonQuery("UPDATE pm_event SET Notified = 1 WHERE EventCode = @code", "@code", uiEventCode);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXECUTE_NONQUERY;
            return false;
        }
    }

    #endregion

    #region Updates and client cache

    /// <summary>bIsNonMS: the revision is locally published; an update unknown here is not.</summary>
    public bool CheckLocallyPublished(UpdateIdentity UpdateId, out bool bIsNonMS, out uint uiErrorCode)
    {
        bIsNonMS = false;
        try
        {
            // UpdateId is bound as the Guid's default string form, the same way the client-sync
            // queries bind it.
            object obj = ExecuteScalar("SELECT IsLocallyPublished FROM wu_revision WHERE UpdateId = @id AND RevisionNumber = @rev",
                                       "@id", UpdateId.UpdateID.ToString(), "@rev", UpdateId.RevisionNumber);
            bIsNonMS = (obj != null) && Convert.ToBoolean(obj);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>Sets the queued update's status and error code; its result is then pending notification.</summary>
    public bool SetStatus(UpdateIdentity UpdateId, EnmDOWNLOAD_Q_STATUS Status, int iErrorCode, ref uint uiErrorCode)
    {
        try
        {
            int iRows = ExecuteNonQuery("UPDATE pm_download_queue SET Status = @status, ErrorCode = @err, NotifyPending = 1, UpdatedTime = UTC_TIMESTAMP() " +
                                        "WHERE UpdateId = @id AND RevisionNumber = @rev",
                                        "@status", (int)Status, "@err", iErrorCode,
                                        "@id", UpdateId.UpdateID.ToString(), "@rev", UpdateId.RevisionNumber);
            // When no row matches, meaning the identity is not queued, the result is
            // RECORD_NOT_FOUND and false.
            uiErrorCode = (iRows == 0) ? ERROR_PELVEMEX_RECORD_NOT_FOUND : ERROR_PELVEMEX_SUCCESS;
            return iRows != 0;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXECUTE_NONQUERY;
            return false;
        }
    }

    /// <summary>Deletes the client sync state not touched for a day.</summary>
    public bool CleanUpClientCache(out uint uiErrorCode)
    {
        try
        {
            // Rows whose ModifiedTime is NULL are never deleted, because a comparison with NULL is
            // not true. The cache save methods refresh ModifiedTime, so a client that keeps
            // syncing keeps its rows.
            ExecuteNonQuery("DELETE FROM wu_cached_updates WHERE ModifiedTime < UTC_TIMESTAMP() - INTERVAL @hours HOUR",
                            "@hours", CLIENT_CACHE_MAX_AGE_HOURS);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXECUTE_NONQUERY;
            return false;
        }
    }

    #endregion

    #region Download queue (DownloadProxy)

    private const int Q_ADDED = (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ADDED;
    private const int Q_SUSPENDED = (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_SUSPENDED;
    private const int Q_ACTIVE = (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ACTIVE;
    private const int Q_ERROR = (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ERROR;
    private const int Q_COMPLETED = (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_COMPLETED;

    /// <summary>
    /// Only these constant names are joined into SQL text; the statuses stay as parameters.
    /// </summary>
    private static readonly string[] DOWNLOAD_QUEUES = { "pm_download_queue", "pm_download_digest_queue" };

    /// <summary>Moves every row in iFromStatus (and iOrStatus) of both queues to iToStatus.</summary>
    internal bool MoveQueuedDownloads(int iFromStatus, int iOrStatus, int iToStatus, out uint uiErrorCode)
    {
        try
        {
            // These are two separate statements, so if the second table's update throws, the first
            // table's rows stay moved while the call returns false.
            foreach (string strTable in DOWNLOAD_QUEUES)
                ExecuteNonQuery("UPDATE " + strTable + " SET Status = @to WHERE Status IN (@from, @or)",
                                "@to", iToStatus, "@from", iFromStatus, "@or", iOrStatus);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXECUTE_NONQUERY;
            return false;
        }
    }

    internal bool ResetDownloadQueue(out uint uiErrorCode)
    {
        // Active and Suspended rows go back to Added, where TakeQueuedDownloads can pick them up
        // again.
        return MoveQueuedDownloads(Q_ACTIVE, Q_SUSPENDED, Q_ADDED, out uiErrorCode);
    }

    internal bool SuspendActiveDownloads(out uint uiErrorCode)
    {
        // Passing Active twice makes the move apply to that one status.
        return MoveQueuedDownloads(Q_ACTIVE, Q_ACTIVE, Q_SUSPENDED, out uiErrorCode);
    }

    /// <summary>
    /// Takes up to iMaxCount queued updates and the queued digests, marking them active. A row that
    /// failed transiently waits DownloadRetryTimeoutValue seconds before it is taken again.
    /// </summary>
    internal bool TakeQueuedDownloads(int iMaxCount, out List<UpdateIdentity> lstUpdateIds, out List<byte[]> lstDigests, out uint uiErrorCode)
    {
        lstUpdateIds = null;
        lstDigests = null;
        try
        {
            // Rows that have never been retried are due at once. A retried row is due once its
            // UpdatedTime is at least DownloadRetryTimeoutValue seconds old, and
            // RetryDownloadLater resets that time on each failure. Example: a timeout of 300 and a
            // failure at time T make the row due from T plus 300 seconds. A NULL setting counts as
            // 0.
            const string strDue = "Status = @added AND (RetryCount = 0 OR UpdatedTime <= UTC_TIMESTAMP() - INTERVAL " +
                                  "(SELECT COALESCE(DownloadRetryTimeoutValue, 0) FROM wu_dss_config LIMIT 1) SECOND)";
            // The oldest queued rows come first, up to iMaxCount. @added is bound as its own pair
            // because strDue names it.
            lstUpdateIds = Query("SELECT UpdateId, RevisionNumber FROM pm_download_queue WHERE " + strDue + " ORDER BY QueuedTime LIMIT @max",
                                 r => new UpdateIdentity { StrUpdateID = Convert.ToString(r["UpdateId"]), RevisionNumber = Convert.ToInt32(r["RevisionNumber"]) },
                                 "@added", Q_ADDED, "@max", iMaxCount);
            // Each taken row is marked Active by its own statement. If one statement throws,
            // lstUpdateIds still holds every row read and the earlier rows are already Active,
            // while the call returns false.
            foreach (UpdateIdentity UpdateId in lstUpdateIds)
                ExecuteNonQuery("UPDATE pm_download_queue SET Status = @active WHERE UpdateId = @id AND RevisionNumber = @rev",
                                "@active", Q_ACTIVE, "@id", UpdateId.UpdateID.ToString(), "@rev", UpdateId.RevisionNumber);

            // Digests are taken 100 at a time, whatever iMaxCount is.
            lstDigests = Query("SELECT FileDigest FROM pm_download_digest_queue WHERE " + strDue + " ORDER BY QueuedTime LIMIT 100",
                               r => (byte[])r["FileDigest"], "@added", Q_ADDED);
            foreach (byte[] digest in lstDigests)
                ExecuteNonQuery("UPDATE pm_download_digest_queue SET Status = @active WHERE FileDigest = @digest",
                                "@active", Q_ACTIVE, "@digest", digest);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>
    /// NULLIF turns an empty UssUrl into NULL so that COALESCE falls back to MUUrl. If both are
    /// NULL, Url is NULL.
    /// </summary>
    private const string SELECT_DOWNLOAD_FILE = "SELECT f.FileDigest, f.FileName, COALESCE(NULLIF(f.UssUrl, ''), f.MUUrl) AS Url FROM wu_file f ";

    private static DownloadFileInfo ReadDownloadFile(MySqlConnector.MySqlDataReader r)
    {
        // Convert.ToString turns a NULL column into an empty string, so a file with no URL gets ""
        // rather than null.
        return new DownloadFileInfo { FileDigest = (byte[])r["FileDigest"], strFileName = Convert.ToString(r["FileName"]), strUrl = Convert.ToString(r["Url"]) };
    }

    /// <summary>Every file of the update's revision; false with RECORD_NOT_FOUND when the revision is unknown here.</summary>
    internal bool GetUpdateFiles(UpdateIdentity UpdateId, out List<DownloadFileInfo> lstFiles, out uint uiErrorCode)
    {
        lstFiles = null;
        try
        {
            // The revision is looked up first so that an unknown identity is told apart from a
            // known revision that has no files, which gives an empty list and success.
            object obj = ExecuteScalar("SELECT RevisionId FROM wu_revision WHERE UpdateId = @id AND RevisionNumber = @rev",
                                       "@id", UpdateId.UpdateID.ToString(), "@rev", UpdateId.RevisionNumber);
            if (obj == null)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            lstFiles = Query(SELECT_DOWNLOAD_FILE + "JOIN wu_file_for_revision fr ON fr.FileDigest = f.FileDigest WHERE fr.RevisionId = @revId",
                             ReadDownloadFile, "@revId", obj);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>The file with this digest; false with RECORD_NOT_FOUND when it is unknown here.</summary>
    internal bool GetFileByDigest(byte[] digest, out DownloadFileInfo FileInfo, out uint uiErrorCode)
    {
        FileInfo = null;
        try
        {
            List<DownloadFileInfo> lstFiles = Query(SELECT_DOWNLOAD_FILE + "WHERE f.FileDigest = @digest", ReadDownloadFile, "@digest", digest);
            // If there is more than one row for the digest, the first row read is used.
            if (lstFiles.Count == 0)
            {
                uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                return false;
            }
            FileInfo = lstFiles[0];
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    internal bool SetFileDownloaded(byte[] digest, out uint uiErrorCode)
    {
        try
        {
            // An unknown digest updates nothing and still counts as success.
            ExecuteNonQuery("UPDATE wu_file SET IsDownloaded = 1 WHERE FileDigest = @digest", "@digest", digest);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXECUTE_NONQUERY;
            return false;
        }
    }

    /// <summary>The queued digest's final status and error code; its result is then pending clean-up.</summary>
    internal bool SetDigestStatus(byte[] digest, EnmDOWNLOAD_Q_STATUS Status, int iErrorCode, out uint uiErrorCode)
    {
        try
        {
            // Unlike SetStatus, this makes no matched-row check, so a digest that is not in the
            // queue still returns success.
            ExecuteNonQuery("UPDATE pm_download_digest_queue SET Status = @status, ErrorCode = @err, NotifyPending = 1, UpdatedTime = UTC_TIMESTAMP() " +
                            "WHERE FileDigest = @digest", "@status", (int)Status, "@err", iErrorCode, "@digest", digest);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXECUTE_NONQUERY;
            return false;
        }
    }

    /// <summary>
    /// After a transient failure: the row goes back to the queue for a later try, or, once it has
    /// failed DownloadRetryMaxCount times, ends failed with iErrorCode (bGaveUp).
    /// </summary>
    internal bool RetryDownloadLater(UpdateIdentity UpdateId, byte[] digest, int iErrorCode, out bool bGaveUp, out uint uiErrorCode)
    {
        bGaveUp = false;
        try
        {
            // A non-null UpdateId selects the update queue, and digest is ignored. A null UpdateId
            // selects the digest queue. Every pair is bound either way, with @id and @rev null for
            // a digest.
            string strTable = (UpdateId != null) ? "pm_download_queue" : "pm_download_digest_queue";
            string strWhere = (UpdateId != null) ? " WHERE UpdateId = @id AND RevisionNumber = @rev" : " WHERE FileDigest = @digest";
            object[] args = { "@id", UpdateId?.UpdateID.ToString(), "@rev", UpdateId?.RevisionNumber, "@digest", digest,
                              "@added", Q_ADDED, "@error", Q_ERROR, "@err", iErrorCode };
            // This first statement counts the failure, restarts the retry wait by setting
            // UpdatedTime, and returns the row to Added.
            ExecuteNonQuery("UPDATE " + strTable + " SET RetryCount = RetryCount + 1, UpdatedTime = UTC_TIMESTAMP(), Status = @added" + strWhere, args);
            // This statement ends the row in Error once RetryCount exceeds DownloadRetryMaxCount,
            // and a changed row sets bGaveUp. Example with a maximum of 3: failures one to three
            // are queued again, and the fourth sets Error. A NULL maximum gives up on the first
            // failure.
            bGaveUp = ExecuteNonQuery("UPDATE " + strTable + " SET Status = @error, ErrorCode = @err, NotifyPending = 1" + strWhere +
                                      " AND RetryCount > (SELECT COALESCE(DownloadRetryMaxCount, 0) FROM wu_dss_config LIMIT 1)", args) != 0;
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXECUTE_NONQUERY;
            return false;
        }
    }

    /// <summary>Finished updates (with their codes) and digests whose results are still pending.</summary>
    internal bool GetNotifyPendingDownloads(out List<UpdateDownloadStatus> lstResults, out List<byte[]> lstDigests, out uint uiErrorCode)
    {
        lstResults = null;
        lstDigests = null;
        try
        {
            // ErrorCode is read as a signed int and reinterpreted bit for bit as a uint, so -1
            // becomes 4294967295. Only Error and Completed rows are listed, so a row that
            // RetryDownloadLater sent back to Added does not appear.
            lstResults = Query("SELECT UpdateId, RevisionNumber, ErrorCode FROM pm_download_queue WHERE NotifyPending = 1 AND Status IN (@error, @completed)",
                               r => new UpdateDownloadStatus
                               {
                                   ErrorCode = unchecked((uint)Convert.ToInt32(r["ErrorCode"])),
                                   UpdateId = new UpdateIdentity { StrUpdateID = Convert.ToString(r["UpdateId"]), RevisionNumber = Convert.ToInt32(r["RevisionNumber"]) }
                               }, "@error", Q_ERROR, "@completed", Q_COMPLETED);
            lstDigests = Query("SELECT FileDigest FROM pm_download_digest_queue WHERE NotifyPending = 1 AND Status IN (@error, @completed)",
                               r => (byte[])r["FileDigest"], "@error", Q_ERROR, "@completed", Q_COMPLETED);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>The updates' results are reported: their rows stay with their final status.</summary>
    internal bool ClearNotifyPending(UpdateIdentity[] arrUpdateIds, out uint uiErrorCode)
    {
        try
        {
            // There is one statement per identity. A null array throws, and a failure part-way
            // through leaves the earlier identities already cleared.
            foreach (UpdateIdentity UpdateId in arrUpdateIds)
                ExecuteNonQuery("UPDATE pm_download_queue SET NotifyPending = 0 WHERE UpdateId = @id AND RevisionNumber = @rev",
                                "@id", UpdateId.UpdateID.ToString(), "@rev", UpdateId.RevisionNumber);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXECUTE_NONQUERY;
            return false;
        }
    }

    /// <summary>Removes the finished digests from their queue.</summary>
    internal bool RemoveFinishedDigests(byte[][] arrDigests, out uint uiErrorCode)
    {
        try
        {
            // The status test keeps a digest that has been queued or made active again from being
            // deleted.
            foreach (byte[] digest in arrDigests)
                ExecuteNonQuery("DELETE FROM pm_download_digest_queue WHERE FileDigest = @digest AND Status IN (@error, @completed)",
                                "@digest", digest, "@error", Q_ERROR, "@completed", Q_COMPLETED);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXECUTE_NONQUERY;
            return false;
        }
    }

    #endregion
}
