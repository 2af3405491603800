/*
 * Gathers in one place the literal database names the data layer uses: table names, the column
 * names of each table, a few path pieces and stored procedure names. Nothing here runs. Callers
 * use these fields to build queries and to read result columns, so if a stored name changes in the
 * database, it must change here too. Most fields are const, and the compiler copies their values
 * into each place that uses them. The temp-table and procedure names are static string fields,
 * which are read at run time.
 */
namespace PELVEMEX.Data
{
    using PELVEMEX.CookieHandler;

    /// <summary>
    /// Holds no instance state; every member is a static or const field, so it is used only through
    /// the type name.
    /// </summary>
    internal class PMLiterals
    {
		#region Database names
		#region TABLES

		/// <summary>
		/// The column names that follow belong to wu_dss_config. Each must match the schema's
		/// spelling exactly, not the constant's name.
		/// </summary>
		public const string TABLE_NAME_WU_DSS_CONFIG = "wu_dss_config";

		public const string DSS_CONFIG_COL_SERVER_ID = "ServerId";
		public const string DSS_CONFIG_COL_FULL_DOMAIN_NAME = "FullDomainName";
		public const string DSS_CONFIG_COL_PARENT_SERVER_ID_KEY = "ParentServerIdKey";
		/// <summary>
		/// The same string, LastChangeTime, also names a wu_revision column below. Two separate
		/// constants hold it, so editing one leaves the other table's name untouched.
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
		/// The stored name is abbreviated and differs from the constant's name, so searching the
		/// schema needs the string value.
		/// </summary>
		public const string DSS_CONFIG_COL_LAST_DERIVED_CREATE_TIME = "LstDrivdUpdtCreateTime";


		public const string TABLE_NAME_TMP_UPDATE_IDENTITIES = "tmp_update_identities";
		
		/// <summary>
		/// Each of these four temp tables has a column named RevisionId. They are static fields
		/// rather than const, so they are read at run time and cannot serve where a compile-time
		/// constant is required, such as a switch case label.
		/// </summary>
		public static string TABLE_NAME_TMP_REVISION_IDS = "tmp_Revision_ids";
		public static string REVISION_COL_REVISION_ID = "RevisionId";

		public static string TABLE_NAME_TMP_INSTALLED_NONLEAF = "tmp_installed_nonleaf";
		public static string INSTNONLEAF_COL_REVISION_ID = "RevisionId";

		public static string TABLE_NAME_TMP_OTHER_CACHED = "tmp_other_cached";
		public static string OTHRCACHE_COL_REVISION_ID = "RevisionId";

		public static string TABLE_NAME_TMP_DELTA_INSTALLED_NONLEAF = "tmp_delta_install_nonleaf";
		public static string DELTANONLEAF_COL_REVISION_ID = "RevisionId";

		public const string TABLE_NAME_TMP_REFRESH_CACHE_IDS = "tmp_refresh_cache_ids";
		public const string TMP_REFRESH_CACHE_IDS_COL_UPDATE_ID = "UpdateId";
		public const string TMP_REFRESH_CACHE_IDS_COL_REVISION_NUMBER = "RevisionNumber";

		public const string TABLE_NAME_WU_FILE = "wu_file";
		public const string FILE_COL_FILE_NAME = "FileName";
		/// <summary>
		/// FileDigest is also the column name used in wu_keys_for_files below.
		/// </summary>
		public const string FILE_COL_FILE_DIGEST = "FileDigest";

		/// <summary>
		/// The backslash is a verbatim string holding one character.
		/// </summary>
		public const string CH_BACK_SLASH = @"\";
		public const string FORWARD_SLASH = "/";
		public const string FOLDER_NAME_CONTENT = "CONTENT";
		/// <summary>
		/// The forward slash is kept both as a string and as a char, so it can be passed to either
		/// string or char overloads.
		/// </summary>
		public const char FORWARD_SLASH_CH = '/';


		/// <summary>
		/// This column constant comes before the table it belongs to, wu_file_for_revision.
		/// </summary>
		public const string FILE_FOR_REVISION_COL_PATCHING_TYPE = "PatchingType";
		public const string TABLE_NAME_WU_FILE_FOR_REVISION = "wu_file_for_revision";

		public const string TABLE_NAME_WU_SYNC_HISTORY = "wu_sync_history";
		public const string SYNC_HISTORY_COL_SYNC_ID = "SyncId";
		public const string SYNC_HISTORY_COL_STATUS = "Status";
		public const string SYNC_HISTORY_COL_SYNC_TIME = "SyncTime";
		public const string SYNC_HISTORY_COL_MESSAGE = "Message";
		public const string SYNC_HISTORY_COL_NOTIFY = "Notify";
		public const string SYNC_HISTORY_COL_ERROR_CODE = "ErrorCode";

		public const string TABLE_NAME_WU_AUTHORIZATION = "wu_authorization";
		public const string AUTHORIZATION_COL_PLUGIN_ID = "PlugInId";
		public const string AUTHORIZATION_COL_SERVICE_URL = "ServiceUrl";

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

		public const string TABLE_NAME_WU_CACHED_UPDATES = "wu_cached_updates";
		public const string CACHED_UPDATES_COL_BINARY_DATA = "BinaryData";
		public const string CACHED_UPDATES_COL_TIMESTAMP = "ModifiedTime";
		/// <summary>
		/// It lacks the COL prefix yet sits among the wu_cached_updates names.
		/// </summary>
		public const string CACHED_INSTALLED_NON_LEAF_SOFAR = "InstalledNonLeafSoFar";
		public const string CACHED_UPDATES_COL_CLIENT_ID = "ClientId";
		public const string CACHED_UPDATES_COL_SYNC_TYPE = "CachedSyncType";

		public const string TABLE_NAME_WU_REV_NOPREREQ = "wu_rev_no_prereq";
		public const string REV_NOPREREQ_COL_REVISION_ID = "RevId";

		public const string TABLE_NAME_WU_KEYS_FOR_FILES = "wu_keys_for_files";
		public const string KEYS_FOR_FILES_COL_DIGEST = "FileDigest";
		public const string KEYS_FOR_FILES_COL_KEYS = "DecryptionKeys";
		#endregion
        #region PROCEDURES
		/// <summary>
		/// Stored procedure names are static fields, like the temp-table names. The prerequisites
		/// procedure's stored name is abbreviated and singular, unlike its constant name.
		/// </summary>
		public static string SP_NAME_GET_UPDATE_ALL_FILES = "spGetUpdateAllFiles";
		public static string SP_NAME_GET_UPDATE_CONTENT_FILES = "spGetUpdateContentFiles";
		public static string SP_NAME_GET_UPDATE_CORE_INFO = "spGetUpdateCoreInfo";
		public static string SP_NAME_GET_UPDATE_EULA_FILES = "spGetUpdateEulaFiles";
		public static string SP_NAME_GET_UPDATE_WITH_PREREQUISITES = "spGetUpdtsWithPrerequisite";
		public static string SP_NAME_GET_XMLS_FILE_INFO = "spGetXMLnFileInfo";
		public static string SP_NAME_REFRESH_CACHE = "spRefreshCache";
		#endregion

		#endregion Database names

	}
}
