// Stand-in for natvwrpr.CNatvWrpr, the product's native wrapper around the antivirus product's
// firewall integration (ConfigureAVFirewallException), which is not here. Compiled into natvwrpr (003).
// It keeps the firewall exceptions it was asked for in Mono's registry (MONO_REGISTRY_PATH), key
// HKLM\SOFTWARE\natvwrpr\AVFirewallExceptions: value Inbound (local ports, "8530[,8531]") and value
// Outbound ("host:port" of the console); null ports remove both.
using System;
using Microsoft.Win32;

namespace natvwrpr
{
    public class CNatvWrpr : IDisposable
    {
        public const string KEY_AV_FIREWALL_EXCEPTIONS = "SOFTWARE\\natvwrpr\\AVFirewallExceptions";
        private const uint ERROR_PELVEMEX_SUCCESS = 0;

        public bool ConfigureAVFirewallException(string strPorts, bool bInbound, out uint uiErrorCode)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KEY_AV_FIREWALL_EXCEPTIONS))
            {
                if (strPorts == null)
                {
                    key.DeleteValue("Inbound", false);
                    key.DeleteValue("Outbound", false);
                }
                else
                {
                    key.SetValue(bInbound ? "Inbound" : "Outbound", strPorts);
                }
            }
            uiErrorCode = ERROR_PELVEMEX_SUCCESS;
            return true;
        }

        public void Dispose()
        {
        }
    }
}
