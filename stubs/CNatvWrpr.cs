// Stand-in for natvwrpr.CNatvWrpr, the product's native wrapper around the antivirus product's
// firewall integration (ConfigureAVFirewallException), which is not here. Compiled into natvwrpr.
// It keeps the firewall exceptions it was asked for in the file $BACKEND_VAR/natvwrpr/av-firewall.txt
// (var/ of the repository): a line "Inbound <local ports, e.g. 8530,8531>" and a line
// "Outbound <host:port of the console>"; null ports remove both.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace natvwrpr
{
    public class CNatvWrpr : IDisposable
    {
        private const uint ERROR_PELVEMEX_SUCCESS = 0;

        public bool ConfigureAVFirewallException(string strPorts, bool bInbound, out uint uiErrorCode)
        {
            string strFile = Path.Combine(Environment.GetEnvironmentVariable("BACKEND_VAR") ?? "var", "natvwrpr", "av-firewall.txt");
            string strDirection = bInbound ? "Inbound" : "Outbound";
            List<string> lstExceptions = new List<string>();
            if (strPorts != null && File.Exists(strFile))
                lstExceptions = File.ReadAllLines(strFile).Where(l => l.Length != 0 && !l.StartsWith(strDirection + " ")).ToList();
            if (strPorts != null)
                lstExceptions.Add(strDirection + " " + strPorts);

            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            File.WriteAllLines(strFile, lstExceptions);
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        public void Dispose()
        {
        }
    }
}
