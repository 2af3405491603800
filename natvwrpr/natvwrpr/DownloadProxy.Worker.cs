using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Microsoft.Win32;
using PMTypes;

/// <summary>
/// The codes DownloadProxy's worker members hand back and the download service tests (ERROR_CODE values).
/// </summary>
public enum PM_ERR_CODES : uint
{
    PM_SUCCESS = 0x00000000,            // ERROR_PELVEMEX_SUCCESS
    INVALID_PARAMETER = 0x00000066,     // ERROR_PELVEMEX_INVALID_PARAMETER
    NO_DATA_FOUND = 0x00000FB4,         // ERROR_PELVEMEX_RECORD_NOT_FOUND: the update or digest is unknown here
    DATA_NOT_FOUND = 0x00000BC6         // ERROR_PELVEMEX_BITS_NEED_RETRY: a transient miss, retried later
}

/// <summary>A file to download: its SHA-1 digest, its name in the content folder and its upstream URL.</summary>
internal class DownloadFileInfo
{
    public byte[] FileDigest;
    public string strFileName;
    public string strUrl;
}

/// <summary>
/// The download service's side: it takes queued updates and digests and downloads their files over
/// HTTP into this server's content folder, checking each file's SHA-1.
/// </summary>
public partial class DownloadProxy
{
    #region Constants

    private const string KEY_PM_APP_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\patchsync.exe";

    private const uint ERROR_PELVEMEX_CHECKSUM_FAIL = 0x0000006D;
    private const uint ERROR_PELVEMEX_EXCEPTION_OCCURED = 0x00000072;
    private const uint ERROR_PELVEMEX_DOWNLOAD_JOB_FAIL = 0x00000BBF;
    private const uint ERROR_PELVEMEX_DOWNLOAD_JOB_ABORTED = 0x00000BC0;
    private const uint ERROR_PELVEMEX_USS_FILE404 = 0x00000BC7;
    private const uint ERROR_PELVEMEX_RECORD_NOT_FOUND = 0x00000FB4;

    private const int DOWNLOAD_TIMEOUT_MS = 100000;

    #endregion

    #region Members

    // Set by SuspendAllDownloads: transfers in flight stop and stay queued.
    private static volatile bool ms_bSuspended;

    private static readonly object ms_RegistryLock = new object();

    #endregion

    #region Queue

    /// <summary>Puts the downloads a crash or a stop left active or suspended back in the queue.</summary>
    public bool MakeDownloadQueueConsistent(out uint uiErrorCode)
    {
        ms_bSuspended = false;
        using (DBProvider db = new DBProvider())
        {
            return db.ResetDownloadQueue(out uiErrorCode);
        }
    }

    /// <summary>Suspends the active downloads: they stop and are queued again at the next start.</summary>
    public bool SuspendAllDownloads(out uint uiErrorCode)
    {
        ms_bSuspended = true;
        using (DBProvider db = new DBProvider())
        {
            return db.SuspendActiveDownloads(out uiErrorCode);
        }
    }

    /// <summary>Takes up to iMaxCount queued updates and the queued digests; both null when nothing waits.</summary>
    public bool GetUpdatesToDownload(int iMaxCount, ref UpdateIdentity[] arrUpdateIds, ref byte[][] arrDigests, ref uint uiErrorCode)
    {
        List<UpdateIdentity> lstUpdateIds;
        List<byte[]> lstDigests;
        arrUpdateIds = null;
        arrDigests = null;
        using (DBProvider db = new DBProvider())
        {
            if (db.TakeQueuedDownloads(iMaxCount, out lstUpdateIds, out lstDigests, out uiErrorCode) == false)
            {
                return false;
            }
        }
        if (lstUpdateIds.Count != 0)
        {
            arrUpdateIds = lstUpdateIds.ToArray();
        }
        if (lstDigests.Count != 0)
        {
            arrDigests = lstDigests.ToArray();
        }
        return true;
    }

    /// <summary>Finished downloads whose results are still to be reported, and finished digests to clean up.</summary>
    public bool GetNotifyPendingDownloadUpdates(out UpdateDownloadStatus[] arrResults, out byte[][] arrDigests, out uint uiErrorCode)
    {
        List<UpdateDownloadStatus> lstResults;
        List<byte[]> lstDigests;
        arrResults = null;
        arrDigests = null;
        using (DBProvider db = new DBProvider())
        {
            if (db.GetNotifyPendingDownloads(out lstResults, out lstDigests, out uiErrorCode) == false)
            {
                return false;
            }
        }
        arrResults = lstResults.ToArray();
        arrDigests = lstDigests.ToArray();
        return true;
    }

    public bool SetNotifyComplete(UpdateIdentity[] arrUpdateIds, out uint uiErrorCode)
    {
        using (DBProvider db = new DBProvider())
        {
            return db.ClearNotifyPending(arrUpdateIds, out uiErrorCode);
        }
    }

