/*
 * Serves a download request by digest. Validate checks the cookie, the protocol version and the
 * list size; DownloadFiles then asks DownloadProxy for the matching files and, on failure, reports
 * the digests back in a SOAP fault. Every rejection throws through SoapFault.ThrowSoapFault, so a
 * normal return means success.
 */
using System;
using System.Linq;
using System.Text;


using PELVEMEX.CookieHandler;
using PELVEMEX.SoapFault;
using PELVEMEX.Data;
using PMTypes;

namespace pmusssvc
{
    class DownloadFilesImpl
    {
        public static void DownloadFiles(
            Cookie cookie,
            byte[][] fileDigestList
           )
        {
            Validate(cookie, fileDigestList);

            uint dwErrorCode = 0;

            // One 20-byte buffer per requested digest, passed by ref so the proxy can fill or
            // replace the entries.
            byte[][] digestData = new byte[fileDigestList.Count()][];

            for(int iCount=0;iCount<fileDigestList.Count();++iCount)
            {
                digestData[iCount] = new byte[20];
            }

            using (DownloadProxy dwnldProxy = new DownloadProxy())
            {
                if (!dwnldProxy.DownloadUpdatesByDigest(
                    fileDigestList,
                    ref digestData,
                    ref dwErrorCode
                    ))
                {
                    // check the out array of digests
                    // return the whole list back

                    if (digestData.Length != 0)
                    {
                        // Each entry is hex-encoded in lowercase and the entries are joined with
                        // "|", with null entries left empty. For example, {0x0a, 0xff} followed by
                        // null gives "0aff|".
                        StringBuilder sb = new StringBuilder((digestData[0].Length * 2) + digestData.Length);
                        for (int iDigestFile = 0; iDigestFile < digestData.Length; iDigestFile++)
                        {
                            if (digestData[iDigestFile] != null)
                            {
                                foreach (byte digestByte in digestData[iDigestFile])
                                {
                                    sb.AppendFormat("{0:x2}", digestByte);
                                }
                            }

                            if (iDigestFile + 1 != digestData.Length)
                            {
                                sb.Append("|");
                            }
                        }

                        string missingDigests = sb.ToString();

                        SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_FILE_DIGESTS_MISSING, missingDigests);
                    }

                    // Reached only when digestData is empty, such as for an empty request list,
                    // because the throw above never returns.
                    SoapFault.ThrowSoapFault(((ERROR_CODE)dwErrorCode), "Internal Error occured.");
                }
            }
        }




        public static void Validate(
            Cookie cookie,
            byte[][] fileDigestList
            )
        {
            if ((null == cookie) || (null == cookie.EncryptedData))
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE, "PELVEMEX: Cookie validation failed");
            }

            ERROR_CODE dwErrorCode;
            // Bad bytes throw inside DeserializCookieData. ValidateUSSCookie skips the expiry and
            // config checks, and its specific error code is discarded, so every failure is
            // reported as InvalidCookie.
            CookieHandler cookieHandler = CookieHandler.DeserializCookieData(cookie.EncryptedData);
            if (!cookieHandler.ValidateUSSCookie(out dwErrorCode))
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE, "PELVEMEX: Cookie validation failed");
            }

            Version clientProtocolVersion = null;
            try
            {
                // Version needs at least "major.minor": "1.0" passes, while "1" or the empty
                // string a new cookie starts with throws and becomes InvalidParameter. "2.0"
                // parses but then fails the major check.
                clientProtocolVersion = new Version(cookieHandler.ClientProtocolVersion);
            }
            catch
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER,
                    "Invalid protocol version format.");
            }

            if (clientProtocolVersion.Major != 1)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_PROTOCOL_VERSON,
                    "Invalid protocol version.");
            }

            // Lists of up to 100 digests are accepted; 101 or more are rejected.
            if ((fileDigestList.Count() > 100))
            {
                SoapFault.ThrowSoapFault(
                    ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER,
                    "Invalid parameter");
            }
        }
    }
}
