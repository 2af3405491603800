/*
 * Turns an internal ERROR_CODE into a thrown SoapException. Each code selects a client error name
 * from the constants, a default fault string, and whether the fault is blamed on the client or the
 * server; codes with no case fall back to an internal server error. The caller's message, or the
 * default string when the message is empty, goes into a detail element along with the error name
 * and a fresh GUID, plus the request's SOAPAction header when an HTTP context exists.
 * ThrowSoapFault never returns normally, so callers can treat a call to it as the end of their
 * path.
 */
using System;
using System.Linq;


using PELVEMEX.Data;
using System.Web.Services.Protocols;

namespace PELVEMEX.SoapFault
{
    /// <summary>
    /// These strings are the text written into the ErrorCode element of the fault detail; they are
    /// separate from the SOAP fault code, which is only Client or Server.
    /// </summary>
    public class SoapFault
    {
        //
    // following are the fault definitions for USSER RP
    //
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
    /// strFaultMsg must not be null, because its Length is read below; a null would surface as
    /// NullReferenceException instead of a SoapException.
    /// </summary>
    internal static void ThrowSoapFault(ERROR_CODE ErrorCode, string strFaultMsg)
        {
            //
            // getting the vaLUE OF NULL ENSURES a Null string is returned
            //
            string strFaultString;
            string strUri=null;
            string strClientSOAPFaultID;
            string strClientErrorName;
            System.Xml.XmlQualifiedName FaultCode;

            // Several codes share the InvalidParameter name (bad parameter, protocol version, file
            // digest, missing system info), so a client can tell them apart only by the fault
            // string and the Message element.
            switch (ErrorCode)
            {
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER:
                    strClientErrorName = SoapFault.FAULT_INVALID_PARAMETER;
                    //
                    //Might be an empty string- shouldnt matter
                    //
                    strFaultString = "Invalid request parameter.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;


                // This misspelled protocol-version code maps to InvalidParameter, which is what
                // DownloadFilesImpl throws for a wrong major version. It is distinct from the
                // IncompatibleProtocolVersion case further down.
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_PROTOCOL_VERSON:
                    strClientErrorName = SoapFault.FAULT_INVALID_PARAMETER;
                    //
                    //Might be an empty string- shouldnt matter
                    //
                    strFaultString = "Invalid protocol version specified.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_INVALID_FILE_DIGEST:
                    strClientErrorName = SoapFault.FAULT_INVALID_PARAMETER;
                    //
                    //Might be an empty string- shouldnt matter
                    //
                    strFaultString = "Invalid file digest specified.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;


                case ERROR_CODE.ERROR_PELVEMEX_DRIVER_SYNC_NO_SYSINFO:
                    strClientErrorName = SoapFault.FAULT_INVALID_PARAMETER;
                    //
                    //Might be an empty string- shouldnt matter
                    //
                    strFaultString = "SystemSpecification missing while synchronizing driver updates.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_AUTH_COOKIE:
                    strClientErrorName = SoapFault.FAULT_INVALID_AUTH_COOKIE;
                    strFaultString = "Invlid authorization cookie.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_FAULT_COOKIE_EXPIRED:
                    strClientErrorName = SoapFault.FAULT_COOKIE_EXPIRED;
                    strFaultString = "Cookie expired.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE:
                    strClientErrorName = SoapFault.FAULT_INVALID_COOKIE;
                    strFaultString = "Cookie validation failed.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_REGISTRATION_NOT_REQUIRED:
                    strClientErrorName = SoapFault.FAULT_REGISTRATION_NOT_REQUIRED;
                    strFaultString = "Registration not required.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CONFIG_CHANGED:
                    strClientErrorName = SoapFault.FAULT_CONFIG_CHANGED;
                    strFaultString = "Server config changed.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CHANGED:
                    strClientErrorName = SoapFault.FAULT_SERVER_CHANGED;
                    strFaultString = "Server changed.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;

                // ServerBusy has its own error name but is reported with the Server fault code.
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_BUSY:
                    strClientErrorName = SoapFault.FAULT_SERVER_BUSY;
                    strFaultString = "Server is busy.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ServerFaultCode;
                    break;

                    // all following are server faults
                case ERROR_CODE.ERROR_PELVEMEX_MEMORY_ALLOCATION_FAIL:
                    strClientErrorName = SoapFault.FAULT_INTERNAL_SERVER_ERROR;
                    strFaultString = "Server out of memory fault.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ServerFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_SYNC_NOT_DONE:
                    strClientErrorName = SoapFault.FAULT_INTERNAL_SERVER_ERROR;
                    strFaultString = "Update metadata sync not done.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ServerFaultCode;
                    break;

                case ERROR_CODE.ERROR_PELVEMEX_SOAP_NO_METHOD:
                    strClientErrorName = SoapFault.FAULT_INTERNAL_SERVER_ERROR;
                    strFaultString = "Requested method not implemented.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ServerFaultCode;
                    break;

                // Although it sits after the server-fault group, this case uses the Client fault
                // code.
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INCOMPATIBLE_PROTOCOL_VERSION:
                    strClientErrorName = SoapFault.FAULT_INCOMPATIBLE_PROTOCOL_VERSION;
                    strFaultString = "Major Version MUST be '1'.";
                    FaultCode = System.Web.Services.Protocols.SoapException.ClientFaultCode;
                    break;

                // Every code without a case lands here, including numbers cast from database
                // errors. Enum ToString prints the number when no member matches, so a value 5
                // with no name gives "Internal server error ErrorCode(5)". The
                // FILE_DIGESTS_MISSING code from DownloadFilesImpl also ends up here and goes out
                // as an InternalServerError server fault.
                default:
                    strClientErrorName = SoapFault.FAULT_INTERNAL_SERVER_ERROR;
                    strFaultString = "Internal server error ErrorCode(" + ErrorCode.ToString() + ")";
                    FaultCode = System.Web.Services.Protocols.SoapException.ServerFaultCode;
                    break;
            }

            // The exception's own message is always the table's strFaultString. The caller's text
            // appears only in the Message detail element, and falls back to that same string when
            // empty.
            if (strFaultMsg.Length == 0)
            {
                strFaultMsg = strFaultString;
            }
            //
            // Put all the details in the error XML
            //

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // The root of the detail uses SoapException.DetailElementName, the element name the
            // SOAP detail must carry. The ErrorCode, Message and ID children below share its
            // namespace.
            System.Xml.XmlNode node = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);

