/*
 * Serves the client sync SOAP operations through ASP.NET web services. Every web method builds a
 * new CClientProvider for that one call and returns whatever the matching Compose method returns,
 * so this class shares no object or state between calls. It adds no checks or error handling of
 * its own, and anything a Compose method throws passes straight out of the web method.
 */
using System;
using System.Web.Services;
using PMTypes;
using wyPMDataLib;

namespace ClientWebService
{
    /// <summary>
    /// The client web service that managed computers sync with (client.asmx): one web method per
    /// CClientProvider Compose method, which composes the reply or throws the SOAP fault.
    /// </summary>
    [WebService(Namespace = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService")]
    public class Client : WebService
    {
        [WebMethod]
        public Config GetConfig()
        {
            return new CClientProvider().ComposeConfigResponse();
        }

        /// <summary>
        /// Both DateTime values and protocolVersion reach the provider exactly as ASP.NET
        /// deserialized them from the request.
        /// </summary>
        [WebMethod]
        public Cookie GetCookie(AuthorizationCookie[] authCookies, Cookie oldCookie, DateTime lastChange, DateTime currentTime, string protocolVersion)
        {
            return new CClientProvider().ComposeCookieResponse(authCookies, oldCookie, lastChange, currentTime, protocolVersion);
        }

        [WebMethod]
        public SyncInfo SyncUpdates(Cookie cookie, SyncUpdateParameters parameters)
        {
            return new CClientProvider().ComposeSyncUpdateResponse(cookie, parameters);
        }

        [WebMethod]
        public RefreshCacheResult[] RefreshCache(Cookie cookie, UpdateIdentity[] globalIDs)
        {
            return new CClientProvider().ComposeRefreshCacheResponse(cookie, globalIDs);
        }

        /// <summary>
        /// ASP.NET sends the out parameter back as a second element of the SOAP response, beside
        /// the returned Guid array.
        /// </summary>
        [WebMethod]
        public Guid[] StartCategoryScan(CategoryRelationship[] requestedCategories, out Guid[] requestedCategoryIdsInError)
        {
            return new CClientProvider().ComposeCategoryScanResponse(requestedCategories, out requestedCategoryIdsInError);
        }

        [WebMethod]
        public ExtendedUpdateInfo GetExtendedUpdateInfo(Cookie cookie, int[] revisionIDs, XmlUpdateFragmentType[] infoTypes, string[] locales)
        {
            return new CClientProvider().ComposeExtendedUpdateInfoResponse(cookie, revisionIDs, infoTypes, locales);
        }

        /// <summary>
        /// fileDigests arrives as base64 text for each digest, and the XML serializer turns each
        /// one back into a byte array before this runs.
        /// </summary>
        [WebMethod]
        public GetFileLocationsResults GetFileLocations(Cookie cookie, byte[][] fileDigests)
        {
            return new CClientProvider().ComposeFileLocationResponse(cookie, fileDigests);
        }

        [WebMethod]
        public ExtendedUpdateInfo2 GetExtendedUpdateInfo2(Cookie cookie, UpdateIdentity[] updateIDs, XmlUpdateFragmentType[] infoTypes, string[] locales)
        {
            return new CClientProvider().ComposeExtendedUpdateInfo2Response(cookie, updateIDs, infoTypes, locales);
        }
    }
}
