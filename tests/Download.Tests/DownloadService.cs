using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using MySqlConnector;
using PMTypes;

namespace Download.Tests
{
    /// <summary>
    /// pmdwnsrv started as the README says (mono-service, after scripts/start-server), checking its queue
    /// every second; Stop sends SIGTERM. The settings it changes are put back.
    /// </summary>
    public sealed class DownloadService : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        public static readonly string Content = Path.Combine(Root, "var", "content");
        private readonly string m_strLock = Path.Combine(Path.GetTempPath(), "pmdwnsrv-test.lock");
        private readonly string m_strStatus = Path.Combine(Path.GetTempPath(), "pmdwnsrv-test.status");
        private readonly object m_OldTimeout = Db.Scalar("SELECT DownloadCheckMaxTimeout FROM wu_dss_config");

        public DownloadService() : this(true) { }

        /// <param name="bWaitRunning">false: mono-service is only started, for a start that is to fail.</param>
        /// <param name="strBinDir">the folder of pmdwnsrv.exe; null for the build's own.</param>
        internal DownloadService(bool bWaitRunning, string strBinDir = null)
        {
            File.Delete(m_strStatus);
            if (Running && !Directory.Exists("/proc/" + Pid))
                File.Delete(m_strLock);     // left by a killed run: mono-service would not start
            Db.Scalar("UPDATE wu_dss_config SET DownloadCheckMaxTimeout = 1");
            ProcessStartInfo Info = new ProcessStartInfo("mono-service",
                "-l:" + m_strLock + " -d:" + (strBinDir ?? Path.Combine(Root, "pmdwnsrv", "bin", "Release")) + " pmdwnsrv.exe") { UseShellExecute = false };
            Info.EnvironmentVariables["PMDWNSRV_STATUS_FILE"] = m_strStatus;
            Process.Start(Info).WaitForExit();
            // mono-service catches SIGTERM (SigCgt bit 15) only once OnStart has returned.
            if (bWaitRunning && !Db.WaitFor(() => State == "4" && (Convert.ToUInt64(File.ReadLines("/proc/" + Pid + "/status")
                                                                    .First(l => l.StartsWith("SigCgt:")).Substring(7).Trim(), 16) & 0x4000) != 0, 60))
                throw new Exception("pmdwnsrv did not reach the running state.");
        }

        /// <summary>The state the service last reported through SetServiceStatus (4 running, 1 stopped).</summary>
        public string State { get { return File.Exists(m_strStatus) ? File.ReadAllText(m_strStatus).Trim() : ""; } }

        public bool Running { get { return File.Exists(m_strLock); } }

        /// <summary>The CPU time the service has used so far, in clock ticks (utime + stime of /proc/[pid]/stat).</summary>
        public long CpuTicks
        {
            get
            {
                string[] arrFields = File.ReadAllText("/proc/" + Pid + "/stat").Split(')')[1].Split(' ');
                return long.Parse(arrFields[12]) + long.Parse(arrFields[13]);
            }
        }

        /// <summary>Whether a mono-service process started with this lock file is still there.</summary>
        public bool Alive
        {
            get
            {
                return Directory.GetDirectories("/proc").Any(d =>
                {
                    try { return File.ReadAllText(Path.Combine(d, "cmdline")).Contains(m_strLock); }
                    catch (Exception) { return false; }     // not a process, or gone
                });
            }
        }

        public string Pid { get { return File.ReadAllText(m_strLock).Trim(); } }

        public void Stop()
        {
            string strPid = Pid;
            Process.Start("kill", "-TERM " + strPid).WaitForExit();
            Db.WaitFor(() => !Directory.Exists("/proc/" + strPid), 60);
        }

