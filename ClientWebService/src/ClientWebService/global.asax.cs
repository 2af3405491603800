/*
 * Supplies the ASP.NET application class for the web service; every handler for application start
 * and end, session start and end, request begin, authentication and errors has an empty body, so
 * these events run no custom code here.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace ClientWebService
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        { 

        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
    }
}
