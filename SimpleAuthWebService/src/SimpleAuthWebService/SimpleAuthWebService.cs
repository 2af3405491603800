using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using PELVEMEX;
using PELVEMEX.Data;
using PELVEMEX.Util;
using PELVEMEX.Logging;
using PELVEMEX.SoapFault;
using System.Web.Services.Description;
using ServiceDescription = System.Web.Services.Description.ServiceDescription;

[assembly: System.Security.AllowPartiallyTrustedCallers]

sealed class SerializerTypeBinder : SerializationBinder
{

    public override Type BindToType(string strAssemblyName, string strTypeName)
    {
        Type typeToReturn = null;
      
        if (strAssemblyName.StartsWith("SimpleAuthWebService"))
        {
            strAssemblyName = Assembly.GetExecutingAssembly().FullName;
            typeToReturn = Type.GetType(string.Format("{0}, {1}",
                                        strTypeName, strAssemblyName));
        }
        return typeToReturn;
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.microsoft.com/SoftwareDistribution/Server/SimpleAuthWebService")]
public class AuthorizationCookie
{

    private string plugInIdField;

    private byte[] cookieDataField;

    /// <remarks/>
    public string PlugInId
    {
        get
        {
            return this.plugInIdField;
        }
        set
        {
            this.plugInIdField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
    public byte[] CookieData
    {
        get
        {
            return this.cookieDataField;
        }
        set
        {
            this.cookieDataField = value;
        }
    }
}

namespace SimpleAuthWebService
{
    [WebServiceAttribute(Namespace = "http://www.norlanex.com/PELVEMEX/SimpleAuthWebService")]
    [WebServiceBindingAttribute(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]

    public class SimpleAuth : System.Web.Services.WebService, ISimpleAuthSoap
    {
        private static readonly string strAppName = "SimpleAuth";
        private static readonly string strLogFileName = @"C:\logs\SimpleAuth.log";
        private static readonly TRACE_LEVEL LogTraceLevel = TRACE_LEVEL.ALL;

        internal string PLUGIN_ID_STR = "SimpleTargeting";

        private void SendServerOverloadedStatus()
        {
            System.Web.HttpContext.Current.Response.Clear();
            System.Web.HttpContext.Current.Response.StatusCode = 503;    // Service Unavailable
            System.Web.HttpContext.Current.Response.StatusDescription = "Patch Server overloaded...";
            System.Web.HttpContext.Current.Response.Flush();

            System.Web.HttpContext.Current.Response.End();
        }

        [WebMethod]
        public AuthorizationCookie GetAuthorizationCookie(string strClientId, string strTargetGroupName, string strDNSName)
        {
            ERROR_CODE ErrorCode;
            AuthorizationCookie AuthCookieResponse = null;

            try
            {

                // validate input values
                StringValidation.ValidateComputerIdString("clientId", strClientId);
                StringValidation.ValidateDomainNameString("dnsName", strDNSName);


                AuthCookieResponse = new AuthorizationCookie();

                if (!ComposeResponse(strDNSName, ref AuthCookieResponse, out ErrorCode))
                {
                    SoapFault.ThrowSoapFault(ErrorCode, this.GetType().FullName);
                    return null;
                }               
            }
            catch (Exception e)
            {
                if (e is SoapException) // exception was already thrown
                {
                    // rethrow
                    throw;
                }
                else if (e is PMDBConnExceedException) // PM DB Conn pool exceed exception
                {
                    SendServerOverloadedStatus();
                    return null;
                }
                else
                {                 
                    SoapFault.ThrowSoapFault(ERROR_CODE.ERROR_PELVEMEX_INTERNAL, e.Message);
                    return null;
                }
            }

            return AuthCookieResponse;
        }

        private bool ComposeResponse(
            String strDNSName,
            ref AuthorizationCookie AuthResponse,
            out ERROR_CODE ErrorCode

            )
        {
            if (strDNSName == null || AuthResponse == null)
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INVALID_PARAMETER;
                return false;
            }
            AuthResponse.PlugInId = PLUGIN_ID_STR;

            PELVEMEX.CookieHandler.CookieHandler cookieHandler = new PELVEMEX.CookieHandler.CookieHandler(PELVEMEX.CookieHandler.COOKIE_TYPE.COOKIETYPE_AUTHCOOKIE, strDNSName, Guid.Empty);

            byte[] cookieData;
            if (!cookieHandler.GetSerializedCookieData(out cookieData))
            {
                ErrorCode = ERROR_CODE.ERROR_PELVEMEX_INTERNAL;
                return false;
            }

            AuthResponse.CookieData = cookieData;
            ErrorCode = ERROR_CODE.ERROR_PELVEMEX_SUCCESS;

            return true;

        }
    }
}
