/*
 * Abstract base for IIS-version-specific managers, which implement adding and removing the site
 * binding and looking up the current HTTP or SSL port. A static helper reads the installed IIS
 * version from the registry, which IISHandler uses to choose a subclass.
 */
namespace pmintsrv
{
    using Microsoft.Win32;
    using System;

    public abstract class IISManager
    {
        protected static readonly string FIREWALL_RULE_SSL = "Patch Management Server - SSL";
        protected static readonly string FIREWALL_RULE_HTTP = "Patch Management Server - HTTP";
        private static readonly string PATH_REG_IIS = "Software\\Microsoft\\InetStp";
        public static string NAME_PM_WEB_SITE = "EPS Patch Mgt 8.5";
        public static string NAME_DEFAULT_WEB_SITE = "Default Web Site";

        ~IISManager()
        {
        }

        public abstract void AddPMSiteBinding(int iPortNum, bool bIsSSLEnabled);
        public abstract int GetCurrentPort(bool bNeedSSLPort);
        /// <summary>
        /// Reads MajorVersion and MinorVersion under InetStp in LocalMachine, so 7 and 5 give 7.5.
        /// A default of -1 marks a missing value, and 0.0 is returned when the key or either value
        /// is absent.
        /// </summary>
        public static Version GetIISVersion()
        {
            int iMajorVersion;
            int iMinorVersion;
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(PATH_REG_IIS, false))
            {
                if (registryKey != null)
                {
                    iMajorVersion = (int)registryKey.GetValue("MajorVersion", -1);
                    iMinorVersion = (int)registryKey.GetValue("MinorVersion", -1);
                    if ((iMajorVersion != -1) && (iMinorVersion != -1))
                    {
                        return new Version(iMajorVersion, iMinorVersion);
                    }
                }
                return new Version(0, 0);
            }
        }

        public abstract void RemovePMSiteBinding(int iPortNum, bool bIsSSLEnabled);
    }
}
