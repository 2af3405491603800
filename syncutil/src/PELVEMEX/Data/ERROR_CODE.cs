/*
 * Gives each outcome of the sync utility a fixed unsigned 32-bit number. Zero is the lone success
 * value, and every other member sits in a numbered band: generic from 101, SOAP and network from
 * 1000, a second server-side mapping from 1300, scheduling from 1501, XML and server responses
 * from 2001, BITS from 3000, database handling from 4000, WUA from 5000, 6000 and 6001, MySQL from
 * 7001 and disk space from 8001. Each member states its value outright, so moving a line changes
 * no number, but a new member must take an unused value inside its band.
 */
namespace PELVEMEX.Data
{
       /// <summary>
       /// With uint as the base type no member is negative. A cast such as (ERROR_CODE)134 compiles
       /// even though no member has that value, and its ToString then returns "134" rather than a
       /// name, so Enum.IsDefined is the way to tell a named code from a stray number.
       /// </summary>
       public enum ERROR_CODE : uint
       {
                // GENERIC ERROR CODES START FROM 101
                ERROR_PELVEMEX_SUCCESS      = 0x00000000,
                /// <summary>
                /// 0x65 is 101, the first generic code. From here the values rise by exactly one
                /// per member through ERROR_PELVEMEX_LICENSE_INFO_NOT_PRESENT at 0x85 (133).
                /// </summary>
                ERROR_PELVEMEX_INTERNAL     = 0x00000065,
                ERROR_PELVEMEX_INVALID_PARAMETER    = 0x00000066,
                ERROR_PELVEMEX_MEMORY_ALLOCATION_FAIL       = 0x00000067,
                ERROR_PELVEMEX_FILE_NOT_FOUND       = 0x00000068,
                ERROR_PELVEMEX_FILE_CREATE_FAIL     = 0x00000069,
                ERROR_PELVEMEX_FILE_NOT_OPEN        = 0x0000006A,
                ERROR_PELVEMEX_FILE_READING_FAIL    = 0x0000006B,
                ERROR_PELVEMEX_FILE_WRITING_FAIL    = 0x0000006C,
                ERROR_PELVEMEX_CHECKSUM_FAIL        = 0x0000006D,
                ERROR_PELVEMEX_ACCESS_DENIED        = 0x0000006E,
                ERROR_PELVEMEX_CALCULATING_CHECKSUM_FAIL    = 0x0000006F,
                ERROR_PELVEMEX_EXCEPTION_UNKNOWN    = 0x00000070,
                ERROR_PELVEMEX_EXCEPTION_IN_INTERFACE_API   = 0x00000071,
                ERROR_PELVEMEX_EXCEPTION_OCCURED    = 0x00000072,
                ERROR_PELVEMEX_INTERNET_CONN_NOT_FOUND      = 0x00000073,
                ERROR_PELVEMEX_READ_PROXY_SETTINGS_FAIL     = 0x00000074,
                ERROR_PELVEMEX_SERVER_NOT_RESPONDING        = 0x00000075,
                ERROR_PELVEMEX_INI_READ_FAIL        = 0x00000076,
                ERROR_PELVEMEX_FILE_RENAME_FAIL     = 0x00000077,
                ERROR_PELVEMEX_INSTALL_REGISTRY_FAIL        = 0x00000078,
                ERROR_PELVEMEX_SERVICE_START_FAIL   = 0x00000079,
                ERROR_PELVEMEX_SERVICE_STOP_FAIL    = 0x0000007A,
                ERROR_PELVEMEX_CREATE_DIR_FAIL      = 0x0000007B,
                ERROR_PELVEMEX_CREATE_MUTEX_FAIL    = 0x0000007C,
                ERROR_PELVEMEX_INSTANTIATION_FAIL   = 0x0000007D,
                ERROR_PELVEMEX_THREAD_CREATION_FAIL = 0x0000007E,
                ERROR_PELVEMEX_PROCESS_CREATION_FAIL        = 0x0000007F,
                ERROR_PELVEMEX_REG_OPEN_FAILED      = 0x00000080,
                ERROR_PELVEMEX_REG_KEY_NOT_FOUND    = 0x00000081,
                ERROR_PELVEMEX_COM_CLASSNOTREG      = 0x00000082,
                ERROR_PELVEMEX_SERVICE_RESTART_REQUIRE      = 0x00000083,
                ERROR_PELVEMEX_LICENSE_EXPIRED      = 0x00000084,
                ERROR_PELVEMEX_LICENSE_INFO_NOT_PRESENT     = 0x00000085,
                /// <summary>
                /// The sequence jumps here from 0x85 to 0x89 (137), leaving 134 to 136 without a
                /// member.
                /// </summary>
                ERROR_PELVEMEX_SIGNATURE_VALIDATION_FAILED = 0x00000089,
                /// <summary>
                /// A second jump, from 0x89 to 0x8D (141), leaves 138 to 140 unnamed;
                /// ERROR_PELVEMEX_NO_DATA_SELECTED at 0x8E (142) is the highest generic code.
                /// </summary>
                ERROR_PELVEMEX_SYRIZA_NOT_INSTALLED = 0x0000008D,
                ERROR_PELVEMEX_NO_DATA_SELECTED     = 0x0000008E,


