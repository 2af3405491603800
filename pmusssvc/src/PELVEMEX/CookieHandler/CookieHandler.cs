/*
 * Holds the state a client carries between calls as an opaque cookie. The constructor fills it
 * from the database, GetSerializedCookieData turns it into encrypted bytes, and
 * DeserializCookieData turns those bytes back into an instance. Validation rereads the server ID
 * and configuration change time from the database and compares them with the values captured when
 * the cookie was issued; ValidateCookie also checks expiry. RefreshCookie moves the expiry forward
 * and recaptures those database values, so a cookie that failed because of a server or config
 * change can pass again. Times are held as long values converted through PMUtility.
 */
using System;
using System.Linq;

using PELVEMEX.Data;
using PMTypes;

namespace PELVEMEX.CookieHandler
{
    /// <summary>
    /// The type is [Serializable] without data contract attributes, so DataContractSerializer
    /// writes every field, private ones included. Each field below is therefore part of the
    /// encrypted cookie, and renaming or adding one changes the serialized form that existing
    /// cookies carry.
    /// </summary>
    [Serializable]
    public class CookieHandler
    {
        /// <summary>
        /// Set to CONSTANT.COOKIE_SIGNATURE when a cookie is built; both validation methods reject
        /// any other value.
        /// </summary>
        private uint m_dwSignature;
        /// <summary>
        /// Expiry converted to a long by PMUtility.DateTime2time_t; ExpiryTime converts it back,
        /// while RawExpiryTime exposes the long unchanged.
        /// </summary>
        private long m_tmtExpiry;
        private System.Guid m_ServerID;
        private long m_tmtClientLastSync;
        private COOKIE_TYPE m_CookieType;
        /// <summary>
        /// Captured when the cookie is issued or refreshed, and compared for exact equality by
        /// ValidateCookie.
        /// </summary>
        private long m_tmtConfigLastChange;
        private string m_szDNSName;
        private System.Guid m_szClientID;
        private string m_szClientProtVer;
        /// <summary>
        /// Nonzero only for SYNC_UPDATES cookies whose sync history lookup succeeded; every other
        /// path stores 0.
        /// </summary>
        private long m_lLastSyncTime;

        public long LastPatchSyncTime
        {
            get
            {return m_lLastSyncTime;}
            set
            {m_lLastSyncTime = value;}
        }

        /// <summary>
        /// The setter parses with the Guid constructor, so a null value throws
        /// ArgumentNullException and a malformed one throws FormatException. The getter returns the
        /// default hyphenated lowercase form.
        /// </summary>
        public string ClientID
        {
            get
            {
                return m_szClientID.ToString();
            }
            set
            {
                m_szClientID = new Guid(value);
            }

        }

        public System.Guid ClientIDGuid
        {
            get
            {
                return m_szClientID;
            }
        }

        /// <summary>
        /// The main constructor starts this as an empty string. DownloadFilesImpl parses it with
        /// Version, so it must hold at least "major.minor" before that check runs.
        /// </summary>
        public string ClientProtocolVersion
        {
            get
            {
                return m_szClientProtVer;
            }
            set
            {
                m_szClientProtVer = value;
            }
        }

        public COOKIE_TYPE CookiesType
        {
            get
            { return m_CookieType; }
            set
            { m_CookieType = value; }
        }

        public System.DateTime ExpiryTime
        {
            get
            { return PMUtility.time_t2DateTime(m_tmtExpiry); }
        }

        public long RawExpiryTime
        {
            get
            {
                return m_tmtExpiry;
            }
        }


        public System.DateTime ClientLastSyncTime
        {
            get
            {
                return PMUtility.time_t2DateTime(m_tmtClientLastSync);
            }
            set
            {
                m_tmtClientLastSync = PMUtility.DateTime2time_t(value);
            }
        }

        public string ClientDns
        {
            get
            { return m_szDNSName; }
        }

