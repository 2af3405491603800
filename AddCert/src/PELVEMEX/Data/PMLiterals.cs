/*
 * Names the tables, columns, temporary tables and stored procedures of a database, plus path
 * separator strings, for data-access code to use when building commands. Most members are const,
 * so their values are compiled into each caller, and changing one means rebuilding the callers.
 * The temporary table and stored procedure members are instead static non-readonly fields, read at
 * run time, which any code in the assembly can reassign. The class is internal and holds nothing
 * but these values.
 */
namespace PELVEMEX.Data
{
    /// <summary>
    /// Table, column and stored procedure names.
    /// </summary>
    internal class PMLiterals
    {

        #region Table name

        /// <summary>
        /// The two column regions below belong to this table.
        /// </summary>
        public const string TABLE_NAME_WU_DSS_CONFIG = "wu_dss_config";

        #endregion

        #region DSS Config table columns

        /// <summary>
        /// Const strings like these can serve as switch case labels and attribute arguments; the
        /// static fields further down cannot.
        /// </summary>
        public const string DSS_CONFIG_COL_SERVER_ID = "ServerId";
        public const string DSS_CONFIG_COL_FULL_DOMAIN_NAME = "FullDomainName";
        public const string DSS_CONFIG_COL_PARENT_SERVER_ID_KEY = "ParentServerIdKey";

        #endregion

        #region DSS Config specific columns

        /// <summary>
        /// Same value as REVISION_COL_LAST_CHANGE_TIME, so both constants name a LastChangeTime
        /// column, each in its own table.
        /// </summary>
        public const string DSS_CONFIG_COL_LAST_CHANGE_TIME = "LastChangeTime";

        public const string DSS_CONFIG_COL_IS_REG_REQUIRED = "IsRegRequired";

        public const string DSS_CONFIG_COL_IS_REPLICA = "IsReplica";

        public const string DSS_CONFIG_COL_MAX_UPDATES_PER_REQUEST = "MaxUpdatesPerRequest";

        public const string DSS_CONFIG_COL_MAX_EXTENDED_UPDATES_PER_REQUEST = "MaxExtendedUpdatesPerRequest";

        public const string DSS_CONFIG_COL_CLIENT_SERVER_PROTOCOL_VERSION = "ClientServerProtocolVersion";

        public const string DSS_CONFIG_COL_SERVER_SERVER_PROTOCOL_VERSION = "ServerServerProtocolVersion";

        public const string DSS_CONFIG_COL_LAST_SYNC_TIME = "LastSyncTime";

        public const string DSS_CONFIG_COL_HTTP_URL = "HttpUrl";

        public const string DSS_CONFIG_COL_HTTPS_URL = "HttpsUrl";

        public const string DSS_CONFIG_COL_FILE_SERVER_URL = "FileServerUrl";

        /// <summary>
        /// The column name, LocalContentPath, differs from the constant's wording, so search the
        /// schema by the value, not by the constant name.
        /// </summary>
        public const string DSS_CONFIG_COL_CONTENT_PATH = "LocalContentPath";

        public const string DSS_CONFIG_COL_LAST_SYNC_ANCHOR = "LastSyncAnchor";

        public const string DSS_CONFIG_COL_LAST_CONFIG_ANCHOR = "LastConfigAnchor";

        public const string DSS_CONFIG_COL_SYNC_COOKIE = "SyncCookie";

        public const string DSS_CONFIG_COL_SYNC_COOKIE_EXPIRATION = "SyncCookieExpiration";

        public const string DSS_CONFIG_COL_THREAD_COUNT = "SrvThreadCount";

        public const string DSS_CONFIG_COL_IS_PROXY_ENABLED = "IsProxyEnabled";

        public const string DSS_CONFIG_COL_PM_LOCALE = "PMLocale";

        public const string DSS_CONFIG_COL_DOWNLOAD_RETRY_TIME_OUT = "DownloadRetryTimeoutValue";
        public const string DSS_CONFIG_COL_DOWNLOAD_RETRY_MAX_COUNT = "DownloadRetryMaxCount";
        public const string DSS_CONFIG_COL_DOWNLOAD_CHECK_MAX_TIMEOUT = "DownloadCheckMaxTimeout";

        /// <summary>
        /// Here too the column name is spelled differently from the constant's name.
        /// </summary>
        public const string DSS_CONFIG_COL_LAST_DERIVED_CREATE_TIME = "LstDrivdUpdtCreateTime";
        #endregion

        #region tmp_update_identities table fields

        /// <summary>
        /// This table has no column constants in this class.
        /// </summary>
        public const string TABLE_NAME_TMP_UPDATE_IDENTITIES = "tmp_update_identities";

        #endregion

        #region tmp_refresh_cache_ids

        public const string TABLE_NAME_TMP_REFRESH_CACHE_IDS = "tmp_refresh_cache_ids";

        /// <summary>
        /// Same UpdateId value as REVISION_COL_UPDATE_ID.
        /// </summary>
        public const string TMP_REFRESH_CACHE_IDS_COL_UPDATE_ID = "UpdateId";

        public const string TMP_REFRESH_CACHE_IDS_COL_REVISION_NUMBER = "RevisionNumber";

        #endregion

        #region wu_file table columns

        public const string TABLE_NAME_WU_FILE = "wu_file";

        public const string FILE_COL_FILE_NAME = "FileName";

        /// <summary>
        /// Same value as KEYS_FOR_FILES_COL_DIGEST, so wu_file and wu_keys_for_files share the
        /// column name FileDigest.
        /// </summary>
        public const string FILE_COL_FILE_DIGEST = "FileDigest";

        /// <summary>
        /// A verbatim string holding a single backslash character.
        /// </summary>
        public const string CH_BACK_SLASH = @"\";