                // SOAP & NETWORK ERROR CODES START FROM 1000
                ERROR_PELVEMEX_SOAP_INTERNAL_ERROR  = 0x000003E8,
                /// <summary>
                /// From 0x3E8 (1000) the values rise by one per member across this heading and the
                /// next, with no gaps, up to ERROR_PELVEMEX_SCHEDULE_NOT_SUPPORTED at 0x40A (1034).
                /// </summary>
                ERROR_PELVEMEX_SOAP_NO_METHOD       = 0x000003E9,
                ERROR_PELVEMEX_SOAP_SOCK_BIND_FAIL  = 0x000003EA,
                ERROR_PELVEMEX_SOAP_INVALID_PARAMETER       = 0x000003EB,
                /// <summary>
                /// 0x3EC is 1004, separate from ERROR_PELVEMEX_BAD_REQUEST at 2008, so code that
                /// must react to either bad-request case has to compare against both members.
                /// </summary>
                ERROR_PELVEMEX_HTTP_BAD_REQUEST             = 0x000003EC,

                ERROR_PELVEMEX_INVALID_FILE_DIGEST  = 0x000003ED,
                ERROR_PELVEMEX_STOP_WEB_SERVICE     = 0x000003EE,
                ERROR_PELVEMEX_SSL_INIT_FAIL        = 0x000003EF,
                ERROR_PELVEMEX_INVALID_PORT         = 0x000003F0,
                ERROR_PELVEMEX_INVALID_CMD_OPTION   = 0x000003F1,
                ERROR_PELVEMEX_RESOURCE_NOT_FOUND   = 0x000003F2,
                ERROR_PELVEMEX_WEB_SERVICE_ALREADY_RUNNING  = 0x000003F3,
                ERROR_PELVEMEX_WEB_SERVICE_NOT_RUNNING      = 0x000003F4,
                ERROR_PELVEMEX_SYNC_NOT_DONE        = 0x000003F5,
                ERROR_PELVEMEX_REGISTRATION_NOT_REQUIRED    = 0x000003F6,
                ERROR_PELVEMEX_SERVER_CREATE_FAIL   = 0x000003F7,
                ERROR_PELVEMEX_DRIVER_SYNC_NO_SYSINFO       = 0x000003F8,