        public void Dispose()
        {
            if (Running)
                Stop();
            Db.Scalar("UPDATE wu_dss_config SET DownloadCheckMaxTimeout = @t", "@t", m_OldTimeout);
        }
    }

    /// <summary>
    /// A copy of pmdwnsrv's build whose database is reached through a TCP relay that a test can cut: a
    /// database outage of the service alone.
    /// </summary>
    public sealed class RelayedDatabase : IDisposable
    {
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> m_Clients = new List<TcpClient>();
        public readonly string BinDir = Path.Combine(Path.GetTempPath(), "pmdwnsrv-" + Guid.NewGuid().ToString("N"));

        public RelayedDatabase()
        {
            string strBuild = Path.Combine(DownloadService.Root, "pmdwnsrv", "bin", "Release");
            Directory.CreateDirectory(BinDir);
            foreach (string strFile in Directory.GetFiles(strBuild))
                File.Copy(strFile, Path.Combine(BinDir, Path.GetFileName(strFile)));
            m_Listener.Start();
            MySqlConnectionStringBuilder Db = new MySqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["PMDB"].ConnectionString);
            string strConfig = Path.Combine(BinDir, "pmdwnsrv.exe.config");
            File.WriteAllText(strConfig, File.ReadAllText(strConfig).Replace("Port=" + Db.Port + ";", "Port=" + ((IPEndPoint)m_Listener.LocalEndpoint).Port + ";"));
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient Client, Server;
                    try { Client = m_Listener.AcceptTcpClient(); }
                    catch (Exception) { return; }     // cut
                    Server = new TcpClient(Db.Server, (int)Db.Port);
                    lock (m_Clients)
                        m_Clients.AddRange(new[] { Client, Server });
                    Pipe(Client, Server);
                    Pipe(Server, Client);
                }
            }) { IsBackground = true }.Start();
        }

        private static void Pipe(TcpClient From, TcpClient To)
        {
            new Thread(() =>
            {
                try { From.GetStream().CopyTo(To.GetStream()); }
                catch (Exception) { }
                To.Close();
            }) { IsBackground = true }.Start();
        }

        /// <summary>Closes the relayed connections and refuses new ones.</summary>
        public void Cut()
        {
            m_Listener.Stop();
            lock (m_Clients)
                m_Clients.ForEach(c => c.Close());
        }

        public void Dispose()
        {
            Cut();
            Directory.Delete(BinDir, true);
        }
    }

    /// <summary>The database, the upstream files and the content folder, as the tests see them.</summary>
    public static class Db
    {
        public static object Scalar(string strSql, params object[] args)
        {
            using (MySqlConnection Conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["PMDB"].ConnectionString))
            using (MySqlCommand Cmd = new MySqlCommand(strSql, Conn))
            {
                Conn.Open();
                for (int i = 0; i + 1 < args.Length; i += 2)
                    Cmd.Parameters.AddWithValue((string)args[i], args[i + 1]);
                object obj = Cmd.ExecuteScalar();
                return obj == DBNull.Value ? null : obj;
            }
        }

        public static bool WaitFor(Func<bool> Condition, int iSeconds)
        {
            for (int i = 0; i < iSeconds * 5; i++, Thread.Sleep(200))
                if (Condition())
                    return true;
            return Condition();
        }

        public static UpdateIdentity Id(string strGuid, int iRev) { return new UpdateIdentity { StrUpdateID = strGuid, RevisionNumber = iRev }; }

        /// <summary>"Status ErrorCode NotifyPending RetryCount" of the update's queue row, or null.</summary>
        public static string Row(UpdateIdentity Id)
        {
            return (string)Scalar("SELECT CONCAT_WS(' ', Status, ErrorCode, NotifyPending, RetryCount) FROM pm_download_queue WHERE UpdateId = @id AND RevisionNumber = @rev",
                                  "@id", Id.StrUpdateID, "@rev", Id.RevisionNumber);
        }

        /// <summary>Points the file's upstream URLs (MUUrl, UssUrl) at strUrl; returns what puts them back.</summary>
        public static Action Repoint(string strName, string strUrl)
        {
            object objMU = Scalar("SELECT MUUrl FROM wu_file WHERE FileName = @name", "@name", strName);
            object objUss = Scalar("SELECT UssUrl FROM wu_file WHERE FileName = @name", "@name", strName);
            Scalar("UPDATE wu_file SET MUUrl = @url, UssUrl = @url WHERE FileName = @name", "@url", strUrl, "@name", strName);
            return () => Scalar("UPDATE wu_file SET MUUrl = @mu, UssUrl = @uss WHERE FileName = @name", "@mu", objMU, "@uss", objUss, "@name", strName);
        }

        public static void Queue(params UpdateIdentity[] Ids)
        {
            foreach (UpdateIdentity Id in Ids)
                Scalar("INSERT INTO pm_download_queue (UpdateId, RevisionNumber, QueuedTime) VALUES (@id, @rev, UTC_TIMESTAMP())",
                       "@id", Id.StrUpdateID, "@rev", Id.RevisionNumber);
        }

        /// <summary>Removes the updates' queue rows and their downloaded files.</summary>
        public static void Forget(string[] arrFileNames, params UpdateIdentity[] Ids)
        {
            foreach (UpdateIdentity Id in Ids)
                Scalar("DELETE FROM pm_download_queue WHERE UpdateId = @id AND RevisionNumber = @rev", "@id", Id.StrUpdateID, "@rev", Id.RevisionNumber);
            foreach (string strName in arrFileNames)
            {
                File.Delete(Path.Combine(DownloadService.Content, strName));
                Scalar("UPDATE wu_file SET IsDownloaded = 0 WHERE FileName = @name", "@name", strName);
            }
        }

        public static byte[] Digest(string strPath)
        {
            using (SHA1 Sha = SHA1.Create())
            using (FileStream Input = File.OpenRead(strPath))
                return Sha.ComputeHash(Input);
        }

        public static string Sha1(string strPath) { return BitConverter.ToString(Digest(strPath)); }

        public static string Upstream(string strName) { return Path.Combine(DownloadService.Root, "stubs", "upstream", "files", strName); }
    }

    /// <summary>The console stand-in scripts/start-server runs: this server's console while a test needs it, and what it received.</summary>
    public static class EpsConsole
    {
        private const string GUID = "7d0c0a5e-0000-4000-8000-000000000011";
        private static readonly string Received = Path.Combine(DownloadService.Root, "var", "console", "received.txt");

        /// <summary>Registers the stand-in as this server's console; returns how many requests it had received so far.</summary>
        public static int Register()
        {
            Db.Scalar("INSERT INTO pm_eps_server (Id, EPSServerGuid, EPSBaseUrl, TenantId) VALUES (1, @guid, @url, 'tenant-dl')",
                      "@guid", GUID, "@url", Soap.Url("", "BACKEND_CONSOLE_PORT", "8540"));
            return Lines().Length;
        }

        public static void Unregister() { Db.Scalar("DELETE FROM pm_eps_server WHERE EPSServerGuid = @guid", "@guid", GUID); }

        /// <summary>The bodies of the requests on the route received since the first iSeen.</summary>
        public static string[] Since(int iSeen, string strRoute)
        {
            return Lines().Skip(iSeen).Where(l => l.Split('\t')[0].EndsWith(strRoute)).Select(l => l.Split('\t')[1]).ToArray();
        }

        private static string[] Lines() { return File.Exists(Received) ? File.ReadAllLines(Received) : new string[0]; }
    }
}
