/*
 * Defines the numeric result codes used across the program as unsigned 32-bit enums, plus a
 * three-level trace verbosity enum. ERROR_CODE sorts its members into numeric bands by component,
 * from 101 up to 8003, with zero meaning success. Several members are aliases that share another
 * member's value. Some runs have no initializers and count up by one from the last explicit
 * member. EPS_ERROR_CODE is a separate, smaller set whose numbers overlap ERROR_CODE, so a bare
 * number only has meaning together with the enum type it came from.
 */
namespace PELVEMEX.Data
{
    /// <summary>
    /// Backed by uint, so a code converts to an unsigned 32-bit number with a cast and back again,
    /// and default(ERROR_CODE) is 0, the success member. Casting a number that no member has, such
    /// as 134 or 4007, still yields an ERROR_CODE value, but Enum.IsDefined returns false for it.
    /// </summary>
    public enum ERROR_CODE : uint
    {
        /*
            *********** Error codes *************

            Allowed Range: 100 - 999 & 4000 - 4999

            Format of Message: Severity - Component::ErrorCode::Description
            Where Severity is INFO,WARNING,ERROR
            Component is SVR/CLT/DB/NET/ADM
        */
        ERROR_PELVEMEX_SUCCESS = 0,  //default value: success
        /// <summary>
        /// Value 101. ERROR_SYRIZA_INTERNAL below is declared equal to this member, so the two
        /// names compare equal, and a switch cannot hold a case label for each because C# rejects
        /// duplicate case values.
        /// </summary>
        ERROR_PELVEMEX_INTERNAL = 101, // "Internal software error"
        ERROR_PELVEMEX_INVALID_PARAMETER = 102, //"one of the input parameter is invalid"
        ERROR_PELVEMEX_MEMORY_ALLOCATION_FAIL = 103, // memory allocation failed
        ERROR_PELVEMEX_FILE_NOT_FOUND = 104, // file not found in whole bundle
        ERROR_PELVEMEX_FILE_CREATE_FAIL = 105, // can't create file to write in some directory
        ERROR_PELVEMEX_FILE_NOT_OPEN = 106, // can't open the given file
        ERROR_PELVEMEX_FILE_READING_FAIL = 107, // can't read the file
        ERROR_PELVEMEX_FILE_WRITING_FAIL = 108, // can't write into the given file
        ERROR_PELVEMEX_CHECKSUM_FAIL = 109, // checksum verificationi failed
        ERROR_PELVEMEX_ACCESS_DENIED = 110, // access denied when trying to open a file
        ERROR_PELVEMEX_CALCULATING_CHECKSUM_FAIL = 111,
        ERROR_PELVEMEX_EXCEPTION_UNKNOWN = 112,
        ERROR_PELVEMEX_EXCEPTION_IN_INTERFACE_API = 113,
        ERROR_PELVEMEX_EXCEPTION_OCCURED = 114,
        ERROR_PELVEMEX_INTERNET_CONN_NOT_FOUND = 115,
        ERROR_PELVEMEX_READ_PROXY_SETTINGS_FAIL = 116,
        ERROR_PELVEMEX_SERVER_NOT_RESPONDING = 117,
        ERROR_PELVEMEX_INI_READ_FAIL = 118,
        ERROR_PELVEMEX_FILE_RENAME_FAIL = 119,
        ERROR_PELVEMEX_INSTALL_REGISTRY_FAIL = 120,
        ERROR_PELVEMEX_SERVICE_START_FAIL = 121,
        ERROR_PELVEMEX_SERVICE_STOP_FAIL = 122,
        ERROR_PELVEMEX_CREATE_DIR_FAIL = 123,
        ERROR_PELVEMEX_CREATE_MUTEX_FAIL = 124,
        ERROR_PELVEMEX_INSTANTIATION_FAIL = 125,
        ERROR_PELVEMEX_THREAD_CREATION_FAIL = 126,
        ERROR_PELVEMEX_PROCESS_CREATION_FAIL = 127,
        ERROR_PELVEMEX_REG_OPEN_FAILED = 128,
        ERROR_PELVEMEX_REG_KEY_NOT_FOUND = 129,
        ERROR_PELVEMEX_COM_CLASSNOTREG = 130,
        ERROR_PELVEMEX_SERVICE_RESTART_REQUIRE = 131,
        ERROR_PELVEMEX_LICENSE_EXPIRED = 132,
        ERROR_PELVEMEX_LICENSE_INFO_NOT_PRESENT = 133,
        /// <summary>
        /// Alias that takes the value 133 from ERROR_PELVEMEX_LICENSE_INFO_NOT_PRESENT, so it adds
        /// no new code. Enum.ToString on 133 may return either name, so matching on the name text
        /// gives no fixed result.
        /// </summary>
        ERROR_PELVEMEX_NO_EPS_LICENSE_INFO = ERROR_PELVEMEX_LICENSE_INFO_NOT_PRESENT,
        /// <summary>
        /// Numbering jumps from 133 to 137 and then to 141, and the numbers in between have no
        /// member.
        /// </summary>
        ERROR_PELVEMEX_SIGNATURE_VALIDATION_FAILED = 137,
        ERROR_PELVEMEX_SYRIZA_NOT_INSTALLED = 141,
        /// <summary>
        /// Alias of ERROR_PELVEMEX_INTERNAL with value 101. C# lets a member refer to another one
        /// declared earlier, as long as the references do not form a cycle.
        /// </summary>
        ERROR_SYRIZA_INTERNAL = ERROR_PELVEMEX_INTERNAL,
        ERROR_SYRIZA_NATV_ENTERPRISE = 142,