        /// <summary>
        /// Copies all ten fields one by one; a new field must also be copied here, or copies will
        /// silently drop it.
        /// </summary>
        public CookieHandler(CookieHandler OldCookie)
        {
            m_CookieType = OldCookie.m_CookieType;
            m_dwSignature = OldCookie.m_dwSignature;
            m_lLastSyncTime = OldCookie.m_lLastSyncTime;
            m_ServerID = OldCookie.m_ServerID;
            m_szClientID = OldCookie.m_szClientID;
            m_szClientProtVer = OldCookie.m_szClientProtVer;
            m_szDNSName = OldCookie.m_szDNSName;
            m_tmtClientLastSync = OldCookie.m_tmtClientLastSync;
            m_tmtConfigLastChange = OldCookie.m_tmtConfigLastChange;
            m_tmtExpiry = OldCookie.m_tmtExpiry;
        }

        /// <summary>
        /// The default for GuidClientId is new Guid(), which equals Guid.Empty, and Empty is
        /// treated as "none supplied" and replaced by a random ID. A cookie can therefore never end
        /// up with an empty client ID.
        /// </summary>
        public CookieHandler(COOKIE_TYPE CookieType, string strDNSName, Guid GuidClientId = new Guid())
        {
            m_CookieType = CookieType;
            m_szDNSName = strDNSName;
            m_dwSignature = CONSTANT.COOKIE_SIGNATURE;
            m_tmtClientLastSync = 0;
            if (GuidClientId == new Guid())
            {
                m_szClientID = Guid.NewGuid();
            }
            else
            {
                m_szClientID = GuidClientId;
            }
            m_szClientProtVer = "";

            // Built from UtcNow plus COOKIE_EXP_DELTA hours; ValidateCookie also compares against
            // UtcNow, so both sides stay in UTC.
            m_tmtExpiry =
                PMUtility.DateTime2time_t(System.DateTime.UtcNow.AddHours(CONSTANT.COOKIE_EXP_DELTA));

            uint dwSqlError = 0;

            DateTime dtConfigLastChange = default(DateTime);

            SyncHistory synchistory = default(SyncHistory);

            using (DBProvider dbProvider = new DBProvider())
            {
                // A server ID failure aborts construction with a plain Exception rather than a
                // SOAP fault.
                if (!dbProvider.GetDssServerID(ref m_ServerID, ref dwSqlError))
                {
                    throw new System.Exception("Failed to get server ID from database.");
                }

                // A failed lookup is tolerated by storing 0. ValidateCookie then compares the
                // database time with time_t2DateTime(0), so such a cookie fails validation until
                // RefreshCookie overwrites this value.
                if (!dbProvider.GetDssConfigChangeTime(ref dtConfigLastChange, ref dwSqlError))
                {
                    m_tmtConfigLastChange = 0;
                }
                else
                {
                    m_tmtConfigLastChange = PMUtility.DateTime2time_t(dtConfigLastChange);
                }

                if (COOKIE_TYPE.COOKIETYPE_SYNC_UPDATES == m_CookieType)
                {
                    //
                    // Fill up the LastSync time they are repeated sync calls
                    //
                    if (!dbProvider.GetLastSyncHistory(out synchistory, ref dwSqlError))
                    {
                        // No sync history yet, or a failed lookup, leaves the last sync time at 0
                        // instead of failing construction.
                        m_lLastSyncTime = 0;
                    }
                    else
                    {
                        m_lLastSyncTime = PMUtility.DateTime2time_t(synchistory.SyncTime);
                    }
                }
                else
                {
                    m_lLastSyncTime = 0;
                }
            }
        }

        /// <summary>
        /// Runs its checks in order: signature and type, then server ID, then configuration change
        /// time, then expiry. The first failing check sets ErrorCode and returns false, so later
        /// checks never run.
        /// </summary>
        public bool ValidateCookie(out ERROR_CODE ErrorCode)
        {
            //
            // validate the cookie
            //
            if ((CONSTANT.COOKIE_SIGNATURE != m_dwSignature) ||
                (COOKIE_TYPE.COOKIETYPE_MAX <= m_CookieType))
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE;

                return false;
            }

