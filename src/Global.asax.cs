/*
 * Starts the web application. It registers Web API routes of the form api/{controller}/{action}
 * and MVC routes that default to Home/Index, and on each authenticated request it sets the
 * thread's UI culture.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace IoT_Web
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config =>
            {
                config.Routes.MapHttpRoute(
                    name: "DefaultApi",
                    routeTemplate: "api/{controller}/{action}");
            });

            // Requests for .axd resources are left out of MVC routing so their own handlers serve
            // them.
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }

        /// <summary>
        /// AcquireRequestState fires once session state is available and before the handler runs,
        /// so the views render with this culture.
        /// </summary>
        protected void Application_AcquireRequestState(object sender, EventArgs e)
        {
            // Les pàgines es mostren en l'idioma de l'usuari connectat (AspNetUsers.Language)
            if (Request.IsAuthenticated)
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(InfoSessio.Sessio.getLanguageCurrentUser());
        }
    }
}