        /*
        ***************SOAP SERVER Codes ***************
         Allowed Range: 1000 - 1999
         */
        ERROR_PELVEMEX_SOAP_INTERNAL_ERROR = 1000,
        ERROR_PELVEMEX_SOAP_NO_METHOD = 1001,
        ERROR_PELVEMEX_SOAP_SOCK_BIND_FAIL = 1002,
        ERROR_PELVEMEX_SOAP_INVALID_PARAMETER = 1003,//app can't pass invlaid parameter to SOAP API
        ERROR_PELVEMEX_HTTP_BAD_REQUEST = 1004,
        ERROR_PELVEMEX_INVALID_FILE_DIGEST = 1005,
        ERROR_PELVEMEX_STOP_WEB_SERVICE = 1006,
        ERROR_PELVEMEX_SSL_INIT_FAIL = 1007,
        ERROR_PELVEMEX_INVALID_PORT = 1008,
        ERROR_PELVEMEX_INVALID_CMD_OPTION = 1009,
        ERROR_PELVEMEX_RESOURCE_NOT_FOUND = 1010,
        ERROR_PELVEMEX_WEB_SERVICE_ALREADY_RUNNING = 1011,
        ERROR_PELVEMEX_WEB_SERVICE_NOT_RUNNING = 1012,
        ERROR_PELVEMEX_SYNC_NOT_DONE = 1013,
        ERROR_PELVEMEX_REGISTRATION_NOT_REQUIRED = 1014,
        ERROR_PELVEMEX_SERVER_CREATE_FAIL = 1015,
        ERROR_PELVEMEX_DRIVER_SYNC_NO_SYSINFO = 1016,
        ERROR_PELVEMEX_SOAP_FAULT_INVALID_PROTOCOL_VERSON = 1017,
        ERROR_PELVEMEX_SOAP_FAULT_INVALID_AUTH_COOKIE = 1018,
        ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE = 1019,
        ERROR_PELVEMEX_SOAP_FAULT_SERVER_CONFIG_CHANGED = 1020,
        ERROR_PELVEMEX_SOAP_FAULT_SERVER_CHANGED = 1021,
        ERROR_PELVEMEX_SOAP_FAULT_UNKNOWN = 1022,//default
        ERROR_PELVEMEX_FAULT_COOKIE_EXPIRED = 1023,
        ERROR_PELVEMEX_BASE64_ENCODING_FAIL = 1024,
        ERROR_PELVEMEX_BASE64_DECODING_FAIL = 1025,
        ERROR_PELVEMEX_SOAP_FAULT_INCOMPATIBLE_PROTOCOL_VERSION = 1026,
        ERROR_PELVEMEX_FAULT_METHOD_UNINMPLIMENTED = 1027,
        ERROR_PELVEMEX_SOAP_FAULT_FILE_DIGESTS_MISSING = 1028,

