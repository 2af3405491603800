using System;
using System.Collections.Generic;
using System.Globalization;

// The record types DBProvider hands back, and the small shared helpers its callers use,
// each with only the members its callers use.

#region Records

/// <summary>This server's own configuration row (wu_dss_config).</summary>
public class DSS_CONF
{
    public Guid ServerId;
    public DateTime dtLastChangeTime;
    public int iMaxUpdatesPerRequest;
    public int iMaxExtendedUpdatesPerRequest;
    public bool bIsRegRequired;
    public Version verServerProtocol;
}

/// <summary>The upstream (parent) server this server syncs from.</summary>
public class USS_CONFIG
{
    public PMTypes.USSType ParentServerType;
    public string strServerUrl = "";
    public Guid ParentServerId;
}

/// <summary>One catalogue language (wu_language).</summary>
public class LANGUAGE_INFO
{
    public int iLanguageId;
    public string strShortLang;
    public string strLongLang;
    public bool bIsEnabled;
}

/// <summary>Language ids with a meaning of their own in the sync filter.</summary>
public enum LANGUAGE
{
    Language_All = 0
}

/// <summary>The settings pmintsrv writes with SetPMServerSettings.</summary>
public class PM_SERVER_SETTINGS
{
    public Guid ServerGuid;
    public PMTypes.InetProxySettings ProxySettings;
    public bool bSSLEnabled;
    public int DownloadAboveSeverity;
    public int iServicePort;
    public PMTypes.USSType ParentSrvrType;
    public string ParentUpdateServer;
    public Guid ParentServerId;
}

/// <summary>A file's SHA-1 digest and its decryption key (wu_keys_for_files).</summary>
public class FileDecryptionKey
{
    public byte[] FileDigest;
    public byte[] DecryptionKey;
}

/// <summary>The decryption keys of the files of one update.</summary>
public class DecryptionKeys
{
    public PMTypes.UpdateIdentity UpdateId;
    public List<FileDecryptionKey> ltFileDecryptionKeys = new List<FileDecryptionKey>();
}

#endregion

#region Helpers

/// <summary>Trace levels of ModLogger (pmintsrv, pmdwnsrv), passed to modlog.dll as uint.</summary>
public enum MOD_TRACE_LEVEL : uint
{
    ERROR = 0,
    INFO = 1
}

/// <summary>time_t (seconds since 1970-01-01 UTC) conversions.</summary>
public static class PMUtility
{
    private static readonly DateTime ms_dtEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long DateTime2time_t(DateTime dtTime)
    {
        if (dtTime.Kind == DateTimeKind.Local)
            dtTime = dtTime.ToUniversalTime();
        return (long)(DateTime.SpecifyKind(dtTime, DateTimeKind.Utc) - ms_dtEpoch).TotalSeconds;
    }

    public static DateTime time_t2DateTime(long lTime)
    {
        return ms_dtEpoch.AddSeconds(lTime);
    }

    /// <summary>A schedule start time ("HH:mm" or a full date/time), read as UTC.</summary>
    public static DateTime StringTime2DateTime(string strTime)
    {
        return DateTime.Parse(strTime, CultureInfo.InvariantCulture,
                              DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
    }
}

#endregion
