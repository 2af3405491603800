/*
 * Converts internal error codes into SOAP faults for callers of the web service, and provides a
 * write-only serializer for fault detail XML. ThrowSoapFault picks, per ERROR_CODE, a
 * client-facing error name, a default message and whether the fault is blamed on the client or the
 * server, then assembles a detail element and throws. FaultDetailSerializer writes only the child
 * content of an XmlNode it is given; its read members throw and its start and end members write
 * nothing.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;

using PELVEMEX.Data;
using PELVEMEX.Logging;

namespace PELVEMEX.SoapFault
{
    /// <summary>
    /// Turns an internal ERROR_CODE into a SoapException whose detail element carries a client
    /// error name, a message, a fresh ID and, when available, the SOAP action.
    /// </summary>
    public class SoapFault
    {
        /// <summary>
        /// These names become the text of the detail's ErrorCode element; several internal codes
        /// share one name, e.g. four codes all become InvalidParameter, so a client tells them
        /// apart only by the Message text.
        /// </summary>
        internal const string FAULT_INVALID_PARAMETER = "InvalidParameter";
        internal const string FAULT_INVALID_COOKIE = "InvalidCookie";
        internal const string FAULT_CONFIG_CHANGED = "ConfigChanged";
        internal const string FAULT_REGISTRATION_REQUIRED = "RegistrationRequired";
        internal const string FAULT_SERVER_CHANGED = "ServerChanged";
        internal const string FAULT_INTERNAL_SERVER_ERROR = "InternalServerError";
        internal const string FAULT_COOKIE_EXPIRED = "CookieExpired";
        internal const string FAULT_INVALID_AUTH_COOKIE = "InvalidAuthorizationCookie";
        internal const string FAULT_REGISTRATION_NOT_REQUIRED = "RegistrationNotRequired";
        internal const string FAULT_SERVER_BUSY = "ServerBusy";
        internal const string FAULT_FILE_LOC_CHANGED = "FileLocationChanged";
        internal const string FAULT_INCOMPATIBLE_PROTOCOL_VERSION = "IncompatibleProtocolVersion";

   
        /// <summary>
        /// Never returns normally: every path ends in a thrown SoapException. strFaultMsg must not
        /// be null, because its Length is read before any null check.
        /// </summary>
        internal static void ThrowSoapFault(ERROR_CODE ErrorCode, string strFaultMsg)
        {
            #region Map internal Error Code to Soap Code.

            // All three are assigned in every switch branch, default included, so they are
            // definitely set after the switch.
            string strFmtFaultMsg;
            string strClientErrorName;
            XmlQualifiedName FaultCode;

            // Client-caused codes get ClientFaultCode; server busy, memory, sync, missing method
            // and unlisted codes get ServerFaultCode.
            switch (ErrorCode)
            {
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER:
                    strClientErrorName = FAULT_INVALID_PARAMETER;
                    strFmtFaultMsg = "Invalid request parameter.";
                    FaultCode = SoapException.ClientFaultCode;
                    break;

                // A bad protocol version is reported as InvalidParameter; the separate
                // IncompatibleProtocolVersion name comes only from the code handled at the end of
                // the switch.
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_PROTOCOL_VERSON:
                    strClientErrorName = FAULT_INVALID_PARAMETER;
                    strFmtFaultMsg = "Invalid protocol version specified.";
                    FaultCode = SoapException.ClientFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_INVALID_FILE_DIGEST:
                    strClientErrorName = FAULT_INVALID_PARAMETER;
                    strFmtFaultMsg = "Invalid file digest specified.";
                    FaultCode = SoapException.ClientFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_DRIVER_SYNC_NO_SYSINFO:
                    strClientErrorName = FAULT_INVALID_PARAMETER;
                    strFmtFaultMsg = "SystemSpecification missing while synchronizing driver updates.";
                    FaultCode = SoapException.ClientFaultCode;
                    break;

               case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_AUTH_COOKIE:
                    strClientErrorName = FAULT_INVALID_AUTH_COOKIE;
                    strFmtFaultMsg = "Invlid authorization cookie.";
                    FaultCode = SoapException.ClientFaultCode;
                    break;

               case ERROR_CODE.ERROR_PELVEMEX_FAULT_COOKIE_EXPIRED:
                    strClientErrorName = FAULT_COOKIE_EXPIRED;
                    strFmtFaultMsg = "Cookie expired.";
                    FaultCode = SoapException.ClientFaultCode;
                    break;

               case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE:
                    strClientErrorName = FAULT_INVALID_COOKIE;
                    strFmtFaultMsg = "Cookie validation failed.";
                    FaultCode = SoapException.ClientFaultCode;
                    break;

               case ERROR_CODE.ERROR_PELVEMEX_REGISTRATION_NOT_REQUIRED:
                    strClientErrorName = FAULT_REGISTRATION_NOT_REQUIRED;
                    strFmtFaultMsg = "Registration not required.";
                    FaultCode = SoapException.ClientFaultCode;
                    break;

               case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CONFIG_CHANGED:
                    strClientErrorName = FAULT_CONFIG_CHANGED;
                    strFmtFaultMsg = "Server config changed.";
                    FaultCode = SoapException.ClientFaultCode;
                    break;

               case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CHANGED:
                    strClientErrorName = FAULT_SERVER_CHANGED;
                    strFmtFaultMsg = "Server changed.";
                    FaultCode = SoapException.ClientFaultCode;
                    break;

                // Server busy keeps its own name but counts as a server fault, unlike the cookie
                // and registration cases above.
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_BUSY:
                    strClientErrorName = FAULT_SERVER_BUSY;
                    strFmtFaultMsg = "Server is busy.";
                    FaultCode = SoapException.ServerFaultCode;
                    break;

                // This code and the next two all surface as InternalServerError and differ only in
                // their message.
                case ERROR_CODE.ERROR_PELVEMEX_MEMORY_ALLOCATION_FAIL:
                    strClientErrorName = FAULT_INTERNAL_SERVER_ERROR;
                    strFmtFaultMsg = "Server out of memory fault.";
                    FaultCode = SoapException.ServerFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_SYNC_NOT_DONE:
                    strClientErrorName = FAULT_INTERNAL_SERVER_ERROR;
                    strFmtFaultMsg = "Update metadata sync not done.";
                    FaultCode = SoapException.ServerFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_SOAP_NO_METHOD:
                    strClientErrorName = FAULT_INTERNAL_SERVER_ERROR;
                    strFmtFaultMsg = "Requested method not implemented.";
                    FaultCode = SoapException.ServerFaultCode;
                    break;

               case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INCOMPATIBLE_PROTOCOL_VERSION:
                    strClientErrorName = FAULT_INCOMPATIBLE_PROTOCOL_VERSION;
                    strFmtFaultMsg = "Major Version MUST be '1'.";
                    FaultCode = SoapException.ClientFaultCode;
                    break;
                // Unlisted codes land here; concatenation inserts the enum's name, or its number
                // if the value has no name, e.g. an unnamed value 7 gives "ErrorCode(7)".
                default:
                    strClientErrorName = FAULT_INTERNAL_SERVER_ERROR;
                    strFmtFaultMsg = "Internal server error ErrorCode(" + ErrorCode + ")";
                    FaultCode = SoapException.ServerFaultCode;
                    break;
            }

            #endregion

            // Only an empty caller message is replaced; a non-empty one goes into the detail
            // Message element, while the exception's own message at the throw always remains the
            // default text for the code.
            if (strFaultMsg.Length == 0)
            {
                strFaultMsg = strFmtFaultMsg;
            }

            // The document serves only as a node factory; the detail node is never added to it.
            var faultDocument = new XmlDocument();

            // Taking name and namespace from SoapException.DetailElementName marks this node as
            // the fault's detail element.
            var details = faultDocument.CreateNode(XmlNodeType.Element, SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);

            // ErrorCode, Message and ID all share that namespace.
            var detailsPart1 = faultDocument.CreateNode(XmlNodeType.Element, "ErrorCode", SoapException.DetailElementName.Namespace);
            var detailPart1Text = faultDocument.CreateNode(XmlNodeType.Text, null, null);
            detailPart1Text.Value = strClientErrorName;
            detailsPart1.AppendChild(detailPart1Text);
            details.AppendChild(detailsPart1);

            var detailsPart2 = faultDocument.CreateNode(XmlNodeType.Element, "Message", SoapException.DetailElementName.Namespace);
            // detailPart1Text is reused for each new text node; every node is appended before the
            // variable is reassigned, so earlier ones stay in place.
            detailPart1Text = faultDocument.CreateNode(XmlNodeType.Text, null, null);
            detailPart1Text.Value = strFaultMsg;
            detailsPart2.AppendChild(detailPart1Text);
            details.AppendChild(detailsPart2);

            var detailsPart3 = faultDocument.CreateNode(XmlNodeType.Element, "ID", SoapException.DetailElementName.Namespace);
            // A new GUID per throw gives each fault a distinct ID, even for the same code and
            // message.
            string strClientSOAPFaultID = Guid.NewGuid().ToString();
            detailPart1Text = faultDocument.CreateNode(XmlNodeType.Text, null, null);
            detailPart1Text.Value = strClientSOAPFaultID;
            detailsPart3.AppendChild(detailPart1Text);
            details.AppendChild(detailsPart3);

            // Outside an HTTP request there is no context: the Method element is skipped and the
            // actor becomes an empty string.
            var context = HttpContext.Current;
            if (context != null)
            {
                // Request headers are looked up case-insensitively, so "SOAPAction" matches;
                // without such a header no Method element is added.
                string strMethod = context.Request.Headers["soapaction"];
                string strAbsoluteUri = context.Request.Url.AbsoluteUri;

                if (strMethod != null)
                {
                    // Unlike the three elements above, Method is created with no namespace.
                    var detailsPart4 = faultDocument.CreateNode(XmlNodeType.Element, "Method", null);
                    var detailPart4Text = faultDocument.CreateNode(XmlNodeType.Text, null, null);
                    detailPart4Text.Value = strMethod;
                    detailsPart4.AppendChild(detailPart4Text);
                    details.AppendChild(detailsPart4);

                }
            }
            // The actor is the request URL; the exception carries the default message, the chosen
            // fault code and the assembled detail.
            throw new SoapException(strFmtFaultMsg, FaultCode, (context != null) ? context.Request.Url.AbsoluteUri : "", details);
        }

    }

    /// <summary>
    /// A serializer that only writes, emitting the child nodes of an XmlNode without any wrapper
    /// element of its own.
    /// </summary>
    internal sealed class FaultDetailSerializer : XmlObjectSerializer
    {
        public FaultDetailSerializer() { }

        /// <summary>
        /// Reading is not supported: this and ReadObject throw NotImplementedException.
        /// </summary>
        public override bool IsStartObject(XmlDictionaryReader reader)
        {
            throw new NotImplementedException();
        }

        public override object ReadObject(XmlDictionaryReader reader, bool verifyObjectName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes nothing, so no end tag is added around the content.
        /// </summary>
        public override void WriteEndObject(XmlDictionaryWriter writer)
        {
        }

        /// <summary>
        /// Checks run in order: null writer, null graph, then a graph that is not an XmlNode, each
        /// with its own exception.
        /// </summary>
        public override void WriteObjectContent(XmlDictionaryWriter writer, object graph)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (graph == null)
            {
                throw new ArgumentNullException("graph");
            }

            XmlNode details = graph as XmlNode;

            if (details == null)
            {
                throw new ArgumentException("The graph to be serialized must be type of XmlNode.", "graph");
            }

            // WriteContentTo writes the node's children, not the node itself: for the detail built
            // above it writes the ErrorCode, Message and ID elements but no detail wrapper.
            details.WriteContentTo(writer);
        }

        /// <summary>
        /// Writes nothing, matching WriteEndObject.
        /// </summary>
        public override void WriteStartObject(XmlDictionaryWriter writer, object graph)
        {
        }
    }


}
