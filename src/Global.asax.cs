using System;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace PlataformaOnline
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }

        /// <summary>
        /// Under Mono the end of the response that Global.ValidarSesion's redirect makes inside a controller's
        /// constructor can arrive here wrapped by MVC; the redirect is already set, so it is not an error.
        /// </summary>
        protected void Application_Error()
        {
            Exception error = Server.GetLastError();
            // Walk to the innermost exception, because the abort can arrive wrapped more than
            // once, and only that one is tested.
            while (error.InnerException != null)
            {
                error = error.InnerException;
            }
            // Any other error, or an abort with no redirect pending, stays recorded and follows
            // normal error handling.
            if (error is ThreadAbortException && Response.IsRequestBeingRedirected)
            {
                Server.ClearError();
            }
        }
    }
}