                // SOAP SERVER SIDE Error code mapping STARTS FROM 1017 TO 1100
                ERROR_PELVEMEX_SOAP_FAULT_INVALID_PROTOCOL_VERSON  = 0x000003F9,
                ERROR_PELVEMEX_SOAP_FAULT_INVALID_AUTH_COOKIE      = 0x000003FA,
                ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE           = 0x000003FB,
                ERROR_PELVEMEX_SOAP_FAULT_SERVER_CONFIG_CHANGED    = 0x000003FC,
                ERROR_PELVEMEX_SOAP_FAULT_SERVER_CHANGED           = 0x000003FD,
                ERROR_PELVEMEX_SOAP_FAULT_UNKNOWN                  = 0x000003FE,
                /// <summary>
                /// Though its name lacks SOAP_, this member sits inside the SOAP fault mapping at
                /// 0x3FF (1023), and the two Base64 members after it take 1024 and 1025.
                /// </summary>
                ERROR_PELVEMEX_FAULT_COOKIE_EXPIRED                = 0x000003FF,
                ERROR_PELVEMEX_BASE64_ENCODING_FAIL                = 0x00000400,
                ERROR_PELVEMEX_BASE64_DECODING_FAIL                = 0x00000401,
                ERROR_PELVEMEX_SOAP_FAULT_INCOMPATIBLE_PROTOCOL_VERSION = 0x00000402,

                ERROR_PELVEMEX_FAULT_METHOD_UNINMPLIMENTED     = 0x00000403,
                /// <summary>
                /// Three members share nearly this name with different values: this one at 0x404
                /// (1028), ERROR_PELVEMEX_SOAP_FAULT_FILE_DIGEST_MISSING at 0x7E5 (2021) and
                /// ERROR_PELVEMEX_FILE_DIGEST_MISSING at 0xFB6 (4022), so a comparison must name
                /// the exact member.
                /// </summary>
                ERROR_PELVEMEX_SOAP_FAULT_FILE_DIGESTS_MISSING = 0x00000404,

                ERROR_PELVEMEX_SSL_NOT_SUPPORTED               = 0x00000405,
                ERROR_PELVEMEX_PORT_ALREADY_IN_USE             = 0x00000406,
                ERROR_PELVEMEX_NO_EPS_PM_MAPPING			   = 0x00000407,
		   		ERROR_PELVEMEX_PORT_CHANGE_NOT_SUPPORTED	   = 0x00000408,
				ERROR_PELVEMEX_PORT_INVALID_EPS                = 0x00000409,
				ERROR_PELVEMEX_SCHEDULE_NOT_SUPPORTED 		   = 0x0000040A,

		      // SOAP SERVER SIDE Error code mapping STARTS FROM 1300 TO 1499
                ERROR_PELVEMEX_ALREADY_INSTALLED                        = 0x00000514,   // 1300
                ERROR_PELVEMEX_NOT_INSTALLED                            = 0x00000515,   // 1301
                ERROR_PELVEMEX_DLL_LOAD_FAIL_DBHNDLER                   = 0x00000516,   // 1302
                ERROR_PELVEMEX_DLL_LOAD_FAIL_SYNC_AGENT                 = 0x00000517,   // 1303
                ERROR_PELVEMEX_DLL_LOAD_FAIL_WU_SCNER                   = 0x00000518,   // 1304
                ERROR_PELVEMEX_EXE_LAUNCH_FAIL_WUCLSVC                  = 0x00000519,   // 1305
                ERROR_PELVEMEX_RUNNING_WOW64                            = 0x0000051A,   // 1306
                ERROR_PELVEMEX_SYNC_NOT_IN_PROGRESS                     = 0x0000051B,   // 1307
                ERROR_PELVEMEX_SEARCH_NOT_IN_PROGRESS                   = 0x0000051C,   // 1308
                ERROR_PELVEMEX_UPDT_INSTALL_NOT_IN_PROGRESS             = 0x0000051D,   // 1309