        /// <summary>
        /// String and char forms of the same slash, for APIs that take one type or the other, such
        /// as concatenation versus Split.
        /// </summary>
        public const string FORWARD_SLASH = "/";

        public const string FOLDER_NAME_CONTENT = "CONTENT";

        public const char FORWARD_SLASH_CH = '/';

        public const string FILE_FOR_REVISION_COL_PATCHING_TYPE = "PatchingType";

        #endregion

        #region wu_file_for_revision_table

        /// <summary>
        /// This table has no column constants in this class.
        /// </summary>
        public const string TABLE_NAME_WU_FILE_FOR_REVISION = "wu_file_for_revision";

        #endregion

        #region wu_sync_history

        public const string TABLE_NAME_WU_SYNC_HISTORY = "wu_sync_history";

        public const string SYNC_HISTORY_COL_SYNC_ID = "SyncId";

        public const string SYNC_HISTORY_COL_STATUS = "Status";

        public const string SYNC_HISTORY_COL_SYNC_TIME = "SyncTime";

        public const string SYNC_HISTORY_COL_MESSAGE = "Message";

        public const string SYNC_HISTORY_COL_NOTIFY = "Notify";

        public const string SYNC_HISTORY_COL_ERROR_CODE = "ErrorCode";

        #endregion

        #region wu_authorization

        public const string TABLE_NAME_WU_AUTHORIZATION = "wu_authorization";

        public const string AUTHORIZATION_COL_PLUGIN_ID = "PlugInId";

        public const string AUTHORIZATION_COL_SERVICE_URL = "ServiceUrl";

        #endregion

        #region wu_revision
        public const string TABLE_NAME_WU_REVISION = "wu_revision";

        public const string REVISION_COL_CATEGORY_TYPE_LEVEL = "CategoryTypeLevel";

        public const string REVISION_COL_UPDATE_ID = "UpdateId";

        public const string REVISION_COL_IS_RESOLVED = "IsResolved";

        public const string REVISION_COL_IS_EXPIRED = "IsExpired";

        public const string REVISION_COL_IS_LATESTREVISION = "IsLatestRevision";

        public const string REVISION_COL_LAST_CHANGE_TIME = "LastChangeTime";

        public const string REVISION_COL_IS_LEAF = "IsLeaf";

        public const string REVISION_COL_UPDATE_TYPE_ID = "UpdateTypeId";

        public const string REVISION_COL_HAS_PREREQUISITE = "HasPrerequisite";
        #endregion

        #region wu_cached_updates table constants
        public const string TABLE_NAME_WU_CACHED_UPDATES = "wu_cached_updates";

        public const string CACHED_UPDATES_COL_BINARY_DATA = "BinaryData";

        public const string CACHED_UPDATES_COL_TIMESTAMP = "ModifiedTime";

        public const string CACHED_INSTALLED_NON_LEAF_SOFAR = "InstalledNonLeafSoFar";

        public const string CACHED_UPDATES_COL_CLIENT_ID = "ClientId";

        public const string CACHED_UPDATES_COL_SYNC_TYPE = "CachedSyncType";
        #endregion

        #region wu_rev_no_prereq
        public const string TABLE_NAME_WU_REV_NOPREREQ = "wu_rev_no_prereq";

        /// <summary>
        /// Spelled RevId, unlike the RevisionId used by the temporary tables below.
        /// </summary>
        public const string REV_NOPREREQ_COL_REVISION_ID = "RevId";
        #endregion

        #region wu_keys_for_files
        public const string TABLE_NAME_WU_KEYS_FOR_FILES = "wu_keys_for_files";

        public const string KEYS_FOR_FILES_COL_DIGEST = "FileDigest";

        public const string KEYS_FOR_FILES_COL_KEYS = "DecryptionKeys";

        #endregion

        #region temporary table names

        /// <summary>
        /// From here on the members are static fields, not const: assigning one changes the name
        /// seen by every later reader in the process.
        /// </summary>
        public static string TABLE_NAME_TMP_REVISION_IDS = "tmp_Revision_ids";

        /// <summary>
        /// Each RevisionId field in this region holds the same column name, one per temporary
        /// table.
        /// </summary>
        public static string REVISION_COL_REVISION_ID = "RevisionId";

        public static string TABLE_NAME_TMP_INSTALLED_NONLEAF = "tmp_installed_nonleaf";

        public static string INSTNONLEAF_COL_REVISION_ID = "RevisionId";

        public static string TABLE_NAME_TMP_OTHER_CACHED = "tmp_other_cached";

        public static string OTHRCACHE_COL_REVISION_ID = "RevisionId";

        public static string TABLE_NAME_TMP_DELTA_INSTALLED_NONLEAF = "tmp_delta_install_nonleaf";

        public static string DELTANONLEAF_COL_REVISION_ID = "RevisionId";


        #endregion

        #region Stored procedures

        /// <summary>
        /// Stored procedure names are static fields too, so each call reads whatever value the
        /// field holds at that moment.
        /// </summary>
        public static string SP_NAME_GET_UPDATE_ALL_FILES = "spGetUpdateAllFiles";

        public static string SP_NAME_GET_UPDATE_CONTENT_FILES = "spGetUpdateContentFiles";

        public static string SP_NAME_GET_UPDATE_CORE_INFO = "spGetUpdateCoreInfo";

        public static string SP_NAME_GET_UPDATE_EULA_FILES = "spGetUpdateEulaFiles";

        public static string SP_NAME_GET_UPDATE_WITH_PREREQUISITES = "spGetUpdtsWithPrerequisite";

        public static string SP_NAME_GET_XMLS_FILE_INFO = "spGetXMLnFileInfo";

        public static string SP_NAME_REFRESH_CACHE = "spRefreshCache";

        #endregion
    }
}
