/*
 * Maps an ERROR_CODE value to a numeric fault code and a default description, logs the pair, and
 * throws it as a WCF web fault whose body is a WebApiResult. The one static method never returns
 * normally, because every switch branch falls through to the throw at the end. Callers such as the
 * IIS managers therefore call it after a failed check and treat the lines after it as reached only
 * on success. A description passed by the caller overrides the built-in text, and an empty one
 * selects it.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;
using System.Runtime.Serialization;
using PELVEMEX.Data;
using PELVEMEX.Common;
using System.Security.Permissions;
using System.Security;

namespace pmintsrv {
    [DataContract()]
    public class FaultHandler {
        /// <summary>
        /// strDesc is tested with Length, so a caller who wants the default text passes an empty
        /// string (the default) rather than null. Each case sets the numeric code, and sets its
        /// fixed description only when strDesc is empty; a caller's own text is kept unchanged.
        /// </summary>
        public static void ThrowFault(ERROR_CODE ErrorCode, string strDesc = "") {
            // Every case assigns this, so the initial zero never reaches the thrown result.
            UInt32 u32ErrCode = 0;

            switch(ErrorCode) {
                // Both parameter-error codes share numeric code 102. Only the default description
                // tells a service-method parameter apart from an internal-method one.
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER: {
                        u32ErrCode = 102;
                        if (strDesc.Length == 0) {
                            strDesc = "Service Method parameter is invalid";
                        }
                        break;
                    };
                case ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER: {
                        u32ErrCode = 102;
                        if (strDesc.Length == 0) {
                            strDesc = "Internal Method parameter is invalid";
                        }
                        break;
                    };
                // 101 is the generic exception code, distinct from the 102 parameter codes above.
                case ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED: {
                        u32ErrCode = 101;
                        if (strDesc.Length == 0) {
                            strDesc = "Exception occured.";
                        }
                        break;
                    };
                case ERROR_CODE.ERROR_PELVEMEX_SYNC_IN_PROGRESS: {
                        u32ErrCode = 2004;
                        if (strDesc.Length == 0) {
                            strDesc = "Patch Synchronization is already running.";
                        }
                        break;
                    };
                case ERROR_CODE.ERROR_PELVEMEX_INVALID_SCHEDULE_FREQUENCY: {
                        u32ErrCode = 1501;
                        if (strDesc.Length == 0) {
                            strDesc = "Patch Synchronization schedule frequency is invalid.";
                        }
                        break;
                    };
                case ERROR_CODE.ERROR_PELVEMEX_INVALID_ANCHOR: {
                        u32ErrCode = 1502;
                        if (strDesc.Length == 0) {
                            strDesc = "Patch metadata sync anchor is invalid.";
                        }
                        break;
                    };
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CHANGED: {
                        u32ErrCode = 1021;
                        if(strDesc.Length == 0) {
                            strDesc = "Patch server is changed.";
                        }
                        break;
                    }
                case ERROR_CODE.ERROR_PELVEMEX_EXCEEDS_MAX_UPDATES_COUNT: {
                        u32ErrCode = 1503;
                        if (strDesc.Length == 0) {
                            strDesc = "Update id count in request is exceeded max value.";
                        }
                        break;
                    }
                case ERROR_CODE.ERROR_PELVEMEX_EPS_API_FAILED: {
                        u32ErrCode = 1504;
                        if (strDesc.Length == 0) {
                            strDesc = "EPP web API failed.";
                        }
                        break;
                    }
                case ERROR_CODE.ERROR_PELVEMEX_SSL_NOT_SUPPORTED: {
                        u32ErrCode = 1029;
                        if (strDesc.Length == 0) {
                            strDesc = "SSL not supported by this PM server.";
                        }
                        break;
                    }
                case ERROR_CODE.ERROR_PELVEMEX_PORT_ALREADY_IN_USE: {
                        u32ErrCode = 1030;
                        if (strDesc.Length == 0) {
                            strDesc = "Given port already in use.";
                        }
                        break;
                    };
                case ERROR_CODE.ERROR_PELVEMEX_PORT_CHANGE_NOT_SUPPORTED: {
                        u32ErrCode = 1032;
                        if (strDesc.Length == 0) {
                            strDesc = "Port change is not supported on this system.";
                        }
                        break;
                    };
                case ERROR_CODE.ERROR_PELVEMEX_PORT_INVALID_EPS: {
                        u32ErrCode = 1033;
                        if (strDesc.Length == 0) {
                            strDesc = "Unrecognized EPP, EPP should remove this PM from its console.";
                        }
                        break;
                    };
                // The license codes 132 and 133 sit near 101 and 102, not in the 1000-and-up range
                // used by the patch and port errors.
                case ERROR_CODE.ERROR_PELVEMEX_LICENSE_EXPIRED: {
                        u32ErrCode = 132;
                        if(strDesc.Length == 0) {
                            strDesc = "EPP license is expired.";
                        }
                        break;
                    };
                case ERROR_CODE.ERROR_PELVEMEX_LICENSE_INFO_NOT_PRESENT: {
                        u32ErrCode = 133;
                        if(strDesc.Length == 0) {
                            strDesc = "EPP license info is not present.";
                        }
                        break;
                    };
                case ERROR_CODE.ERROR_PELVEMEX_SCHEDULE_NOT_SUPPORTED: {
                        u32ErrCode = 1034;
                        if(strDesc.Length == 0) {
                            strDesc = "Invalid schedule settings given." ;
                        }
                        break;
                    };
                default: {
                        // Codes in the range 4000 to 4999 are collapsed to ERROR_PELVEMEX_INTERNAL
                        // before conversion, so e.g. 4123 is reported as the internal code; other
                        // unknown codes pass through as their own numeric value.
                        if (((uint)ErrorCode >= 4000u)
                                    &&
                            ((uint)ErrorCode < 5000u) 
                          ) {
                            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INTERNAL;
                        }

                        // After the collapse above, the enum's own numeric value becomes the fault
                        // code; for example, an unlisted member with value 1700 is reported as
                        // 1700.
                        u32ErrCode = (uint)ErrorCode;
                        if (strDesc.Length == 0) {
                            // Enum ToString gives the member name for a defined value, or the bare
                            // number when no member has that value. The text then reads, for
                            // example, "Internal error with error code ERROR_PELVEMEX_INTERNAL".
                            strDesc = "Internal error with error code " + ErrorCode.ToString();
                        }

                        break;
                    };
            }

            // The log entry is written before the throw, since nothing after the throw runs. The
            // format puts the description first and the code second.
            ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Throwing soap fault with  error({0}) error code({1})", strDesc, u32ErrCode);

            // The status is HttpStatusCode.OK, so the client gets a 200 response. It must read the
            // error from the code and description in the WebApiResult body, not from the HTTP
            // status.
            throw new WebFaultException<WebApiResult>(new WebApiResult(u32ErrCode, strDesc), HttpStatusCode.OK);
        }
    }
}