                /// <summary>
                /// These *_SUCCESS members report that an operation completed, not that it failed.
                /// Only ERROR_PELVEMEX_SUCCESS is zero, so a test of "result != 0" counts these as
                /// failures.
                /// </summary>
                ERROR_PELVEMEX_SRV_INSTALL_SUCCESS                      = 0x0000051E,   // 1310
                ERROR_PELVEMEX_CLT_INSTALL_SUCCESS                      = 0x0000051F,   // 1311
                ERROR_PELVEMEX_SRV_UNINSTALL_SUCCESS                    = 0x00000520,   // 1312
                ERROR_PELVEMEX_CLT_UNINSTALL_SUCCESS                    = 0x00000521,   // 1313
                ERROR_PELVEMEX_SYNC_START_SUCCESS                       = 0x00000522,   // 1314
                ERROR_PELVEMEX_SYNC_STOP_SUCCESS                        = 0x00000523,   // 1315
                ERROR_PELVEMEX_SEARCH_START_SUCCESS                     = 0x00000524,   // 1316
                ERROR_PELVEMEX_SEARCH_STOP_SUCCESS                      = 0x00000525,   // 1317
                ERROR_PELVEMEX_DEPLOY_START_SUCCESS                     = 0x00000526,   // 1318
                ERROR_PELVEMEX_DEPLOY_STOP_SUCCESS                      = 0x00000527,   // 1319
                ERROR_PELVEMEX_DOWNLOAD_SUCCESS                         = 0x00000528,   // 1320
                ERROR_PELVEMEX_WEB_SRV_START_SUCCESS                    = 0x00000529,   // 1321
                /// <summary>
                /// 0x52A (1322) closes the run of thirteen success-named members that began at
                /// 1310; failure codes resume directly at 1323.
                /// </summary>
                ERROR_PELVEMEX_WEB_SRV_STOP_SUCCESS                     = 0x0000052A,   // 1322

                ERROR_PELVEMEX_CONTENT_PATH_NOT_EXIST                   = 0x0000052B,   // 1323
                ERROR_PELVEMEX_DB_UNINSTALL_FAIL                        = 0x0000052C,   // 1324
                ERROR_PELVEMEX_DWNLOD_STOP_FAIL                         = 0x0000052D,   // 1325
                ERROR_PELVEMEX_REMOVE_REGISTRY_FAIL                     = 0x0000052E,   // 1326
                ERROR_PELVEMEX_WU_SRV_RESTART_FAIL                      = 0x0000052F,   // 1327
                ERROR_PELVEMEX_REPORT_DELETE_FAIL                       = 0x00000530,   // 1328
                ERROR_PELVEMEX_CONTENT_DELETE_FAIL                      = 0x00000531,   // 1329
                /// <summary>
                /// 1330 is the last value used in the 1300 to 1499 range, so 1331 to 1499 have no
                /// member.
                /// </summary>
                ERROR_PELVEMEX_DLL_LOAD_FAIL_PMSITF                     = 0x00000532,   // 1330


     		//###==================+ERROR CODE FOR EPS BASED SCHEDULING @ 1501 TO 1600 +==================###

                      ERROR_PELVEMEX_INVALID_SCHEDULE_FREQUENCY               = 0x000005DD, //1501
                      ERROR_PELVEMEX_INVALID_ANCHOR                          =0x000005DE,//1502
                      ERROR_PELVEMEX_EXCEEDS_MAX_UPDATES_COUNT                 =0x000005DF,//1503
                      ERROR_PELVEMEX_EPS_API_FAILED                          =0x000005E0,//1504
      //###==================+ERROR CODE FOR EPS BASED SCHEDULING @ 1501 TO 1600 +==================###