        //web service message error
        ERROR_PELVEMEX_SSL_NOT_SUPPORTED = 1029,
        /// <summary>
        /// Continues the server numbers at 1030, and the run from 1000 to 1034 has no gaps, so the
        /// next free server number is 1035.
        /// </summary>
        ERROR_PELVEMEX_PORT_ALREADY_IN_USE = 1030,
        ERROR_PELVEMEX_NO_EPS_PM_MAPPING = 1031,
        ERROR_PELVEMEX_PORT_CHANGE_NOT_SUPPORTED = 1032,
        ERROR_PELVEMEX_PORT_INVALID_EPS = 1033,
        ERROR_PELVEMEX_SCHEDULE_NOT_SUPPORTED = 1034,

        /// <summary>
        /// A second block starts at 1300 and runs without gaps to 1330. Members named as successes,
        /// 1310 to 1322, sit among the failures, so a nonzero ERROR_CODE does not by itself mark a
        /// failure.
        /// </summary>
        ERROR_PELVEMEX_ALREADY_INSTALLED = 1300,
        ERROR_PELVEMEX_NOT_INSTALLED = 1301,
        ERROR_PELVEMEX_DLL_LOAD_FAIL_DBHNDLER = 1302,
        ERROR_PELVEMEX_DLL_LOAD_FAIL_SYNC_AGENT = 1303,
        ERROR_PELVEMEX_DLL_LOAD_FAIL_WU_SCNER = 1304,
        ERROR_PELVEMEX_EXE_LAUNCH_FAIL_WUCLSVC = 1305,
        ERROR_PELVEMEX_RUNNING_WOW64 = 1306,
        ERROR_PELVEMEX_SYNC_NOT_IN_PROGRESS = 1307,
        ERROR_PELVEMEX_SEARCH_NOT_IN_PROGRESS = 1308,
        ERROR_PELVEMEX_UPDT_INSTALL_NOT_IN_PROGRESS = 1309,
        ERROR_PELVEMEX_SRV_INSTALL_SUCCESS = 1310,
        ERROR_PELVEMEX_CLT_INSTALL_SUCCESS = 1311,
        ERROR_PELVEMEX_SRV_UNINSTALL_SUCCESS = 1312,
        ERROR_PELVEMEX_CLT_UNINSTALL_SUCCESS = 1313,
        ERROR_PELVEMEX_SYNC_START_SUCCESS = 1314,
        ERROR_PELVEMEX_SYNC_STOP_SUCCESS = 1315,
        ERROR_PELVEMEX_SEARCH_START_SUCCESS = 1316,
        ERROR_PELVEMEX_SEARCH_STOP_SUCCESS = 1317,
        ERROR_PELVEMEX_DEPLOY_START_SUCCESS = 1318,
        ERROR_PELVEMEX_DEPLOY_STOP_SUCCESS = 1319,
        ERROR_PELVEMEX_DOWNLOAD_SUCCESS = 1320,
        ERROR_PELVEMEX_WEB_SRV_START_SUCCESS = 1321,
        ERROR_PELVEMEX_WEB_SRV_STOP_SUCCESS = 1322,
        ERROR_PELVEMEX_CONTENT_PATH_NOT_EXIST = 1323,
        ERROR_PELVEMEX_DB_UNINSTALL_FAIL = 1324,
        ERROR_PELVEMEX_DWNLOD_STOP_FAIL = 1325,
        ERROR_PELVEMEX_REMOVE_REGISTRY_FAIL = 1326,
        ERROR_PELVEMEX_WU_SRV_RESTART_FAIL = 1327,
        ERROR_PELVEMEX_REPORT_DELETE_FAIL = 1328,
        ERROR_PELVEMEX_CONTENT_DELETE_FAIL = 1329,
        ERROR_PELVEMEX_DLL_LOAD_FAIL_PMSITF = 1330,

