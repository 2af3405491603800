/*
 * Declares the server-to-server sync operations: GetCookie returns a Cookie from authorization
 * cookies and an earlier cookie, and every other call except GetAuthConfig and Ping takes that
 * Cookie.
 */
using System;
using PMTypes;
using UpdateIdentity = PMTypes.ServerServer.UpdateIdentity;

namespace pmusssvc
{
	/// <summary>
	/// The server-to-server sync protocol that ServerSyncWebService serves.
	/// </summary>
	public interface IServerSyncProxySoap
	{
		ServerDecryptionData GetUpdateDecryptionData(Cookie cookie, UpdateIdentity[] updateIds);

		ServerAuthConfig GetAuthConfig();

		Cookie GetCookie(AuthorizationCookie[] authCookies, Cookie oldCookie, string protocolVersion);

		ServerSyncConfigData GetConfigData(Cookie cookie, string configAnchor);

		RevisionIdList GetRevisionIdList(Cookie cookie, ServerSyncFilter filter);

		ServerUpdateData GetUpdateData(Cookie cookie, UpdateIdentity[] updateIds);

		/// <summary>
		/// Returns nothing, and each requested file is named only by its digest, one byte array per
		/// file.
		/// </summary>
		void DownloadFiles(Cookie cookie, byte[][] fileDigestList);

		ServerSyncDeploymentResult GetDeployments(Cookie cookie, string deploymentAnchor, string syncAnchor);

		UpdateIdentity[] GetRelatedRevisionsForUpdates(Cookie cookie, Guid[] updateIDs);

		MonitoredServicesResponse Ping(int pingLevel);
	}
}