    public bool SetNotifyComplete(byte[][] arrDigests, ref uint uiErrorCode)
    {
        using (DBProvider db = new DBProvider())
        {
            return db.RemoveFinishedDigests(arrDigests, out uiErrorCode);
        }
    }

    #endregion

    #region Download

    /// <summary>
    /// Downloads every file of the update's revision. On success the update is marked downloaded when
    /// bProceedWithDerived (a locally published one is finished by its caller); a failure marks it failed
    /// with its code; a transient failure queues it again (DATA_NOT_FOUND) until the retries are used up.
    /// NO_DATA_FOUND: the update is unknown here.
    /// </summary>
    public bool DownloadUpdateBinaries(UpdateIdentity UpdateId, ref uint uiErrorCode, bool bProceedWithDerived)
    {
        if (UpdateId == null)
        {
            uiErrorCode = (uint)PM_ERR_CODES.INVALID_PARAMETER;
            return false;
        }

        List<DownloadFileInfo> lstFiles;
        uint uiDbErrorCode = 0;
        using (DBProvider db = new DBProvider())
        {
            if (db.GetUpdateFiles(UpdateId, out lstFiles, out uiErrorCode) == false)
            {
                if (uiErrorCode == ERROR_PELVEMEX_RECORD_NOT_FOUND)
                {
                    uiErrorCode = (uint)PM_ERR_CODES.NO_DATA_FOUND;
                }
                return false;
            }

            bool bTransient = false;
            uiErrorCode = (uint)PM_ERR_CODES.PM_SUCCESS;
            foreach (DownloadFileInfo FileInfo in lstFiles)
            {
                if (DownloadFile(db, FileInfo, out uiErrorCode, out bTransient) == false)
                {
                    break;
                }
            }

            if (bTransient)
            {
                RetryLater(db, UpdateId, null, ref uiErrorCode);
                return false;
            }
            if (uiErrorCode != (uint)PM_ERR_CODES.PM_SUCCESS)
            {
                db.SetStatus(UpdateId, EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ERROR, unchecked((int)uiErrorCode), ref uiDbErrorCode);
                return false;
            }
            if (bProceedWithDerived)
            {
                db.SetStatus(UpdateId, EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_COMPLETED, 0, ref uiDbErrorCode);
            }
            return true;
        }
    }

    /// <summary>
    /// Downloads the files of the queued digests. NO_DATA_FOUND when a digest is unknown here,
    /// DATA_NOT_FOUND when one failed transiently and is queued again, else the first failure's code.
    /// </summary>
    public bool DownloadUpdatesByDigest(byte[][] arrDigests, out uint uiErrorCode)
    {
        if (arrDigests == null)
        {
            uiErrorCode = (uint)PM_ERR_CODES.INVALID_PARAMETER;
            return false;
        }

        bool bUnknown = false;
        bool bRetry = false;
        uint uiFirstError = (uint)PM_ERR_CODES.PM_SUCCESS;
        uint uiDbErrorCode;
        using (DBProvider db = new DBProvider())
        {
            foreach (byte[] digest in arrDigests)
            {
                DownloadFileInfo FileInfo;
                bool bTransient = false;
                if (db.GetFileByDigest(digest, out FileInfo, out uiErrorCode) == false)
                {
                    bUnknown |= (uiErrorCode == ERROR_PELVEMEX_RECORD_NOT_FOUND);
                }
                else if (DownloadFile(db, FileInfo, out uiErrorCode, out bTransient))
                {
                    db.SetDigestStatus(digest, EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_COMPLETED, 0, out uiDbErrorCode);
                    continue;
                }

                if (bTransient)
                {
                    RetryLater(db, null, digest, ref uiErrorCode);
                    bRetry |= (uiErrorCode == (uint)PM_ERR_CODES.DATA_NOT_FOUND);
                }
                if (uiErrorCode != (uint)PM_ERR_CODES.DATA_NOT_FOUND)
                {
                    db.SetDigestStatus(digest, EnmDOWNLOAD_Q_STATUS.DOWNLOAD_Q_STATUS_ERROR, unchecked((int)uiErrorCode), out uiDbErrorCode);
                }
                if (uiFirstError == (uint)PM_ERR_CODES.PM_SUCCESS)
                {
                    uiFirstError = uiErrorCode;
                }
            }
        }
        uiErrorCode = bUnknown ? (uint)PM_ERR_CODES.NO_DATA_FOUND : bRetry ? (uint)PM_ERR_CODES.DATA_NOT_FOUND : uiFirstError;
        return uiErrorCode == (uint)PM_ERR_CODES.PM_SUCCESS;
    }

