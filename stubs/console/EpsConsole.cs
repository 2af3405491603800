// Stand-in for the management console (EPS) that pmintsrv and the download service (pmdwnsrv)
// notify: an HTTP server on 127.0.0.1:<port> that accepts the console routes EPSWebProxy and
// PMSWebProxy call (POST <any base path>/eps/v1/api/NotifyPatchDownloadApi, NotifyPMServerUninstallApi,
// NotifyPatchSyncApi, NotifyEventApi), appends each request as one line "<path><TAB><body>" to
// <folder>/received.txt for tests to read, and answers the JSON int 0 (the console's "OK").
// Started and stopped by scripts/start-server / scripts/stop-server (built there with mcs):
//     mono EpsConsole.exe <port> <folder>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

class EpsConsole
{
    static readonly string[] ROUTES = { "NotifyPatchDownloadApi", "NotifyPMServerUninstallApi", "NotifyPatchSyncApi", "NotifyEventApi" };
    const string WEB_SERVICE_EPS_NAME = "/eps/v1/api/";

    static void Main(string[] args)
    {
        string strReceived = Path.Combine(args[1], "received.txt");
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string strPath = context.Request.Url.AbsolutePath;
            int iApi = strPath.LastIndexOf(WEB_SERVICE_EPS_NAME, StringComparison.Ordinal);
            if (context.Request.HttpMethod != "POST" || iApi < 0 || !ROUTES.Contains(strPath.Substring(iApi + WEB_SERVICE_EPS_NAME.Length)))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                continue;
            }

            string strBody;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                strBody = reader.ReadToEnd().Replace("\r", "").Replace("\n", "");
            File.AppendAllText(strReceived, strPath + "\t" + strBody + "\n");

            byte[] reply = Encoding.UTF8.GetBytes("0");
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }
    }
}