            //
            // make sure that the server has not changed 
            // since this cookie was generated 
            //
            uint dwSqlError = 0;
            DateTime dtConfigLastChange = default(DateTime);
            Guid guid = Guid.Empty;

            using (DBProvider dbProvider = new DBProvider())
            {
                if (!dbProvider.GetDssServerID(ref guid, ref dwSqlError))
                {
                    // A database failure is reported by casting the SQL error number to
                    // ERROR_CODE. A number with no named member falls into SoapFault's default
                    // branch if it is thrown later.
                    ErrorCode = (ERROR_CODE)dwSqlError;
                    return false;
                }

                if (guid != m_ServerID)
                {
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CHANGED;
                    return false;
                }

                //
                // make sure that the config hasnt changed since
                // this cookie was issued
                //
                if (!dbProvider.GetDssConfigChangeTime(ref dtConfigLastChange, ref dwSqlError))
                {
                    ErrorCode = (ERROR_CODE)dwSqlError;
                    return false;
                }
            }

            // The stored value is round-tripped through the long conversion and must come back
            // equal to exactly what the database returned; any difference at all counts as a
            // configuration change.
            if (dtConfigLastChange != PMUtility.time_t2DateTime(m_tmtConfigLastChange))
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CONFIG_CHANGED;
                return false;
            }

            // The comparison is strict: with an expiry of 10:00 UTC, a call at exactly 10:00 still
            // passes and one at 10:00:01 fails.
            if (PMUtility.time_t2DateTime(m_tmtExpiry) < System.DateTime.UtcNow)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_FAULT_COOKIE_EXPIRED;
                return false;
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Runs only the signature, type and server ID checks. An expired cookie, or one issued
        /// before a configuration change, still passes here.
        /// </summary>
        public bool ValidateUSSCookie(out ERROR_CODE ErrorCode)
        {
            //
            // validate the cookie
            //
            if ((CONSTANT.COOKIE_SIGNATURE != m_dwSignature) ||
                (COOKIE_TYPE.COOKIETYPE_MAX <= m_CookieType))
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE;

                return false;
            }

            //
            // make sure that the server has not changed 
            // since this cookie was generated 
            //
            uint dwSqlError = 0;
            Guid guid = Guid.Empty;

            using (DBProvider dbProvider = new DBProvider())
            {
                if (!dbProvider.GetDssServerID(ref guid, ref dwSqlError))
                {
                    ErrorCode = (ERROR_CODE)dwSqlError;
                    return false;
                }

                if (guid != m_ServerID)
                {
                    ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CHANGED;
                    return false;
                }
            }

            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        /// <summary>
        /// Serializes the fields to XML and then encrypts the bytes. Any exception is swallowed:
        /// the method returns false with the output left null, so callers must check the return
        /// value before using it.
        /// </summary>
        public bool GetSerializedCookieData(out byte[] barrSerializedCookie)
        {
            barrSerializedCookie = null;

            try
            {
                byte[] barrCookieData = null;

                CCryptography cryptographer = null;

                System.Runtime.Serialization.DataContractSerializer serializer =
                    new System.Runtime.Serialization.DataContractSerializer(typeof(CookieHandler));
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    serializer.WriteObject(ms, this);
                    barrCookieData = ms.ToArray();

                    cryptographer = CCryptography.GetInstance();

                    barrSerializedCookie = cryptographer.Encrypt(barrCookieData);
                }
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decrypts first and parses second. A wrong key or altered bytes raise
        /// CryptographicException, malformed XML raises SerializationException, and a null array
        /// fails inside Decrypt and reaches the general catch. All three paths throw the same
        /// InvalidCookie SOAP fault because ThrowSoapFault always throws, so this method returns
        /// normally only after a successful read.
        /// </summary>
        public static CookieHandler DeserializCookieData(byte[] barrSerializedCookie)
        {
            CookieHandler cookieHandler = null;
            try
            {

                byte[] barrDecryptedData = CCryptography.GetInstance().Decrypt(barrSerializedCookie);

                System.Runtime.Serialization.DataContractSerializer serializer =
                    new System.Runtime.Serialization.DataContractSerializer(typeof(CookieHandler));
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(barrDecryptedData))
                {
                    cookieHandler = (serializer.ReadObject(ms) as CookieHandler);
                }
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                SoapFault.SoapFault.ThrowSoapFault(
                    Data.ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE,
                    "Unable to deserialize cookie.");
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                SoapFault.SoapFault.ThrowSoapFault(
                    Data.ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE,
                    "Unable to deserialize cookie.");
            }
            catch (System.Exception)
            {
                SoapFault.SoapFault.ThrowSoapFault(
                    Data.ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE,
                    "Unable to deserialize cookie.");
            }

            return cookieHandler;
        }