        /// <summary>
        /// Values 1501 to 1504. Nothing is defined at 1500 or anywhere from 1331 to 1500.
        /// </summary>
        ERROR_PELVEMEX_INVALID_SCHEDULE_FREQUENCY = 1501,
        ERROR_PELVEMEX_INVALID_ANCHOR = 1502,
        ERROR_PELVEMEX_EXCEEDS_MAX_UPDATES_COUNT = 1503,
        ERROR_PELVEMEX_EPS_API_FAILED = 1504,
        /*
        ***************SOAP Client Codes ***************
        Allowed Range: 2000 - 2999
        */
        ERROR_PELVEMEX_XML_FAIL = 2001,
        ERROR_PELVEMEX_SERVER_ZERO_RESPONSE = 2002,  //0 APP will retry
        ERROR_PELVEMEX_INVALID_XPATH = 2003,
        ERROR_PELVEMEX_SYNC_IN_PROGRESS = 2004,
        ERROR_PELVEMEX_STOP_SYNC_EVENT = 2005,
        ERROR_PELVEMEX_INVALID_UPDATE_DATA = 2006,
        ERROR_PELVEMEX_NO_DATA = 2007,
        ERROR_PELVEMEX_BAD_REQUEST = 2008,
        ERROR_PELVEMEX_UNAUTHORIZED = 2009,
        ERROR_PELVEMEX_FORBIDDEN = 2010,
        ERROR_PELVEMEX_SERVER_NOT_FOUND = 2011,
        ERROR_PELVEMEX_REQUEST_TIME_OUT = 2012,
        ERROR_PELVEMEX_SELFUPDATE_FAILED = 2013,
        /// <summary>
        /// Numbering jumps from 2013 to 2019, leaving 2014 to 2018 unassigned.
        /// </summary>
        ERROR_PELVEMEX_SOAP_FAULT_INVALID_PARAMS = 2019,
        ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR = 2020,
        /// <summary>
        /// Value 2021. It differs from ERROR_PELVEMEX_SOAP_FAULT_FILE_DIGESTS_MISSING (1028) and
        /// ERROR_PELVEMEX_FILE_DIGEST_MISSING (4022), which have similar names but different
        /// numbers.
        /// </summary>
        ERROR_PELVEMEX_SOAP_FAULT_FILE_DIGEST_MISSING = 2021,
        ERROR_PELVEMEX_SOAP_FAULT_SERVER_BUSY = 2022,
        ERROR_PELVEMEX_UNKNOWN_MSG_DIGEST = 2023,
        ERROR_PELVEMEX_CREATE_CTX = 2024,
        ERROR_PELVEMEX_INIT_DIGEST = 2025,
        ERROR_PELVEMEX_UPDATE_DIGEST = 2026,
        ERROR_PELVEMEX_FINAL_DIGEST = 2027,
        ERROR_PELVEMEX_RESPONSE_INVALID = 2028,
        ERROR_PELVEMEX_USS_NOT_SUPPORTED = 2029,
        ERROR_PELVEMEX_CONTENT_DOWNLOAD_NOT_SUPPORTED_BY_USS = 2030,

        /*
         *  ***************COM DLL Codes ***************
         *
             * Allowed range:
                BITS: 3000 ~ 3050
             */