            // 
            // build the details
            //

            //
            // Populate the error code
            //

            System.Xml.XmlNode RootNode;
            System.Xml.XmlNode TextNode;



            // The client error name chosen in the switch goes into the ErrorCode element.
            RootNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, "ErrorCode", SoapException.DetailElementName.Namespace);
            TextNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Text, null, null);

            TextNode.Value = strClientErrorName;

            RootNode.AppendChild(TextNode);

            node.AppendChild(RootNode);

            //
            // error string
            //

            RootNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, "Message", SoapException.DetailElementName.Namespace);
            TextNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Text, null, null);

            TextNode.Value = strFaultMsg;

            RootNode.AppendChild(TextNode);

            node.AppendChild(RootNode);

            //
            // we will generate a GUID everytime
            //
            RootNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, "ID", SoapException.DetailElementName.Namespace);

            // A new GUID is made on every call, so even repeated faults with the same cause carry
            // different IDs.
            strClientSOAPFaultID = System.Guid.NewGuid().ToString();


            TextNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Text, null, null);

            TextNode.Value = strClientSOAPFaultID;

            RootNode.AppendChild(TextNode);

            node.AppendChild(RootNode);

            //
            // second detail tag -- "Method" to indicate which method triggered this error
            // This can be useful while debugging
            //

            //
            // method URI
            //
            System.Web.HttpContext context = System.Web.HttpContext.Current;

            //May be null if this code is not being called as a result of a HTTP request
            if (null != context)
            {

                //
                // from http context knowing if it was a soap call and if so get the soap request
                //

                string strRequestSoapAction = context.Request.Headers["soapaction"];

                // The URI is set only when an HTTP context exists; otherwise null is passed as the
                // fault actor.
                strUri = context.Request.Url.AbsoluteUri;

                // Header lookup ignores case and yields null when the header is absent, in which
                // case no Method element is added. Unlike the other children, Method is created
                // with no namespace.
                if (null != strRequestSoapAction)
                {
                    RootNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, "Method", null);
                    TextNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Text, null, null);

                    TextNode.Value = strRequestSoapAction;

                    RootNode.AppendChild(TextNode);

                    node.AppendChild(RootNode);
                }
            }

            //
            // Throw the soap fault
            //
            throw new System.Web.Services.Protocols.SoapException(strFaultString, FaultCode,
                strUri, node);

        }
    }
}