             ERROR_PELVEMEX_XML_FAIL                                = 0x000007D1,   // 2001
             ERROR_PELVEMEX_SERVER_ZERO_RESPONSE                    = 0x000007D2,   // 2002
             ERROR_PELVEMEX_INVALID_XPATH                           = 0x000007D3,   // 2003
             ERROR_PELVEMEX_SYNC_IN_PROGRESS                        = 0x000007D4,   // 2004
             ERROR_PELVEMEX_STOP_SYNC_EVENT                         = 0x000007D5,   // 2005
             ERROR_PELVEMEX_INVALID_UPDATE_DATA                     = 0x000007D6,   // 2006
             ERROR_PELVEMEX_NO_DATA                                 = 0x000007D7,   // 2007
             ERROR_PELVEMEX_BAD_REQUEST                             = 0x000007D8,   // 2008
             ERROR_PELVEMEX_UNAUTHORIZED                            = 0x000007D9,   // 2009
             ERROR_PELVEMEX_FORBIDDEN                               = 0x000007DA,   // 2010
             ERROR_PELVEMEX_SERVER_NOT_FOUND                        = 0x000007DB,   // 2011
             ERROR_PELVEMEX_REQUEST_TIME_OUT                        = 0x000007DC,   // 2012
             ERROR_PELVEMEX_SELFUPDATE_FAILED                       = 0x000007DD,   // 2013

             /// <summary>
             /// 0x7E3 is 2019, so 2014 to 2018 carry no member; from here the run again rises by
             /// one through 0x7EE (2030).
             /// </summary>
             ERROR_PELVEMEX_SOAP_FAULT_INVALID_PARAMS               = 0x000007E3,   // 2019
             /// <summary>
             /// These SOAP_FAULT members in the 2000s are separate codes from the SOAP members near
             /// 1000; ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR (2020) and
             /// ERROR_PELVEMEX_SOAP_INTERNAL_ERROR (1000) never compare equal.
             /// </summary>
             ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR        = 0x000007E4,   // 2020
             ERROR_PELVEMEX_SOAP_FAULT_FILE_DIGEST_MISSING          = 0x000007E5,   // 2021
             ERROR_PELVEMEX_SOAP_FAULT_SERVER_BUSY                  = 0x000007E6,   // 2022
             ERROR_PELVEMEX_UNKNOWN_MSG_DIGEST                      = 0x000007E7,   // 2023
             ERROR_PELVEMEX_CREATE_CTX                              = 0x000007E8,   // 2024
             ERROR_PELVEMEX_INIT_DIGEST                             = 0x000007E9,   // 2025
             ERROR_PELVEMEX_UPDATE_DIGEST                           = 0x000007EA,   // 2026
             ERROR_PELVEMEX_FINAL_DIGEST                            = 0x000007EB,   // 2027
             ERROR_PELVEMEX_RESPONSE_INVALID                        = 0x000007EC,   // 2028
             ERROR_PELVEMEX_USS_NOT_SUPPORTED                       = 0x000007ED,   // 2029
             ERROR_PELVEMEX_CONTENT_DOWNLOAD_NOT_SUPPORTED_BY_USS   = 0x000007EE,   // 2030

               /* BITS RELATED ERROR CODE */