        //BITS error codes
        ERROR_PELVEMEX_BITS_START_FAIL = 3000,
        /// <summary>
        /// From here through ERROR_PELVEMEX_BITS_NEED_RETRY no member has an initializer, so each
        /// is one more than the one before: this is 3001 and BITS_NEED_RETRY is 3014, which meets
        /// the explicit 3015 below. Adding a member to this run makes BITS_NEED_RETRY 3015, equal
        /// to ERROR_PELVEMEX_USS_FILE404. Removing one leaves a gap before 3015.
        /// </summary>
        ERROR_PELVEMEX_INSUFFICIENT_FILE_INFO_FAIL,
        ERROR_PELVEMEX_CONTEXT_CREATION_FAIL,
        ERROR_PELVEMEX_CREATE_EVENT_FAIL,
        /// <summary>
        /// Named as a success but placed inside the BITS failure run, with the implicit value 3004.
        /// </summary>
        ERROR_PELVEMEX_CREATE_JOB_SUCCESS,
        ERROR_PELVEMEX_CREATE_JOB_FAIL,
        ERROR_PELVEMEX_RESUME_JOB_FAIL,
        ERROR_PELVEMEX_DOWNLOAD_JOB_FAIL,
        ERROR_PELVEMEX_DOWNLOAD_JOB_ABORTED,
        ERROR_PELVEMEX_BITS_SERVICE_DISABLE,
        ERROR_PELVEMEX_FILES_ALREADY_EXIST,
        ERROR_PELVEMEX_BITS_GUID_ISSUE,
        ERROR_PELVEMEX_BITS_GUID_INVALID,
        ERROR_PELVEMEX_BITS_NO_GUID,
        ERROR_PELVEMEX_BITS_NEED_RETRY,
        ERROR_PELVEMEX_USS_FILE404 = 3015,
        ERROR_PELVEMEX_FILE_DELETION_FAILED = 3016,
        ERROR_PELVEMEX_MD5_INVALID = 3017,
        ERROR_PELVEMEX_GET_REMOTE_FILEURL_FAILED = 3018,

        //Database Handler Error Codes
        ERROR_PELVEMEX_TABLE_EMPTY = 4000,
        ERROR_PELVEMEX_SQLITE_ERROR = 4001,
        ERROR_PELVEMEX_UNABLE_TO_START_TRANSACTION = 4002,
        ERROR_PELVEMEX_TRANSACTION_ALREADY_RUNNING = 4003,
        ERROR_PELVEMEX_INCONSISTENT_DATABASE = 4004,
        ERROR_PELVEMEX_INSERTION_FAIL = 4005,
        ERROR_PELVEMEX_LANGUAGE_NOT_SUPPORTED = 4006,
        /// <summary>
        /// 4007 is skipped, so the database codes are not contiguous.
        /// </summary>
        ERROR_PELVEMEX_NO_CONTENT_PRESENT = 4008,
        ERROR_PELVEMEX_EMPTY_RESULT = 4009,
        ERROR_PELVEMEX_EXCEPTION_CPP_SQLITE3 = 4010,
        ERROR_PELVEMEX_DB_NOT_OPEN = 4011,
        ERROR_PELVEMEX_DB_ALREADY_OPEN = 4012,
        ERROR_PELVEMEX_DB_NOT_INSTALLED = 4013,
        ERROR_PELVEMEX_TRANSACTION_NOT_RUNNING = 4014,
        ERROR_PELVEMEX_FUNCTION_NOT_SUPPORTED = 4015,
        ERROR_PELVEMEX_DB_ALREADY_INSTALLED = 4016,
        ERROR_PELVEMEX_FAILED_TO_BACKUP_DB = 4017,
        ERROR_PELVEMEX_0_COMPANIES_FOUND = 4018,
        ERROR_PELVEMEX_USS_NON_PELVEMEX_SERVER = 4019,
        /// <summary>
        /// Implicit value 4020, one after 4019. The three members after it are 4021, 4022 and 4023,
        /// which meets the explicit 4024. ERROR_PELVEMEX_DB_RECORDS_NOT_FOUND at the end of the
        /// enum is an alias of this member, so it is also 4020.
        /// </summary>
        ERROR_PELVEMEX_RECORD_NOT_FOUND,
        ERROR_PELVEMEX_INVALID_STATE_TRANSITION_REQUESTED,
        ERROR_PELVEMEX_FILE_DIGEST_MISSING,
        ERROR_PELVEMEX_RECORD_ALREADY_PRESENT,
        ERROR_PELVEMEX_IMPORT_VERSION_MISMATCH = 4024,
        ERROR_PELVEMEX_DECOMPRESSION_FAILED = 4025,
        ERROR_PELVEMEX_NOT_COMPRESSED_BY_ME = 4026,

