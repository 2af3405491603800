/*
 * Runs a loopback HTTPS endpoint that uses a self-signed certificate made on the spot with
 * openssl. The constructor creates the key and certificate in a throwaway temp directory, loads
 * them, starts listening on a free port and hands the socket to a background thread. That thread
 * handles one connection at a time: after the TLS handshake it records the request line, answers
 * with a fixed JSON body of 0 and closes the connection. A client that rejects the certificate
 * leaves no record. Tests point code at Url and then read Requests to see which calls got through;
 * Dispose stops the listener, which also ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Backend.Tests.Shared
{
    /// <summary>
    /// A management console reached over HTTPS whose certificate this machine does not trust (self-signed,
    /// made with openssl). It keeps the request line of each request that got through the TLS handshake
    /// and answers it with 0.
    /// </summary>
    public sealed class UntrustedHttpsConsole : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Url reads the port actually bound once the
        /// listener has started.
        /// </summary>
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Shared between the serving thread and the Requests getter; every access locks the list
        /// itself.
        /// </summary>
        private readonly List<string> m_Requests = new List<string>();

        public UntrustedHttpsConsole()
        {
            // A fresh directory for each instance, so concurrent consoles never share key files.
            string strDir = Path.Combine(Path.GetTempPath(), "https-console-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            try
            {
                string strKey = Path.Combine(strDir, "key.pem"), strCert = Path.Combine(strDir, "cert.pem"), strPfx = Path.Combine(strDir, "console.pfx");
                Openssl("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -keyout " + strKey + " -out " + strCert);
                // Packs key and certificate into a PKCS#12 file protected with the password
                // "console"; -legacy selects the older encryption algorithms for the container.
                Openssl("pkcs12 -export -legacy -inkey " + strKey + " -in " + strCert + " -out " + strPfx + " -passout pass:console");
                // The certificate is loaded into memory before the finally block deletes the
                // directory.
                X509Certificate2 Cert = new X509Certificate2(strPfx, "console");
                m_Listener.Start();
                // The listener starts before the thread, so the first accept has a socket; the
                // background flag keeps the thread from holding the test process open.
                new Thread(() => Serve(Cert)) { IsBackground = true }.Start();
            }
            finally { Directory.Delete(strDir, true); }
        }

        /// <summary>The console's base URL, as pm_eps_server.EPSBaseUrl holds it.</summary>
        public string Url { get { return "https://127.0.0.1:" + ((IPEndPoint)m_Listener.LocalEndpoint).Port + "/"; } }

        /// <summary>
        /// Returns a copy, so callers never touch the list while the serving thread adds to it.
        /// </summary>
        public string[] Requests { get { lock (m_Requests) return m_Requests.ToArray(); } }

        private static void Openssl(string strArgs)
        {
            using (Process p = Process.Start(new ProcessStartInfo("openssl", strArgs) { UseShellExecute = false, RedirectStandardError = true }))
            {
                // Draining stderr before WaitForExit keeps openssl from blocking on a full pipe.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception("openssl " + strArgs + " failed.");
            }
        }

        private void Serve(X509Certificate2 Cert)
        {
            while (true)
            {
                TcpClient Client;
                // Stop in Dispose makes the blocked accept throw, which ends the loop.
                try { Client = m_Listener.AcceptTcpClient(); }
                catch (Exception) { return; }     // stopped
                using (Client)
                using (SslStream Stream = new SslStream(Client.GetStream()))
                {
                    try
                    {
                        Stream.AuthenticateAsServer(Cert);
                        // Only the first line is read; headers and body are ignored.
                        string strRequestLine = new StreamReader(Stream).ReadLine();
                        lock (m_Requests)
                            m_Requests.Add(strRequestLine);
                        // Content-Length 1 matches the single "0" body, and Connection: close
                        // agrees with the socket being closed after the reply.
                        byte[] arrReply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 1\r\nConnection: close\r\n\r\n0");
                        Stream.Write(arrReply, 0, arrReply.Length);
                    }
                    catch (Exception) { }     // the client refused the certificate
                }
            }
        }

        public void Dispose() { m_Listener.Stop(); }
    }
}
