/*
 * Application class whose startup hook is empty, so nothing is configured when the application
 * starts.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace TestProject
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            
        }
    }
}