        /*
        *  ***************Sync agent error codes ***************
        *
            Allowed range:
            SyncAgent: 5000 ~ 6000
        */
        ERROR_PELVEMEX_NO_UPDATE = 5000,
        /// <summary>
        /// Implicit run: this member is 5001, and the values rise by one per member to
        /// ERROR_PELVEMEX_TIMEOUT at 5022, as the inline 5012, 5017 and 5022 notes agree. The
        /// explicit 5023 that follows stays consecutive only while this run keeps exactly 22
        /// members.
        /// </summary>
        ERROR_PELVEMEX_WUA_API_FAIL,
        ERROR_PELVEMEX_SERVER_NAME_NOT_RESOLVED,
        ERROR_PELVEMEX_INVALID_SEARCH_CRITERIA,
        ERROR_PELVEMEX_INVALID_UPDATE_TO_INSTALL,
        ERROR_PELVEMEX_UPDATE_SCAN_NOT_ACTIVE,
        ERROR_PELVEMEX_UPDATE_INSTALL_NOT_ACTIVE,
        ERROR_PELVEMEX_UPDATE_SEARCH_ABORTED,
        ERROR_PELVEMEX_UPDATE_DOWNLOAD_ABORTED,
        ERROR_PELVEMEX_UPDATE_INSTALL_ABORTED,
        ERROR_PELVEMEX_OPERATION_STOP_REQUESTED,
        ERROR_PELVEMEX_UPDATE_SEARCHER_BUSY,
        ERROR_PELVEMEX_UPDATE_INSTALLER_BUSY, //5012
        ERROR_PELVEMEX_KEEP_MS_URL_SETTINGS,
        ERROR_PELVEMEX_REBOOT_REQUIRED,
        ERROR_PELVEMEX_PENDING_UPDATES_TO_INSTALL,
        ERROR_PELVEMEX_PENDING_REBOOT_OR_INSTALLER_BUSY,
        ERROR_PELVEMEX_UNINSTALL_NOT_ALLOWED, //5017
        ERROR_PELVEMEX_WUA_API_DOWNLOAD_FAIL,
        ERROR_PELVEMEX_WUA_INSTALLATION_STOP_FAIL,
        ERROR_PELVEMEX_WUA_INVALID_PARAMETER,
        ERROR_PELVEMEX_WUA_SELFUPDATE_IN_PROGRESS,
        ERROR_PELVEMEX_TIMEOUT, //5022
        ERROR_PELVEMEX_INSUFFICIENT_DISK_SPACE = 5023,
        ERROR_PELVEMEX_SERVICE_URL_NOT_REGISTERED = 5024,
        ERROR_PELVEMEX_WUA_UPDATE_FAILED = 5025,
        ERROR_PELVEMEX_SERVER_CONN_FAILED = 5026,
        ERROR_PELVEMEX_REBOOT_REQUIRE_WUA_UPDATE = 5027,
        ERROR_PELVEMEX_WU_SERVICE_SHUTDOWN = 5028,
        ERROR_PELVEMEX_WUA_OUT_OF_MEMORY = 5029,
        ERROR_PELVEMEX_REBOOT_AND_INSTALL_INDIVIDUAL = 5030,
        ERROR_PELVEMEX_INSTALL_NEED_RETRY = 5031,
        ERROR_PELVEMEX_REBOOT_REQUIRE_WUA_UPDATE_OLD = 5032,
        /// <summary>
        /// Skips 5033 and 5034, and 5037 and 5038 are unassigned as well.
        /// </summary>
        ERROR_PELVEMEX_PATCH_VALIDATION_FAIL = 5035,
        ERROR_PELVEMEX_CERT_API_FAIL = 5036,
        ERROR_PELVEMEX_UPDATE_INSTALL_FAILED = 5039,

