using System;
using System.Web;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Collections.Generic;
using System.Linq;
using PELVEMEX;
using PELVEMEX.CookieHandler;
using PELVEMEX.Data;
using PELVEMEX.Logging;
using PELVEMEX.SoapFault;
using natvwrpr;
using PMTypes;
using PMTypes.ServerServer;
using UpdateIdentity = PMTypes.ServerServer.UpdateIdentity;
using System.Xml.Serialization;

namespace pmusssvc
{
	/// <summary>
	/// Server-to-server synchronization web service.
	/// </summary>
	[WebService(Namespace = "http://patchsync.example/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[ToolboxItem(false)]
	public class ServerSyncWebService : System.Web.Services.WebService, IServerSyncProxySoap
	{
		#region Data_Members

		private static readonly TRACE_LEVEL LogTraceLevel = TRACE_LEVEL.ALL;
		private static readonly string strAppName = "pmusssvc";		// Used for debugging purpose.
		private static readonly string strLogFileName = @"C:\\logs\\pmusssvc.log";		// Used for logging purpose.

		#endregion

		#region Interface_Methods

		#region GetUpdateDecryptionData
		/// <summary>
		/// Retrieves the decryption keys to decrypt the update files.Implements the interface method GetUpdateDecryptionData.
		/// </summary>
		/// <param name="cookie">Cookie structure which consists of Expiration time and EncryptedData properties.</param>
		/// <param name="updateIds">Array of UpdateIdentity elements of the updates whose keys are requested.</param>
		/// <returns>ServerDecryptionData containing the keys to decrypt the updates.</returns>
		[WebMethod]
		public ServerDecryptionData GetUpdateDecryptionData(Cookie cookie, PMTypes.ServerServer.UpdateIdentity[] updateIds)
		{
			try
			{
				return GetUpdateDecryptionDataImpl.GetUpdateDecryptionData(cookie, updateIds);
			}
			catch (Exception e)
			{
				// Faults raised on purpose by the implementation are SoapExceptions and are
				// rethrown unchanged, so the client gets their specific code and text. Any other
				// exception is replaced by a generic internal-server-error fault, so exception
				// details never reach the caller.
				if (e.GetType() != typeof(SoapException))
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR, "Internal server error.");
				}
				else
				{
					throw;
				}
			}
			// Only reached if SoapFault.ThrowSoapFault returns. The compiler cannot tell that it
			// always throws, so every non-void path must still return a value.
			return null;
		}
		#endregion

		#region GetAuthConfig
		/// <summary>
		/// Returns the service Urls of the plug-ins.Implements the interface method GetAuthConfig.
		/// </summary>
		/// <returns>AuthPlugInInfo containing the URL to service and the plug-in id.</returns>
		[WebMethod]
		public ServerAuthConfig GetAuthConfig()
		{
			try
			{
				return GetAuthConfigImpl.GetAuthConfig();
			}
			catch (Exception e)
			{
				// SoapExceptions pass through with their own fault code. Everything else is
				// reported as a generic internal server error.
				if (e.GetType() != typeof(SoapException))
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR, "Internal server error.");
				}
				else
				{
					throw;
				}
			}
			return null;
		}
		#endregion

		#region GetCookie
		/// <summary>
		/// Generates a new cookie for the DSS client.Implements the interface method GetCookie.
		/// </summary>
		/// <param name="authCookies">An array of AuthorizationCookie to authenticate the client.</param>
		/// <param name="oldCookie">The previously generated cookie.It may be null.</param>
		/// <returns>A new Cookie identifying the client to the service.</returns>
		[WebMethod]
		public Cookie GetCookie(AuthorizationCookie[] authCookies, Cookie oldCookie, string protocolVersion)
		{
			try
			{
				return GetCookieImpl.GetCookie(authCookies, oldCookie, protocolVersion);
			}
			catch (Exception e)
			{
				// SoapExceptions from cookie and protocol validation keep their specific fault
				// codes, which tell the client whether to restart the protocol. Other failures
				// become a generic fault.
				if (e.GetType() != typeof(SoapException))
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR, "Internal server error.");
				}
				else
				{
					throw;
				}
			}
			return null;
		}
		#endregion

		#region GetConfigData
		/// <summary>
		/// Returns the service configurations of the USS web-service.Implements the interface method GetConfigdata.
		/// </summary>
		/// <param name="cookie">The cookie previously generated for the client.</param>
		/// <param name="configAnchor">This Anchor is sent by the client to request for configuration data that changed after the anchor time.</param>
		/// <returns>An instance of the ServerSyncConfigData structure.</returns>
		[WebMethod]
		public ServerSyncConfigData GetConfigData(Cookie cookie, string configAnchor)
		{
			try
			{
				return GetConfigDataImpl.GetConfigData(cookie, configAnchor);
			}
			catch (Exception e)
			{
				// SoapExceptions from validation and the database reads pass through unchanged.
				// Other errors, such as an unparsable anchor, become a generic fault.
				if (e.GetType() != typeof(SoapException))
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR, "Internal server error.");
				}
				else
				{
					throw;
				}
			}
			return null;

		}
		#endregion

		#region GetRevisionIdList
		/// <summary>
		/// Retrieves the updates that are newer than the client synchronization state.Implements the interface method GetRevisionIdList.
		/// </summary>
		/// <param name="cookie">The cookie previously generated for the client.</param>
		/// <param name="filter">A filter of the sync operation.</param>
		/// <returns>An instance of the RevisionIdList structure.</returns>
		[WebMethod]
		public RevisionIdList GetRevisionIdList(Cookie cookie, ServerSyncFilter filter)
		{
			try
			{
				return GetRevisionIdListImpl.GetRevisionIdList(cookie, filter);
			}
			catch (Exception e)
			{
				// Validation faults such as an invalid filter or anchor are rethrown as they are.
				// Anything else is masked as an internal server error.
				if (e.GetType() != typeof(SoapException))
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR, "Internal server error.");
				}
				else
				{
					throw;
				}
			}
			return null;
		}
		#endregion

		#region GetUpdateData
		/// <summary>
		/// GetUpdateData returns the data of the requested updates.
		/// Implements the interface method GetUpdateData.
		/// </summary>
		/// <returns>ServerUpdateData of the requested updates.</returns>
		[WebMethod]
		public ServerUpdateData GetUpdateData(Cookie cookie, UpdateIdentity[] updateIds)
		{
			try
			{
				return GetUpdateDataImpl.GetUpdateData(cookie, updateIds);
			}
			catch (Exception e)
			{
				// Cookie, protocol-version and update-id faults keep their codes. Other exceptions
				// become a generic internal error.
				if (e.GetType() != typeof(SoapException))
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR, "Internal server error.");
				}
				else
				{
					throw;
				}
			}
			return null;
		}
		#endregion

		#region DownloadFiles

		[WebMethod]
		public void DownloadFiles(Cookie cookie, Byte[][] fileDigestList)
		{
			try
			{
				DownloadFilesImpl.DownloadFiles(cookie, fileDigestList);
			}
			catch (Exception e)
			{
				// Same rule as the other web methods: SoapExceptions are rethrown unchanged and
				// anything else becomes a generic internal-server-error fault.
				if (!(e is SoapException))
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR, "Internal server error.");
				else
					throw;
			}
		}

		#endregion

		#region GetDeployments
		[WebMethod]
		public ServerSyncDeploymentResult GetDeployments(Cookie cookie, string deploymentAnchor, string syncAnchor)
		{
			return null;
		}
		#endregion

		#region GetRelatedRevisionsForUpdates
		[WebMethod]
		public UpdateIdentity[] GetRelatedRevisionsForUpdates(Cookie cookie, Guid[] updateIDs)
		{
			return null;
		}
		#endregion

		#region Ping
		[WebMethod]
		public MonitoredServicesResponse Ping(int pingLevel)
		{
			return null;
		}
		#endregion
		#endregion
	}

	#region ServerConfig
	/// <summary>
	/// Static class whose methods handle the service configurations of USS web-service.
	/// </summary>
	public class ServerConfig
	{
		/// <summary>
		/// MAX_UPDATES_PER_REQUEST - maximum updates that are sent per request.
		/// </summary>
		private static int iMaxUpdatesPerRequest = -1;
		/// <summary>
		/// -1 means the value has not been loaded yet. The first read loads all limits from the
		/// database. If that load fails, a SOAP fault is raised and the field stays -1, so the
		/// next read queries the database again.
		/// </summary>
		public static int MAX_UPDATES_PER_REQUEST
		{
			get
			{
				if (-1 == iMaxUpdatesPerRequest)
				{
					GetUssConfiguration();
				}
				return iMaxUpdatesPerRequest;
			}
		}
		/// <summary>
		/// PLUGIN_ID - The plug-in id.
		/// SERVICE_URL - The URL to the service for the plug-in.
		/// SERVER_SERVER_PROTOCOL_VERSION - The protocol version of the USS.
		/// </summary>
		private static string strPluginId = "DssTargeting";
		private static string strServiceUrl = "DssAuthWebService/DssAuthWebService.asmx";

		public static string SERVICE_URL
		{
			get
			{
				return strServiceUrl;
			}
		}

		/// <summary>
		/// These limits share the -1 "not loaded" sentinel with iMaxUpdatesPerRequest. A single
		/// GetUssConfiguration call fills all of them at once.
		/// </summary>
		private static int iMaxNumberOfComputerIdsInRequestField = -1;
		private static int iMaxNumberOfDriverSetsPerRequestField = -1;
		private static int iMaxNumberOfPnpHardwareIdsInRequestField = -1;
		private static int iMaxUpdatesPerRequestInGetUpdateDecryptionDataField = -1;

		/// <summary>
		/// Sent to clients in GetConfigData. Clients are themselves required to use major version
		/// 1, which is checked when a cookie is issued or read.
		/// </summary>
		private static string strServerServerProtocolVersion = "1.20";

		public static string SERVER_SERVER_PROTOCOL_VERSION
		{
			get
			{
				return strServerServerProtocolVersion;
			}
		}

		public static string PLUGIN_ID
		{
			get
			{
				return strPluginId;
			}
		}


		public static int MAX_NUMBER_OF_COMPUTER_IDS_IN_REQUEST_FIELD
		{
			get
			{
				if (-1 == iMaxNumberOfComputerIdsInRequestField)
				{
					GetUssConfiguration();
				}
				return iMaxNumberOfComputerIdsInRequestField;
			}
		}

		public static int MAX_NUMBER_OF_DRIVER_SETS_IN_REQUEST_FIELD
		{
			get
			{
				if (-1 == iMaxNumberOfDriverSetsPerRequestField)
				{
					GetUssConfiguration();
				}
				return iMaxNumberOfDriverSetsPerRequestField;
			}
		}

		public static int MAX_NUMBER_OF_PNP_HARDWARE_IDS_IN_REQUEST_FIELD
		{
			get
			{
				if (-1 == iMaxNumberOfPnpHardwareIdsInRequestField)
				{
					GetUssConfiguration();
				}
				return iMaxNumberOfPnpHardwareIdsInRequestField;
			}
		}

		public static int MAX_UPDATES_PER_REQUEST_IN_GET_UPDATE_DECRYPTION_DATA_FIELD
		{
			get
			{
				if (-1 == iMaxUpdatesPerRequestInGetUpdateDecryptionDataField)
				{
					GetUssConfiguration();
				}
				return iMaxUpdatesPerRequestInGetUpdateDecryptionDataField;
			}
		}

		/// <summary>
		/// A static method for getting the configuration data of USS.
		/// It will fetch the configurations of USS from the Database.
		/// </summary>
		public static void GetUssConfiguration()
		{
			// Loads the per-request limits. Only iMaxUpdatesPerRequest comes from the database.
			// The other four are fixed at 50 but are assigned only after a successful database
			// read, so all five become valid together.
			uint uiErrorCode = 0;
			DSS_CONF dssConf = null;
			using (DBProvider dbProvider = new DBProvider())
			{
				// When the read fails nothing is assigned and a fault is raised, so no caller sees
				// the -1 of a limit not loaded.
				if (dbProvider.GetDSSConfig(ref dssConf, ref uiErrorCode))
				{
					try
					{
						iMaxUpdatesPerRequest = dssConf.iMaxUpdatesPerRequest;
						// Fixed limit of 50 per request for computer ids, driver sets, PnP
						// hardware ids and decryption-data updates.
						iMaxNumberOfComputerIdsInRequestField = 50;
						iMaxNumberOfDriverSetsPerRequestField = 50;
						iMaxNumberOfPnpHardwareIdsInRequestField = 50;
						iMaxUpdatesPerRequestInGetUpdateDecryptionDataField = 50;
					}
					catch
					{
						SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, "Exception occured.");
					}
				}
				else
				{
					SoapFault.ThrowSoapFault((ERROR_CODE)uiErrorCode, "Failed to get the server configuration.");
				}
			}
		}
	}
	#endregion

	#region GetUpdateDecryptionDataImpl
	/// <summary>
	/// Contains methods to handle the GetUpdateDecryptionData call.
	/// </summary>
	public class GetUpdateDecryptionDataImpl
	{
		#region Methods

		#region GetUpdateDecryptionData
		/// <summary>
		/// Called when the soap fault invoker invokes the interface method.
		/// </summary>
		/// <param name="cookie">The cookie previously generated for the client.</param>
		/// <param name="updateIds">Contains the collection of UpdateIdentity.</param>
		/// <returns>ServerDecryptionData containing the keys to decrypt the updates.</returns>
		public static ServerDecryptionData GetUpdateDecryptionData(Cookie cookie, UpdateIdentity[] updateIds)
		{
			int i, j;
			uint errorCode;

			// Validation runs outside the try below, so cookie and parameter faults keep their
			// specific codes instead of becoming "Exception occured".
			ValidateRequest(cookie, updateIds);

			ServerDecryptionData decryptionData = null;
			try
			{
				List<DecryptionKeys> ltDecryptionKeys;
				using (DBProvider dbProvider = new DBProvider())
				{
					// A failed database read is a fault. An empty result returns null, so the
					// client receives no data.
					if (!dbProvider.GetUpdateDecryptionData(updateIds, out ltDecryptionKeys, out errorCode))
					{
						SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, "Exception occured.");
					}
				}

				// Count() on a List reads its Count property. Zero keys means nothing to send.
				if (ltDecryptionKeys.Count() <= 0)
					return null;

				decryptionData = new ServerDecryptionData();

				decryptionData.UpdateFileDecryptionData = new ServerSyncUpdateFileDecryption[ltDecryptionKeys.Count];

				i = 0;
				foreach (DecryptionKeys keys in ltDecryptionKeys)
				{
					ServerSyncUpdateFileDecryption updateFileDecryptionData = new ServerSyncUpdateFileDecryption();
					updateFileDecryptionData.UpdateId = new UpdateIdentity();
					updateFileDecryptionData.UpdateId.RevisionNumber = keys.UpdateId.RevisionNumber;

					// The UpdateID is written twice, as a string and as a Guid re-parsed from that
					// same string, so both serialized forms carry the same value.
					updateFileDecryptionData.UpdateId.StrUpdateID = keys.UpdateId.UpdateID.ToString();
					updateFileDecryptionData.UpdateId.UpdateID = new System.Guid(keys.UpdateId.UpdateID.ToString());

					updateFileDecryptionData.FileDecryptionData = new ServerSyncFileDecryption[keys.ltFileDecryptionKeys.Count];

					j = 0;
					foreach (FileDecryptionKey fileDecryptionKey in keys.ltFileDecryptionKeys)
					{
						updateFileDecryptionData.FileDecryptionData[j] = new ServerSyncFileDecryption();
						// The digest and key bytes are copied into new arrays, so the response
						// never shares buffers with the objects returned by the database layer.
						updateFileDecryptionData.FileDecryptionData[j].FileDigest = new byte[fileDecryptionKey.FileDigest.Length];
						fileDecryptionKey.FileDigest.CopyTo(updateFileDecryptionData.FileDecryptionData[j].FileDigest, 0);

						updateFileDecryptionData.FileDecryptionData[j].DecryptionKey = new byte[fileDecryptionKey.DecryptionKey.Length];
						fileDecryptionKey.DecryptionKey.CopyTo(updateFileDecryptionData.FileDecryptionData[j].DecryptionKey, 0);
						j++;
					}

					decryptionData.UpdateFileDecryptionData[i] = new ServerSyncUpdateFileDecryption();
					decryptionData.UpdateFileDecryptionData[i] = updateFileDecryptionData;
					i++;
				}
			}
			catch (Exception)
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_EXCEPTION_OCCURED, "Exception occured.");
			}

			return decryptionData;
		}
		#endregion

		#region ValidateRequest
		/// <summary>
		/// Validates the cookie and checks the validity of the update ids sent.
		/// </summary>
		/// <param name="cookie">The cookie previously generated for the client.</param>
		/// <param name="updateIds">Contains the collection of UpdateIdentity.</param>
		public static void ValidateRequest(Cookie cookie, UpdateIdentity[] updateIds)
		{
			// A null cookie is rejected first, before cookie.EncryptedData is read.
			if (cookie == null)
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE, "Error while validating cookie.");
			}

			// A null or empty id list is an invalid parameter.
			if (updateIds == null || updateIds.Count() <= 0)
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid total number of update ids.");
			}

			// Every failure in this block ends in the catch and is reported as an invalid cookie.
			try
			{
				ERROR_CODE errCode;
				CookieHandler oldCookieHandler = CookieHandler.DeserializCookieData(cookie.EncryptedData);

				if (!oldCookieHandler.ValidateUSSCookie(out errCode))
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE, "Error while validating cookie.");
				}
			}
			catch
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE, "Error while validating cookie.");
			}

		}
		#endregion

		#endregion
	}
	#endregion

	#region GetAuthConfigImpl
	/// <summary>
	/// Contains methods to handle the GetAuthConfig call.
	/// </summary>
	public class GetAuthConfigImpl
	{
		#region Methods

		#region GetAuthConfig
		/// <summary>
		/// Called when the soap fault invoker invokes the interface method.
		/// </summary>
		/// <returns>ServerAuthConfig which holds the AuthInfo array.Each element contains PlugInID and ServiceUrl.</returns>
		public static ServerAuthConfig GetAuthConfig()
		{
			ValidateRequest();

			ServerAuthConfig authConfig = new ServerAuthConfig();
			// Exactly one auth plug-in is advertised. Clients use its PlugInID and ServiceUrl to
			// obtain the authorization cookie that GetCookie expects.
			authConfig.AuthInfo = new AuthPlugInInfo[1];
			authConfig.AuthInfo[0] = new AuthPlugInInfo();
			authConfig.AuthInfo[0].PlugInID = ServerConfig.PLUGIN_ID;
			authConfig.AuthInfo[0].ServiceUrl = ServerConfig.SERVICE_URL;
			authConfig.AuthInfo[0].Parameter = null;

			return authConfig;
		}
		#endregion

		#region ValidateRequest
		/// <summary>
		/// Check the validity of the request.
		/// </summary>
		private static void ValidateRequest()
		{
		}
		#endregion

		#endregion
	}
	#endregion

	#region GetCookieImpl
	/// <summary>
	/// Contains methods to handle GetCookie call.
	/// </summary>
	public class GetCookieImpl
	{
		#region Methods

		#region GetCookie
		/// <summary>
		/// Called when the soap fault invoker invokes the interface method.
		/// </summary>
		/// <param name="authCookies">The AuthorizationCookie array.</param>
		/// <param name="oldCookie">The Cookie class.</param>
		/// <returns>Cookie that consists of the expiration and encrypted data.</returns>
		public static Cookie GetCookie(AuthorizationCookie[] authCookies, Cookie oldCookie, string protocolVersion)
		{
			// Validation guarantees there is exactly one auth cookie, that it deserializes and
			// validates, and that the protocol version parses with major version 1. The indexing
			// into authCookies[0] below relies on this.
			ValidateRequest(authCookies, protocolVersion);

			Cookie cookie;
			byte[] EncryptedData;
			// The auth cookie is deserialized a second time here. Only its client DNS name and
			// client id carry over into the new session cookie.
			CookieHandler oldCookieHandler = CookieHandler.DeserializCookieData(authCookies[0].CookieData);
			CookieHandler generatedCookieHandler = new CookieHandler(COOKIE_TYPE.COOKIETYPE_COOKIE, oldCookieHandler.ClientDns, oldCookieHandler.ClientIDGuid);
			// The client's protocol version is stored inside the encrypted cookie. GetConfigData
			// and GetUpdateData later read it back from there and require major version 1.
			generatedCookieHandler.ClientProtocolVersion = protocolVersion;
			cookie = new Cookie();
			// The lifetime is 24 hours from now, as the cookie's own expiry, computed in local time
			// and then converted to UTC for the response.
			cookie.Expiration = DateTime.Now.AddHours(24);
			cookie.Expiration = cookie.Expiration.ToUniversalTime();

			if (!generatedCookieHandler.GetSerializedCookieData(out EncryptedData))
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_UNKNOWN, "Server fault.");
			}

			cookie.EncryptedData = EncryptedData;
			return cookie;
		}
		#endregion

		#region ValidateRequest
		/// <summary>
		/// Validates the incoming request.
		/// </summary>
		/// <param name="authCookies">The AuthorizationCookie array.</param>
		/// <param name="strProtocolVersion">Client's protocol version.</param>
		private static void ValidateRequest(AuthorizationCookie[] authCookies, String strProtocolVersion)
		{
			// Both values are required. oldCookie is never checked or used, so it may be null.
			if (authCookies == null || strProtocolVersion == null)
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid parameters passed.");
			}
			// The protocol requires exactly one authorization cookie. An empty array and an array
			// with several cookies are both rejected.
			if (1 != authCookies.Count())
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "MUST contain exactly one AuthorizationCookie element.");
			}

			ERROR_CODE errCode;
			CookieHandler oldCookieHandler = null;
			try
			{
				// A cookie that cannot be deserialized gets the same fault as one that fails
				// validation. In both cases the client must restart the protocol.
				oldCookieHandler = CookieHandler.DeserializCookieData(authCookies[0].CookieData);
			}
			catch
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_AUTH_COOKIE, "The authorization cookie submitted by the DSS is not valid. The DSS MUST restart the protocol from the beginning.");
			}
			if (!oldCookieHandler.ValidateUSSCookie(out errCode))
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_AUTH_COOKIE, "The authorization cookie submitted by the DSS is not valid. The DSS MUST restart the protocol from the beginning.");
			}
			System.Version version = null;
			try
			{
				// System.Version needs at least "major.minor". For example, "1.20" gives Major 1
				// and is accepted, while "2.0" has Major 2. A plain "1" or text that is not a
				// number throws and lands in the catch.
				version = new System.Version(strProtocolVersion);
			}
			catch
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Protocol version MUST be of the format 'x.y'.");
			}
			if (1 != version.Major)
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INCOMPATIBLE_PROTOCOL_VERSION, "Protocol major version must be 1.");
			}
		}
		#endregion

		#endregion
	}
	#endregion

	#region GetConfigDataImpl
	/// <summary>
	/// Contains methods to handle the GetConfigData call.
	/// </summary>
	public class GetConfigDataImpl
	{
		#region Data_Members

		internal const string STR_INTERNAL_SERVER_ERR = "PELVEMEX: Internal server error.";

		#endregion

		#region Methods

		#region GetConfigData
		/// <summary>
		/// Called when the soap fault invoker invokes the interface method.
		/// </summary>
		/// <param name="cookie">The cookie previously generated for the client.</param>
		/// <returns>ServerSyncConfigData containing the configuration settings and the language updates.</returns>
		public static ServerSyncConfigData GetConfigData(Cookie cookie, string strConfigAnchor)
		{
			// Validation rejects a null cookie, a cookie that fails to decode or validate, and a
			// protocol version stored in the cookie whose major number is not 1.
			ValidateRequest(cookie);

			uint errorCode;

			ServerSyncConfigData configData = new ServerSyncConfigData();
			configData.CatalogOnlySync = false;
			configData.LazySync = true;
			configData.ServerHostsPsfFiles = false;
			// Reading these properties may trigger the database load in ServerConfig. If that load
			// fails, its SOAP fault reaches the client and no configuration data is returned.
			configData.MaxNumberOfUpdatesPerRequest = ServerConfig.MAX_UPDATES_PER_REQUEST;
			configData.ProtocolVersion = ServerConfig.SERVER_SERVER_PROTOCOL_VERSION;
			configData.MaxNumberOfComputerIdsInRequest = ServerConfig.MAX_NUMBER_OF_COMPUTER_IDS_IN_REQUEST_FIELD;
			configData.MaxNumberOfDriverSetsPerRequest = ServerConfig.MAX_NUMBER_OF_DRIVER_SETS_IN_REQUEST_FIELD;
			configData.MaxNumberOfPnpHardwareIdsInRequest = ServerConfig.MAX_NUMBER_OF_PNP_HARDWARE_IDS_IN_REQUEST_FIELD;
			configData.MaxUpdatesPerRequestInGetUpdateDecryptionData = ServerConfig.MAX_UPDATES_PER_REQUEST_IN_GET_UPDATE_DECRYPTION_DATA_FIELD;

			// The new anchor is taken before the language query, so changes made while the query
			// runs are picked up on the next call and not skipped. The anchor uses
			// DateTime.ToString, which depends on the current culture. DateTime.Parse reads it
			// back with the same culture when the client returns it.
			DateTime dtTemp = DateTime.Now.ToUniversalTime();
			configData.NewConfigAnchor = dtTemp.ToString();

			LANGUAGE_INFO[] LanguagesArray;
			using (DBProvider dbProvider = new DBProvider())
			{
				// With no anchor, time_t 0 is used as the cutoff, so all languages are returned.
				// With an anchor, only languages changed after that time are returned.
				if (string.IsNullOrEmpty(strConfigAnchor))
				{
					dtTemp = PMUtility.time_t2DateTime(0);
				}
				else
				{
					// An unparsable anchor throws here. The web method turns that into a generic
					// internal-server-error fault.
					dtTemp = DateTime.Parse(strConfigAnchor);
				}

				if (!dbProvider.GetAllLanguages(dtTemp, out LanguagesArray, out errorCode))
				{
					SoapFault.ThrowSoapFault((ERROR_CODE)errorCode, STR_INTERNAL_SERVER_ERR);
				}
			}

			// An empty language array gives an empty LanguageUpdateList, not a fault.
			configData.LanguageUpdateList = new ServerSyncLanguageData[LanguagesArray.Count()];

			for (int i = 0; i < LanguagesArray.Count(); i++)
			{
				configData.LanguageUpdateList[i] = new ServerSyncLanguageData();
				configData.LanguageUpdateList[i].Enabled = LanguagesArray.ElementAt(i).bIsEnabled;
				configData.LanguageUpdateList[i].LanguageID = LanguagesArray.ElementAt(i).iLanguageId;
				configData.LanguageUpdateList[i].LongLanguage = LanguagesArray.ElementAt(i).strLongLang;
				configData.LanguageUpdateList[i].ShortLanguage = LanguagesArray.ElementAt(i).strShortLang;
			}

			return configData;
		}
		#endregion

		#region ValidateRequest
		/// <summary>
		/// Validates the incoming request.
		/// </summary>
		/// <param name="cookie">The cookie previously generated for the client.</param>
		public static void ValidateRequest(Cookie cookie)
		{
			if (cookie == null)
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE, "Error while validating cookie.");
			}

			ERROR_CODE errCode;
			Version clientProtocolVersion;
			// Decode and validation failures both surface as invalid-cookie faults. Parsing the
			// protocol version below depends on this step having succeeded.
			CookieHandler cookieHandler = null;
			try
			{
				cookieHandler = CookieHandler.DeserializCookieData(cookie.EncryptedData);
				if (!cookieHandler.ValidateUSSCookie(out errCode))
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE, "Error while validating cookie.");
				}
			}
			catch
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE, "Error while validating cookie.");
			}

			clientProtocolVersion = null;
			try 
			{
                // Cookies issued by GetCookie carry the client's protocol version. A missing or
                // malformed value is reported as an invalid parameter.
                clientProtocolVersion = new System.Version(cookieHandler.ClientProtocolVersion);
			}
			catch 
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Invalid protocol version format.");
			}
            if (1 != clientProtocolVersion.Major)
            {
                SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_PROTOCOL_VERSON, "Invalid protocol version.");
            }
		}
		#endregion

		#endregion
	}
	#endregion

	#region GetRevisionIdListImpl
	/// <summary>
	/// Contains methods to handle the GetRevisionIdList call.
	/// </summary>
	internal class GetRevisionIdListImpl
	{
		#region Data_Members

		internal const string STR_INTERNAL_SERVER_ERR = "PELVEMEX: Internal server error.";

		#endregion

		#region Methods

		#region GetRevisionIdList
		/// <summary>
		/// Called when the soap fault invoker invokes the interface method.
		/// </summary>
		/// <param name="cookie">The cookie previously generated for the client.</param>
		/// <param name="filter">Holds the filter parameters.</param>
		/// <returns>RevisionIdList element which holds the array of UpdateIdentity of the updates that are to be downloaded by the client.</returns>
		public static RevisionIdList GetRevisionIdList(Cookie cookie, ServerSyncFilter filter)
		{
			ValidateRequest(cookie, filter);

			// The anchor is taken before the database query, so revisions written during the query
			// fall after it and are returned on the next sync instead of being missed.
			DateTime dtTemp = DateTime.Now.ToUniversalTime();
			string strRequestAnchor;
			strRequestAnchor = dtTemp.ToString();
			RevisionIdList RevisonIdList;

			// When GetConfig is set, configuration revisions are returned and the language,
			// classification and category filters are ignored.
			if (filter.GetConfig == true)
			{
				if (!GetConfigRevisionIds(filter.Anchor, out RevisonIdList))
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_UNKNOWN, STR_INTERNAL_SERVER_ERR);
				}
			}
			else if (!GetSoftwareRevisionIds(filter, out RevisonIdList))
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_UNKNOWN, STR_INTERNAL_SERVER_ERR);
			}
			// The anchor is set on whichever list was built. The client sends it back as
			// filter.Anchor on its next call.
			RevisonIdList.Anchor = strRequestAnchor;
			return RevisonIdList;
		}
		#endregion

		#region GetConfigRevisionIds
		/// <summary>
		/// Retrieves the configuration updates.
		/// </summary>
		/// <param name="strAnchor">The date time stamp of the last request.</param>
		/// <param name="RevisonIdInfoList">The RevisionIdList to be sent to the client.</param>
		/// <returns>Message - Success or failure.</returns>
		private static bool GetConfigRevisionIds(string strAnchor, out RevisionIdList RevisonIdInfoList)
		{
			try
			{
				long time_t;
				// With no anchor, the cutoff is time_t 0, so all configuration revisions are
				// returned.
				if (string.IsNullOrEmpty(strAnchor))
				{
					time_t = 0;
				}
				else
				{
					// The anchor was already checked for parseability in ValidateRequest. Any
					// exception here, including one from the database, still makes the method
					// return false rather than throw.
					DateTime dt = DateTime.Parse(strAnchor);
					time_t = PMUtility.DateTime2time_t(dt);
				}
				UpdateIdentity[] UpdateIDList;
				using (DBProvider dbProvider = new DBProvider())
				{
					if (!dbProvider.GetConfigSyncData(time_t, out UpdateIDList))
					{
						RevisonIdInfoList = null;
						return false;
					}
				}
				RevisonIdInfoList = new RevisionIdList();
				RevisonIdInfoList.NewRevisions = UpdateIDList;
			}
			catch (Exception)
			{
				RevisonIdInfoList = null;
				return false;
			}
			return true;
		}
		#endregion

		#region GetSoftwareRevisionIds
		/// <summary>
		/// Returns the software updates.
		/// </summary>
		/// <param name="SyncFilter">The filter to select the updates according to language and classification/category.</param>
		/// <param name="RevisonIdList">The RevisionIdList to be sent to the client.</param>
		/// <returns>Message - Success or failure.</returns>
		private static bool GetSoftwareRevisionIds(ServerSyncFilter SyncFilter, out RevisionIdList RevisonIdList)
		{
			UpdateIdentity[] UpdateIDList;
			// Unlike GetConfigRevisionIds, exceptions here are not caught. They reach the web
			// method and become a generic internal-server-error fault.
			using (DBProvider dbProvider = new DBProvider())
			{
				if (!dbProvider.GetSoftwareSyncData(SyncFilter, out UpdateIDList))
				{
					RevisonIdList = null;
					return false;
				}
			}

			RevisonIdList = new RevisionIdList();
			RevisonIdList.NewRevisions = UpdateIDList;
			return true;
		}
		#endregion

		#region ValidateRequest
		/// <summary>
		/// Validates the incoming request.
		/// </summary>
		/// <param name="cookie">The cookie previously generated for the client.</param>
		/// <param name="filter">Holds the filter parameters.</param>
		private static void ValidateRequest(Cookie cookie, ServerSyncFilter filter)
		{
			if (cookie == null)
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE, "Error while validating cookie.");
			}

			if (filter == null)
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Error while validating filter.");
			}
			ERROR_CODE errCode;
			// Unlike GetConfigData, a cookie that fails to decode is not caught here. That
			// exception reaches the web method and is reported as an internal server error, not as
			// an invalid cookie.
			CookieHandler cookieHandler = CookieHandler.DeserializCookieData(cookie.EncryptedData);
			if (!cookieHandler.ValidateUSSCookie(out errCode))
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE, "PELVEMEX: Cookie validation failed");
			}

			// A software sync needs at least one language.
			if (filter.GetConfig == false)
			{
				if (filter.Languages == null || filter.Languages.Length == 0)
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "PELVEMEX: Invalid input.");
				}
				// Classifications and categories must be given together or both omitted. For
				// example, categories with no classifications is rejected.
				if ((((filter.Classifications != null) && (filter.Classifications.Length != 0)) || ((filter.Categories != null) && (filter.Categories.Length != 0))))
				{
					if ((filter.Classifications == null) || (filter.Classifications.Length == 0) || (filter.Categories == null) || (filter.Categories.Length == 0))
					{
						SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "PELVEMEX: Invalid input.");
					}
				}
			}

			//Check anchor
			if (!string.IsNullOrEmpty(filter.Anchor))
			{
				try
				{
					DateTime dt = DateTime.Parse(filter.Anchor);
				}
				catch (Exception)
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "PELVEMEX: Invalid anchor.");
				}
			}
		}
		#endregion

		#endregion
	}
	#endregion

	#region GetUpdateDataImpl
	/// <summary>
	/// Contains methods to handle the GetUpdateData call.
	/// </summary>
	internal class GetUpdateDataImpl
	{
		#region Methods

		#region GetUpdateData
		/// <summary>
		/// Called when the soap fault invoker invokes the interface method.
		/// </summary>
		/// <param name="cookie">The cookie previously generated for the client.</param>
		/// <param name="updateIds">Contains the collection of UpdateIdentity.</param>
		/// <returns>ServerUpdateData.</returns>
		public static ServerUpdateData GetUpdateData(Cookie cookie, UpdateIdentity[] updateIds)
		{
			ValidateRequest(cookie, updateIds);
			uint errorCode;
			ServerUpdateData update;
			using (DBProvider dbProvider = new DBProvider())
			{
				update = new ServerUpdateData();

				// updateIds is passed by ref, so the database layer may replace the array. The
				// update data comes back through the out parameter, which overwrites the instance
				// created above.
				if (!dbProvider.GetServerUpdateData(ref updateIds, out update, out errorCode))
				{
					SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INTERNAL_SERVER_ERROR, "Sever error");
				}
			}
			return update;
		}
		#endregion

		#region ValidateRequest
		/// <summary>
		/// Validates the incoming request.
		/// </summary>
		/// <param name="cookie">The cookie previously generated for the client.</param>
		/// <param name="updateIds">Contains the collection of UpdateIdentity.</param>
		private static void ValidateRequest(Cookie cookie, UpdateIdentity[] updateIds)
		{
			ERROR_CODE errCode;
			// A null cookie or one that cannot be decoded throws here without being caught. The
			// web method then reports it as an internal server error.
			CookieHandler cookieHandler = CookieHandler.DeserializCookieData(cookie.EncryptedData);
			if (!cookieHandler.ValidateUSSCookie(out errCode))
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE, "PELVEMEX: Cookie validation failed");
			}

			System.Version clientProtocolVersion = null;
			try
			{
				// The protocol version comes from the cookie, where GetCookie stored it. Major
				// must be 1.
				clientProtocolVersion = new System.Version(cookieHandler.ClientProtocolVersion);
			}
			catch
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "Protocol version MUST be of the format 'x.y'.");
			}
			if (1 != clientProtocolVersion.Major)
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INCOMPATIBLE_PROTOCOL_VERSION, "Protocol major version must be 1.");
			}

			// The per-request limit comes from the database. A null updateIds throws here and
			// becomes an internal server error.
			if (updateIds.Count() > ServerConfig.MAX_UPDATES_PER_REQUEST)
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "PELVEMEX: Invalid input param.");
			}
			try
			{
				// Each StrUpdateID must parse as a Guid. A null or malformed id rejects the whole
				// request with an invalid-parameter fault.
				foreach (UpdateIdentity updateID in updateIds)
				{
					Guid updateGuid = Guid.Parse(updateID.StrUpdateID);
				}
			}
			catch
			{
				SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER, "PELVEMEX: Invalid input param.");
			}
		}
		#endregion

		#endregion
	}
	#endregion
}
