/*
 * Hands out a limited number of tokens to client machines, each known by its IP address, and holds
 * at most ms_WebConfig.CacheSize tokens at once. Each granted token is an HttpRuntime.Cache entry
 * keyed by a prefix plus the IP, storing the client's OS id, with a sliding 15-minute expiry; a
 * client keeps its token only by asking again or sending alive pulses. A removal callback lowers
 * the counts when an entry leaves the cache. A total count and per-OS counts in
 * CAllocatedMachineCache track granted tokens, and CWaitingMachineCache tracks refused clients;
 * all this static state is changed under one write lock and read under its read lock. A refused
 * client gets a wait time weighted by its OS's share of granted and queued machines.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.DirectoryServices;
using Microsoft.Win32;
using System.Threading;

namespace pmintsrv
{
  #region Data structures
  /// <summary>
  /// One client's request: the OS id it reported and the IP address that keys its cache entry.
  /// </summary>
  public class token_request
  {
    public uint   uiOS_ID;
    public string strIpAddr;
  }
  #endregion

  #region CTokenCache class
  /// <summary>
  /// The public methods are instance methods, but all state is static, so every instance shares one
  /// token pool and one lock.
  /// </summary>
  public class CTokenCache
  {
    /// <summary>
    /// Any failure here is rethrown, and the type then stays unusable, since every later use raises
    /// TypeInitializationException.
    /// </summary>
    static CTokenCache()
    {  
      try
      {
        m_uiCurCacheSize = 0;

        ms_WebConfig = new CWebConfig();

        m_AllocatedMachineCache = new CAllocatedMachineCache();
        m_WaitingMachineCache = new CWaitingMachineCache();

        // One delegate is created here and passed with every cache entry, so each token removal
        // runs OnCacheItemRemovedCallback.
        m_CacheItemCallback = new System.Web.Caching.CacheItemRemovedCallback(OnCacheItemRemovedCallback);
        ms_ReadWriteLock = new ReaderWriterLockSlim();
      }
      catch (Exception)
      {
        throw;
      }
    }

    #region Private methods

    /// <summary>
    /// The key is "TKN_" followed by the IP string; ExtractIPAddrFromKey reverses it.
    /// </summary>
    private static string ConstructCacheKeyFromData(string strIpAddr)
    {
      return m_cstrTOKEN_KEY_PREFIX + strIpAddr;
    }

    private static string ExtractIPAddrFromKey(string strKey)
    {
      string strIpAddr = null;

      try
      {
        // Keys without the prefix yield null, which lets callers skip entries that other code
        // keeps in the shared HttpRuntime.Cache; a null key throws in StartsWith and also ends as
        // null.
        if (strKey.StartsWith(m_cstrTOKEN_KEY_PREFIX))
        {
          strIpAddr = strKey.Substring(m_cstrTOKEN_KEY_PREFIX.Length);
        }
      }
      catch (Exception)
      {
        return null;
      }

      return strIpAddr;
    }

    /// <summary>
    /// Waits up to LOCK_WAIT_TIME and returns false on timeout. It also returns false when TryEnter
    /// throws, for example when this thread already holds the lock, which ReaderWriterLockSlim
    /// refuses by default. Each true result must be paired with a ReleaseLock of the same kind.
    /// </summary>
    public static bool GetLock(bool boIsReadLock)
    {
      try
      {
        if (true == boIsReadLock)
        {
          if (ms_ReadWriteLock.TryEnterReadLock(LOCK_WAIT_TIME))
          {
            return true;
          }
        }
        else
        {
          if (ms_ReadWriteLock.TryEnterWriteLock(LOCK_WAIT_TIME))
          {
            return true;
          }
        }
      }
      catch (Exception)
      {
        return false;
      }

      return false;
    }

    /// <summary>
    /// Exceptions from releasing a lock this thread does not hold are swallowed, so a mismatched
    /// release passes silently.
    /// </summary>
    public static void ReleaseLock(bool boIsReadLock)
    {
      try
      {
        if (true == boIsReadLock)
        {
          ms_ReadWriteLock.ExitReadLock();
        }
        else
        {
          ms_ReadWriteLock.ExitWriteLock();
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Runs for every removal of a token entry, whether by expiry, explicit Remove or cache
    /// scavenging. It undoes the counting done by AddToken, and the work happens under the write
    /// lock.
    /// </summary>
    private static void OnCacheItemRemovedCallback(string strKey, Object Value, System.Web.Caching.CacheItemRemovedReason Reason)
    {
      if (true == GetLock(false))
      {
        try
        {
          m_uiCurCacheSize--;
          // Value is the boxed uint OS id that AddToken stored as the entry's value.
          m_AllocatedMachineCache.DecrCntForOS((uint)Value);

          // Underused means the cache evicted the entry to free memory rather than letting it
          // expire. The same IP and OS are then added back through AddToken, which counts them
          // again, so that machine keeps its token.
          if( System.Web.Caching.CacheItemRemovedReason.Underused == Reason )
          {
            token_request TokenReq = new token_request();

            TokenReq.uiOS_ID = (uint)Value;
            TokenReq.strIpAddr = ExtractIPAddrFromKey(strKey);

            if (null != TokenReq.strIpAddr)
            {
              AddToken(TokenReq);
            }
          }
        }
        catch (Exception)
        {
        	
        }

        ReleaseLock(false);
      }
    }

    /// <summary>
    /// Must run under the write lock, because it changes the counts. It returns false only when the
    /// cache call throws.
    /// </summary>
    private static bool AddToken(token_request TokenRequestData)
    {
      try
      {
        string strTokenKey;
        // The expiry is sliding: each Get of the key, by ProcessTokenReq or by an alive pulse,
        // pushes removal 15 minutes past that read.
        TimeSpan ExpireTime = new System.TimeSpan(0, m_ciCACHE_ENTRY_EXPIRE_TIME_IN_MINS, 0);

        strTokenKey = ConstructCacheKeyFromData(TokenRequestData.strIpAddr);
        // Add leaves an entry already cached under this key as it is and returns it: a request that
        // raced this one gave the machine its token, and the counts already hold it.
        if (null != HttpRuntime.Cache.Add( strTokenKey,
                                       TokenRequestData.uiOS_ID,
                                       null,
                                       System.Web.Caching.Cache.NoAbsoluteExpiration,
                                       ExpireTime,
                                       System.Web.Caching.CacheItemPriority.Normal,
                                       m_CacheItemCallback ))
        {
          return true;
        }
      }
      catch (Exception)
      {
        return false;
      }

      // Increment total machine count.
      m_uiCurCacheSize++;
      // Increment OS specific machine count.
      m_AllocatedMachineCache.IncrCntForOS(TokenRequestData.uiOS_ID);
      return true;
    }

    /// <summary>
    /// Always returns true; a missing key is not an error. It takes no lock, because the removal
    /// callback takes the write lock itself to lower the counts, and a Removed reason means the
    /// entry is not added back.
    /// </summary>
    private bool RemoveToken(string strClientIpAddr)
    {
      string strTokenKey;

      strTokenKey = ConstructCacheKeyFromData(strClientIpAddr);
      try
      {
        HttpRuntime.Cache.Remove(strTokenKey);
      }
      catch (Exception)
      {
      }

      return true;
    }

    /// <summary>
    /// Starts from one slot (TIME_SLOTSIZE). It keeps that value when the read lock or a count
    /// cannot be had, or when nothing is queued.
    /// </summary>
    private void CalculateWaitTime(uint uiOS_ID, out uint uiWaitTime)
    {
      float   fPercentage;
      int     iAllocated, iOSSpecificqueued, iWaitPercentage;

      uiWaitTime = ms_WebConfig.TIME_SLOTSIZE;

      if (false == GetLock(true))
      {
        return;
      }

      try
      {
        // Get OS specific allocated machine count.
        if (false == m_AllocatedMachineCache.GetCount(uiOS_ID, out iAllocated))
        {
          ReleaseLock(true);
          return;
        }

        // Get OS specific queued machine count.
        if (false == m_WaitingMachineCache.GetCount(uiOS_ID, out iOSSpecificqueued))
        {
          ReleaseLock(true);
          return;
        }
      }
      catch (Exception)
      {
        ReleaseLock(true);
        return;
      }

      // Memntains total queued counts.
      uint uiTotalQueued = m_WaitingMachineCache.GetTotalMachineCount;

      // All three counts are read under the same read lock, so they form one snapshot; the
      // arithmetic below runs after the lock is released.
      ReleaseLock(true);

     try
     { 
        if (0 != uiTotalQueued)
        {
          // Averages the OS's share of the pool with its share of the queue, then subtracts that
          // many percentage slots from SlotCount. Example: CacheSize 100, 40 allocated for the OS,
          // and 3 of 10 queued machines on it give (40 + 30) / 2 = 35; with PERCENTAGE_SLOTSIZE 10
          // that is 3 slots, so SlotCount 10 and TIME_SLOTSIZE 30 give (10 − 3) × 30 = 210.
          fPercentage = ((float)iAllocated / ms_WebConfig.CacheSize)*100;

          iWaitPercentage = (int)(((float)iOSSpecificqueued / uiTotalQueued)*100);

          fPercentage = (float)((int)fPercentage + iWaitPercentage) / 2;

          uiWaitTime = (uint)((ms_WebConfig.SlotCount - ((int)fPercentage / ms_WebConfig.PERCENTAGE_SLOTSIZE)) * ms_WebConfig.TIME_SLOTSIZE);
          // A result of zero is raised to one slot, so a waiting client is never told to retry at
          // once.
          if (0 == uiWaitTime)
          {
            uiWaitTime = ms_WebConfig.TIME_SLOTSIZE;
          }
        }
      }
      catch (Exception)
      {
        uiWaitTime = ms_WebConfig.TIME_SLOTSIZE;        
      }
      return;
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Returns false only when the reply objects cannot be created; otherwise the outcome is in
    /// OpToken.grant_type. ACCEPTED comes with zero wait, WAIT with the computed time, and FAILED
    /// with one slot when locking or adding throws. Only TokenParam.os_id is read, and the reply
    /// cookie is null.
    /// </summary>
    public bool ProcessTokenReq(op_token_param TokenParam, string strIpAddr, out web_op_token OpToken)
    {
        Nullable<uint>  TokenVal;
        uint            uiWaitTime;
        string          strTokenKey;
        token_request   TokenData;

        try
        {
            TokenData = new token_request();
            OpToken   = new web_op_token();
          }
        catch (Exception)
        {
          OpToken = null;
          return false;
        }

        try
        {
          TokenData.strIpAddr = strIpAddr;
          TokenData.uiOS_ID = TokenParam.os_id;

          strTokenKey = ConstructCacheKeyFromData(TokenData.strIpAddr);

          OpToken.cookie = null;
          // An IP that already holds a token is accepted without the lock or the capacity check,
          // and this Get restarts its expiry; its stored OS id is not updated.
          TokenVal = (uint?)HttpRuntime.Cache.Get(strTokenKey);
          if (null != TokenVal)
          {
            OpToken.grant_type = TOKEN_GRANT_TYPE.TOKEN_GRANT_TYPE_ACCEPTED;
            OpToken.twt_value = 0;
            return true;
          }

          if (false == GetLock(false))
          {
            throw new Exception("GetLock() failed.");
          }

          // Capacity is checked and the token added under one write lock, so two requests cannot
          // both take the last free place.
          if ((ms_WebConfig.CacheSize) > m_uiCurCacheSize)
          {
            if (false == AddToken(TokenData))
            {
              ReleaseLock(false);
              throw new Exception("AddToken() failed.");
            }

            // An accepted machine is taken off the waiting list.
            m_WaitingMachineCache.RemoveFromWaitingList(TokenData);

            ReleaseLock(false);

            OpToken.grant_type = TOKEN_GRANT_TYPE.TOKEN_GRANT_TYPE_ACCEPTED;
            OpToken.twt_value = 0;
          }
          else
          {
            // The write lock is dropped first, because CalculateWaitTime takes the read lock, and
            // GetLock would fail on a thread that still held the write lock.
            ReleaseLock(false);

            CalculateWaitTime(TokenData.uiOS_ID, out uiWaitTime);

            // If this lock cannot be had, the client still gets its WAIT reply but is not queued.
            if (true == GetLock(false))
            {
              m_WaitingMachineCache.AddToWaitingList(TokenData);
              ReleaseLock(false);
            }

            OpToken.grant_type = TOKEN_GRANT_TYPE.TOKEN_GRANT_TYPE_WAIT;
            OpToken.twt_value = uiWaitTime;
          }
        }
        catch (Exception)
        {
          // This also covers a failed GetLock, which is thrown above so that it ends here.
          OpToken.grant_type = TOKEN_GRANT_TYPE.TOKEN_GRANT_TYPE_FAILED;
          OpToken.twt_value = ms_WebConfig.TIME_SLOTSIZE;
        }

        return true;
    }

    /// <summary>
    /// An ALIVE pulse only reads an existing entry, which restarts its expiry. A missing entry is
    /// re-created under the write lock with OS id 0 and without the capacity check, and the reply
    /// is REFRESHED. A DEAD pulse drops the token, and any other pulse type or failure answers
    /// ERROR and returns false.
    /// </summary>
    public bool ProcessTokenPulse(token_pulse_type PulseType, string strClientIpAddr, out token_pulse_response PulseResponse)
    {
        try
        {
            PulseResponse = new token_pulse_response();
        }
        catch (Exception)
        {
          PulseResponse = null;
          return false;
        }

        string strTokenKey;
        Nullable<uint> TokenVal;
        token_request TokenData;

        switch (PulseType.pulse_type)
        {
            case TOKEN_PULSE_TYPE.TOKEN_PULSE_TYPE_ALIVE:
                        strTokenKey = ConstructCacheKeyFromData(strClientIpAddr);

                        TokenVal = (uint?)HttpRuntime.Cache.Get(strTokenKey);
                        if (null == TokenVal)
                        {
                          if (false == GetLock(false))
                          {
                            PulseResponse.pulse_response = TOKEN_PULSE_RESPONSE.TOKEN_PULSE_RESPONSE_ERROR;
                            return false;
                          }

                          try
                          {
                            // In case of token pulse, value 0 will be passed irrespective of OS.
                            // OS details will be updated next time, client retrieved token after
                            // the pulse expired.
                            TokenData = new token_request();
                            TokenData.uiOS_ID = m_cuiOS_ID_UNKNOWN;
                            TokenData.strIpAddr = strClientIpAddr;
                            if (false == AddToken(TokenData))
                            {
                              throw new Exception("AddToken failed.");
                            }
                          }
                          catch (Exception)
                          {
                            ReleaseLock(false);
                            PulseResponse.pulse_response = TOKEN_PULSE_RESPONSE.TOKEN_PULSE_RESPONSE_ERROR;
                            return false;
                          }

                          ReleaseLock(false);
                          PulseResponse.pulse_response = TOKEN_PULSE_RESPONSE.TOKEN_PULSE_RESPONSE_REFRESHED;
                        }
                        else
                        {
                          PulseResponse.pulse_response = TOKEN_PULSE_RESPONSE.TOKEN_PULSE_RESPONSE_OK;
                        }

                        break;

            case TOKEN_PULSE_TYPE.TOKEN_PULSE_TYPE_DEAD:
                        if (false == RemoveToken(strClientIpAddr))
                        {
                          PulseResponse.pulse_response = TOKEN_PULSE_RESPONSE.TOKEN_PULSE_RESPONSE_ERROR;
                          return false;
                        }

                        PulseResponse.pulse_response = TOKEN_PULSE_RESPONSE.TOKEN_PULSE_RESPONSE_OK;
                        break;

            default:
                        PulseResponse.pulse_response = TOKEN_PULSE_RESPONSE.TOKEN_PULSE_RESPONSE_ERROR;
                        return false;
        }

        return true;
    }
    
    /// <summary>
    /// Builds a report in two locked phases: the per-OS counts are copied under one read lock, then
    /// the IP lists are read under a second, so counts and lists can come from different moments.
    /// On any failure the response is null and the result is false.
    /// </summary>
    public bool GetTokenCache(out token_cache_response TokenCacheResponse)
    {
      string strIpAddr;

      try
      {
          TokenCacheResponse = new token_cache_response();
          TokenCacheResponse.allocated_machines = new machine_statistics();
          TokenCacheResponse.waiting_machines = new machine_statistics();
      }
      catch (Exception)
      {
          TokenCacheResponse = null;
          return false;
      }

      if (false == GetLock(true))
      {
        TokenCacheResponse = null;
        return false;
      }

      int iAllocatedSummaryCount, iWaitingSummaryCount;
      List<os> AllocatedSummary, WaitingSummary;
      try
      {
        AllocatedSummary = m_AllocatedMachineCache.GetCacheData(out iAllocatedSummaryCount);
        WaitingSummary = m_WaitingMachineCache.GetCacheData(out iWaitingSummaryCount);
      }
      catch (Exception)
      {
        ReleaseLock(true);
        TokenCacheResponse = null;
        return false;
      }

      ReleaseLock(true);

      try
      {
        // The arrays are sized by the counts the caches return, and FillMachineStatistics fills
        // them with only the OS entries whose count is above zero.
        TokenCacheResponse.allocated_machines.summary = new os[iAllocatedSummaryCount];
        TokenCacheResponse.waiting_machines.summary = new os[iWaitingSummaryCount];
        FillMachineStatistics(AllocatedSummary, ref TokenCacheResponse.allocated_machines.summary);
        FillMachineStatistics(WaitingSummary, ref TokenCacheResponse.waiting_machines.summary);
      }
      catch (Exception)
      {
        TokenCacheResponse = null;
        return false;
      }

      if (false == GetLock(true))
      {
        TokenCacheResponse = null;
        return false;
      }

      try
      {

        TokenCacheResponse.allocated_machines.machine_ip = new ip_addresses();
        TokenCacheResponse.waiting_machines.machine_ip = new ip_addresses();

        System.Collections.IDictionaryEnumerator CacheEnum = HttpRuntime.Cache.GetEnumerator();

        // Only keys carrying the token prefix are listed, and the enumeration is skipped when no
        // token is counted.
        if (0 < m_uiCurCacheSize)
        {
          while (CacheEnum.MoveNext())
          {
            strIpAddr = ExtractIPAddrFromKey((string)CacheEnum.Key);
            if (null != strIpAddr)
            {
              TokenCacheResponse.allocated_machines.machine_ip.Add(strIpAddr);
            }
          }
        }

        if (false == m_WaitingMachineCache.GetWaitingMachines(ref TokenCacheResponse.waiting_machines.machine_ip))
        {
          throw new Exception("Failed while getting waiting machine list.");
        }
      }
      catch (Exception)
      {
        TokenCacheResponse = null;
        ReleaseLock(true);
        return false;
      }

      ReleaseLock(true);
      return true;
    }

    /// <summary>
    /// Copies entries with a positive count into consecutive slots of Summary. Example: counts [2,
    /// 0, 5] into a Summary of length 2 give two entries. A shorter Summary throws
    /// IndexOutOfRangeException, which GetTokenCache turns into false, and a longer one keeps null
    /// slots at the end.
    /// </summary>
    private void FillMachineStatistics(List<os> ltMachinePerOS, ref os[] Summary)
    {
      for (int i = 0, iSummaryIdx = 0; i < ltMachinePerOS.Count; ++i)
      {
        if (0 < ltMachinePerOS[i].count)
        {
          Summary[iSummaryIdx] = new os();
          Summary[iSummaryIdx].id = ltMachinePerOS[i].id;
          Summary[iSummaryIdx].count = ltMachinePerOS[i].count;
          ++iSummaryIdx;
        }
      }
    }

    #endregion

    #region Local constants
    /// <summary>
    /// OS id recorded for tokens that alive pulses re-create.
    /// </summary>
    const uint m_cuiOS_ID_UNKNOWN = 0; 
    public const string m_cstrTOKEN_KEY_PREFIX = "TKN_";
    /// <summary>
    /// Lock timeout in milliseconds, one minute.
    /// </summary>
    const int LOCK_WAIT_TIME = 60000;
    #endregion

    #region Local variables
    private static ReaderWriterLockSlim ms_ReadWriteLock;
    private static CWaitingMachineCache m_WaitingMachineCache;

    static public CWebConfig ms_WebConfig;

    public const int m_ciCACHE_ENTRY_EXPIRE_TIME_IN_MINS = 15;

    static private System.Web.Caching.CacheItemRemovedCallback m_CacheItemCallback;

    /// <summary>
    /// Tokens added by AddToken minus those seen by the removal callback. It is compared with
    /// CacheSize to decide grants and changes only under the write lock.
    /// </summary>
    static uint m_uiCurCacheSize;

    static CAllocatedMachineCache m_AllocatedMachineCache;
    #endregion
  }
  #endregion
}
