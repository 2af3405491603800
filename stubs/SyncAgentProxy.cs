// STAND-IN for the product's sync agent (the separate program patchsync.exe, reached through
// SyncAgentProxy), which syncs the catalogue from the upstream server. The upstream server cannot be
// reached here, so a "sync" syncs nothing: it is a wu_sync_history row, seen alike by every program,
// that stays in progress for BACKEND_SYNC_SECONDS seconds (environment; default 5) and then counts
// as completed with its Notify flag pending for the download service. Chain-download requests are
// recorded in pm_chain_download for the upstream server. Compiled into natvwrpr.
using System;
using System.Threading;
using MySqlConnector;
using PMTypes;

public class SyncAgentProxy : IDisposable
{
    #region Constants

    private const uint ERROR_PELVEMEX_SUCCESS = 0;
    private const uint ERROR_PELVEMEX_SYNC_NOT_IN_PROGRESS = 1307;
    private const uint ERROR_PELVEMEX_SYNC_IN_PROGRESS = 2004;
    private const uint ERROR_PELVEMEX_RECORD_NOT_FOUND = 0xFB4;
    private const uint ERROR_MYSQL_EXCEPTION = 0x1B5C;

    private const string SETTING_SYNC_SECONDS = "BACKEND_SYNC_SECONDS";
    private const int DEFAULT_SYNC_SECONDS = 5;

    private const int STATUS_COMPLETED = (int)EnmSyncStatus.COMPLETED;
    private const int STATUS_ABORTED = (int)EnmSyncStatus.ABORTED;
    private const int STATUS_IN_PROGRESS = (int)EnmSyncStatus.IN_PROGRESS;

    #endregion

    #region Members

    // Completes the sync this process started when its time is up (other processes complete it on their next call).
    private static Timer ms_CompleteTimer;

    #endregion

    public SyncAgentProxy() { }

    public void Dispose() { }

    #region Sync

    public bool StartWUSync(out uint uiErrorCode)
    {
        try
        {
            int iSyncSeconds = GetSyncSeconds();
            using (CAgentDb db = new CAgentDb())
            {
                db.CompleteDueSyncs(iSyncSeconds);
                int iRows = db.Exec("INSERT INTO wu_sync_history (Status, SyncTime, Message, Notify, ErrorCode) " +
                                    "SELECT @inprogress, UTC_TIMESTAMP(), 'Sync started', 0, 0 FROM DUAL " +
                                    "WHERE NOT EXISTS (SELECT 1 FROM wu_sync_history WHERE Status = @inprogress)",
                                    "@inprogress", STATUS_IN_PROGRESS);
                if (iRows == 0)
                {
                    uiErrorCode = ERROR_PELVEMEX_SYNC_IN_PROGRESS;
                    return false;
                }
            }
            ms_CompleteTimer = new Timer(OnSyncTimeUp, null, iSyncSeconds * 1000 + 1000, Timeout.Infinite);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    public bool StopWUSync(out uint uiErrorCode)
    {
        try
        {
            using (CAgentDb db = new CAgentDb())
            {
                db.CompleteDueSyncs(GetSyncSeconds());
                int iRows = db.Exec("UPDATE wu_sync_history SET Status = @aborted, Message = 'Sync aborted' WHERE Status = @inprogress",
                                    "@aborted", STATUS_ABORTED, "@inprogress", STATUS_IN_PROGRESS);
                if (iRows == 0)
                {
                    uiErrorCode = ERROR_PELVEMEX_SYNC_NOT_IN_PROGRESS;
                    return false;
                }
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

    public bool IsWUSyncInProgress(out bool bInProgress, out uint uiErrorCode)
    {
        bInProgress = false;
        try
        {
            using (CAgentDb db = new CAgentDb())
            {
                db.CompleteDueSyncs(GetSyncSeconds());
                bInProgress = Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM wu_sync_history WHERE Status = @inprogress",
                                                        "@inprogress", STATUS_IN_PROGRESS)) > 0;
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

    private static void OnSyncTimeUp(object state)
    {
        try
        {
            using (CAgentDb db = new CAgentDb())
                db.CompleteDueSyncs(GetSyncSeconds());
        }
        catch (Exception)
        {
            // the next call from any program completes it
        }
    }

    private static int GetSyncSeconds()
    {
        int iSeconds;
        if (int.TryParse(Environment.GetEnvironmentVariable(SETTING_SYNC_SECONDS), out iSeconds) && iSeconds >= 0)
            return iSeconds;
        return DEFAULT_SYNC_SECONDS;
    }

    #endregion

    #region Upstream requests

    /// <summary>Asks the upstream server to fetch these files first: records the request.</summary>
    public bool StartChainDownload(byte[][] arrDigests, ref uint uiErrorCode)
    {
        try
        {
            using (CAgentDb db = new CAgentDb())
            {
                foreach (byte[] digest in arrDigests)
                    db.Exec("INSERT INTO pm_chain_download (FileDigest, RequestTime) VALUES (@digest, UTC_TIMESTAMP())", "@digest", digest);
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

    /// <summary>Asks the upstream server to fetch the files of this update first: records the request.</summary>
    public bool StartChainDownload(UpdateIdentity UpdateId, ref uint uiErrorCode)
    {
        try
        {
            using (CAgentDb db = new CAgentDb())
            {
                db.Exec("INSERT INTO pm_chain_download (UpdateId, RevisionNumber, RequestTime) VALUES (@id, @rev, UTC_TIMESTAMP())",
                        "@id", UpdateId.UpdateID.ToString(), "@rev", UpdateId.RevisionNumber);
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

    /// <summary>Re-syncs a locally published update once its files are here: stamps the derived-update time.</summary>
    public bool ReSyncNonMSUpdate(UpdateIdentity UpdateId, ref uint uiErrorCode)
    {
        try
        {
            using (CAgentDb db = new CAgentDb())
            {
                if (db.Scalar("SELECT RevisionId FROM wu_revision WHERE UpdateId = @id AND RevisionNumber = @rev AND IsLocallyPublished = 1",
                              "@id", UpdateId.UpdateID.ToString(), "@rev", UpdateId.RevisionNumber) == null)
                {
                    uiErrorCode = ERROR_PELVEMEX_RECORD_NOT_FOUND;
                    return false;
                }
                db.Exec("UPDATE wu_dss_config SET LstDrivdUpdtCreateTime = UTC_TIMESTAMP()");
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

    #region Database

    /// <summary>The agent's own use of the database, through DBProvider's connection and helpers.</summary>
    private sealed class CAgentDb : DBProvider
    {
        public int Exec(string strSql, params object[] args) { return ExecuteNonQuery(strSql, args); }

        public object Scalar(string strSql, params object[] args) { return ExecuteScalar(strSql, args); }

        /// <summary>A sync whose time is up counts as completed at its end time, with its notification pending.</summary>
        public void CompleteDueSyncs(int iSyncSeconds)
        {
            if (Exec("UPDATE wu_sync_history SET Status = @completed, Notify = 1, Message = 'Sync completed', " +
                     "SyncTime = SyncTime + INTERVAL @secs SECOND " +
                     "WHERE Status = @inprogress AND SyncTime <= UTC_TIMESTAMP() - INTERVAL @secs SECOND",
                     "@completed", STATUS_COMPLETED, "@inprogress", STATUS_IN_PROGRESS, "@secs", iSyncSeconds) > 0)
            {
                Exec("UPDATE wu_dss_config SET LastSyncTime = (SELECT MAX(SyncTime) FROM wu_sync_history WHERE Status = @completed)",
                     "@completed", STATUS_COMPLETED);
            }
        }
    }

    #endregion
}
