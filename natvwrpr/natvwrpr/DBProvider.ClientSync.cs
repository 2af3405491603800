/*
 * Reads and writes the sync catalogue tables and the per-client cache tables for the client web
 * service through MySqlConnector. It uses the Query, ExecuteScalar and ExecuteNonQuery helpers,
 * each taking SQL text followed by parameter name/value pairs. InParams and IdentityParams expand
 * id lists into numbered parameters and append them to one flat argument list that the query then
 * receives. Each public method reports through a bool and uiErrorCode, catching database
 * exceptions as ERROR_MYSQL_EXCEPTION for reads or ERROR_MYSQL_EXECUTE_NONQUERY for writes.
 * Per-client revision lists are kept as packed int arrays in wu_cached_updates rows, keyed by
 * client id and sync type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySqlConnector;
using PMTypes;

/// <summary>
/// The client web service's members: the client sync engine over the catalogue tables and
/// the per-client caches. The five ExecuteSP members run the logic of the stored procedures
/// PMLiterals names (spRefreshCache, spGetUpdtsWithPrerequisite, spGetUpdateCoreInfo,
/// spGetXMLnFileInfo, spGetUpdateAllFiles) as parameterised queries.
/// </summary>
public partial class DBProvider
{
    #region Client sync: configuration

    public bool GetServiceUrl(string strPluginId, out string strServiceUrl, ref uint uiErrorCode)
    {
        // The out parameter is set before the try so that it is assigned even when the query
        // throws.
        strServiceUrl = null;
        try
        {
            strServiceUrl = (string)ExecuteScalar("SELECT ServiceUrl FROM wu_authorization WHERE PlugInId = @id", "@id", strPluginId);
            // When there is no row for the plug-in id the result is null, which is reported as
            // RECORD_NOT_FOUND with a false return rather than as an exception.
            uiErrorCode = (null == strServiceUrl) ? ERROR_PELVEMEX_RECORD_NOT_FOUND : ERROR_PELVEMEX_SUCCESS;
            return null != strServiceUrl;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    public bool GetLastDerivedUpdtCreateTime(out DateTime dtLstDrivdCrtTime, out uint uiErrorCode)
    {
        // The method starts from the value UtcFromDb gives for null, so the out parameter holds
        // that value if the query throws.
        dtLstDrivdCrtTime = UtcFromDb(null);
        try
        {
            // Only the first wu_dss_config row is read; QueryFileLocations reads FileServerUrl
            // from the same table.
            dtLstDrivdCrtTime = UtcFromDb(ExecuteScalar("SELECT LstDrivdUpdtCreateTime FROM wu_dss_config LIMIT 1"));
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    public bool GetCategoryInfo(Guid[] arrCatIds, out InfoCategory[] arrCatInfo, ref uint uiErrorCode)
    {
        arrCatInfo = null;
        try
        {
            List<object> lstArgs = new List<object>();
            // The lookup is keyed on CategoryId, and two wu_category rows with the same id make
            // ToDictionary throw, which the catch reports as ERROR_MYSQL_EXCEPTION. An empty id
            // array becomes IN (NULL) and matches nothing, while a null array makes InParams
            // throw. Example: the ids {A, B, A} with only A stored give two entries, A present
            // with its stored type and B absent as CATEGORY_TYPE_UNKNOWN.
            Dictionary<Guid, EnmCatType> dictFound = Query("SELECT CategoryId, CategoryType FROM wu_category WHERE CategoryId IN ("
                    + InParams("@c", arrCatIds, lstArgs) + ")",
                    r => new KeyValuePair<Guid, EnmCatType>(r.GetGuid(0), (EnmCatType)r.GetInt32(1)), lstArgs.ToArray())
                .ToDictionary(kv => kv.Key, kv => kv.Value);

            // One entry per requested id; unknown ids come back as not present.
            arrCatInfo = arrCatIds.Distinct().Select(id => new InfoCategory
            {
                CategoryGuid = id,
                bIsCategoryPresent = dictFound.ContainsKey(id),
                CategoryType = dictFound.ContainsKey(id) ? dictFound[id] : EnmCatType.CATEGORY_TYPE_UNKNOWN
            }).ToArray();
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    #endregion

    #region Client sync: files

    /// <summary>The URLs of the known files on this server's content folder (FileServerUrl + /Content/ + file name).</summary>
    public bool GetLocalFileUrls(byte[][] arrDigests, out List<FileLocation> ltFileLocations, ref uint uiErrorCode)
    {
        // The list starts empty, so callers get an empty list rather than null for empty input and
        // also after a failure.
        ltFileLocations = new List<FileLocation>();
        try
        {
            // Returning here skips QueryFileLocations, which would otherwise still read
            // FileServerUrl.
            if (null == arrDigests || 0 == arrDigests.Length)
            {
                uiErrorCode = ERROR_PELVEMEX_SUCCESS;
                return true;
            }
            List<object> lstArgs = new List<object>();
            // Digests that are not in wu_file are left out, so the result can be shorter than the
            // input and comes back in database order.
            ltFileLocations = QueryFileLocations("SELECT f.FileDigest, f.FileName FROM wu_file f WHERE f.FileDigest IN ("
                + InParams("@d", arrDigests, lstArgs) + ")", lstArgs);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>spGetUpdateAllFiles: every file of the given updates, language-neutral or in one of the locales ("en,fr").</summary>
    public bool ExecuteSPGetUpdateAllFiles(UpdateIdentity[] arrUpdtIds, string strLocales, out List<FileLocation> ltFileLocations, ref uint uiErrorCode)
    {
        ltFileLocations = new List<FileLocation>();
        try
        {
            // @loc is bound first and IdentityParams appends its pairs after it. FIND_IN_SET
            // splits the list on commas without trimming, so "en, fr" matches only en. A null list
            // becomes '' and leaves only the language-neutral files.
            List<object> lstArgs = new List<object> { "@loc", strLocales ?? "" };
            // IdentityParams refers to r.UpdateId, so wu_revision must keep the alias r, and its
            // OR terms are wrapped in parentheses because the locale test is ANDed after them.
            // DISTINCT lists a file shared by several revisions once. An empty identity array
            // becomes FALSE and returns no files.
            ltFileLocations = QueryFileLocations("SELECT DISTINCT f.FileDigest, f.FileName FROM wu_revision r"
                + " JOIN wu_file_for_revision fr ON fr.RevisionId = r.RevisionId JOIN wu_file f ON f.FileDigest = fr.FileDigest"
                + " WHERE (" + IdentityParams(arrUpdtIds, lstArgs) + ")"
                + " AND (fr.LanguageCode = '' OR FIND_IN_SET(fr.LanguageCode, @loc) > 0)", lstArgs);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    public bool GetFileDecryptionKeys(byte[][] arrDigests, out FileDecryptionKey[] arrFileDecryptKeys, ref uint uiErrorCode)
    {
        arrFileDecryptKeys = null;
        try
        {
            List<object> lstArgs = new List<object>();
            // An empty digest array becomes IN (NULL) and yields an empty array. Unknown digests
            // are simply absent, so the keys do not line up with the input by position.
            arrFileDecryptKeys = Query("SELECT FileDigest, DecryptionKeys FROM wu_keys_for_files WHERE FileDigest IN ("
                    + InParams("@d", arrDigests, lstArgs) + ")",
                    r => new FileDecryptionKey { FileDigest = (byte[])r["FileDigest"], DecryptionKey = (byte[])r["DecryptionKeys"] },
                    lstArgs.ToArray())
                .ToArray();
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    #endregion

    #region Client sync: revisions

    /// <summary>spRefreshCache: revision id, identity, leaf flag and deployment of the known identities.</summary>
    public bool ExecuteSPRefreshCache(UpdateIdentity[] arrUpdtIds, out RefreshCacheResult[] arrResults, ref uint uiErrorCode)
    {
        arrResults = null;
        try
        {
            List<object> lstArgs = new List<object>();
            // Results come back in database order with unknown identities left out, so they match
            // the input only by GlobalID. A revision with several wu_deployment rows appears once
            // per row, because of the LEFT JOIN.
            arrResults = Query(SQL_REVISION_DEPLOYMENT + " WHERE " + IdentityParams(arrUpdtIds, lstArgs),
                r => new RefreshCacheResult
                {
                    RevisionID = r.GetInt32(0),
                    GlobalID = new UpdateIdentity { UpdateID = r.GetGuid(1), RevisionNumber = r.GetInt32(2) },
                    IsLeaf = r.GetBoolean(3),
                    Deployment = ReadDeployment(r)
                }, lstArgs.ToArray()).ToArray();
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>spGetUpdateCoreInfo: the core XML fragment, leaf flag and deployment of each revision.</summary>
    public bool ExecuteSPGetUpdateCoreInfo(int[] arrRevIds, out UpdateInfo[] arrUpdateInfos, out uint uiErrorCode)
    {
        arrUpdateInfos = null;
        try
        {
            List<object> lstArgs = new List<object>();
            // Replace inserts the Xml column as column 8 before " FROM". It replaces every
            // occurrence, so this relies on SQL_REVISION_DEPLOYMENT containing " FROM" only once.
            // The LEFT JOIN with COALESCE gives a revision that has no type-1 language-neutral row
            // an empty Xml instead of dropping it, so GetString(8) never reads NULL.
            arrUpdateInfos = Query(SQL_REVISION_DEPLOYMENT.Replace(" FROM", ", COALESCE(x.Xml, '') FROM")
                    + " LEFT JOIN wu_revision_xml x ON x.RevisionId = r.RevisionId AND x.FragmentType = 1 AND x.LanguageCode = ''"
                    + " WHERE r.RevisionId IN (" + InParams("@r", arrRevIds, lstArgs) + ") ORDER BY r.RevisionId",
                r => new UpdateInfo { ID = r.GetInt32(0), IsLeaf = r.GetBoolean(3), Deployment = ReadDeployment(r), Xml = r.GetString(8) },
                lstArgs.ToArray()).ToArray();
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
    /// spGetXMLnFileInfo: the requested fragments ("1,5") of each revision, language-neutral or in one
    /// of the quoted locales ("'en','fr'"), and the locations of the revisions' files in those locales.
    /// </summary>
    public bool ExecuteSPGetXMLnFileInfo(int[] arrRevIds, string strQuotedLocales, string strFragmentTypes,
                                         out UpdateData[] arrUpdtData, out List<FileLocation> ltFileLocations, ref uint uiErrorCode)
    {
        arrUpdtData = null;
        ltFileLocations = null;
        try
        {
            // The caller quotes each locale for SQL ('a','b''c'); they are passed here as parameters.
            string[] arrLocales = string.IsNullOrEmpty(strQuotedLocales) ? new string[0]
                : strQuotedLocales.Substring(1, strQuotedLocales.Length - 2).Split(new[] { "','" }, StringSplitOptions.None)
                    .Select(s => s.Replace("''", "'").Replace("\\\\", "\\")).ToArray();
            // Fragment types are parsed as ints, and spaces around a number are accepted. An empty
            // item, as in "1,,5", or a null string throws and the call returns false.
            int[] arrFragments = strFragmentTypes.Split(',').Select(int.Parse).ToArray();

            List<object> lstArgs = new List<object>();
            // strRevs is built once and reused by the file query below, which receives the same
            // lstArgs, so @r and @l bind the same values in both statements. The @t pairs also
            // travel with that query, although its SQL does not name them.
            string strRevs = InParams("@r", arrRevIds, lstArgs);
            // arrLocales comes from the quoted input. For example, "'en','b''c'" loses its outer
            // quotes, splits on "','" into en and b''c, and has each doubled quote reduced to one,
            // giving en and b'c; a doubled backslash is likewise reduced to one. Input shorter
            // than two characters makes Substring throw. The '' entry is always listed, so
            // language-neutral rows come back too, and they are the only rows returned when no
            // locales are given.
            string strLocales = (0 == arrLocales.Length) ? "''" : "''," + InParams("@l", arrLocales, lstArgs);
            arrUpdtData = Query("SELECT RevisionId, Xml FROM wu_revision_xml WHERE RevisionId IN (" + strRevs + ")"
                    + " AND FragmentType IN (" + InParams("@t", arrFragments, lstArgs) + ") AND LanguageCode IN (" + strLocales + ")"
                    + " ORDER BY RevisionId, FragmentType, LanguageCode",
                r => new UpdateData { ID = r.GetInt32(0), Xml = r.GetString(1) }, lstArgs.ToArray()).ToArray();

            // Files are chosen by revision and locale only, not by fragment type.
            ltFileLocations = QueryFileLocations("SELECT DISTINCT f.FileDigest, f.FileName FROM wu_file_for_revision fr"
                + " JOIN wu_file f ON f.FileDigest = fr.FileDigest WHERE fr.RevisionId IN (" + strRevs + ")"
                + " AND fr.LanguageCode IN (" + strLocales + ")", lstArgs);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>The given revisions changed after the time.</summary>
    public bool GetChangedRevisions(DateTime dtFromTime, int[] arrRevIds, out List<int> ltChangedRevIds, ref uint uiErrorCode)
    {
        // The comparison is strict, so a revision changed exactly at the given time is not
        // returned. The @since pair goes ahead of the @r names that QueryRevisionIds appends.
        return QueryRevisionIds("SELECT RevisionId FROM wu_revision WHERE LastChangeTime > @since AND RevisionId IN (@ids)",
            arrRevIds, out ltChangedRevIds, ref uiErrorCode, "@since", ClampDate(dtFromTime));
    }

    /// <summary>The given revisions that are no longer the latest revision of their update.</summary>
    public bool GetNonLatestRevIds(int[] arrRevIds, out List<int> ltNonLatestRevIds, ref uint uiErrorCode)
    {
        return QueryRevisionIds("SELECT RevisionId FROM wu_revision WHERE IsLatestRevision = 0 AND RevisionId IN (@ids)",
            arrRevIds, out ltNonLatestRevIds, ref uiErrorCode);
    }

    /// <summary>The latest root revisions (no prerequisite), in one of the filter categories if any are given.</summary>
    public bool GetUpdatesWithNoPrerequisite(Guid[] arrFilterCatIds, out List<int> ltRevIds, ref uint uiErrorCode)
    {
        ltRevIds = null;
        try
        {
            List<object> lstArgs = new List<object>();
            // Without filter categories, every latest revision in wu_rev_no_prereq is returned.
            // With them, a revision must be in at least one of the given categories.
            string strSql = "SELECT n.RevId FROM wu_rev_no_prereq n JOIN wu_revision r ON r.RevisionId = n.RevId WHERE r.IsLatestRevision = 1";
            if (null != arrFilterCatIds && 0 != arrFilterCatIds.Length)
            {
                strSql += " AND EXISTS (SELECT 1 FROM wu_revision_in_category c WHERE c.RevisionId = n.RevId AND c.CategoryId IN ("
                    + InParams("@c", arrFilterCatIds, lstArgs) + "))";
            }
            ltRevIds = Query(strSql + " ORDER BY n.RevId", r => r.GetInt32(0), lstArgs.ToArray());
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
    /// spGetUpdtsWithPrerequisite: the latest revisions with prerequisites, not installed nor cached on the
    /// client, whose every prerequisite group has one update installed. A non-empty delta (installed since the
    /// last evaluation) limits them to those with a prerequisite among the delta's updates.
    /// </summary>
    public bool ExecuteSPGetUpdateWithPrerequisite(int[] arrInstalledNonLeaf, int[] arrDeltaInstalledNonLeaf, int[] arrOtherCached,
                                                   string strFilterCatIds, out List<int> ltRevIds, out uint uiErrorCode)
    {
        ltRevIds = null;
        try
        {
            // @cats is a single comma-separated string. An empty value turns off the category
            // test, and FIND_IN_SET matches each CategoryId against the list as text.
            List<object> lstArgs = new List<object> { "@cats", strFilterCatIds ?? "" };
            // This list is used twice below: to leave out revisions that are already installed and
            // to meet prerequisites. A null list throws. An empty list becomes NULL, and NOT IN
            // (NULL) is never true in SQL, so the query then returns nothing.
            string strInstalled = InParams("@i", arrInstalledNonLeaf, lstArgs);
            // A revision passes when no prerequisite group lacks an installed member: for each
            // GroupNo, some update in the group must have a revision among the installed ids.
            // Example: with groups 1 {A, B} and 2 {C}, installed revisions of B and C keep the
            // revision, but B alone drops it because group 2 is not met. Any installed revision of
            // a prerequisite update counts, since the match is made on UpdateId.
            string strSql = "SELECT r.RevisionId FROM wu_revision r WHERE r.HasPrerequisite = 1 AND r.IsLatestRevision = 1"
                + " AND r.RevisionId NOT IN (" + strInstalled + ")"
                + " AND NOT EXISTS (SELECT 1 FROM wu_prerequisite p WHERE p.RevisionId = r.RevisionId AND NOT EXISTS"
                + " (SELECT 1 FROM wu_prerequisite g JOIN wu_revision ir ON ir.UpdateId = g.PrereqUpdateId"
                + " WHERE g.RevisionId = p.RevisionId AND g.GroupNo = p.GroupNo AND ir.RevisionId IN (" + strInstalled + ")))"
                + " AND (@cats = '' OR EXISTS (SELECT 1 FROM wu_revision_in_category c WHERE c.RevisionId = r.RevisionId"
                + " AND FIND_IN_SET(c.CategoryId, @cats) > 0))";
            // This term is added only when the list is non-empty, because InParams would give NULL
            // and NOT IN (NULL) would reject every row.
            if (null != arrOtherCached && 0 != arrOtherCached.Length)
            {
                strSql += " AND r.RevisionId NOT IN (" + InParams("@o", arrOtherCached, lstArgs) + ")";
            }
            // The delta term needs only one prerequisite, from any group, to have a revision in
            // the delta. The group test above still checks the full installed list.
            if (null != arrDeltaInstalledNonLeaf && 0 != arrDeltaInstalledNonLeaf.Length)
            {
                strSql += " AND EXISTS (SELECT 1 FROM wu_prerequisite p JOIN wu_revision dr ON dr.UpdateId = p.PrereqUpdateId"
                    + " WHERE p.RevisionId = r.RevisionId AND dr.RevisionId IN (" + InParams("@d", arrDeltaInstalledNonLeaf, lstArgs) + "))";
            }
            ltRevIds = Query(strSql + " ORDER BY r.RevisionId", r => r.GetInt32(0), lstArgs.ToArray());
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
    /// The given revisions outside the saved sync filter (pm_sync_filter: 2 classifications, 3 products;
    /// an empty kind does not filter).
    /// </summary>
    public bool GetOutOfScopeRevisionIDs(int[] arrInstalledNonLeaf, int[] arrOtherCached, out List<int> ltOutOfScopeRevIds, out uint uiErrorCode)
    {
        // This is set before the call because an out parameter must be assigned before it can be
        // passed on by ref. QueryRevisionIds then overwrites it.
        uiErrorCode = ERROR_PELVEMEX_SUCCESS;
        // Null lists count as empty. When both are empty, QueryRevisionIds runs no query and
        // returns an empty list.
        int[] arrRevIds = (arrInstalledNonLeaf ?? new int[0]).Concat(arrOtherCached ?? new int[0]).ToArray();
        // For filter kind {0}, the term is true when that kind has at least one row and the
        // revision is in none of that kind's categories. Example: with classification filter {X}
        // and no product rows, a revision that is only in Y is returned through the first term, a
        // revision in X is not, and the product term never matches.
        string strInScope = " EXISTS (SELECT 1 FROM pm_sync_filter f WHERE f.FilterType = {0}) AND NOT EXISTS (SELECT 1 FROM pm_sync_filter f"
            + " JOIN wu_revision_in_category c ON c.CategoryId = f.FilterValue WHERE f.FilterType = {0} AND c.RevisionId = r.RevisionId)";
        return QueryRevisionIds("SELECT r.RevisionId FROM wu_revision r WHERE r.RevisionId IN (@ids) AND ("
            + string.Format(strInScope, 2) + " OR" + string.Format(strInScope, 3) + ")",
            arrRevIds, out ltOutOfScopeRevIds, ref uiErrorCode);
    }

    #endregion

    #region Client sync: per-client caches

    public bool GetCachedSyncUpdates(string strClientId, EnmSYNC_TYPE SyncType, out List<int> ltRevIds, ref uint uiErrorCode)
    {
        ltRevIds = null;
        try
        {
            // A missing row or a NULL BinaryData unpacks to null, so nothing saved gives null,
            // while a saved empty array comes back as an empty list.
            int[] arrRevIds = UnpackRevIds(ExecuteScalar("SELECT BinaryData FROM wu_cached_updates WHERE ClientId = @c AND CachedSyncType = @t",
                "@c", strClientId, "@t", (int)SyncType));
            ltRevIds = (null == arrRevIds) ? null : arrRevIds.ToList();
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>Saves the client's still-to-send revisions; null clears them (and adds no row).</summary>
    public bool SaveCachedSyncUpdates(string strClientId, EnmSYNC_TYPE SyncType, int[] arrRevIds, out uint uiErrorCode)
    {
        try
        {
            if (null == arrRevIds)
            {
                // Only an existing row is cleared, and its InstalledNonLeafSoFar column is left
                // unchanged.
                ExecuteNonQuery("UPDATE wu_cached_updates SET BinaryData = NULL, ModifiedTime = UTC_TIMESTAMP() WHERE ClientId = @c AND CachedSyncType = @t",
                    "@c", strClientId, "@t", (int)SyncType);
            }
            else
            {
                // The update branch runs when the insert collides with a primary or unique key.
                // ModifiedTime is refreshed either way, which keeps the row out of
                // CleanUpClientCache's 24-hour delete.
                ExecuteNonQuery("INSERT INTO wu_cached_updates (ClientId, CachedSyncType, BinaryData, ModifiedTime) VALUES (@c, @t, @b, UTC_TIMESTAMP())"
                    + " ON DUPLICATE KEY UPDATE BinaryData = @b, ModifiedTime = UTC_TIMESTAMP()",
                    "@c", strClientId, "@t", (int)SyncType, "@b", PackRevIds(arrRevIds));
            }
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXECUTE_NONQUERY;
            return false;
        }
    }

    public bool GetCashedInstalledNonLeafRevisions(string strClientId, out int[] arrRevIds, out uint uiErrorCode)
    {
        arrRevIds = null;
        try
        {
            // InstalledNonLeafSoFar is stored only in the client's SYNC_TYPE_SOFTWARE row, and the
            // result is null when that row or its value is absent.
            arrRevIds = UnpackRevIds(ExecuteScalar("SELECT InstalledNonLeafSoFar FROM wu_cached_updates WHERE ClientId = @c AND CachedSyncType = @t",
                "@c", strClientId, "@t", (int)EnmSYNC_TYPE.SYNC_TYPE_SOFTWARE));
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    public bool SaveCashedInstalledNonLeafRevisions(string strClientId, int[] arrRevIds, out uint uiErrorCode)
    {
        try
        {
            // Only InstalledNonLeafSoFar is upserted, so an existing row's BinaryData is left
            // untouched. A null array makes PackRevIds throw, and the call returns
            // ERROR_MYSQL_EXECUTE_NONQUERY.
            ExecuteNonQuery("INSERT INTO wu_cached_updates (ClientId, CachedSyncType, InstalledNonLeafSoFar, ModifiedTime) VALUES (@c, @t, @b, UTC_TIMESTAMP())"
                + " ON DUPLICATE KEY UPDATE InstalledNonLeafSoFar = @b, ModifiedTime = UTC_TIMESTAMP()",
                "@c", strClientId, "@t", (int)EnmSYNC_TYPE.SYNC_TYPE_SOFTWARE, "@b", PackRevIds(arrRevIds));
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

    #region Client sync: helpers

    /// <summary>Revision, identity, leaf flag and deployment columns 0-7 (a revision without a deployment row gets an install deployment).</summary>
    private const string SQL_REVISION_DEPLOYMENT = "SELECT r.RevisionId, r.UpdateId, r.RevisionNumber, r.IsLeaf,"
        + " COALESCE(d.Action, 0), d.Deadline, COALESCE(d.IsAssigned, 1), COALESCE(d.LastChangeTime, r.LastChangeTime)"
        + " FROM wu_revision r LEFT JOIN wu_deployment d ON d.RevisionId = r.RevisionId";

    /// <summary>
    /// Column 0, the revision id, is also used as the deployment ID. Deadline stays null for a NULL
    /// column, and LastChangeTime keeps only the year, month and day.
    /// </summary>
    private static Deployment ReadDeployment(MySqlDataReader r)
    {
        return new Deployment
        {
            ID = r.GetInt32(0),
            Action = (DeploymentAction)r.GetInt32(4),
            Deadline = r.IsDBNull(5) ? null : r.GetString(5),
            IsAssigned = r.GetBoolean(6),
            LastChangeTime = r.GetDateTime(7).ToString("yyyy-MM-dd")
        };
    }

    /// <summary>"@p0,@p1,..." for the values, which are added to lstArgs as name/value pairs.</summary>
    private static string InParams<T>(string strPrefix, IEnumerable<T> values, List<object> lstArgs)
    {
        List<string> lstNames = new List<string>();
        foreach (T value in values)
        {
            // Each name is the prefix plus its position: prefix @r over {7, 9} gives "@r0,@r1" and
            // appends "@r0", 7, "@r1", 9. Callers that share one lstArgs use different prefixes so
            // the names do not clash.
            string strName = strPrefix + lstNames.Count;
            lstNames.Add(strName);
            lstArgs.Add(strName);
            lstArgs.Add(value);
        }
        // No values gives NULL, which keeps "IN (NULL)" valid SQL that matches no row. A null
        // sequence throws in the foreach.
        return (0 == lstNames.Count) ? "NULL" : string.Join(",", lstNames);
    }

    /// <summary>"(r.UpdateId = @u0 AND r.RevisionNumber = @n0) OR ..." for the identities.</summary>
    private static string IdentityParams(UpdateIdentity[] arrUpdtIds, List<object> lstArgs)
    {
        List<string> lstTerms = new List<string>();
        foreach (UpdateIdentity id in arrUpdtIds)
        {
            // Because the @u and @n prefixes are fixed, only one call is allowed per argument
            // list. UpdateID is bound as the Guid's default string form, lower-case with hyphens.
            int iIndex = lstTerms.Count;
            lstTerms.Add("(r.UpdateId = @u" + iIndex + " AND r.RevisionNumber = @n" + iIndex + ")");
            lstArgs.AddRange(new object[] { "@u" + iIndex, id.UpdateID.ToString(), "@n" + iIndex, id.RevisionNumber });
        }
        return (0 == lstTerms.Count) ? "FALSE" : string.Join(" OR ", lstTerms);
    }

    /// <summary>Runs a "... RevisionId IN (@ids)" query over the given revision ids.</summary>
    private bool QueryRevisionIds(string strSql, int[] arrRevIds, out List<int> ltRevIds, ref uint uiErrorCode, params object[] args)
    {
        // An empty list is assigned first. A null or empty id array therefore returns it without
        // querying, and a failure also leaves it empty.
        ltRevIds = new List<int>();
        try
        {
            if (null != arrRevIds && 0 != arrRevIds.Length)
            {
                // The caller's extra pairs are copied first and the @r pairs are appended after
                // them. Replace swaps every @ids in the SQL.
                List<object> lstArgs = new List<object>(args);
                ltRevIds = Query(strSql.Replace("@ids", InParams("@r", arrRevIds, lstArgs)), r => r.GetInt32(0), lstArgs.ToArray());
            }
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_MYSQL_EXCEPTION;
            return false;
        }
    }

    /// <summary>Digest and file name rows to locations on this server's content folder.</summary>
    private List<FileLocation> QueryFileLocations(string strSql, List<object> lstArgs)
    {
        // FileServerUrl is read on every call, before the file query runs. Trailing slashes are
        // trimmed so that exactly one slash comes before Content/. A null value makes TrimEnd
        // throw, and the caller's catch then returns false.
        string strContentUrl = ((string)ExecuteScalar("SELECT FileServerUrl FROM wu_dss_config LIMIT 1")).TrimEnd('/') + "/Content/";
        return Query(strSql, r => new FileLocation { FileDigest = (byte[])r[0], Url = strContentUrl + r.GetString(1) }, lstArgs.ToArray());
    }

    private static byte[] PackRevIds(int[] arrRevIds)
    {
        // Each id takes four bytes in the host's byte order, so {1, 258} gives 01 00 00 00 02 01
        // 00 00 on a little-endian machine.
        byte[] byarrData = new byte[arrRevIds.Length * sizeof(int)];
        Buffer.BlockCopy(arrRevIds, 0, byarrData, 0, byarrData.Length);
        return byarrData;
    }

    private static int[] UnpackRevIds(object objData)
    {
        byte[] byarrData = objData as byte[];
        if (null == byarrData)
            return null;
        // Integer division drops any tail that is not a whole int, so 10 bytes give 2 ids.
        int[] arrRevIds = new int[byarrData.Length / sizeof(int)];
        Buffer.BlockCopy(byarrData, 0, arrRevIds, 0, arrRevIds.Length * sizeof(int));
        return arrRevIds;
    }

    #endregion
}