             ERROR_PELVEMEX_BITS_START_FAIL                         = 0x00000BB8,   // 3000
             ERROR_PELVEMEX_INSUFFICIENT_FILE_INFO_FAIL             = 0x00000BB9,   // 3001
             ERROR_PELVEMEX_CONTEXT_CREATION_FAIL                   = 0x00000BBA,   // 3002
             ERROR_PELVEMEX_CREATE_EVENT_FAIL                       = 0x00000BBB,   // 3003
             /// <summary>
             /// Its name marks a completed job creation, yet like the success members at 1310 to
             /// 1322 it is non-zero, so a plain non-zero check counts a result of 3004 as a
             /// failure.
             /// </summary>
             ERROR_PELVEMEX_CREATE_JOB_SUCCESS                      = 0x00000BBC,   // 3004
             ERROR_PELVEMEX_CREATE_JOB_FAIL                         = 0x00000BBD,   // 3005
             ERROR_PELVEMEX_RESUME_JOB_FAIL                         = 0x00000BBE,   // 3006
             ERROR_PELVEMEX_DOWNLOAD_JOB_FAIL                       = 0x00000BBF,   // 3007
             ERROR_PELVEMEX_DOWNLOAD_JOB_ABORTED                    = 0x00000BC0,   // 3008
             ERROR_PELVEMEX_BITS_SERVICE_DISABLE                    = 0x00000BC1,   // 3009
             ERROR_PELVEMEX_FILES_ALREADY_EXIST                     = 0x00000BC2,   // 3010
             ERROR_PELVEMEX_BITS_GUID_ISSUE                         = 0x00000BC3,   // 3011
             ERROR_PELVEMEX_BITS_GUID_INVALID                       = 0x00000BC4,   // 3012
             ERROR_PELVEMEX_BITS_NO_GUID                            = 0x00000BC5,   // 3013
             ERROR_PELVEMEX_BITS_NEED_RETRY                         = 0x00000BC6,   // 3014
             ERROR_PELVEMEX_USS_FILE404                             = 0x00000BC7,   // 3015
             ERROR_PELVEMEX_FILE_DELETION_FAILED                    = 0x00000BC8,   // 3016
             ERROR_PELVEMEX_MD5_INVALID                             = 0x00000BC9,   // 3017
             ERROR_PELVEMEX_GET_REMOTE_FILEURL_FAILED               = 0x00000BCA,   // 3018

                /* DB HANDLER SPECIFIC ERRORS */
            ERROR_PELVEMEX_TABLE_EMPTY                              = 0x00000FA0,   // 4000
            ERROR_PELVEMEX_SQLITE_ERROR                             = 0x00000FA1,   // 4001
            ERROR_PELVEMEX_UNABLE_TO_START_TRANSACTION              = 0x00000FA2,   // 4002
            ERROR_PELVEMEX_TRANSACTION_ALREADY_RUNNING              = 0x00000FA3,   // 4003
            ERROR_PELVEMEX_INCONSISTENT_DATABASE                    = 0x00000FA4,   // 4004
            ERROR_PELVEMEX_INSERTION_FAIL                           = 0x00000FA5,   // 4005
            ERROR_PELVEMEX_LANGUAGE_NOT_SUPPORTED                   = 0x00000FA6,   // 4006
            ERROR_PELVEMEX_NO_CONTENT_PRESENT                       = 0x00000FA8,   // 4008
            /* response is empty, need to handle appropriately */
            ERROR_PELVEMEX_EMPTY_RESULT                             = 0x00000FA9,   // 4009

            ERROR_PELVEMEX_EXCEPTION_CPP_SQLITE3                    = 0x00000FAA,   // 4010
            ERROR_PELVEMEX_DB_NOT_OPEN                              = 0x00000FAB,   // 4011
            ERROR_PELVEMEX_DB_ALREADY_OPEN                          = 0x00000FAC,   // 4012
            ERROR_PELVEMEX_DB_NOT_INSTALLED                         = 0x00000FAD,   // 4013
            ERROR_PELVEMEX_TRANSACTION_NOT_RUNNING                  = 0x00000FAE,   // 4014
            ERROR_PELVEMEX_FUNCTION_NOT_SUPPORTED                   = 0x00000FAF,   // 4015
            ERROR_PELVEMEX_DB_ALREADY_INSTALLED                     = 0x00000FB0,   // 4016
            ERROR_PELVEMEX_FAILED_TO_BACKUP_DB                      = 0x00000FB1,   // 4017

