/*
 * Declares the HTTP interface of a WCF web service and the small enums that go with it. Each
 * operation in IPMInterface binds an HTTP verb and a URI template to a method. The two operations
 * with an anchor read a 64-bit number from the query string, the other GETs take no input, and
 * every POST takes one value deserialized from the request body. Replies are JSON except for
 * GetTokenCache, which answers in XML. The enums fix the numbers used for setting kinds, token
 * grant and pulse outcomes, and uninstall reasons.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;  //for HttpStatusCode
using System.Xml;
using System.Collections.Generic; //for lists
using PELVEMEX.Logging;
using PELVEMEX.Data;
using PELVEMEX.EPSWebTypes;
using System.Windows.Forms;
using Microsoft.Win32;
using PMTypes;
using Microsoft.Web.Administration;
using System.Web.Script.Serialization;
using System.DirectoryServices.AccountManagement;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Microsoft.Win32.TaskScheduler;

namespace pmintsrv
{
    /// <summary>
    /// ServiceContract exposes the interface to WCF. The WebInvoke and WebGet attributes are read
    /// by the web HTTP behavior, which routes each request by its verb and UriTemplate rather than
    /// by method name.
    /// </summary>
    [ServiceContract]
    public interface IPMInterface
    {
        /// <summary>
        /// The anchor query value fills the {Anchor} variable, which binds to the Anchor parameter
        /// by name and is converted to a 64-bit integer before the method runs.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                UriTemplate = "GetPatchSyncHistory?anchor={Anchor}",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        LastSyncInfo GetPatchSyncHistory(Int64 Anchor);

        /// <summary>
        /// Takes no input, and the route StartPatchSync differs from the method name
        /// StartWUPatchSync, so clients must call the URI text, not the method name.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                UriTemplate = "StartPatchSync",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult StartWUPatchSync();

        /// <summary>
        /// WebGet is shorthand for WebInvoke with Method GET, so this behaves like the other GET
        /// operations, and its route also drops the WU from the method name.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "StopPatchSync",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult StopWUPatchSync();

        /// <summary>
        /// Bare body style means the JSON body is deserialized directly into one AdminSettings
        /// object with no wrapper. WCF allows only one body parameter under Bare, so a second
        /// parameter needs Wrapped style or a place in the URI.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "SetAdminPMSettings",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult SetAdminPMSettings(AdminSettings AdminSettings);

        [OperationContract]
        [WebInvoke(Method = "GET",
                UriTemplate = "RemoveOldPort",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult RemoveOldPort();

        /// <summary>
        /// Uses the same anchor binding as GetPatchSyncHistory. A non-numeric anchor cannot be
        /// converted to Int64 and is rejected before this method is called.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                UriTemplate = "GetPatchSyncSettings?anchor={Anchor}",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        SyncSettings GetPatchSyncSettings(Int64 Anchor);

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "DownloadPatches",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult DownloadPatches(DownloadUpdateInfo DownloadUpdtInfo);

        /// <summary>
        /// An array also works as a bare body: the request body is a JSON array of UpdateIdentity
        /// objects, not an object that holds one.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "StopPatchDownload",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult StopPatchDownload(UpdateIdentity[] UpdateIds);

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "GetServerSettings",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        PMServerSettings GetServerSettings(EPSServerInfo EpsServInfo);

        /// <summary>
        /// Uses POST, so the EPS_PM_IDS argument comes from the request body rather than from the
        /// URI.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "IsOnline",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        ServerStatus IsOnline(EPS_PM_IDS EpsPmIds);

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "GetPatchMetadata",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        PMUpdateInformation[] GetPatchMetadata(PMUpdateIDs UpdateIds);

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "NotifyDownloadStatus",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult NotifyDownloadStatus(UpdateDownloadStatus[] UpdtDownloadResult);

        [OperationContract]
        [WebInvoke(Method = "GET",
                UriTemplate = "NotifyPMUninstall",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult NotifyPMUninstall();

        [OperationContract]
        [WebInvoke(Method = "GET",
               UriTemplate = "NotifySyncCompleted",
               ResponseFormat = WebMessageFormat.Json,
               BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult NotifySyncCompleted();

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "SetPatchSyncFilters",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult SetPatchSyncFilters(SyncStartConfig SyncSettings);

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "GetPatchIdList",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        MetadataUpdateIdList GetPatchIdList(MetadataSyncFilter MetadataFilter);

        /// <summary>
        /// The JSON serializer writes a Guid return value as a quoted string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                UriTemplate = "GetServerId",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        Guid GetServerId();

        [OperationContract]
        [WebInvoke(Method = "GET",
                UriTemplate = "GetVersionInfo",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        ServerVersionInfo GetVersionInfo();

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "RemoveClientInfo",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult RemoveClientInfo(EPSBasicInfo EpsServInfo);

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "SetEPSLicenseInfo",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult SetEPSLicenseInfo(ProductLicenseInfo EPSLicenseInfo);

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "UpdateSettings",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        WebApiResult UpdateSettings(GenericSettings Settings);

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "GetOpToken",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        web_op_token GetOpToken(op_token_param Token);

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "TokenPulse",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        token_pulse_response TokenPulse(token_pulse_type PulseType);

        /// <summary>
        /// The only operation with Xml as ResponseFormat, so a client that parses every reply as
        /// JSON cannot read this one.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET",
                UriTemplate = "GetTokenCache",
                ResponseFormat = WebMessageFormat.Xml,  //use xml format for call be calld via a browser
                BodyStyle = WebMessageBodyStyle.Bare)]
        token_cache_response GetTokenCache();

        [OperationContract]
        [WebInvoke(Method = "GET",
                UriTemplate = "GetPMServerProtocolVersion",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        version_info GetPMServerProtocolVersion();

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "DownloadPatchesWithStatus",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        UpdateIdentityStatus[] DownloadPatchesWithStatus(DownloadUpdateInfo DownloadUpdtInfo);

        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "GetEulaInformation",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        UpdateEulaURLInfo[] GetEulaInformation(UpdateIdentity[] UpdateIDs);

        /// <summary>
        /// Returns a bare bool, which the JSON formatter writes as the literal true or false with
        /// no surrounding object.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",
                UriTemplate = "UpdateEulaStatus",
                ResponseFormat = WebMessageFormat.Json,
                BodyStyle = WebMessageBodyStyle.Bare)]
        bool UpdateEulaStatus(UpdateIDEulaStatus[] UpdateID);
    }

    /*
     * Note: All pmapi functions must be handled through enum apis. So not entering any direct return values below this line.
     */
    public enum SETTING_TYPE
    {
        /// <summary>
        /// Invalid takes 0, the default for an unset field, and USS_Change takes 1.
        /// </summary>
        Invalid,
        USS_Change
    };

    public enum TOKEN_GRANT_TYPE
    {
        /// <summary>
        /// Values are explicit, so reordering the members does not change their numbers, and 0, the
        /// default, is the invalid grant.
        /// </summary>
        TOKEN_GRANT_TYPE_INVALID = 0,
        TOKEN_GRANT_TYPE_ACCEPTED = 1,
        TOKEN_GRANT_TYPE_WAIT = 2,
        TOKEN_GRANT_TYPE_FAILED = 3
    };

    public enum TOKEN_PULSE_TYPE
    {
        /// <summary>
        /// As with the grant type, 0 is the invalid default, and ALIVE and DEAD are fixed at 1 and
        /// 2.
        /// </summary>
        TOKEN_PULSE_TYPE_INVALID = 0,
        TOKEN_PULSE_TYPE_ALIVE = 1,
        TOKEN_PULSE_TYPE_DEAD = 2
    }

    public enum TOKEN_PULSE_RESPONSE
    {
        /// <summary>
        /// ERROR is 0, so a response field that was never set reads as an error rather than OK.
        /// </summary>
        TOKEN_PULSE_RESPONSE_ERROR = 0,
        TOKEN_PULSE_RESPONSE_OK = 1,
        TOKEN_PULSE_RESPONSE_REFRESHED = 2
    }

    public enum UninstallReason
    {
        /// <summary>
        /// Starts at 1, so default(UninstallReason), which is 0, matches no named member and
        /// Enum.IsDefined rejects it.
        /// </summary>
        Uninstall = 1,
        RemovedFromEPS = 2
    }
}
