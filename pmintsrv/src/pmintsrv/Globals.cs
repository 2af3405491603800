/*
 * Keeps per-OS machine counts and a waiting list of machines keyed by IP address. CMachineCache
 * holds os entries (an id and a count) that callers raise or lower one step at a time.
 * CWaitingMachineCache stores "WAIT_" plus an IP in the ASP.NET HttpRuntime cache with a sliding
 * expiry and raises the counts on add. Every removal, explicit or by expiry, goes through a
 * callback that lowers them. CAllocatedMachineCache reuses the base counts unchanged, and the last
 * two classes only hold data.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;

using System.ServiceModel;
using System.ServiceModel.Web;

using Microsoft.Win32.TaskScheduler;

using PELVEMEX.Common;
using PELVEMEX.Data;


namespace pmintsrv {
    public class CMachineCache {
        /// <summary>
        /// One entry per OS id. Entries are removed only by ResetCache, so a count can sit at zero.
        /// </summary>
        List<os> m_ltMachineCache;

        public CMachineCache() {
            m_ltMachineCache = new List<os>();
        }

        /// <summary>
        /// Returns true with the index of the first matching entry, or true with -1 when none
        /// matches. It returns false only if the search throws. Callers treat -1 as "not cached
        /// yet" and false as a reason to stop.
        /// </summary>
        bool GetOSEntryIndex(uint uiOS_ID, out int iEntryIndex) {
            try {
                for (int itr = 0; itr < m_ltMachineCache.Count; ++itr) {
                    if (m_ltMachineCache[itr].id == uiOS_ID) {
                        iEntryIndex = itr;
                        return true;
                    }
                }
                iEntryIndex = -1;
            }
            catch (Exception e) {
                iEntryIndex = -1;
                return false;
            }
            return true;
        }

        /// <summary>
        /// An unknown id gets a new entry with count 1: the first call for id 7 adds {7, 1}, and a
        /// second makes it {7, 2}. Assigning through the list indexer compiles only because os is a
        /// reference type, so the entry is changed in place.
        /// </summary>
        public void IncrCntForOS(uint uiOS_ID) {
            try {
                int iEntryIndex;
                if (!GetOSEntryIndex(uiOS_ID, out iEntryIndex)) {
                    return;
                }

                if (-1 != iEntryIndex) {
                    m_ltMachineCache[iEntryIndex].count = m_ltMachineCache[iEntryIndex].count + 1;
                }
                else {
                    os tCacheEntry = new os();
                    tCacheEntry.id = uiOS_ID;
                    tCacheEntry.count = 1;
                    m_ltMachineCache.Add(tCacheEntry);
                }
            }
            catch (Exception e) {
                return;
            }
            return;
        }

        /// <summary>
        /// Only existing entries are lowered; an unknown id is ignored rather than added. An entry
        /// that reaches zero stays in the list.
        /// </summary>
        public void DecrCntForOS(uint uiOS_ID) {
            try {
                int iEntryIndex;
                if (!GetOSEntryIndex(uiOS_ID, out iEntryIndex)) {
                    return;
                }
                if (-1 != iEntryIndex) {
                    m_ltMachineCache[iEntryIndex].count = m_ltMachineCache[iEntryIndex].count - 1;
                }
            }
            catch (Exception e) {
                return;
            }
            return;
        }

        /// <summary>
        /// Reports 0 for an id with no entry. It reports -1 with a false result only when the
        /// lookup fails.
        /// </summary>
        public bool GetCount(uint uiOS_ID, out int iMachineCount) {
            iMachineCount = -1;
            try {
                int iEntryIndex;
                if (!GetOSEntryIndex(uiOS_ID, out iEntryIndex)) {
                    return false;
                }

                if (-1 != iEntryIndex) {
                    iMachineCount = m_ltMachineCache[iEntryIndex].count;
                }
                else {
                    iMachineCount = 0;
                }
            }
            catch (Exception e) {
                return false;
            }
            return true;
        }

        public void ResetCache() {
            m_ltMachineCache.Clear();
            return;
        }

        /// <summary>
        /// The out value counts OS entries with a positive count, not machines: entries {1,3},
        /// {2,0} and {5,1} give 2. The returned list is new but holds the same os objects, so later
        /// count changes show through it.
        /// </summary>
        public List<os> GetCacheData(out int iMachineCntForOS) {
            iMachineCntForOS = 0;
            for (int itr = 0; itr < m_ltMachineCache.Count; ++itr) {
                if (m_ltMachineCache[itr].count > 0) {
                    ++iMachineCntForOS;
                }
            }
            return (new List<os>(m_ltMachineCache));
        }
    }

    public class CWaitingMachineCache : CMachineCache {
        uint m_uiTotalMachineCnt;
        /// <summary>
        /// Sliding expiry in minutes, set to the configured maximum wait plus one time slot. For
        /// example, a MaxWaitTime of 30 and a TIME_SLOTSIZE of 5 give 35 idle minutes before a key
        /// expires.
        /// </summary>
        int iExpirationTimeInMins;
        public const String m_cstrWAIT_KEY_PREFIX = "WAIT_";

        public CWaitingMachineCache() {
            m_uiTotalMachineCnt = 0;
            iExpirationTimeInMins = CTokenCache.ms_WebConfig.MaxWaitTime + (int)CTokenCache.ms_WebConfig.TIME_SLOTSIZE;
            m_CacheItemCallback = new System.Web.Caching.CacheItemRemovedCallback(OnCacheItemRemovedCallback);
        }

        /// <summary>
        /// Static, so all instances share it, and each constructor points it at its own instance's
        /// handler. The cache calls the handler that was passed when the key was added.
        /// </summary>
        private static System.Web.Caching.CacheItemRemovedCallback m_CacheItemCallback;

        public void AddToWaitingList(token_request TokenRequestData) {
            try {
                String strCacheKey = ConstructCacheKeyFromData(TokenRequestData.strIpAddr);
                // The key is per IP address, so a machine already waiting is not added again and
                // its counts are not raised twice. The cast yields no value when the key is
                // absent.
                if (!((uint?)System.Web.HttpRuntime.Cache.Get(strCacheKey)).HasValue) {
                    TimeSpan slidingExpiration = new TimeSpan(0, iExpirationTimeInMins, 0);
                    System.Web.HttpRuntime.Cache.Add(strCacheKey, TokenRequestData.uiOS_ID, null,
                                        System.Web.Caching.Cache.NoAbsoluteExpiration, slidingExpiration,
                                        System.Web.Caching.CacheItemPriority.Normal, m_CacheItemCallback);
                    ++m_uiTotalMachineCnt;
                    IncrCntForOS(TokenRequestData.uiOS_ID);
                }
            }
            catch (Exception e) {
                return;
            }
            return;
        }

        public void RemoveFromWaitingList(token_request TokenRequestData) {
            try {
                String strCacheKey = ConstructCacheKeyFromData(TokenRequestData.strIpAddr);
                if (((uint?)System.Web.HttpRuntime.Cache.Get(strCacheKey)).HasValue) {
                    // Remove fires the removal callback with reason Removed, and that callback
                    // lowers the per-OS and total counts; this method does not change them itself.
                    System.Web.HttpRuntime.Cache.Remove(strCacheKey);
                }
            }
            catch (Exception e) {
                return;
            }
            return;
        }

        public bool GetWaitingMachines(ref ip_addresses IPAddrList) {
            try {
                String strIPAddr;
                System.Collections.IDictionaryEnumerator enumerator = System.Web.HttpRuntime.Cache.GetEnumerator();
                // Nothing is enumerated when the total count is zero. Otherwise every item in the
                // application-wide cache is visited, and keys without the WAIT_ prefix are
                // skipped.
                if (m_uiTotalMachineCnt > 0) {
                    while (enumerator.MoveNext()) {
                        strIPAddr = ExtractIPAddrFromKey(enumerator.Key.ToString());
                        if (null != strIPAddr) {
                            IPAddrList.Add(strIPAddr);
                        }
                    }
                }
            }
            catch (Exception e) {
                // The caller's list is emptied, including anything it held before the call, so a
                // false result never comes with partial data.
                IPAddrList.Clear();
                return false;
            }
            return true;
        }

        public uint GetTotalMachineCount { 
            get {
                return m_uiTotalMachineCnt;
            }
        }

        private static String ConstructCacheKeyFromData(String strIpAddr) {
            return m_cstrWAIT_KEY_PREFIX + strIpAddr;
        }

        /// <summary>
        /// "WAIT_" followed by an address yields just the address. Any other key yields null, which
        /// callers use to skip cache items that are not waiting machines.
        /// </summary>
        private static String ExtractIPAddrFromKey(String strKey) {
            String strIPAddr = null;
            try {
                if (strKey.StartsWith(m_cstrWAIT_KEY_PREFIX)) {
                    strIPAddr = strKey.Substring(m_cstrWAIT_KEY_PREFIX.Length);
                }
            }
            catch (Exception e) {
                return null;
            }
            return strIPAddr;
        }

        private void OnCacheItemRemovedCallback(String strKey,
                                                        Object Value,
                                                        System.Web.Caching.CacheItemRemovedReason Reason
                                                        ) {
            try {
                // A removal through Remove runs without the CTokenCache lock. Expiry and other
                // reasons first take the lock with GetLock(false), and if they cannot get it the
                // callback returns without lowering any count.
                if ((System.Web.Caching.CacheItemRemovedReason.Removed != Reason) && (!CTokenCache.GetLock(false))) {
                    return;
                }
                DecrCntForOS((uint)(Value));
                // Underused removals also pass through here. The re-add below raises the counts
                // again through AddToWaitingList, so the net count is unchanged.
                --m_uiTotalMachineCnt;
                if (System.Web.Caching.CacheItemRemovedReason.Underused == Reason) {
                    //The Underused status happens when asp application is closed due to some events like
                    //recycling, iis restart or even if
                    //we kill the iis process forcefully. Hence, to handle this situation and to keep
                    //the phone at waiting list even if iis is closed, we readd them.
                    token_request TokenReqData = new token_request();
                    TokenReqData.uiOS_ID = Convert.ToUInt32(Value);
                    TokenReqData.strIpAddr = ExtractIPAddrFromKey(strKey);
                    if (null != TokenReqData.strIpAddr) {
                        AddToWaitingList(TokenReqData);
                    }
                }
                // Releases only the lock taken above; the Removed reason never took it.
                if (System.Web.Caching.CacheItemRemovedReason.Removed != Reason) CTokenCache.ReleaseLock(false);
            }
            catch (Exception e) {
            }

            return;
        }

    }

    public class CAllocatedMachineCache : CMachineCache {
        public CAllocatedMachineCache() : base() {
        }
    }

    public class CPMSVersionCache {
        public UInt32 uiMajorVersion;
        public UInt32 uiMinorVersion;
    }

    public class CPMNotifyPatchSync {
        public Guid PMSGuid;
        public String tenantId;
    }

}