            ERROR_PELVEMEX_0_COMPANIES_FOUND                        = 0x00000FB2,   // 4018
            ERROR_PELVEMEX_USS_NON_PELVEMEX_SERVER                      = 0x00000FB3,   // 4019
            ERROR_PELVEMEX_RECORD_NOT_FOUND                         = 0x00000FB4,   // 4020
            ERROR_PELVEMEX_INVALID_STATE_TRANSITION_REQUESTED       = 0x00000FB5,   // 4021
            ERROR_PELVEMEX_FILE_DIGEST_MISSING                      = 0x00000FB6,   // 4022
            ERROR_PELVEMEX_RECORD_ALREADY_PRESENT                   = 0x00000FB7,   // 4023
            ERROR_PELVEMEX_IMPORT_VERSION_MISMATCH                  = 0x00000FB8,   // 4024
            ERROR_PELVEMEX_DECOMPRESSION_FAILED                     = 0x00000FB9,   // 4025
            ERROR_PELVEMEX_NOT_COMPRESSED_BY_ME                     = 0x00000FBA,   // 4026


               /*WUA SPECIFIC ERROR CODE START FROM 5000*/
             ERROR_PELVEMEX_NO_UPDATE                               = 0x00001388,   // 5000
             ERROR_PELVEMEX_WUA_API_FAIL                            = 0x00001389,   // 5001
             ERROR_PELVEMEX_SERVER_NAME_NOT_RESOLVED                = 0x0000138A,   // 5002
             ERROR_PELVEMEX_INVALID_SEARCH_CRITERIA                 = 0x0000138B,   // 5003
             ERROR_PELVEMEX_INVALID_UPDATE_TO_INSTALL               = 0x0000138C,   // 5004
             ERROR_PELVEMEX_UPDATE_SCAN_NOT_ACTIVE                  = 0x0000138D,   // 5005
             ERROR_PELVEMEX_UPDATE_INSTALL_NOT_ACTIVE               = 0x0000138E,   // 5006
             ERROR_PELVEMEX_UPDATE_SEARCH_ABORTED                   = 0x0000138F,   // 5007
             ERROR_PELVEMEX_UPDATE_DOWNLOAD_ABORTED                 = 0x00001390,   // 5008
             ERROR_PELVEMEX_UPDATE_INSTALL_ABORTED                  = 0x00001391,   // 5009
             ERROR_PELVEMEX_OPERATION_STOP_REQUESTED                = 0x00001392,   // 5010
             ERROR_PELVEMEX_UPDATE_SEARCHER_BUSY                    = 0x00001393,   // 5011
             ERROR_PELVEMEX_UPDATE_INSTALLER_BUSY                   = 0x00001394,   // 5012
             ERROR_PELVEMEX_KEEP_MS_URL_SETTINGS                    = 0x00001395,   // 5013
             ERROR_PELVEMEX_REBOOT_REQUIRED                         = 0x00001396,   // 5014
             ERROR_PELVEMEX_PENDING_UPDATES_TO_INSTALL              = 0x00001397,   // 5015
             ERROR_PELVEMEX_PENDING_REBOOT_OR_INSTALLER_BUSY        = 0x00001398,   // 5016
             ERROR_PELVEMEX_UNINSTALL_NOT_ALLOWED                   = 0x00001399,   // 5017
             ERROR_PELVEMEX_WUA_API_DOWNLOAD_FAIL                   = 0x0000139A,   // 5018
             ERROR_PELVEMEX_WUA_INSTALLATION_STOP_FAIL              = 0x0000139B, //5019  
             ERROR_PELVEMEX_WUA_INVALID_PARAMETER                   = 0x0000139C, //5020 
             ERROR_PELVEMEX_WUA_SELFUPDATE_IN_PROGRESS              = 0x0000139D, //5021   
             ERROR_PELVEMEX_TIMEOUT                                 = 0x0000139E, //5022   
             ERROR_PELVEMEX_INSUFFICIENT_DISK_SPACE                 = 0x0000139F, //5023   
             ERROR_PELVEMEX_SERVICE_URL_NOT_REGISTERED              = 0x000013A0, //5024     
             ERROR_PELVEMEX_WUA_UPDATE_FAILED                       = 0x000013A1, //5025  
             ERROR_PELVEMEX_SERVER_CONN_FAILED                      = 0x000013A2,  //5026 
             ERROR_PELVEMEX_REBOOT_REQUIRE_WUA_UPDATE               = 0x000013A3,  //5027
             ERROR_PELVEMEX_WU_SERVICE_SHUTDOWN                     = 0x000013A4,  //5028
             ERROR_PELVEMEX_WUA_OUT_OF_MEMORY                       = 0x000013A5,  //5029
             /// <summary>
             /// Declared ahead of ERROR_PELVEMEX_REBOOT_AND_INSTALL_INDIVIDUAL though its value,
             /// 5031, is higher. Because every value is explicit, order has no effect on the
             /// numbers, and Enum.GetValues, which sorts by unsigned value, lists 5030 before 5031
             /// and 5032.
             /// </summary>
             ERROR_PELVEMEX_INSTALL_NEED_RETRY                      = 0x000013A7,  //5031
             ERROR_PELVEMEX_REBOOT_REQUIRE_WUA_UPDATE_OLD           = 0x000013A8,  //5032
             ERROR_PELVEMEX_REBOOT_AND_INSTALL_INDIVIDUAL           = 0x000013A6, //5030

