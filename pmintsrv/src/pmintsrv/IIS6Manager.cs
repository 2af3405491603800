using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.DirectoryServices;

using PELVEMEX.Data;

namespace pmintsrv {
    public class IIS6Manager : IISManager {

        /// <summary>
        /// Removes only the first binding whose port equals iPortNum and commits at once. If no
        /// binding has that port, the call raises ERROR_PELVEMEX_INVALID_PORT.
        /// </summary>
        public override void RemovePMSiteBinding(int iPortNum, bool bIsSSLEnabled) {
            DirectoryEntry master = new DirectoryEntry("IIS://localhost/W3SVC");
            bool bFound = false;
            String strBindingType;
            DirectoryEntry webSiteFolder = null;

            foreach (DirectoryEntry s in master.Children) {
                if ((s.Properties["ServerComment"] != null) &&
                    (s.Properties["ServerComment"].Value != null) &&
                    (string.Compare(s.Properties["ServerComment"].Value.ToString(), IISManager.NAME_PM_WEB_SITE) == 0)
                  ) {
                    webSiteFolder = s;
                    break;
                }
            }

            if (webSiteFolder == null) {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL);
            }

            if (bIsSSLEnabled) {
                strBindingType = "SecureBindings";
            } else {
                strBindingType = "Serverbindings";
            }

            // A missing SecureBindings property means the site has no HTTPS binding and is
            // reported as SSL not supported. A missing Serverbindings property is reported as an
            // internal error.
            if ((webSiteFolder.Properties[strBindingType] == null) ||
                (webSiteFolder.Properties[strBindingType].Value == null)) {
                if (bIsSSLEnabled) {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SSL_NOT_SUPPORTED);
                } else {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL);
                }
            }

            bFound = false;
            for (int itr = 0; itr < webSiteFolder.Properties[strBindingType].Count; ++ itr) {
                // The port is the middle field of the binding string: ":8080:" splits into "",
                // "8080" and "", giving 8080.
                if (Convert.ToInt32(webSiteFolder.Properties[strBindingType][itr].ToString().Split(':')[1]) == iPortNum) {
                    webSiteFolder.Properties[strBindingType].RemoveAt(itr);
                    // The loop breaks right after RemoveAt, so the indexes shifted by the removal
                    // are never read.
                    webSiteFolder.CommitChanges();
                    bFound = true;
                    break;
                }
            }

            if (!bFound) {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INVALID_PORT, "Binding for given port not found");
            }
        }

        public override void AddPMSiteBinding(int iPortNum, bool bIsSSLEnabled) {
            DirectoryEntry master = new DirectoryEntry("IIS://localhost/W3SVC");
            String strBinding, strBindingType;
            DirectoryEntry webSiteFolder = null;

            foreach (DirectoryEntry s in master.Children) {
                if ((s.Properties["ServerComment"] != null) &&
                    (s.Properties["ServerComment"].Value != null) &&
                    (string.Compare(s.Properties["ServerComment"].Value.ToString(), IISManager.NAME_PM_WEB_SITE) == 0)
                  ) {
                    webSiteFolder = s;
                    break;
                }
            }

            if (webSiteFolder == null) {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL);
            }

            if (bIsSSLEnabled) {
                strBindingType = "SecureBindings";
            } else {
                strBindingType = "Serverbindings";
            }

            if ((webSiteFolder.Properties[strBindingType] == null) ||
                (webSiteFolder.Properties[strBindingType].Value == null)) {
                if (bIsSSLEnabled) {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SSL_NOT_SUPPORTED);
                } else {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL);
                }
            }

            // Empty address and host fields bind the port on every address with no host header;
            // for example, port 8443 becomes ":8443:".
            strBinding = ":" + iPortNum.ToString() + ":";
            webSiteFolder.Properties[strBindingType].Add(strBinding);
            webSiteFolder.CommitChanges();
        }

        public override int GetCurrentPort(bool bNeedSSLPort) {
            DirectoryEntry master = new DirectoryEntry("IIS://localhost/W3SVC");
            int iBindingPort = 0;
            DirectoryEntry webSiteFolder = null;

            foreach (DirectoryEntry s in master.Children) {
                if ((s.Properties["ServerComment"] != null) &&
                    (s.Properties["ServerComment"].Value != null)) {
                    // On Windows XP the default web site is searched instead of the product site.
                    if (PELVEMEX.Common.Common.IsWindowsXP()) {
                        if (string.Compare(s.Properties["ServerComment"].Value.ToString(), IISManager.NAME_DEFAULT_WEB_SITE) != 0) {
                            continue;
                        } else {
                            webSiteFolder = s;
                            break;
                        }
                    } else if (string.Compare(s.Properties["ServerComment"].Value.ToString(), IISManager.NAME_PM_WEB_SITE) == 0) {
                        webSiteFolder = s;
                        break;
                    }
                }
            }

            if (webSiteFolder == null) {
                FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL);
            }

            if (bNeedSSLPort) {
                if ((webSiteFolder.Properties["SecureBindings"] == null) ||
                    (webSiteFolder.Properties["SecureBindings"].Value == null)) {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SSL_NOT_SUPPORTED);
                }
                // Only the first entry of the binding list is read, so with several bindings the
                // first one's port is returned.
                iBindingPort = Convert.ToInt32(webSiteFolder.Properties["SecureBindings"][0].ToString().Split(':')[1]);
            } else {
                if ((webSiteFolder.Properties["Serverbindings"] == null) ||
                    (webSiteFolder.Properties["Serverbindings"].Value == null)) {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL);
                }
                iBindingPort = Convert.ToInt32(webSiteFolder.Properties["Serverbindings"][0].ToString().Split(':')[1]);
            }
            return iBindingPort;
        }
    }
}
