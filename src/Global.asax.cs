/*
 * Registers a single route that maps two URL segments to a controller and an action, with no
 * defaults.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Belnenix
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}");
        }
    }
}