		   /// <summary>
		   /// 0x13AB is 5035, so 5033 and 5034 have no member.
		   /// </summary>
		   ERROR_PELVEMEX_PATCH_VALIDATION_FAIL                	= 0x000013AB, //5035 

		   /// <summary>
		   /// 0x13AF (5039) is declared before ERROR_PELVEMEX_CERT_API_FAIL at 0x13AC (5036); 5037
		   /// and 5038 are unassigned, and 5039 is the highest code in the 5000 band.
		   /// </summary>
		   ERROR_PELVEMEX_UPDATE_INSTALL_FAILED                   = 0x000013AF, //5039
            ERROR_PELVEMEX_CERT_API_FAIL                           = 0x000013AC, //5036

             /// <summary>
             /// 0x1770 is 6000; only 6000 and 6001 are defined in this band.
             /// </summary>
             ERROR_PELVEMEX_MSI_ERROR                               = 0x00001770, //6000
             ERROR_PELVEMEX_CONTENT_FOLDER_PATH_EMPTY               = 0x00001771, //6001


             /* MySQL specific - multi platform errors */

             ERROR_MYSQL_INTERNAL                               = 0x00001B59, // 7001
             /// <summary>
             /// Declared in the order 7001, 7005, 7004, 7006, 7002, 7003, the six still fill 7001
             /// to 7006 with no gap; sorted by value, ERROR_MYSQL_MEMORY_ALLOCATION_FAILED (7002)
             /// comes right after ERROR_MYSQL_INTERNAL.
             /// </summary>
             ERROR_MYSQL_EXECUTE_NONQUERY                       = 0x00001B5D, // 7005
             ERROR_MYSQL_EXCEPTION                              = 0x00001B5C, // 7004
             ERROR_MYSQL_NEXT_RESULT_EMPTY                      = 0x00001B5E, // 7006
             ERROR_MYSQL_MEMORY_ALLOCATION_FAILED               = 0x00001B5A, // 7002
             ERROR_MYSQL_NOT_CONNECTED_TO_DB                    = 0x00001B5B, // 7003


             /// <summary>
             /// 0x1F41 is 8001; with 0x1F43 (8003) this band holds the largest values in the enum,
             /// so any number above 8003 has no name.
             /// </summary>
             ERROR_PELVEMEX_GET_DISC_SPACE_FAILED                   = 0x00001F41, //8001
             ERROR_PELVEMEX_DISC_SPACE_LOW_AT_SOURCE                = 0x00001F42, //8002
             ERROR_PELVEMEX_DISC_SPACE_LOW_AT_DESTINATION           = 0x00001F43, //8003
       }
}
