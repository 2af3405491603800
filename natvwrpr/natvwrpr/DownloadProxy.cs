using System;
using System.Collections.Generic;

/// <summary>
/// The download queue and downloader: callers queue updates or files by digest, the download
/// service (pmdwnsrv) works the queue. The other parts of this partial class hold the queue
/// members pmintsrv calls and the worker members of the download service.
/// </summary>
public partial class DownloadProxy : IDisposable
{
    public DownloadProxy()
    {
    }

    public void Dispose()
    {
    }

    #region Server sync

    /// <summary>
    /// A child server asks this server to obtain these files (pmusssvc DownloadFiles): the digests
    /// the catalogue knows are queued for the download service; false with the unknown ones in
    /// arrMissingDigests when any is not known.
    /// </summary>
    public bool DownloadUpdatesByDigest(byte[][] arrDigests, ref byte[][] arrMissingDigests, ref uint uiErrorCode)
    {
        List<byte[]> ltMissing;
        using (DBProvider dbProvider = new DBProvider())
        {
            bool bResult = dbProvider.QueueDigestsToDownload(arrDigests, out ltMissing, out uiErrorCode);
            arrMissingDigests = ltMissing.ToArray();
            return bResult;
        }
    }

    #endregion
}
