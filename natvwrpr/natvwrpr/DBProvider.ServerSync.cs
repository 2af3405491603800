/*
 * Answers a child server's sync requests from the catalogue tables. Config sync returns category
 * and detectoid revisions, and software sync returns software revisions narrowed by language,
 * classification, category and a change-time anchor. Both return identities read by
 * ReadServerUpdateIdentity. GetServerUpdateData and GetUpdateDecryptionData then look those
 * identities up again by UpdateId and RevisionNumber to attach XML, file digests, URLs and keys.
 * QueueDigestsToDownload records requested files in pm_download_digest_queue. Each method catches
 * only MySqlException and reports it through its bool result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySqlConnector;
using PMTypes;
using UpdateIdentity = PMTypes.ServerServer.UpdateIdentity;

/// <summary>
/// The server-to-server sync members (pmusssvc): the revisions a child server lacks, their update
/// data and file decryption keys, and the files a child server asks this server to download.
/// </summary>
public partial class DBProvider
{
    #region Constants

    // wu_revision.UpdateTypeId
    private const int UPDATE_TYPE_SOFTWARE = 1;
    /// <summary>
    /// These codes must match wu_revision.UpdateTypeId: config sync selects 3 and 4, software sync
    /// selects 1.
    /// </summary>
    private const int UPDATE_TYPE_CATEGORY = 3;
    private const int UPDATE_TYPE_DETECTOID = 4;

    #endregion

    #region Server sync

    /// <summary>Configuration revisions (categories, detectoids) changed since the anchor (time_t; 0 = all).</summary>
    public bool GetConfigSyncData(long lAnchorTime, out UpdateIdentity[] UpdateIds)
    {
        // UpdateIds stays null if the query throws, so callers must check the result before
        // reading it.
        UpdateIds = null;
        try
        {
            // LastChangeTime >= since is inclusive, so a revision changed exactly at the anchor
            // time is sent again on the next call. Ordering by RevisionId keeps the list in the
            // same order between calls.
            UpdateIds = Query("SELECT UpdateId, RevisionNumber FROM wu_revision WHERE UpdateTypeId IN (@category, @detectoid) " +
                              "AND LastChangeTime >= @since ORDER BY RevisionId",
                ReadServerUpdateIdentity, "@category", UPDATE_TYPE_CATEGORY, "@detectoid", UPDATE_TYPE_DETECTOID,
                "@since", ClampDate(PMUtility.time_t2DateTime(lAnchorTime))).ToArray();
            return true;
        }
        catch (MySqlException)
        {
            return false;
        }
    }

    /// <summary>
    /// Software revisions of the filter's languages (or language neutral) changed since its anchor;
    /// when classifications and categories are given, only revisions in one of each.
    /// </summary>
    public bool GetSoftwareSyncData(ServerSyncFilter Filter, out UpdateIdentity[] UpdateIds)
    {
        UpdateIds = null;
        try
        {
            // ltArgs holds parameter names and values in alternating order, starting with
            // @software. Each optional clause below passes this same list to InParams or appends
            // to it, and the whole list goes to Query at the end.
            List<object> ltArgs = new List<object> { "@software", UPDATE_TYPE_SOFTWARE };
            string strSql = "SELECT r.UpdateId, r.RevisionNumber FROM wu_revision r WHERE r.UpdateTypeId = @software";
            // Language_All (0) takes every language.
            if (!Filter.Languages.Any(lang => lang.Id == (int)LANGUAGE.Language_All))
            {
                // A revision passes if it has no language rows (language neutral) or has at least
                // one row in the filter's languages. For example, with languages {7, 9}, a
                // revision tagged {9} passes, one tagged {3} fails, and an untagged one passes.
                strSql += " AND (NOT EXISTS (SELECT 1 FROM wu_revision_language l WHERE l.RevisionId = r.RevisionId) " +
                          "OR EXISTS (SELECT 1 FROM wu_revision_language l WHERE l.RevisionId = r.RevisionId AND l.LanguageId IN (" +
                          InParams("@lang", Filter.Languages.Select(lang => (object)lang.Id), ltArgs) + ")))";
            }
            // Categories are read only when classifications are non-empty. With no
            // classifications, no category test is applied at all. Ids are compared as their
            // string form against CategoryId.
            if (Filter.Classifications != null && Filter.Classifications.Length != 0)
            {
                // Both EXISTS clauses must hold, so a revision needs one category row among the
                // classifications and another among the categories.
                strSql += " AND EXISTS (SELECT 1 FROM wu_revision_in_category c WHERE c.RevisionId = r.RevisionId AND c.CategoryId IN (" +
                          InParams("@class", Filter.Classifications.Select(cls => (object)cls.Id.ToString()), ltArgs) + "))" +
                          " AND EXISTS (SELECT 1 FROM wu_revision_in_category c WHERE c.RevisionId = r.RevisionId AND c.CategoryId IN (" +
                          InParams("@cat", Filter.Categories.Select(cat => (object)cat.Id.ToString()), ltArgs) + "))";
            }
            // The anchor is text parsed with DateTime.Parse. When it is null or empty, no time
            // limit applies and every matching software revision is returned.
            if (!string.IsNullOrEmpty(Filter.Anchor))
            {
                strSql += " AND r.LastChangeTime >= @since";
                ltArgs.Add("@since");
                ltArgs.Add(ClampDate(DateTime.Parse(Filter.Anchor)));
            }
            UpdateIds = Query(strSql + " ORDER BY r.RevisionId", ReadServerUpdateIdentity, ltArgs.ToArray()).ToArray();
            return true;
        }
        catch (MySqlException)
        {
            return false;
        }
    }

    /// <summary>
    /// The XML and file digests of each revision, and the URLs of those files. UpdateIds comes back
    /// holding only the revisions found.
    /// </summary>
    public bool GetServerUpdateData(ref UpdateIdentity[] UpdateIds, out ServerUpdateData UpdateData, out uint uiErrorCode)
    {
        UpdateData = null;
        try
        {
            List<UpdateIdentity> ltFound = new List<UpdateIdentity>();
            List<ServerSyncUpdateData> ltUpdates = new List<ServerSyncUpdateData>();
            Dictionary<string, ServerSyncUrlData> dictUrls = new Dictionary<string, ServerSyncUrlData>();
            foreach (UpdateIdentity Id in UpdateIds)
            {
                // The LEFT JOIN keeps the revision when it has no core XML fragment with an empty
                // LanguageCode, and XmlUpdateBlob is then null. The returned Id is a new copy of
                // the caller's identity.
                List<Tuple<int, ServerSyncUpdateData>> ltRevision = Query(
                    "SELECT r.RevisionId, x.Xml, r.XmlUpdateBlobCompressed FROM wu_revision r LEFT JOIN wu_revision_xml x " +
                    "ON x.RevisionId = r.RevisionId AND x.FragmentType = @core AND x.LanguageCode = '' " +
                    "WHERE r.UpdateId = @id AND r.RevisionNumber = @rev",
                    reader => Tuple.Create(reader.GetInt32(0), new ServerSyncUpdateData
                    {
                        Id = new UpdateIdentity { UpdateID = Id.UpdateID, RevisionNumber = Id.RevisionNumber },
                        XmlUpdateBlob = reader.IsDBNull(1) ? null : reader.GetString(1),
                        XmlUpdateBlobCompressed = reader.IsDBNull(2) ? null : (byte[])reader.GetValue(2)
                    }), "@core", (int)XmlUpdateFragmentType.Core, "@id", Id.UpdateID.ToString(), "@rev", Id.RevisionNumber);
                // Identities with no matching revision are skipped here and so drop out of
                // UpdateIds.
                if (ltRevision.Count == 0)
                    continue;

                // Only the first row is used; its RevisionId keys the file lookup below.
                ServerSyncUpdateData Update = ltRevision[0].Item2;
                List<ServerSyncUrlData> ltFiles = Query(
                    "SELECT f.FileDigest, f.MUUrl, f.UssUrl FROM wu_file_for_revision fr JOIN wu_file f ON f.FileDigest = fr.FileDigest " +
                    "WHERE fr.RevisionId = @revId ORDER BY fr.FileDigest",
                    reader => new ServerSyncUrlData
                    {
                        FileDigest = (byte[])reader.GetValue(0),
                        MUUrl = reader.IsDBNull(1) ? null : reader.GetString(1),
                        UssUrl = reader.IsDBNull(2) ? null : reader.GetString(2)
                    }, "@revId", ltRevision[0].Item1);
                // Digests are listed in FileDigest order, matching the query's ORDER BY.
                Update.FileDigestList = ltFiles.Select(file => file.FileDigest).ToArray();
                // URLs are keyed by the hyphenated hex text of the digest. A file shared by
                // several revisions therefore appears once in fileUrls, and the last row read is
                // the one kept.
                foreach (ServerSyncUrlData File in ltFiles)
                    dictUrls[BitConverter.ToString(File.FileDigest)] = File;

                ltFound.Add(Id);
                ltUpdates.Add(Update);
            }
            // UpdateIds is only replaced on success. After a MySqlException it still holds the
            // caller's array and UpdateData is null.
            UpdateIds = ltFound.ToArray();
            UpdateData = new ServerUpdateData { updates = ltUpdates.ToArray(), fileUrls = dictUrls.Values.ToArray() };
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>For each revision that has encrypted files, their digests and decryption keys.</summary>
    public bool GetUpdateDecryptionData(UpdateIdentity[] UpdateIds, out List<DecryptionKeys> ltDecryptionKeys, out uint uiErrorCode)
    {
        // The list is created before the try, so it is never null. After a MySqlException it may
        // hold the keys gathered before the failure.
        ltDecryptionKeys = new List<DecryptionKeys>();
        try
        {
            foreach (UpdateIdentity Id in UpdateIds)
            {
                List<FileDecryptionKey> ltKeys = Query(
                    "SELECT k.FileDigest, k.DecryptionKeys FROM wu_revision r JOIN wu_file_for_revision fr ON fr.RevisionId = r.RevisionId " +
                    "JOIN wu_keys_for_files k ON k.FileDigest = fr.FileDigest WHERE r.UpdateId = @id AND r.RevisionNumber = @rev " +
                    "ORDER BY k.FileDigest",
                    reader => new FileDecryptionKey { FileDigest = (byte[])reader.GetValue(0), DecryptionKey = (byte[])reader.GetValue(1) },
                    "@id", Id.UpdateID.ToString(), "@rev", Id.RevisionNumber);
                // Revisions that are unknown, or whose files have no key rows, add no entry. The
                // output can therefore be shorter than UpdateIds.
                if (ltKeys.Count == 0)
                    continue;
                DecryptionKeys Keys = new DecryptionKeys();
                // Copies the server-server identity into the PMTypes.UpdateIdentity type that
                // DecryptionKeys uses.
                Keys.UpdateId = new PMTypes.UpdateIdentity { UpdateID = Id.UpdateID, RevisionNumber = Id.RevisionNumber };
                Keys.ltFileDecryptionKeys = ltKeys;
                ltDecryptionKeys.Add(Keys);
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
    /// Queues the digests the catalogue knows for the download service (DownloadProxy); the
    /// unknown ones come back in ltMissing, and then the result is false.
    /// </summary>
    public bool QueueDigestsToDownload(byte[][] arrDigests, out List<byte[]> ltMissing, out uint uiErrorCode)
    {
        // Known digests are queued even when others in the same call are missing. Each insert runs
        // on its own, so a MySqlException part way leaves the earlier ones queued.
        ltMissing = new List<byte[]>();
        try
        {
            foreach (byte[] Digest in arrDigests)
            {
                // A null scalar is taken to mean the digest is not in wu_file.
                if (ExecuteScalar("SELECT 1 FROM wu_file WHERE FileDigest = @digest", "@digest", Digest) == null)
                {
                    ltMissing.Add(Digest);
                    continue;
                }
                // INSERT IGNORE skips a row that collides with an existing key instead of raising
                // an error, so asking again for a digest already queued does not fail the call.
                ExecuteNonQuery("INSERT IGNORE INTO pm_download_digest_queue (FileDigest, Status, QueuedTime) " +
                                "VALUES (@digest, @status, UTC_TIMESTAMP())",
                    "@digest", Digest, "@status", (int)EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ADDED);
            }
        }
        catch (MySqlException)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
        // For example, with three digests of which one is unknown, two rows are queued, ltMissing
        // holds one digest, and the call returns false with ERROR_PELVEMEX_RECORD_NOT_FOUND.
        uiErrorCode = ltMissing.Count == 0 ? ERROR_PELVEMEX_SUCCESS : ERROR_PELVEMEX_RECORD_NOT_FOUND;
        return ltMissing.Count == 0;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Reads column 0 as the update GUID and column 1 as the revision number. Both sync queries
    /// therefore select UpdateId then RevisionNumber in that order.
    /// </summary>
    private static UpdateIdentity ReadServerUpdateIdentity(MySqlDataReader reader)
    {
        return new UpdateIdentity { UpdateID = reader.GetGuid(0), RevisionNumber = reader.GetInt32(1) };
    }

    #endregion
}
