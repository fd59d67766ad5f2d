using System;
using System.Web;
using System.Web.Http;
using System.Web.Http.WebHost;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;

namespace ObnoLix
{
    /// <summary>
    /// The web application: registers the Web API and MVC routes and starts the background jobs
    /// (Global.Jobs.cs) when ASP.NET starts it, and stops them when it ends.
    /// </summary>
    public partial class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(Register);

            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );

            StartJobs();
        }

        protected void Application_End()
        {
            StopJobs();
        }

        /// <summary>
        /// Loads the configuration and starts the background jobs (Global.Jobs.cs, built with
        /// ServerLogic).
        /// </summary>
        partial void StartJobs();

        /// <summary>
        /// Stops what StartJobs started.
        /// </summary>
        partial void StopJobs();

        /// <summary>
        /// Web API routes: the controllers' Route attributes and the convention route for the
        /// actions without one.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }

        /// <summary>
        /// Sign-in state lives in the session. Mono loads the session only for a handler that
        /// implements IRequiresSessionState (it ignores SetSessionStateBehavior), so the Web API
        /// handler is swapped for one that does.
        /// </summary>
        protected void Application_PostMapRequestHandler(object sender, EventArgs e)
        {
            HttpContext context = HttpContext.Current;
            if (context.Handler is HttpControllerHandler && !(context.Handler is IRequiresSessionState))
            {
                context.Handler = new SessionControllerHandler(context.Request.RequestContext.RouteData);
            }
        }

        /// <summary>
        /// Web API handler with session state.
        /// </summary>
        private class SessionControllerHandler : HttpControllerHandler, IRequiresSessionState
        {
            public SessionControllerHandler(RouteData routeData)
                : base(routeData)
            {
            }
        }
    }
}
