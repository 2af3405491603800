using System;
using PMTypes;
using System.Web;
using System.Xml;

using System.Collections;
using System.Threading;

using PELVEMEX.Data;
using PELVEMEX.Common;
using PELVEMEX.Logging;


namespace PELVEMEX.DB
{
    /// <summary>
    /// Wraps the ASP.NET cache, giving items a key prefix and a sliding expiry that depends on
    /// their size.
    /// </summary>
    public class CWebCache
    {
        System.Web.Caching.Cache WebCache = null;
        /// <summary>
        /// Counts entries added through this instance; the removal callback decrements it.
        /// </summary>
        long lCacheCount = 0;
        string strCachePrefix = "";
        TimeSpan SlidingExpiry;
        System.Web.Caching.CacheItemRemovedCallback onRemoveCallback = null;
        /// <summary>
        /// Large items get this short expiry so big XML is not held in memory for long.
        /// </summary>
        private TimeSpan MinSlidingExpiry = TimeSpan.FromSeconds(2);   // With the Fastest machine we have, Updatemetadatascan() take 0.0495 seconds in release mode
        private static long MAX_XML_SIZE_FOR_MIN_EXPIRY = 5 * 1024 * 1024;   // 5MB - the max xml file size handled, if file size greate than this value, cache 2 second only

        public CWebCache(string strPrefix, TimeSpan ExpiryTime)
        {
            this.strCachePrefix = strPrefix; 
            // Must be constructed during a request, or HttpContext.Current is null and this
            // throws.
            WebCache = HttpContext.Current.Cache;
            this.onRemoveCallback = new System.Web.Caching.CacheItemRemovedCallback(this.RemovedCallback);
            SlidingExpiry = ExpiryTime;
        }

        // A dummy callback function to be called by cache to update internal counter.
        public void RemovedCallback(string strKey, object RemovedObject, System.Web.Caching.CacheItemRemovedReason Reason)
        {
            // Fires on any removal reason, including replacement by Insert and eviction.
            Interlocked.Decrement(ref lCacheCount);
        }

        public void Clear()
        {
            if (WebCache != null)
            {
                string strCacheKey = null;

                // Removal is deferred by one step, so the cache is never changed at the current
                // enumeration position.
                foreach (DictionaryEntry CurrentCacheObject in WebCache)
                {
                    if (strCacheKey != null)
                    {
                        // Remove the item from the cache, since we have gone to the next one
                        WebCache.Remove(strCacheKey);
                        strCacheKey = null;
                    }
                    object CacheKey = CurrentCacheObject.Key;

                    if (CacheKey is string)
                    {
                        strCacheKey = (string)CacheKey;
                        // See if this is a key we initialized
                        if (false == strCacheKey.StartsWith(this.strCachePrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            strCacheKey = null; // Not one of ours
                        }
                    }
                }

                // The last key is not removed in the FOREACH loop, and can only be removed here
                if (strCacheKey != null)
                    WebCache.Remove(strCacheKey);
            }
        }

        public object this[string Key]
        {
            get
            {
                object o;
                if (this.WebCache != null)
                {
                    o = this.WebCache[Key];
                }
                else
                {
                    o = null;
                }
                return o;
            }
            set
            {
                // The getter checks WebCache for null, but the setter dereferences it directly.
                bool bIsNewValue = (this.WebCache[Key] == null);

                TimeSpan SlidingExpiry;
                // value must be an UpdateInfo with non-null Xml, or the cast or Length throws. Xml
                // at 5 MB or more, counted in characters, gets the 2-second expiry.
                if(((UpdateInfo)value).Xml.Length < MAX_XML_SIZE_FOR_MIN_EXPIRY)
                    SlidingExpiry = this.SlidingExpiry;
                else
                    SlidingExpiry = this.MinSlidingExpiry;

                // Cache.Add does not replace an existing key, so setting an existing key keeps the
                // old item and its expiry.
                this.WebCache.Add(Key, value, null, System.Web.Caching.Cache.NoAbsoluteExpiration, SlidingExpiry, System.Web.Caching.CacheItemPriority.Normal, this.onRemoveCallback);

                // Incrementing only when the key was absent keeps a repeat set from counting
                // twice. The check and the add are not atomic.
                if (bIsNewValue)    // There was a bug in multithreaded environment. This object can be updated even with the key existing, causing double counting. 
                {
                    Interlocked.Increment(ref lCacheCount);
                }

            }
        }
    }

    public class CDataCache
    {
        public DSS_CONF DssConfig;

        public object LockDssConfig = new object();

        public string strDSSHttpUrl = null;

        public Hashtable htAuthSrvURL = new Hashtable();

        public const string cstrPrefixCIC = "CIC";

        public CWebCache CoreInfoCache;

        public ReaderWriterLock LockCoreInfo;//lock

        public CDataCache()
        {
            // Core info entries use the "CIC" prefix and slide for 10 minutes, unless their XML is
            // large.
            CoreInfoCache = new CWebCache(cstrPrefixCIC, new TimeSpan(0, 10, 0));
            // Callers are expected to guard CoreInfoCache with this lock; the cache itself takes
            // no lock.
            LockCoreInfo = new ReaderWriterLock();
        }

    }
}
