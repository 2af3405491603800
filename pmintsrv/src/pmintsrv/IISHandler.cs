/*
 * Picks an IIS manager that matches the installed IIS version, then adds or removes a site binding
 * while keeping a Windows Firewall rule and a registry record in step with it. AddPMSiteBinding
 * reads the port that is current before the change, adds the new binding, opens the new port in
 * the firewall, and stores the earlier port and the SSL flag in the registry. RemovePMSiteBinding
 * reads that record back, asks the manager to remove the binding on the stored port, deletes the
 * record and closes that port in the firewall. Firewall failures are only logged.
 */
namespace pmintsrv
{
    using FwRuleManager;
    using Microsoft.Win32;
    using PELVEMEX.Common;
    using System;
    using System.ServiceModel.Web;

    public class IISHandler
    {
        /// <summary>
        /// Names of the registry values under the app path key that AddPMSiteBinding writes and
        /// RemovePMSiteBinding reads back and deletes.
        /// </summary>
        private static readonly string REG_VALUE_OLD_ISSSL = "OldIsSslEnabled";
        private static readonly string REG_VALUE_OLD_PORT = "OldPort";
        /// <summary>
        /// The SSL rule is used when the binding is SSL, and the HTTP rule otherwise.
        /// </summary>
        private static readonly string FIREWALL_RULE_SSL = "Patch Management Server - SSL";
        private static readonly string FIREWALL_RULE_HTTP = "Patch Management Server - HTTP";
        /// <summary>
        /// Set once in the constructor, and every binding operation is passed on to it.
        /// </summary>
        private IISManager m_IISManager;

        public IISHandler()
        {
            // Version comparison works like this: 5.0 is below 5.1 and throws, 5.1 and 6.0 get
            // IIS6Manager, and 7.0 or higher gets IIS7Manager. GetIISVersion returns 0.0 when the
            // IIS registry data is absent, so that case throws too.
            Version IISVersion = IISManager.GetIISVersion();
            if (IISVersion < new Version(5, 1))
            {
                throw new Exception("Unsupported IIS version : " + IISVersion.ToString());
            }
            if (IISVersion.Major < 7)
            {
                this.m_IISManager = new IIS6Manager();
            }
            else
            {
                this.m_IISManager = new IIS7Manager();
            }
        }

        ~IISHandler()
        {
        }

        #region IIS Port Info using Registry

        /// <summary>
        /// Returns null when either value is absent, which means no binding is recorded. Throws
        /// when the app path key exists under neither hive. For example, OldPort 8443 with
        /// OldIsSslEnabled 1 gives ServicePort 8443 and SSLEnabled true.
        /// </summary>
        public PortBinding GetOldPortBindingFromRegistry()
        {
            object objValue;
            PortBinding portBinding = new PortBinding();
            // Tries the LocalMachine hive first, read-only, and falls back to CurrentUser.
            RegistryKey appPathKey = Registry.LocalMachine.OpenSubKey(Common.KEY_PM_APP_PATH, false);
            if (appPathKey == null)
            {
                appPathKey = Registry.CurrentUser.OpenSubKey(Common.KEY_PM_APP_PATH, false);
                if (appPathKey == null)
                    throw new Exception("Patch Management is not installed.");
            }
            // Disposes the key whichever hive it came from, including on the early null returns.
            using (appPathKey)
            {
                objValue = appPathKey.GetValue(REG_VALUE_OLD_PORT);
                if (objValue == null)
                {
                    return null;
                }
                portBinding.ServicePort = Convert.ToInt32(objValue);
                objValue = appPathKey.GetValue(REG_VALUE_OLD_ISSSL);
                if (objValue == null)
                {
                    return null;
                }
                portBinding.SSLEnabled = Convert.ToBoolean(objValue);
                return portBinding;
            }
        }

        /// <summary>
        /// Deletes both values, so afterwards GetOldPortBindingFromRegistry returns null.
        /// </summary>
        private void RemoveOldPortBindingFromRegistry()
        {
            RegistryKey appPathKey = Registry.LocalMachine.OpenSubKey(Common.KEY_PM_APP_PATH, true);
            if (appPathKey == null)
            {
                appPathKey = Registry.CurrentUser.OpenSubKey(Common.KEY_PM_APP_PATH, true);
                if (appPathKey == null)
                    throw new Exception("Patch Management is not installed.");
            }
            using (appPathKey)
            {
                appPathKey.DeleteValue(REG_VALUE_OLD_ISSSL);
                appPathKey.DeleteValue(REG_VALUE_OLD_PORT);
            }
        }

