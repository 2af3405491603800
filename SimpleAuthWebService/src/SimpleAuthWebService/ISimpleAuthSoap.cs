/// <remarks>The SOAP interface of the SimpleAuth web service: its one web method.</remarks>
public interface ISimpleAuthSoap
{
    AuthorizationCookie GetAuthorizationCookie(string strClientId, string strTargetGroupName, string strDNSName);
}