    /// <summary>
    /// After a transient failure the file is queued again (DATA_NOT_FOUND) until its retries are used up;
    /// then it stays failed with its code. A suspended transfer stays suspended for the next start.
    /// </summary>
    private static void RetryLater(DBProvider db, UpdateIdentity UpdateId, byte[] digest, ref uint uiErrorCode)
    {
        bool bGaveUp = false;
        uint uiDbErrorCode;
        if (ms_bSuspended == false)
        {
            db.RetryDownloadLater(UpdateId, digest, unchecked((int)uiErrorCode), out bGaveUp, out uiDbErrorCode);
        }
        if (bGaveUp == false)
        {
            uiErrorCode = (uint)PM_ERR_CODES.DATA_NOT_FOUND;
        }
    }

    /// <summary>
    /// Fetches one file into the content folder unless it is already there with its digest. bTransient:
    /// the upstream server could not be reached or failed on its side, so a later try may succeed.
    /// </summary>
    private static bool DownloadFile(DBProvider db, DownloadFileInfo FileInfo, out uint uiErrorCode, out bool bTransient)
    {
        bTransient = false;
        string strFilePath = Path.Combine(GetContentFolderPath(), FileInfo.strFileName);
        string strTempPath = strFilePath + ".part";
        try
        {
            if (File.Exists(strFilePath) == false || IsSameDigest(strFilePath, FileInfo.FileDigest) == false)
            {
                HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(FileInfo.strUrl);
                Request.Timeout = DOWNLOAD_TIMEOUT_MS;
                Directory.CreateDirectory(Path.GetDirectoryName(strFilePath));
                using (WebResponse Response = Request.GetResponse())
                using (Stream Input = Response.GetResponseStream())
                using (FileStream Output = File.Create(strTempPath))
                {
                    byte[] arrBuffer = new byte[65536];
                    int iRead;
                    while ((iRead = Input.Read(arrBuffer, 0, arrBuffer.Length)) > 0)
                    {
                        if (ms_bSuspended)
                        {
                            throw new WebException("Download suspended.", WebExceptionStatus.RequestCanceled);
                        }
                        Output.Write(arrBuffer, 0, iRead);
                    }
                }
                if (IsSameDigest(strTempPath, FileInfo.FileDigest) == false)
                {
                    File.Delete(strTempPath);
                    uiErrorCode = ERROR_PELVEMEX_CHECKSUM_FAIL;
                    return false;
                }
                if (File.Exists(strFilePath))
                {
                    File.Delete(strFilePath);
                }
                File.Move(strTempPath, strFilePath);
            }
            return db.SetFileDownloaded(FileInfo.FileDigest, out uiErrorCode);
        }
        catch (WebException e)
        {
            File.Delete(strTempPath);
            using (HttpWebResponse Response = e.Response as HttpWebResponse)
            {
                SetDownloadError(Response, out uiErrorCode, out bTransient);
            }
            return false;
        }
        catch (Exception)
        {
            uiErrorCode = ERROR_PELVEMEX_EXCEPTION_OCCURED;
            return false;
        }
    }

    /// <summary>An upstream 404 or other refusal fails the file; no answer or a server error is transient.</summary>
    private static void SetDownloadError(HttpWebResponse Response, out uint uiErrorCode, out bool bTransient)
    {
        bTransient = false;
        if (Response != null && Response.StatusCode == HttpStatusCode.NotFound)
        {
            uiErrorCode = ERROR_PELVEMEX_USS_FILE404;
        }
        else if (Response != null && (int)Response.StatusCode < 500)
        {
            uiErrorCode = ERROR_PELVEMEX_DOWNLOAD_JOB_FAIL;
        }
        else
        {
            bTransient = true;
            uiErrorCode = ms_bSuspended ? ERROR_PELVEMEX_DOWNLOAD_JOB_ABORTED : ERROR_PELVEMEX_DOWNLOAD_JOB_FAIL;
        }
    }

    private static bool IsSameDigest(string strFilePath, byte[] digest)
    {
        using (SHA1 Sha1 = SHA1.Create())
        using (FileStream Input = File.OpenRead(strFilePath))
        {
            byte[] arrHash = Sha1.ComputeHash(Input);
            return Convert.ToBase64String(arrHash) == Convert.ToBase64String(digest);
        }
    }

    /// <summary>
    /// This server's content folder: the registry value ContentPath of the install. Read by one worker at
    /// a time: Mono's registry emulation can hand a concurrent reader a key without its values.
    /// </summary>
    private static string GetContentFolderPath()
    {
        lock (ms_RegistryLock)
        {
            using (RegistryKey objRegKey = Registry.LocalMachine.OpenSubKey(KEY_PM_APP_PATH, false))
            {
                if (objRegKey == null)
                {
                    throw new Exception("Patch Management is not installed.");
                }
                return objRegKey.GetValue("ContentPath").ToString();
            }
        }
    }

    #endregion
}
