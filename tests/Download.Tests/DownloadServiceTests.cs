/*
 * Checks the download service's jobs while it runs under mono-service, observing them through the
 * database, web service calls, the content folder and the log of requests the console received.
 * DownloadServiceTests shares one running service across its tests through the class fixture.
 * DownloadServiceStopTests and DownloadServiceSettingsTests start their own, the latter after
 * changing settings or the database path. Each test saves what it changes and puts it back in
 * finally, and forgets queue rows and files before and after, so downloads start from an empty
 * content folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Backend.Tests.Shared;
using PMTypes;
using Xunit;

namespace Download.Tests
{
    /// <summary>The download service's jobs, through the service running under mono-service.</summary>
    public class DownloadServiceTests : IClassFixture<DownloadService>
    {
        /// <summary>
        /// Catalogue updates given by id and revision; each maps to one file in the tests below.
        /// </summary>
        private static readonly UpdateIdentity U1 = Db.Id("b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01", 200);
        private static readonly UpdateIdentity U3 = Db.Id("c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02", 201);
        private static readonly UpdateIdentity U4 = Db.Id("d1a5b8e4-7c29-4f63-a0d4-2e8f6b1c7e03", 200);
        private static readonly UpdateIdentity U5 = Db.Id("e7c3f1b9-4d82-4a15-b6e9-9d2a5c8f0e04", 200);

        /// <summary>
        /// xUnit builds the fixture once for the class and passes it to every test. The service
        /// must report 4, running, before any test runs.
        /// </summary>
        public DownloadServiceTests(DownloadService Service)
        {
            Assert.Equal("4", Service.State);
        }

        [Fact]
        public void DownloadPatches_FilesReachTheContentFolder_ConsoleHearsOfThem()
        {
            string[] arrFiles = { "win10-ssu-x64.cab", "win10-cu-x64.cab" };
            // Cleared first, so the rows and files the test checks come from this run.
            Db.Forget(arrFiles, U1, U3);
            // The number of requests the console had already received. Since skips them, so only
            // this test's requests count.
            int iSeen = EpsConsole.Register();
            try
            {
                // A JSON DownloadPatches request for both updates. Status 0 in the reply means the
                // request was accepted.
                string strReply = Soap.Post(Soap.Url("pmsvc/PMInterface.svc/DownloadPatches"), "application/json",
                    "{\"DownloadType\":0,\"UpdateIdsToDownload\":[{\"updateID\":\"" + U1.StrUpdateID + "\",\"revisionNumber\":200}," +
                    "{\"updateID\":\"" + U3.StrUpdateID + "\",\"revisionNumber\":201}]}");
                Assert.Contains("\"Status\":0", strReply);

                // Downloaded with the catalogue's SHA-1 and reported: pmintsrv's NotifyDownloadStatus took the results to the console.
                Assert.True(Db.WaitFor(() => Db.Row(U1) == "5 0 0 0" && Db.Row(U3) == "5 0 0 0", 30));
                foreach (string strFile in arrFiles)
                    Assert.Equal(Db.Sha1(Db.Upstream(strFile)), Db.Sha1(Path.Combine(DownloadService.Content, strFile)));
                // The NotifyPatchDownloadApi bodies received since the test began must name both
                // updates.
                string strReported = string.Join("\n", EpsConsole.Since(iSeen, "NotifyPatchDownloadApi"));
                Assert.Contains(U1.StrUpdateID, strReported);
                Assert.Contains(U3.StrUpdateID, strReported);

                // A managed computer's GetFileLocations points at the file, and it is there.
                string strUrl = Soap.FileLocation("dl-client-1", Db.Digest(Db.Upstream(arrFiles[0])));
                Assert.Equal(File.ReadAllBytes(Db.Upstream(arrFiles[0])), new System.Net.WebClient().DownloadData(strUrl));
            }
            finally
            {
                EpsConsole.Unregister();
                // Removes the cache rows the GetFileLocations call left for that client.
                Db.Scalar("DELETE FROM wu_cached_updates WHERE ClientId = 'dl-client-1'");
                Db.Forget(arrFiles, U1, U3);
            }
        }

        [Fact]
        public void CompletedSyncIsReportedOnce_PendingEventReachesTheConsole()
        {
            object objLastSync = Db.Scalar("SELECT LastSyncTime FROM wu_dss_config");
            // The first SyncId this test's sync can get. Rows from here on are deleted in finally,
            // together with restoring LastSyncTime.
            object objFirstSync = Db.Scalar("SELECT MAX(SyncId) + 1 FROM wu_sync_history");
            int iSeen = EpsConsole.Register();
            try
            {
                // A sync run by the sync-agent stand-in, done at once; an event still to report.
                Environment.SetEnvironmentVariable("BACKEND_SYNC_SECONDS", "0");
                using (SyncAgentProxy Agent = new SyncAgentProxy())
                {
                    uint uiError;
                    bool bRunning;
                    Agent.StartWUSync(out uiError);
                    Agent.IsWUSyncInProgress(out bRunning, out uiError);
                }
                // An event row that the notifier has to send to the console and then mark
                // Notified.
                Db.Scalar("INSERT INTO pm_event (EventCode, EventErrorCode, IncidentDate) VALUES (9101, 7, UTC_TIMESTAMP())");

                // Done when every new sync row has Notify 0 and the event has Notified 1, within
                // 30 s.
                Assert.True(Db.WaitFor(() => Convert.ToInt32(Db.Scalar("SELECT MAX(Notify) FROM wu_sync_history WHERE SyncId >= @id", "@id", objFirstSync)) == 0 &&
                                             Convert.ToInt32(Db.Scalar("SELECT Notified FROM pm_event WHERE EventCode = 9101")) == 1, 30));
                Thread.Sleep(2500);     // more passes of the notifier: the sync is not reported again
                // One NotifyPatchSyncApi request after the extra passes, so a reported sync is not
                // sent again.
                Assert.Single(EpsConsole.Since(iSeen, "NotifyPatchSyncApi"));
                // Exactly one event request, and it carries code 9101.
                Assert.Contains("\"EventCode\":9101", EpsConsole.Since(iSeen, "NotifyEventApi").Single());
            }
            finally
            {
                EpsConsole.Unregister();
                Db.Scalar("DELETE FROM pm_event WHERE EventCode = 9101");
                Db.Scalar("DELETE FROM wu_sync_history WHERE SyncId >= @id", "@id", objFirstSync);
                Db.Scalar("UPDATE wu_dss_config SET LastSyncTime = @t", "@t", objLastSync);
            }
        }

        [Fact]
        public void EventForAConsoleWithAnUntrustedCertificate_IsNotSent()
        {
            using (UntrustedHttpsConsole Https = new UntrustedHttpsConsole())
            {
                // Register's count is not needed; the HTTPS listener keeps its own record of
                // requests.
                EpsConsole.Register();
                // Points the registered console at the HTTPS listener.
                Db.Scalar("UPDATE pm_eps_server SET EPSBaseUrl = @url", "@url", Https.Url);
                try
                {
                    Db.Scalar("INSERT INTO pm_event (EventCode, EventErrorCode, IncidentDate) VALUES (9102, 7, UTC_TIMESTAMP())");
                    Thread.Sleep(3000);     // passes of the notifier, one a second
                    // No request reached the listener and the event stays unreported, so a later
                    // pass would try it again.
                    Assert.Empty(Https.Requests);
                    Assert.Equal(0, Convert.ToInt32(Db.Scalar("SELECT Notified FROM pm_event WHERE EventCode = 9102")));
                }
                finally
                {
                    EpsConsole.Unregister();
                    Db.Scalar("DELETE FROM pm_event WHERE EventCode = 9102");
                }
            }
        }

        [Fact]
        public void DownloadFilesWithKnownDigest_FileIsFetched()
        {
            const string FILE = "win11-security-x64.cab";
            // Sent base64-encoded in DownloadFiles and matched as raw bytes against
            // pm_download_digest_queue.
            byte[] arrDigest = { 0xC1, 0xF8, 0x1D, 0xC4, 0x5A, 0xF9, 0xF5, 0xC7, 0x29, 0x0C, 0x14, 0x89, 0xC9, 0xEE, 0x84, 0x7A, 0x8C, 0x5B, 0xF5, 0x3C };
            Db.Forget(new[] { FILE });
            try
            {
                // A child server's cookie (SimpleAuth's authorization cookie, then GetCookie), then DownloadFiles.
                XmlDocument Cookie = Soap.Call(Soap.SYNC_PATH, Soap.SYNC, "GetCookie",
                    "<authCookies>" + Soap.AuthCookie("child-1") + "</authCookies><protocolVersion>1.20</protocolVersion>");
                // The cookie returned by GetCookie goes into DownloadFiles with the single digest.
                Soap.Call(Soap.SYNC_PATH, Soap.SYNC, "DownloadFiles", Soap.CookieXml(Cookie) + "<fileDigestList><base64Binary>" +
                    Convert.ToBase64String(arrDigest) + "</base64Binary></fileDigestList>");

                // Fetched with its SHA-1, and the finished digest leaves the queue.
                string strPath = Path.Combine(DownloadService.Content, FILE);
                // The row for the digest is removed only when the fetch has finished, so its
                // absence means the file is in place.
                Assert.True(Db.WaitFor(() => Db.Scalar("SELECT 1 FROM pm_download_digest_queue WHERE FileDigest = @d", "@d", arrDigest) == null, 30));
                Assert.Equal(Db.Sha1(Db.Upstream(FILE)), Db.Sha1(strPath));
            }
            finally
            {
                Db.Scalar("DELETE FROM pm_download_digest_queue WHERE FileDigest = @d", "@d", arrDigest);
                Db.Forget(new[] { FILE });
            }
        }

        [Fact]
        public void MissingUpstreamFile_UpdateEndsFailed_OthersGoOn()
        {
            string[] arrFiles = { "win11-security-x64.cab", "win10-update-x64.cab" };
            string strUrl = (string)Db.Scalar("SELECT MUUrl FROM wu_file WHERE FileName = @name", "@name", arrFiles[0]);
            Db.Forget(arrFiles, U4, U5);
            // Points the first file at a name with "missing-" added, so only U4's download fails.
            Action RestoreUrls = Db.Repoint(arrFiles[0], strUrl.Replace(arrFiles[0], "missing-" + arrFiles[0]));
            try
            {
                // Both updates are queued together, so the workers handle them in the same run.
                Db.Queue(U4, U5);

                // Waits for U4 to fail (status 4) and U5 to finish (status 5); the failure of one
                // does not stop the other.
                Assert.True(Db.WaitFor(() => Db.Row(U4) != null && Db.Row(U4).StartsWith("4 ") && Db.Row(U5).StartsWith("5 "), 30));
                // ERROR_PELVEMEX_USS_FILE404; the other update's file is here with its SHA-1.
                Assert.StartsWith("4 3015 ", Db.Row(U4));
                // The failed update leaves no file under its name.
                Assert.False(File.Exists(Path.Combine(DownloadService.Content, arrFiles[0])));
                Assert.Equal(Db.Sha1(Db.Upstream(arrFiles[1])), Db.Sha1(Path.Combine(DownloadService.Content, arrFiles[1])));
            }
            finally
            {
                RestoreUrls();
                Db.Forget(arrFiles, U4, U5);
            }
        }
    }

    /// <summary>SIGTERM to mono-service stops the service and its workers.</summary>
    public class DownloadServiceStopTests
    {
        [Fact]
        public void Sigterm_StopsTheWorkers()
        {
            // This test has its own instance, so stopping it leaves the class fixture's service
            // running.
            using (DownloadService Service = new DownloadService())
            {
                string strPid = Service.Pid;
                Service.Stop();
                // OnStop ran to its end (SERVICE_STOPPED after the workers ended) and the process is gone.
                Assert.Equal("1", Service.State);
                Assert.False(Directory.Exists("/proc/" + strPid));
            }
        }
    }

    /// <summary>The service under settings of a test's own: each test starts and stops it.</summary>
    public class DownloadServiceSettingsTests
    {
        [Fact]
        public void InvalidThreadCount_FailsTheStart()
        {
            object objThreads = Db.Scalar("SELECT SrvThreadCount FROM wu_dss_config");
            // A thread count of 1 is the invalid value; the original is restored in finally.
            Db.Scalar("UPDATE wu_dss_config SET SrvThreadCount = 1");
            try
            {
                // false: the constructor does not wait for a running state that should never come.
                using (DownloadService Service = new DownloadService(false))
                {
                    // The process ends instead of running on with no workers.
                    Assert.True(Db.WaitFor(() => !Service.Alive, 30));
                    // The service never reported running before it ended.
                    Assert.NotEqual("4", Service.State);
                }
            }
            finally { Db.Scalar("UPDATE wu_dss_config SET SrvThreadCount = @n", "@n", objThreads); }
        }

        [Fact]
        public void DatabaseOutage_NotifierStillWaitsBetweenPasses()
        {
            // The service runs from the relay's copy of the build, so its database traffic goes
            // through the relay. The test's own Db calls still go straight to the database.
            using (RelayedDatabase Relay = new RelayedDatabase())
            using (DownloadService Service = new DownloadService(true, Relay.BinDir))
            {
                // Cuts every relayed connection and refuses new ones; the outage affects the
                // service only.
                Relay.Cut();
                // Gives the service time to notice the outage before measuring starts.
                Thread.Sleep(2000);
                long lTicks = Service.CpuTicks;
                // The CPU time used over 5 s is measured while the database stays unreachable.
                Thread.Sleep(5000);
                // A pass that fails waits its second like any other: far from a whole core's 500 ticks.
                Assert.InRange(Service.CpuTicks - lTicks, 0, 250);
            }
        }

        [Fact]
        public void WorkersOutliveAFailedNotification()
        {
            UpdateIdentity U1 = Db.Id("b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01", 200), U3 = Db.Id("c4e9d7f2-1a36-4b58-8e27-6f0b3c5a9d02", 201),
                           U5 = Db.Id("e7c3f1b9-4d82-4a15-b6e9-9d2a5c8f0e04", 200);
            string[] arrFiles = { "win10-ssu-x64.cab", "win10-cu-x64.cab", "win10-update-x64.cab" };
            object objThreads = Db.Scalar("SELECT SrvThreadCount FROM wu_dss_config");
            object objUrl = Db.Scalar("SELECT HttpUrl FROM wu_dss_config");
            // Clears rows and files for the three updates before the service starts.
            Db.Forget(arrFiles, U1, U3, U5);
            // Two workers, and pmintsrv's address a port where nothing listens.
            Db.Scalar("UPDATE wu_dss_config SET SrvThreadCount = 2, HttpUrl = 'http://127.0.0.1:9/'");
            try
            {
                using (DownloadService Service = new DownloadService())
                {
                    // Each worker downloads an update, then cannot hand its result to pmintsrv.
                    Db.Queue(U1, U3);
                    // "5 0 1 0": downloaded, but NotifyPending stays 1 because the handover to the
                    // unreachable address failed.
                    Assert.True(Db.WaitFor(() => Db.Row(U1) == "5 0 1 0" && Db.Row(U3) == "5 0 1 0", 30));

                    // The workers still take the next download.
                    Db.Scalar("UPDATE wu_dss_config SET HttpUrl = @url", "@url", objUrl);
                    Db.Queue(U5);
                    Assert.True(Db.WaitFor(() => Db.Row(U5) == "5 0 0 0", 30));
                }
            }
            finally
            {
                // Puts back the thread count and address read at the start.
                Db.Scalar("UPDATE wu_dss_config SET SrvThreadCount = @n, HttpUrl = @url", "@n", objThreads, "@url", objUrl);
                Db.Forget(arrFiles, U1, U3, U5);
            }
        }
    }
}