        private void SaveOldPortBindingToRegistry(int iOldPort, bool bIsSSLEnabled)
        {
            RegistryKey appPathKey = Registry.LocalMachine.OpenSubKey(Common.KEY_PM_APP_PATH, true);
            if (appPathKey == null)
            {
                appPathKey = Registry.CurrentUser.OpenSubKey(Common.KEY_PM_APP_PATH, true);
                if (appPathKey == null)
                    throw new Exception("Patch Management is not installed.");
            }
            using (appPathKey)
            {
                // Both values are written as DWORDs. The flag is read back with Convert.ToBoolean.
                appPathKey.SetValue(REG_VALUE_OLD_PORT, iOldPort, RegistryValueKind.DWord);
                appPathKey.SetValue(REG_VALUE_OLD_ISSSL, bIsSSLEnabled, RegistryValueKind.DWord);
            }
        }
        #endregion

        public void AddPMSiteBinding(int iPortNum, bool bIsSSLEnabled)
        {
            // Read before the new binding is added, so this is the port from before the change. It
            // is the port saved for RemovePMSiteBinding.
            int currentPort = this.m_IISManager.GetCurrentPort(bIsSSLEnabled);
            this.m_IISManager.AddPMSiteBinding(iPortNum, bIsSSLEnabled);

            // A firewall failure is logged and not thrown, so the registry record is still saved.
            if (bIsSSLEnabled)
            {
                if (!CFwRuleManager.AddPortToFirewall(FIREWALL_RULE_SSL, iPortNum))
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to add new port({0}) into firewall, Ignoring this failure.", iPortNum);
                }
            }
            else
            {
                if (!CFwRuleManager.AddPortToFirewall(FIREWALL_RULE_HTTP, iPortNum))
                {
                    ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to add new port({0}) into firewall, Ignoring this failure.", iPortNum);
                }
            }
            // Reached only if the manager's AddPMSiteBinding returned without throwing.
            this.SaveOldPortBindingToRegistry(currentPort, bIsSSLEnabled);
        }

        /// <summary>
        /// Does nothing when no record exists. The SSL and HTTP branches differ only in the
        /// firewall rule name.
        /// </summary>
        public void RemovePMSiteBinding()
        {
            PortBinding binding = this.GetOldPortBindingFromRegistry();
            if (binding != null)
            {
                if (binding.SSLEnabled)
                {

                    try
                    {
                        this.m_IISManager.RemovePMSiteBinding(binding.ServicePort, binding.SSLEnabled);
                    }
                    catch(Exception exp)
                    {
                        // When the manager throws WebFaultException<WebApiResult>, the record and
                        // the firewall port are still cleared before the exception is rethrown.
                        // Any other exception is rethrown with the record left in place.
                        if(exp is WebFaultException<WebApiResult>)
                        {
                            RemoveOldPortBindingFromRegistry();
                            if (!CFwRuleManager.RemovePortFromFirewall(FIREWALL_RULE_SSL, binding.ServicePort))
                            {
                                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to Remove port({0}) from firewall, Ignoring this failure.", binding.ServicePort);
                            }
                        }
                        throw;
                    }

                    // The record is deleted before the firewall call, so a firewall failure, which
                    // is only logged, leaves no stale record behind.
                    RemoveOldPortBindingFromRegistry();
                    if (!CFwRuleManager.RemovePortFromFirewall(FIREWALL_RULE_SSL, binding.ServicePort))
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to Remove port({0}) from firewall, Ignoring this failure.", binding.ServicePort);
                    }
                }
                else
                {
                    try
                    {
                        this.m_IISManager.RemovePMSiteBinding(binding.ServicePort, binding.SSLEnabled);
                    }
                    catch(Exception exp)
                    {
                        if(exp is WebFaultException<WebApiResult>)
                        {
                            RemoveOldPortBindingFromRegistry();
                            if (!CFwRuleManager.RemovePortFromFirewall(FIREWALL_RULE_HTTP, binding.ServicePort))
                            {
                                ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to Remove port({0}) from firewall, Ignoring this failure.", binding.ServicePort);
                            }
                        }
                        throw;
                    }

                    RemoveOldPortBindingFromRegistry();
                    if (!CFwRuleManager.RemovePortFromFirewall(FIREWALL_RULE_HTTP, binding.ServicePort))
                    {
                        ModLogger.WriteLog(MOD_TRACE_LEVEL.ERROR, "Failed to Remove port({0}) from firewall, Ignoring this failure.", binding.ServicePort);
                    }
                }
            }
        }

        /// <summary>
        /// Passes straight through to the version-specific manager.
        /// </summary>
        public int GetCurrentPort(bool bNeedSSLPort)
        {
            return this.m_IISManager.GetCurrentPort(bNeedSSLPort);
        }
    }
}