        public bool RefreshCookie()
        {
            const int HOURS_COOKIE_EXPIRATION = 24;

            uint dwSqlError = 0;
            DateTime dtConfigLastChange = default(DateTime);
            SyncHistory synchistory = default(SyncHistory);
            // The new expiry is counted from the current expiry, not from now. An expiry of 10:00
            // refreshed at 09:00 becomes 10:00 the next day, while a cookie that expired 48 hours
            // ago is still 24 hours expired after one refresh. Expiry is updated before the
            // database calls, so if one of them throws, the instance keeps the new expiry
            // alongside the old server and config values.
            DateTime dtCurrentCookieExpiryTime = PMUtility.time_t2DateTime(m_tmtExpiry);

            using (DBProvider dbProvider = new DBProvider())
            {
                //
                // refreshing based on current expiry should ideally
                //  allow refreshment of the cookie for 30 days 
                // during initialization. 
                //
                m_tmtExpiry =
                    PMUtility.DateTime2time_t(dtCurrentCookieExpiryTime.AddHours(HOURS_COOKIE_EXPIRATION));

                //
                // update server config change time so cookie will not be invalid
                //
                if (!dbProvider.GetDssConfigChangeTime(ref dtConfigLastChange, ref dwSqlError))
                {
                    SoapFault.SoapFault.ThrowSoapFault((ERROR_CODE)dwSqlError, "DB GetDssConfigChangeTime failed");
                    return false;
                }
                // Recapturing the config time here and the server ID below is what lets
                // ValidateCookie's equality checks pass again after either has changed.
                m_tmtConfigLastChange = PMUtility.DateTime2time_t(dtConfigLastChange);

                //
                // update server ID
                //
                if (!dbProvider.GetDssServerID(ref m_ServerID, ref dwSqlError))
                {
                    SoapFault.SoapFault.ThrowSoapFault((ERROR_CODE)dwSqlError, "DB GetDssServerID failed");
                    return false;
                }
                //
                // Fill up the LastSync time if the client is trying to 
                // attain the cookie during synchronization.
                //
                if (COOKIE_TYPE.COOKIETYPE_SYNC_UPDATES == m_CookieType)
                {
                    //
                    // The cookie is already there and asking for a new refreshed cookie
                    // well it could be that the server is requesting a repeat synchronization
                    // hence updating the cookieds to last sync time
                    //

                    if (!dbProvider.GetLastSyncHistory(out synchistory, ref dwSqlError))
                    {
                        // An empty message makes ThrowSoapFault use its default fault string for
                        // this code.
                        SoapFault.SoapFault.ThrowSoapFault((ERROR_CODE)dwSqlError, "");
                    }

                    // Reached only after a successful lookup, since the fault above never returns.
                    m_lLastSyncTime = PMUtility.DateTime2time_t(synchistory.SyncTime);
                }
                else
                {
                    //
                    // Since there cannot be a SyncDone if a sync is not happening
                    //  let the sync time remain 0;
                    //
                    m_lLastSyncTime = 0;
                }
            }
            return true;
        }



    }
}
