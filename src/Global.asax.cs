using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace SoldeNor
{
    /// <summary>
    /// Starts the site: Web API first, then the MVC route that serves Home/Index.
    /// </summary>
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
