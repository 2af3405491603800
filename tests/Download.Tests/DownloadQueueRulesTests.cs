/*
 * Takes one update through the download queue with DownloadProxy and no service running. The steps
 * are: an empty queue, taking and restarting, retries against an unreachable upstream, a final
 * failure and its notification, requeueing through DBProvider, a checksum mismatch, and a good
 * download. The steps run in order, and each one starts from the queue row the previous step left,
 * read as "Status ErrorCode NotifyPending RetryCount". The retry settings, URLs, queue row and
 * file are saved or cleared first and put back in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PMTypes;
using Xunit;

namespace Download.Tests
{
    /// <summary>The queue and retry rules the download service's jobs rest on, through DownloadProxy (no service running).</summary>
    public class DownloadQueueRulesTests
    {
        /// <summary>
        /// The update under test, revision 200. Its single file is U5_FILE.
        /// </summary>
        private static readonly UpdateIdentity U5 = Db.Id("e7c3f1b9-4d82-4a15-b6e9-9d2a5c8f0e04", 200);
        private const string U5_FILE = "win10-update-x64.cab";

        [Fact]
        public void QueueAndRetryRules()
        {
            // The catalogue URL of the file. It is used later to build the URL of another
            // catalogue file in the same place.
            string strUrl = (string)Db.Scalar("SELECT MUUrl FROM wu_file WHERE FileName = @name", "@name", U5_FILE);
            // Does nothing until the first Repoint, so finally can call it whether or not the URLs
            // were changed.
            Action RestoreUrls = () => { };
            object objTimeout = Db.Scalar("SELECT DownloadRetryTimeoutValue FROM wu_dss_config");
            object objMaxCount = Db.Scalar("SELECT DownloadRetryMaxCount FROM wu_dss_config");
            // Starts with no queue row, no file in the content folder and IsDownloaded cleared.
            Db.Forget(new[] { U5_FILE }, U5);
            try
            {
                using (DownloadProxy Proxy = new DownloadProxy())
                {
                    uint uiError = 1;
                    // Passed by ref; GetUpdatesToDownload replaces both arrays and sets them to
                    // null when nothing is waiting.
                    UpdateIdentity[] arrIds = new UpdateIdentity[1];
                    byte[][] arrDigests = new byte[1][];

                    // Nothing waiting: both arrays null. An update unknown here: NO_DATA_FOUND.
                    Assert.True(Proxy.GetUpdatesToDownload(5, ref arrIds, ref arrDigests, ref uiError));
                    Assert.Null(arrIds);
                    Assert.Null(arrDigests);
                    // A random id has no catalogue entry.
                    Assert.False(Proxy.DownloadUpdateBinaries(Db.Id(Guid.NewGuid().ToString(), 1), ref uiError, true));
                    Assert.Equal((uint)PM_ERR_CODES.NO_DATA_FOUND, uiError);

                    // A queued update is taken once and is active; a restart queues it again.
                    Db.Queue(U5);
                    Assert.True(Proxy.GetUpdatesToDownload(5, ref arrIds, ref arrDigests, ref uiError));
                    Assert.Equal(U5.UpdateID, arrIds.Single().UpdateID);
                    // Status 2 while the update is taken. A second GetUpdatesToDownload would not
                    // return it.
                    Assert.Equal("2 0 0 0", Db.Row(U5));
                    // Puts taken rows back to waiting, as a restart would, with no error and no
                    // retries counted.
                    Assert.True(Proxy.MakeDownloadQueueConsistent(out uiError));
                    Assert.Equal("0 0 0 0", Db.Row(U5));

                    // Upstream unreachable: queued again (DATA_NOT_FOUND), not taken before the retry time-out;
                    // once the retries are used up it ends failed with its code, pending notification.
                    Db.Scalar("UPDATE wu_dss_config SET DownloadRetryTimeoutValue = 3600, DownloadRetryMaxCount = 1");
                    // Keeps the restore delegate for the original URLs. Port 1 on loopback serves
                    // as the unreachable upstream.
                    RestoreUrls = Db.Repoint(U5_FILE, "http://127.0.0.1:1/" + U5_FILE);
                    Assert.False(Proxy.DownloadUpdateBinaries(U5, ref uiError, true));
                    Assert.Equal((uint)PM_ERR_CODES.DATA_NOT_FOUND, uiError);
                    // Back to waiting with RetryCount 1.
                    Assert.Equal("0 0 0 1", Db.Row(U5));
                    // Still inside the time-out, so nothing is handed out.
                    Assert.True(Proxy.GetUpdatesToDownload(5, ref arrIds, ref arrDigests, ref uiError));
                    Assert.Null(arrIds);
                    // A second failure passes the maximum of 1. The row becomes status 4 with code
                    // 0xBBF (3007, as the row shows), NotifyPending 1 and RetryCount 2.
                    Assert.False(Proxy.DownloadUpdateBinaries(U5, ref uiError, true));
                    Assert.Equal(0xBBFu, uiError);
                    Assert.Equal("4 3007 1 2", Db.Row(U5));

                    UpdateDownloadStatus[] arrResults;
                    // The results hold the failed update with its code. arrDigests is reused here
                    // as an out argument.
                    Assert.True(Proxy.GetNotifyPendingDownloadUpdates(out arrResults, out arrDigests, out uiError));
                    Assert.Equal(0xBBFu, arrResults.Single(r => r.UpdateId.UpdateID == U5.UpdateID).ErrorCode);
                    // Clears only NotifyPending; the status, the code and the retry count stay.
                    Assert.True(Proxy.SetNotifyComplete(new[] { U5 }, out uiError));
                    Assert.Equal("4 3007 0 2", Db.Row(U5));

                    // Queued again (pmintsrv's DownloadPatches): waiting with its retries unused, taken at once.
                    List<UpdateIdentityStatus> ltStatus;
                    List<UpdateIdentity> ltMissing;
                    using (DBProvider DbObj = new DBProvider())
                        Assert.True(DbObj.QueueUpdatesToDownload(new[] { U5 }, out ltStatus, out ltMissing, out uiError));
                    Assert.Equal("0 0 0 0", Db.Row(U5));
                    Assert.True(Proxy.GetUpdatesToDownload(5, ref arrIds, ref arrDigests, ref uiError));
                    Assert.Equal(U5.UpdateID, arrIds.Single().UpdateID);

                    // Content whose SHA-1 is not the catalogue's: failed (CHECKSUM_FAIL), nothing left in the content folder.
                    Db.Repoint(U5_FILE, strUrl.Replace(U5_FILE, "win10-cu-x64.cab"));
                    Assert.False(Proxy.DownloadUpdateBinaries(U5, ref uiError, true));
                    // 0x6D is the 109 the row shows. The row fails at once with NotifyPending 1
                    // and RetryCount 0; no retry is counted.
                    Assert.Equal(0x6Du, uiError);
                    Assert.Equal("4 109 1 0", Db.Row(U5));
                    // No file and no partial file with the name as prefix is left behind.
                    Assert.Empty(Directory.GetFiles(DownloadService.Content, U5_FILE + "*"));

                    // The catalogue's file: downloaded, same SHA-1, marked downloaded.
                    RestoreUrls();
                    // With the original URLs back, the download succeeds, is stored under the
                    // catalogue name and sets wu_file.IsDownloaded.
                    Assert.True(Proxy.DownloadUpdateBinaries(U5, ref uiError, true));
                    Assert.Equal("5 0 1 0", Db.Row(U5));
                    Assert.Equal(Db.Sha1(Db.Upstream(U5_FILE)), Db.Sha1(Path.Combine(DownloadService.Content, U5_FILE)));
                    Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT IsDownloaded FROM wu_file WHERE FileName = @name", "@name", U5_FILE)));
                }
            }
            finally
            {
                RestoreUrls();
                // Writes back the retry settings read at the start.
                Db.Scalar("UPDATE wu_dss_config SET DownloadRetryTimeoutValue = @t, DownloadRetryMaxCount = @c", "@t", objTimeout, "@c", objMaxCount);
                Db.Forget(new[] { U5_FILE }, U5);
            }
        }
    }
}
