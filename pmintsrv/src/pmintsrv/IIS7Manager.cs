/*
 * Does the same binding edits and port lookups as the IIS 6 manager, but through
 * Microsoft.Web.Administration for IIS 7 and later. Each method opens a ServerManager and looks up
 * the site by name. Edits take effect only at CommitChanges, so leaving the using block through a
 * fault throws away any edits still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;
using Microsoft.Web.Administration;

using PELVEMEX.Data;
using PELVEMEX.Common;

namespace pmintsrv {
    public class IIS7Manager : IISManager {

        /// <summary>
        /// Matches both protocol and port exactly. When nothing matches, ThrowFault ends the call
        /// before Remove is reached.
        /// </summary>
        public override void RemovePMSiteBinding(int iPortNum, bool bIsSSLEnabled) {
            Binding siteBinding;
            using (ServerManager serverManager = new ServerManager()) {
                Site site = serverManager.Sites[IISManager.NAME_PM_WEB_SITE];
                if (site == null) {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to open IIS7 web site <" + IISManager.NAME_PM_WEB_SITE + ">");
                }

                if (bIsSSLEnabled) {
                    siteBinding = site.Bindings.Where(b => b.Protocol == "https").Where(p => p.EndPoint.Port == iPortNum).FirstOrDefault();
                    if (siteBinding == null) {
                        FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INVALID_PORT, "Binding not found for SSL");
                    }
                } else {
                    siteBinding = site.Bindings.Where(b => b.Protocol == "http").Where(p => p.EndPoint.Port == iPortNum).FirstOrDefault();
                    if (siteBinding == null) {
                        FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INVALID_PORT, "Binding not found for HTTP.");
                    }
                }

                site.Bindings.Remove(siteBinding);
                serverManager.CommitChanges();
            }

            return;
        }

        public override void AddPMSiteBinding(int iPortNum, bool bIsSSLEnabled) {
            Binding siteBinding;
            using (ServerManager serverManager = new ServerManager()) {
                Site site = serverManager.Sites[IISManager.NAME_PM_WEB_SITE];
                if (site == null) {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to open IIS7 web site" + IISManager.NAME_PM_WEB_SITE);
                }

                // The binding information "*:port:" means every address, that port and no host
                // name; for example, port 8443 gives "*:8443:".
                String strBinding = "*:" + iPortNum.ToString() + ":";
                if (bIsSSLEnabled == true) {
                    // An HTTPS binding must already exist, because the new one copies its
                    // certificate hash and store name. Without one, the call fails as SSL not
                    // supported.
                    siteBinding = site.Bindings.Where( b => b.Protocol == "https").FirstOrDefault();
                    if(siteBinding == null) {
                        FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SSL_NOT_SUPPORTED);
                    }
                    siteBinding = site.Bindings.Add(strBinding, siteBinding.CertificateHash, siteBinding.CertificateStoreName);
                    siteBinding.Protocol = "https";
                } else {
                    site.Bindings.Add(strBinding, "http");
                }

                // Check for whether port is in use or not, if no error came out, then it means it is not in use.
                if (!PELVEMEX.Common.Common.IsPortAvailable(iPortNum)) {
                    // The check runs after the binding is added in memory but before
                    // CommitChanges. A port that is in use therefore throws here, and the new
                    // binding is never saved.
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_PORT_ALREADY_IN_USE);
                }

                serverManager.CommitChanges();
            }
        }

        public override int GetCurrentPort(bool bNeedSSLPort) {
            Binding siteBinding;
            using (ServerManager serverManager = new ServerManager()) {
                Site site = serverManager.Sites[IISManager.NAME_PM_WEB_SITE];
                if (site == null) {
                    FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Failed to open IIS7 web site " + IISManager.NAME_PM_WEB_SITE);
                }

                if (bNeedSSLPort) {
                    // When several bindings share the requested protocol, the port of the first
                    // one is returned.
                    siteBinding = site.Bindings.Where(b => b.Protocol == "https").FirstOrDefault();
                    if(siteBinding == null) {
                        FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_SSL_NOT_SUPPORTED);
                    }
                } else {
                    siteBinding = site.Bindings.Where(b => b.Protocol == "http").FirstOrDefault();
                    if (siteBinding == null) {
                        FaultHandler.ThrowFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, "Binding not found for HTTP.");
                    }
                }
                return siteBinding.EndPoint.Port;
            }
        }

    }
}
