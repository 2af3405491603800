/*
 * Turns an ERROR_CODE into a thrown SoapException whose detail block carries a sub-code, a
 * readable message and a fresh identifier. ThrowSoapFault first picks three things for the code:
 * the sub-code string, a default fault string, and whether the fault is laid on the client or the
 * server. It then builds the detail element, adding the request's soapaction when an HTTP context
 * is present. Every path ends in the throw, so the method never returns normally and any return
 * statement a caller places after it is not reached. The web service's GetAuthorizationCookie
 * calls it both when composing the response fails and for unexpected exceptions.
 */
using System;
using System.Web;
using System.Xml;
using PELVEMEX.Data;
using System.Web.Services.Protocols;

namespace PELVEMEX.SoapFault
{
    /// <summary>
    /// Holds only constants and one static method, so no state is carried between calls.
    /// </summary>
    public class SoapFault  //Defines soapfault class
    {
        //Fault string are used as recommended by WS-I - Basic Profile 1.1.
        //Here we have used sub-codes for, client-faults.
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


        //Enumerator for extended error codes being returned by the objects, and function raises an exception based on the err code
        internal static void ThrowSoapFault(ERROR_CODE ErrorCode, String strFaultMsg)
        {
            // Each switch branch, default included, assigns all three of these, so they are always
            // set before the detail is built.
            string szFaultString;
            string strClientErrorName;
            string uri;
            XmlQualifiedName faultCodeLocation = null;

            // Several codes share one sub-code and differ only in their default text. For example,
            // the invalid-parameter, protocol-version, file-digest and
            // missing-system-specification codes all report InvalidParameter. Client-side problems
            // use ClientFaultCode, while the busy, memory, sync and missing-method cases use
            // ServerFaultCode.
            switch (ErrorCode)    //Set details depending upon which exception is to be created (in other words, which error was encountered)
            {
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_INVALID_PARAMETER:
                    strClientErrorName = FAULT_INVALID_PARAMETER;
                    szFaultString = "Invalid request parameter.";
                    faultCodeLocation = SoapException.ClientFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_PROTOCOL_VERSON:
                    strClientErrorName = FAULT_INVALID_PARAMETER;
                    szFaultString = "Invalid protocol version specified.";
                    faultCodeLocation = SoapException.ClientFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_INVALID_FILE_DIGEST:
                    strClientErrorName = FAULT_INVALID_PARAMETER;
                    szFaultString = "Invalid file digest specified.";
                    faultCodeLocation = SoapException.ClientFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_DRIVER_SYNC_NO_SYSINFO:
                    strClientErrorName = FAULT_INVALID_PARAMETER;
                    szFaultString = "SystemSpecification missing while synchronizing driver updates.";
                    faultCodeLocation = SoapException.ClientFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_AUTH_COOKIE:
                    strClientErrorName = FAULT_INVALID_AUTH_COOKIE;
                    szFaultString = "Invlid authorization cookie.";
                    faultCodeLocation = SoapException.ClientFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_FAULT_COOKIE_EXPIRED:
                    strClientErrorName = FAULT_COOKIE_EXPIRED;
                    szFaultString = "Cookie expired.";
                    faultCodeLocation = SoapException.ClientFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INVALID_COOKIE:
                    strClientErrorName = FAULT_INVALID_COOKIE;
                    szFaultString = "Cookie validation failed.";
                    faultCodeLocation = SoapException.ClientFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_REGISTRATION_NOT_REQUIRED:
                    strClientErrorName = FAULT_REGISTRATION_NOT_REQUIRED;
                    szFaultString = "Registration not required.";
                    faultCodeLocation = SoapException.ClientFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CONFIG_CHANGED:
                    strClientErrorName = FAULT_CONFIG_CHANGED;
                    szFaultString = "Server config changed.";
                    faultCodeLocation = SoapException.ClientFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_CHANGED:
                    strClientErrorName = FAULT_SERVER_CHANGED;
                    szFaultString = "Server changed.";
                    faultCodeLocation = SoapException.ClientFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_SERVER_BUSY:
                    strClientErrorName = FAULT_SERVER_BUSY;
                    szFaultString = "Server is busy.";
                    faultCodeLocation = SoapException.ServerFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_MEMORY_ALLOCATION_FAIL:
                    strClientErrorName = FAULT_INTERNAL_SERVER_ERROR;
                    szFaultString = "Server out of memory fault.";
                    faultCodeLocation = SoapException.ServerFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_SYNC_NOT_DONE:
                    strClientErrorName = FAULT_INTERNAL_SERVER_ERROR;
                    szFaultString = "Update metadata sync not done.";
                    faultCodeLocation = SoapException.ServerFaultCode;
                    break;
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_NO_METHOD:
                    strClientErrorName = FAULT_INTERNAL_SERVER_ERROR;
                    szFaultString = "Requested method not implemented.";
                    faultCodeLocation = SoapException.ServerFaultCode;
                    break;
                // This code has its own IncompatibleProtocolVersion sub-code, whereas the
                // INVALID_PROTOCOL_VERSON case above reports plain InvalidParameter.
                case ERROR_CODE.ERROR_PELVEMEX_SOAP_FAULT_INCOMPATIBLE_PROTOCOL_VERSION:
                    strClientErrorName = FAULT_INCOMPATIBLE_PROTOCOL_VERSION;
                    szFaultString = "Major Version MUST be '1'.";
                    faultCodeLocation = SoapException.ClientFaultCode;
                    break;

                // Any code not listed above lands here, such as ERROR_PELVEMEX_INTERNAL sent by
                // the web service. The enum member's name is embedded in the text, giving
                // "Internal server error ErrorCode(ERROR_PELVEMEX_INTERNAL)".
                default:
                    strClientErrorName = FAULT_INTERNAL_SERVER_ERROR;
                    szFaultString = "Internal server error ErrorCode(" + ErrorCode.ToString() + ")";
                    faultCodeLocation = SoapException.ServerFaultCode;
                    break;
            }

            // An empty caller message falls back to the default text. A non-empty one only fills
            // the detail Message element, because the exception text below always uses
            // szFaultString. Example: SERVER_BUSY with "" gives Message "Server is busy." and
            // sub-code ServerBusy.
            if (strFaultMsg.Length == 0)
            {
                strFaultMsg = szFaultString;
            }

            XmlDocument doc = new XmlDocument();
            // The detail element takes the name and namespace SoapException defines for its detail
            // node; the ErrorCode, Message and ID children are created in that same namespace.
            XmlNode node = doc.CreateNode(XmlNodeType.Element, SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);  //we have set node (deets) details
            XmlNode subNode = doc.CreateNode(XmlNodeType.Element, "ErrorCode", SoapException.DetailElementName.Namespace);

            //ErrorCode sub element
            XmlNode text = doc.CreateNode(XmlNodeType.Text, null, null);
            text.Value = strClientErrorName;
            subNode.AppendChild(text);

            //Appending details (deets) node
            node.AppendChild(subNode);

            //ErrorString sub element
            subNode = doc.CreateNode(XmlNodeType.Element, "Message", SoapException.DetailElementName.Namespace);
            text = doc.CreateNode(XmlNodeType.Text, null, null);
            text.Value = strFaultMsg;
            subNode.AppendChild(text);

            //Appending details (deets) node
            node.AppendChild(subNode);

            //ErrorId sub element
            subNode = doc.CreateNode(XmlNodeType.Element, "ID", SoapException.DetailElementName.Namespace);
            // A new GUID per call gives each thrown fault a distinct ID, so two occurrences of the
            // same error can be told apart.
            string sErrorId = Guid.NewGuid().ToString();
            text = doc.CreateNode(XmlNodeType.Text, null, null);
            text.Value = sErrorId;
            subNode.AppendChild(text);

            //Appending details (deets) node
            node.AppendChild(subNode);

            // Outside an ASP.NET request HttpContext.Current is null, so neither an actor URI nor
            // a Method element is added.
            HttpContext context = HttpContext.Current;

            if (context != null)
            {
                String strSoapAction = context.Request.Headers["soapaction"];
                // The full request URL becomes the actor argument of the SoapException.
                uri = context.Request.Url.AbsoluteUri;

                if (strSoapAction != null)
                {
                    // ServerWebService does not have a soapaction since it is not a SOAP request.  Don't write out the Method element in that case.
                    subNode = doc.CreateNode(XmlNodeType.Element, "Method", null);
                    // The Method element was created with no namespace, unlike its siblings. Its
                    // text is the raw soapaction header value, surrounding quotes included if the
                    // client sent them.
                    text = doc.CreateNode(XmlNodeType.Text, null, null);
                    text.Value = strSoapAction;
                    subNode.AppendChild(text);

                    //Appending details (deets) node
                    node.AppendChild(subNode);
                }
            }
            else
            {
                uri = null;
            }

            // The fault string, fault code, actor URI and detail node all go into the exception,
            // and ASP.NET web services write a thrown SoapException out as a SOAP fault response.
            throw new SoapException(szFaultString, faultCodeLocation, uri, node);
        }
    }//Closes SoapFault class

}  // closes SoapFault namespace