        /*
        *  ***************MSI error codes ***************
        *
            Allowed range:
            MSI: 6000 ~ 6500
        */
        ERROR_PELVEMEX_MSI_ERROR = 6000,
        ERROR_PELVEMEX_CONTENT_FOLDER_PATH_EMPTY = 6001,

        /*
        ***************Future extensions ***************
            Allowed range: 7000 ~ 7999
        */
        ERROR_MYSQL_INTERNAL = 7001,
        /// <summary>
        /// Declared out of numeric order (7001, 7005, 7004, 7006, 7002, 7003). Declaration order
        /// has no effect when every value is explicit, and Enum.GetValues returns them sorted by
        /// value.
        /// </summary>
        ERROR_MYSQL_EXECUTE_NONQUERY = 7005,
        ERROR_MYSQL_EXCEPTION = 7004,
        ERROR_MYSQL_NEXT_RESULT_EMPTY = 7006,
        ERROR_MYSQL_MEMORY_ALLOCATION_FAILED = 7002,
        ERROR_MYSQL_NOT_CONNECTED_TO_DB = 7003,

        /// <summary>
        /// 8001 and 8002 are also used in EPS_ERROR_CODE under different names, so these numbers
        /// only have meaning together with the enum type.
        /// </summary>
        ERROR_PELVEMEX_GET_DISC_SPACE_FAILED = 8001,
        ERROR_PELVEMEX_DISC_SPACE_LOW_AT_SOURCE = 8002,
        ERROR_PELVEMEX_DISC_SPACE_LOW_AT_DESTINATION = 8003,
        /// <summary>
        /// Alias of the implicitly numbered ERROR_PELVEMEX_RECORD_NOT_FOUND, so its value is 4020
        /// and it moves whenever that run is renumbered.
        /// </summary>
        ERROR_PELVEMEX_DB_RECORDS_NOT_FOUND = ERROR_PELVEMEX_RECORD_NOT_FOUND,
    }
}
namespace PELVEMEX.Logging
{
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly. Members take 0, 1 and 2 in
    /// declaration order, so ERROR is lowest and ALL highest, and reordering the members changes
    /// those numbers.
    /// </summary>
    enum TRACE_LEVEL
    {
        ERROR,
        INFO,
        ALL
    };
}
namespace PELVEMEX.EPSWebTypes
{
    /// <summary>
    /// Backed by uint like ERROR_CODE but a separate type. Converting between the two needs a cast
    /// through the number, and an equal number does not mean the same condition.
    /// </summary>
    public enum EPS_ERROR_CODE : uint
    {
        /// <summary>
        /// Zero is the default for a new or unset EPS_ERROR_CODE, so an unset field reads as
        /// success.
        /// </summary>
        ERROR_EPSPM_SUCCESS = 0,

        /// <summary>
        /// Shares the number 8001 with ERROR_PELVEMEX_GET_DISC_SPACE_FAILED in ERROR_CODE.
        /// </summary>
        ERROR_EPSPM_PM_REMOVED_AT_EPS = 8001,
        /// <summary>
        /// This member is implicit and equals 8002, which is the same number as
        /// ERROR_PELVEMEX_DISC_SPACE_LOW_AT_SOURCE in ERROR_CODE.
        /// </summary>
        ERROR_EPS_SYNC_ALREADY_IN_PROGRESS,
    }
}
