using System;
using System.IO;
using System.Xml;
using PMTypes;
using Xunit;

namespace Download.Tests
{
    /// <summary>The download service's jobs, through the service running under mono-service.</summary>
    public class DownloadServiceTests : IClassFixture<DownloadService>
    {
        private static readonly UpdateIdentity U1 = Db.Id("b8f2c3a1-5d47-4e0b-9c61-0a7e2f4d3b01", 200);
        private static readonly UpdateIdentity U4 = Db.Id("d1a5b8e4-7c29-4f63-a0d4-2e8f6b1c7e03", 200);
        private static readonly UpdateIdentity U5 = Db.Id("e7c3f1b9-4d82-4a15-b6e9-9d2a5c8f0e04", 200);

        public DownloadServiceTests(DownloadService Service)
        {
            Assert.Equal("4", Service.State);
        }

        [Fact]
        public void DownloadFilesWithKnownDigest_FileIsFetched()
        {
            const string FILE = "win11-security-x64.cab";
            byte[] arrDigest = { 0xC1, 0xF8, 0x1D, 0xC4, 0x5A, 0xF9, 0xF5, 0xC7, 0x29, 0x0C, 0x14, 0x89, 0xC9, 0xEE, 0x84, 0x7A, 0x8C, 0x5B, 0xF5, 0x3C };
            Db.Forget(new[] { FILE });
            try
            {
                // A child server's cookie: SimpleAuth's authorization cookie, then ServerSyncWebService.GetCookie.
                XmlDocument Auth = Soap.Call("SimpleAuthWebService/SimpleAuthWebService.asmx", Soap.AUTH, "GetAuthorizationCookie",
                    "<strClientId>child-1</strClientId><strTargetGroupName>Servers</strTargetGroupName><strDNSName>child1.example.test</strDNSName>");
                XmlDocument Cookie = Soap.Call(Soap.SYNC_PATH, Soap.SYNC, "GetCookie",
                    "<authCookies><AuthorizationCookie><PlugInId xmlns='" + Soap.SD + "'>SimpleTargeting</PlugInId><CookieData xmlns='" + Soap.SD + "'>" +
                    Soap.Value(Auth, "CookieData") + "</CookieData></AuthorizationCookie></authCookies><protocolVersion>1.20</protocolVersion>");
                Soap.Call(Soap.SYNC_PATH, Soap.SYNC, "DownloadFiles",
                    "<cookie><Expiration xmlns='" + Soap.SD + "'>" + Soap.Value(Cookie, "Expiration") + "</Expiration><EncryptedData xmlns='" + Soap.SD + "'>" +
                    Soap.Value(Cookie, "EncryptedData") + "</EncryptedData></cookie><fileDigestList><base64Binary>" + Convert.ToBase64String(arrDigest) +
                    "</base64Binary></fileDigestList>");

                // Fetched with its SHA-1, and the finished digest leaves the queue.
                string strPath = Path.Combine(DownloadService.Content, FILE);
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
            try
            {
                Db.Scalar("UPDATE wu_file SET MUUrl = @url, UssUrl = @url WHERE FileName = @name",
                          "@url", strUrl.Replace(arrFiles[0], "missing-" + arrFiles[0]), "@name", arrFiles[0]);
                Db.Queue(U4, U5);

                Assert.True(Db.WaitFor(() => Db.Row(U4) != null && Db.Row(U4).StartsWith("4 ") && Db.Row(U5).StartsWith("5 "), 30));
                // ERROR_PELVEMEX_USS_FILE404; the other update's file is here with its SHA-1.
                Assert.StartsWith("4 3015 ", Db.Row(U4));
                Assert.False(File.Exists(Path.Combine(DownloadService.Content, arrFiles[0])));
                Assert.Equal(Db.Sha1(Db.Upstream(arrFiles[1])), Db.Sha1(Path.Combine(DownloadService.Content, arrFiles[1])));
            }
            finally
            {
                Db.Scalar("UPDATE wu_file SET MUUrl = @url, UssUrl = @url WHERE FileName = @name", "@url", strUrl, "@name", arrFiles[0]);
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
}
