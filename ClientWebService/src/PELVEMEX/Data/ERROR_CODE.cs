namespace PELVEMEX.Data
{
    /// <summary>
    /// Values are stored as uint and grouped by range: 101+ general, 1000+ web service, 1300+
    /// agent, 1501+ scheduling, 2001+ fault codes, 3000+ download, 4000+ database, 5000+ update
    /// agent, 6000+ installer, 7001+ database client, 8001+ disk space. A new code goes inside its
    /// group's range and must not reuse a number already taken.
    /// </summary>
    public enum ERROR_CODE : uint
    {
        // Generic error codes , Start 101

        ERROR_PELVEMEX_SUCCESS = 0,

        ERROR_PELVEMEX_INTERNAL                         = 101,        // For Catch all code

        ERROR_PELVEMEX_INVALID_PARAMETER                = 102,   // Invalid parameters

        ERROR_PELVEMEX_MEMORY_ALLOCATION_FAIL           = 103,   // Memory allocation failure

        ERROR_PELVEMEX_FILE_NOT_FOUND                   = 104,   // File not found

        ERROR_PELVEMEX_FILE_CREATE_FAIL                 = 105,   // file creation failed 

        ERROR_PELVEMEX_FILE_NOT_OPEN                    = 106,

        ERROR_PELVEMEX_FILE_READING_FAIL                = 107,

        ERROR_PELVEMEX_FILE_WRITING_FAIL                = 108,

        ERROR_PELVEMEX_CHECKSUM_FAIL                    = 109,

        ERROR_PELVEMEX_ACCESS_DENIED                    = 110,

        ERROR_PELVEMEX_CALCULATING_CHECKSUM_FAIL        = 111,

        // Exception handling
                
        ERROR_PELVEMEX_EXCEPTION_UNKNOWN                = 112,

        ERROR_PELVEMEX_EXCEPTION_IN_INTERFACE_API       = 113,

        ERROR_PELVEMEX_EXCEPTION_OCCURED                = 114,

        ERROR_PELVEMEX_INTERNET_CONN_NOT_FOUND          = 115,

        ERROR_PELVEMEX_READ_PROXY_SETTINGS_FAIL         = 116,

        ERROR_PELVEMEX_SERVER_NOT_RESPONDING            = 117,

        ERROR_PELVEMEX_INI_READ_FAIL                    = 118,

        ERROR_PELVEMEX_FILE_RENAME_FAIL                 = 119,

        ERROR_PELVEMEX_INSTALL_REGISTRY_FAIL            = 120,

        ERROR_PELVEMEX_SERVICE_START_FAIL               = 121,

        ERROR_PELVEMEX_SERVICE_STOP_FAIL                = 122,

        ERROR_PELVEMEX_CREATE_DIR_FAIL                  = 123,

        ERROR_PELVEMEX_CREATE_MUTEX_FAIL                = 124,

        ERROR_PELVEMEX_INSTANTIATION_FAIL               = 125,

        ERROR_PELVEMEX_THREAD_CREATION_FAIL             = 126,

        ERROR_PELVEMEX_PROCESS_CREATION_FAIL            = 127,

        ERROR_PELVEMEX_REG_OPEN_FAILED                  = 128,

        ERROR_PELVEMEX_REG_KEY_NOT_FOUND                = 129,

        ERROR_PELVEMEX_COM_CLASSNOTREG                  = 130,

        ERROR_PELVEMEX_SERVICE_RESTART_REQUIRE          = 131,

		/// <summary>
		/// 0x84 is 132 and 0x85 is 133, so these follow on from 131 even though they are written in
		/// hex. Numbers 134 to 136 and 138 to 140 are not used in this group.
		/// </summary>
		ERROR_PELVEMEX_LICENSE_EXPIRED                  = 0x84,

		ERROR_PELVEMEX_LICENSE_INFO_NOT_PRESENT                  = 0x85,

        ERROR_PELVEMEX_SIGNATURE_VALIDATION_FAILED      = 137,

        ERROR_PELVEMEX_SYRIZA_NOT_INSTALLED               = 141,

        // SOAP errors, Start 1000

        ERROR_PELVEMEX_SOAP_INTERNAL_ERROR              = 1000,

        ERROR_PELVEMEX_SOAP_NO_METHOD                   = 1001,

        ERROR_PELVEMEX_SOAP_SOCK_BIND_FAIL              = 1002,

        ERROR_PELVEMEX_SOAP_INVALID_PARAMETER           = 1003,

        ERROR_PELVEMEX_HTTP_BAD_REQUEST                = 1004,

        ERROR_PELVEMEX_INVALID_FILE_DIGEST              = 1005,

        ERROR_PELVEMEX_STOP_WEB_SERVICE                 = 1006,
        
		ERROR_PELVEMEX_SSL_INIT_FAIL                    = 1007,

        ERROR_PELVEMEX_INVALID_PORT                     = 1008,

        ERROR_PELVEMEX_INVALID_CMD_OPTION               = 1009,

        /// <summary>
        /// 0x3F2 to 0x3F8 are 1010 to 1016, which continue the decimal run from 1009. A decimal
        /// value added later in this group must skip these numbers.
        /// </summary>
        ERROR_PELVEMEX_RESOURCE_NOT_FOUND               = 0x3F2,

        ERROR_PELVEMEX_WEB_SERVICE_ALREADY_RUNNING      = 0x3F3,

        ERROR_PELVEMEX_WEB_SERVICE_NOT_RUNNING         = 0x3F4,

        ERROR_PELVEMEX_SYNC_NOT_DONE                    = 0x3F5,

        ERROR_PELVEMEX_REGISTRATION_NOT_REQUIRED        = 0x3F6,

        ERROR_PELVEMEX_SERVER_CREATE_FAIL              = 0x3F7,


        ERROR_PELVEMEX_DRIVER_SYNC_NO_SYSINFO = 0x3F8,

        /// <summary>
        /// Decimal numbering starts again at 1017, right after 0x3F8 (1016).
        /// </summary>
        ERROR_PELVEMEX_SOAP_FAULT_INVALID_PROTOCOL_VERSON = 1017,

        ERROR_PELVEMEX_SOAP_FAULT_INVALID_AUTH_COOKIE = 1018,

        ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE = 1019,

        ERROR_PELVEMEX_SOAP_FAULT_SERVER_CONFIG_CHANGED = 1020,

        ERROR_PELVEMEX_SOAP_FAULT_SERVER_CHANGED = 1021,

        ERROR_PELVEMEX_SOAP_FAULT_UNKNOWN = 1022,

        ERROR_PELVEMEX_FAULT_COOKIE_EXPIRED = 1023,

        /// <summary>
        /// The Base64 encode and decode failures are in the web service range, not the general
        /// range.
        /// </summary>
        ERROR_PELVEMEX_BASE64_ENCODING_FAIL = 1024,

        ERROR_PELVEMEX_BASE64_DECODING_FAIL = 1025,

        /// <summary>
        /// This is a different code from the one for an invalid protocol version (1017).
        /// </summary>
        ERROR_PELVEMEX_SOAP_FAULT_INCOMPATIBLE_PROTOCOL_VERSION = 1026,

        ERROR_PELVEMEX_FAULT_METHOD_UNINMPLIMENTED = 1027,

        /// <summary>
        /// This code has a near twin, the file digest missing fault at 2021, and 0xFB6 (4022) in
        /// the database range is another. Each is a separate value, so a caller that checks for one
        /// of them will not match the others.
        /// </summary>
        ERROR_PELVEMEX_SOAP_FAULT_FILE_DIGESTS_MISSING = 1028,

        ERROR_PELVEMEX_SSL_NOT_SUPPORTED = 1029,

        ERROR_PELVEMEX_PORT_ALREADY_IN_USE = 1030,

        ERROR_PELVEMEX_NO_EPS_PM_MAPPING = 1031,

        ERROR_PELVEMEX_PORT_CHANGE_NOT_SUPPORTED = 1032,

        ERROR_PELVEMEX_PORT_INVALID_EPS = 1033,

        ERROR_PELVEMEX_SCHEDULE_NOT_SUPPORTED = 1034,

        // PELVEMEX Agent errors Start 1300

        ERROR_PELVEMEX_ALREADY_INSTALLED = 1300,

		ERROR_PELVEMEX_NOT_INSTALLED = 1301,

		ERROR_PELVEMEX_DLL_LOAD_FAIL_DBHNDLER = 1302,

        ERROR_PELVEMEX_DLL_LOAD_FAIL_SYNC_AGENT = 1303,

        /// <summary>
        /// WUAgent.dll is loaded here, which is a separate failure from the update agent API errors
        /// in the 5000 range.
        /// </summary>
        ERROR_PELVEMEX_DLL_LOAD_FAIL_WU_SCNER = 1304, // WUAgent.dll is not loaded

        ERROR_PELVEMEX_EXE_LAUNCH_FAIL_WUCLSVC = 1305, // For launching wuclsvc tool

		ERROR_PELVEMEX_RUNNING_WOW64 = 1306, // attempt to install in WOW64 OS will result in this error

		// Operations Failure Codes
                
        ERROR_PELVEMEX_SYNC_NOT_IN_PROGRESS = 1307,

        ERROR_PELVEMEX_SEARCH_NOT_IN_PROGRESS = 1308,

        ERROR_PELVEMEX_UPDT_INSTALL_NOT_IN_PROGRESS = 1309,

		// Operation Success Code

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

		// Operation Failure Codes

		ERROR_PELVEMEX_CONTENT_PATH_NOT_EXIST = 1323,

		ERROR_PELVEMEX_DB_UNINSTALL_FAIL = 1324,

		ERROR_PELVEMEX_DWNLOD_STOP_FAIL = 1325,

		ERROR_PELVEMEX_REMOVE_REGISTRY_FAIL = 1326,

		ERROR_PELVEMEX_WU_SRV_RESTART_FAIL = 1327,

		ERROR_PELVEMEX_REPORT_DELETE_FAIL = 1328,

		ERROR_PELVEMEX_CONTENT_DELETE_FAIL = 1329,

        ERROR_PELVEMEX_DLL_LOAD_FAIL_PMSITF = 1330,

        // Schedule Agent error code

        ERROR_PELVEMEX_INVALID_SCHEDULE_FREQUENCY        = 1501,  // Invalid frequency for scheduler
                         
        ERROR_PELVEMEX_INVALID_ANCHOR                    = 1502,  // Invalid anchor time for scheduler

        ERROR_PELVEMEX_EXCEEDS_MAX_UPDATES_COUNT         = 1503,  // Exceeds the maximum number of updates count supported by any EPS

        ERROR_PELVEMEX_EPS_API_FAILED                    = 1504,  // Any API provided by EPS failed to execute
        
        // Fault error codes documented locally.(Start 2xxx)
        
        ERROR_PELVEMEX_XML_FAIL                          = 2001,

        ERROR_PELVEMEX_SERVER_ZERO_RESPONSE               = 2002,

		ERROR_PELVEMEX_INVALID_XPATH                      = 2003,

		ERROR_PELVEMEX_SYNC_IN_PROGRESS                   = 2004,

        ERROR_PELVEMEX_STOP_SYNC_EVENT                    = 2005,

		ERROR_PELVEMEX_INVALID_UPDATE_DATA                = 2006,

		ERROR_PELVEMEX_NO_DATA                            = 2007,

		ERROR_PELVEMEX_BAD_REQUEST                         = 2008,

		ERROR_PELVEMEX_UNAUTHORIZED                       = 2009,

		ERROR_PELVEMEX_FORBIDDEN                          = 2010,

		ERROR_PELVEMEX_SERVER_NOT_FOUND                   = 2011,

		ERROR_PELVEMEX_REQUEST_TIME_OUT                   = 2012,

		ERROR_PELVEMEX_SELFUPDATE_FAILED                  = 2013,

        ERROR_PELVEMEX_NO_UPDATES_AVAILABLE               = 2014,
                
        //SOAP Faults

        ERROR_PELVEMEX_SOAP_FAULT_INVALID_PARAMS = 2019,

        ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR = 2020,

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

        // BITS errors, Start 3000

        ERROR_PELVEMEX_BITS_START_FAIL                  = 3000,

        ERROR_PELVEMEX_INSUFFICIENT_FILE_INFO_FAIL      = 3001,

        ERROR_PELVEMEX_CONTEXT_CREATION_FAIL            = 3002,

        ERROR_PELVEMEX_CREATE_EVENT_FAIL                = 3003,

        /// <summary>
        /// This is a success value inside the download failure range.
        /// </summary>
        ERROR_PELVEMEX_CREATE_JOB_SUCCESS               = 3004,

        ERROR_PELVEMEX_CREATE_JOB_FAIL                  = 3005,

        ERROR_PELVEMEX_RESUME_JOB_FAIL                  = 3006,

        ERROR_PELVEMEX_DOWNLOAD_JOB_FAIL                = 3007,

        ERROR_PELVEMEX_DOWNLOAD_JOB_ABORTED             = 3008,

        ERROR_PELVEMEX_BITS_SERVICE_DISABLE             = 3009,

        ERROR_PELVEMEX_FILES_ALREADY_EXIST              = 3010,

        ERROR_PELVEMEX_BITS_GUID_ISSUE                  = 3011,

        ERROR_PELVEMEX_BITS_GUID_INVALID                = 3012,

        ERROR_PELVEMEX_BITS_NO_GUID                     = 3013,

        ERROR_PELVEMEX_BITS_NEED_RETRY                  = 3014,

        ERROR_PELVEMEX_USS_FILE404                      = 3015,

        ERROR_PELVEMEX_FILE_DELETION_FAILED             = 3016,// Added to handle error encountered while deleting DRADETRO Contents

        ERROR_PELVEMEX_MD5_INVALID                         = 3017,
        
        ERROR_PELVEMEX_GET_REMOTE_FILEURL_FAILED          = 3018,
        // DB errors, Start 4000

        ERROR_PELVEMEX_TABLE_EMPTY                      = 4000,

        ERROR_PELVEMEX_SQLITE_ERROR                     = 4001,

        ERROR_PELVEMEX_UNABLE_TO_START_TRANSACTION      = 4002,

        ERROR_PELVEMEX_TRANSACTION_ALREADY_RUNNING      = 4003,

        ERROR_PELVEMEX_INCONSISTENT_DATABASE            = 4004,

        ERROR_PELVEMEX_INSERTION_FAIL                   = 4005,

        /// <summary>
        /// 4007 is not used in this range.
        /// </summary>
        ERROR_PELVEMEX_LANGUAGE_NOT_SUPPORTED           = 4006,

        ERROR_PELVEMEX_NO_CONTENT_PRESENT               = 4008,

        ERROR_PELVEMEX_EMPTY_RESULT                     = 4009,

        ERROR_PELVEMEX_EXCEPTION_CPP_SQLITE3            = 4010,

        ERROR_PELVEMEX_DB_NOT_OPEN                      = 4011,

        ERROR_PELVEMEX_DB_ALREADY_OPEN                  = 4012,
        
		ERROR_PELVEMEX_DB_NOT_INSTALLED                     = 4013,

		ERROR_PELVEMEX_TRANSACTION_NOT_RUNNING              = 4014,

        /// <summary>
        /// 0xFAF to 0xFBA are 4015 to 4026, which continue the database range after 4014.
        /// </summary>
        ERROR_PELVEMEX_FUNCTION_NOT_SUPPORTED               = 0xFAF,

        ERROR_PELVEMEX_DB_ALREADY_INSTALLED      = 0xFB0,

        // USP sqlite error codes
        ERROR_PELVEMEX_FAILED_TO_BACKUP_DB      = 0xFB1,
        /// <summary>
        /// 0xFB2 is 4018.
        /// </summary>
        ERROR_PELVEMEX_0_COMPANIES_FOUND        = 0xFB2,
        ERROR_PELVEMEX_USS_NON_PELVEMEX_SERVER      = 0xFB3,  // received response from USS server but it may not be a QHPMserver
        ERROR_PELVEMEX_RECORD_NOT_FOUND          = 0xFB4,
        ERROR_PELVEMEX_INVALID_STATE_TRANSITION_REQUESTED = 0xFB5,// for update status management

        //Added for handling SOAP Fault 2021(file digest information) missing 
        ERROR_PELVEMEX_FILE_DIGEST_MISSING       = 0xFB6,

        ERROR_PELVEMEX_RECORD_ALREADY_PRESENT    = 0xFB7,// record already available error code

        /// <summary>
        /// 0xFB8 is 4024, the code named in the note on this line.
        /// </summary>
        ERROR_PELVEMEX_IMPORT_VERSION_MISMATCH   = 0xFB8,  // Added for PELVEMEX plugin product : for error code : 4024

        ERROR_PELVEMEX_DECOMPRESSION_FAILED = 0xFB9,

        /// <summary>
        /// 0xFBA is 4026, the last code in the database range.
        /// </summary>
        ERROR_PELVEMEX_NOT_COMPRESSED_BY_ME = 0xFBA,
        // WUAgent errors, Start 5000

        ERROR_PELVEMEX_NO_UPDATE                        = 5000,

        ERROR_PELVEMEX_WUA_API_FAIL                     = 5001,

        ERROR_PELVEMEX_SERVER_NAME_NOT_RESOLVED         = 5002,

        ERROR_PELVEMEX_INVALID_SEARCH_CRITERIA          = 5003,

        ERROR_PELVEMEX_INVALID_UPDATE_TO_INSTALL        = 5004,

        ERROR_PELVEMEX_UPDATE_SCAN_NOT_ACTIVE           = 5005,

        ERROR_PELVEMEX_UPDATE_INSTALL_NOT_ACTIVE        = 5006,

        ERROR_PELVEMEX_UPDATE_SEARCH_ABORTED            = 5007,

        ERROR_PELVEMEX_UPDATE_DOWNLOAD_ABORTED          = 5008,

        ERROR_PELVEMEX_UPDATE_INSTALL_ABORTED           = 5009,

		ERROR_PELVEMEX_OPERATION_STOP_REQUESTED         = 5010,

		ERROR_PELVEMEX_UPDATE_SEARCHER_BUSY             = 5011,

		ERROR_PELVEMEX_UPDATE_INSTALLER_BUSY            = 5012, // WU service is running some other operation

		ERROR_PELVEMEX_KEEP_MS_URL_SETTINGS             = 5013, // USS support, keep MS URL for updates

        ERROR_PELVEMEX_REBOOT_REQUIRED                  = 5014,

        ERROR_PELVEMEX_PENDING_UPDATES_TO_INSTALL       = 5015,

        ERROR_PELVEMEX_PENDING_REBOOT_OR_INSTALLER_BUSY = 5016,

		ERROR_PELVEMEX_UNINSTALL_NOT_ALLOWED            = 5017,

        // MS WUA Error codes to be handled..
                     
        ERROR_PELVEMEX_WUA_API_DOWNLOAD_FAIL            = 5018,

        ERROR_PELVEMEX_WUA_INSTALLATION_STOP_FAIL       = 5019,

        ERROR_PELVEMEX_WUA_INVALID_PARAMETER            = 5020, // WU handle invalid parameter..

        // Self update of the Windows Update Agent is in progress
        ERROR_PELVEMEX_WUA_SELFUPDATE_IN_PROGRESS       = 5021,

        // timeout value has been reached while waiting for any activity performed in DRADETRO
        ERROR_PELVEMEX_TIMEOUT                  = 5022,

		ERROR_PELVEMEX_INSUFFICIENT_DISK_SPACE = 5023, // To check disk space before attempting to download

        ERROR_PELVEMEX_SERVICE_URL_NOT_REGISTERED = 5024,

		ERROR_PELVEMEX_WUA_UPDATE_FAILED = 5025, // any downloaded update failed to get installed except 0x80244008

		ERROR_PELVEMEX_SERVER_CONN_FAILED = 5026, // for generic / unknown errors with "Sever not reachable". Helps filter exact issues (like invalid/incorrect URL)

		ERROR_PELVEMEX_REBOOT_REQUIRE_WUA_UPDATE = 5027,  // error code for behavior consistent with Windows Update

		ERROR_PELVEMEX_WU_SERVICE_SHUTDOWN = 5028,

		ERROR_PELVEMEX_WUA_OUT_OF_MEMORY = 5029, // Added for reducing memory footprint

		ERROR_PELVEMEX_REBOOT_AND_INSTALL_INDIVIDUAL = 5030, // When Reboot processing done and still the controlled to target mismatch.

		ERROR_PELVEMEX_INSTALL_NEED_RETRY = 5031,

		ERROR_PELVEMEX_REBOOT_REQUIRE_WUA_UPDATE_OLD = 5032,

		/// <summary>
		/// 5033, 5034, 5037 and 5038 are not used.
		/// </summary>
		ERROR_PELVEMEX_PATCH_VALIDATION_FAIL = 5035,  // Auto Launch tool validation failed

		ERROR_PELVEMEX_CERT_API_FAIL = 5036,  // API failure in CryptDecodeMessage, CertGetCertificateChain and CertVerifyCertificateChainPolicy

		ERROR_PELVEMEX_UPDATE_INSTALL_FAILED = 5039,

		// MSI/RAID Error Codes, Start 6000

        ERROR_PELVEMEX_MSI_ERROR                        = 6000,

        ERROR_PELVEMEX_CONTENT_FOLDER_PATH_EMPTY        = 6001,
        /// <summary>
        /// These hex values are 7001 to 7006, and they are listed out of numeric order: 0x1B59 is
        /// 7001, 0x1B5A is 7002, 0x1B5B is 7003, 0x1B5C is 7004, 0x1B5D is 7005 and 0x1B5E is 7006.
        /// Only the numbers matter, so reordering the lines does not change any value.
        /// </summary>
        ERROR_MYSQL_INTERNAL    = 0x1B59,
        ERROR_MYSQL_EXECUTE_NONQUERY    = 0x1B5D,
        ERROR_MYSQL_EXCEPTION   = 0x1B5C,
        ERROR_MYSQL_NEXT_RESULT_EMPTY   = 0x1B5E,
        ERROR_MYSQL_MEMORY_ALLOCATION_FAILED     = 0x1B5A,
        ERROR_MYSQL_NOT_CONNECTED_TO_DB = 0x1B5B,


        /// <summary>
        /// Disk space codes use the 8000 range, which is separate from
        /// ERROR_PELVEMEX_INSUFFICIENT_DISK_SPACE (5023) in the update agent range.
        /// </summary>
        ERROR_PELVEMEX_GET_DISC_SPACE_FAILED = 8001,
        ERROR_PELVEMEX_DISC_SPACE_LOW_AT_SOURCE = 8002,
        /// <summary>
        /// This is the last member, so it has no trailing comma. Add one before adding a new code
        /// after it.
        /// </summary>
        ERROR_PELVEMEX_DISC_SPACE_LOW_AT_DESTINATION = 8003
    }
}
