/*
 * Registers the three business services in a Unity container, hands that container to Web API as
 * its dependency resolver, and maps a route in which the action name is part of the URL.
 */
using System.Web.Http;
using Buisness.Core.CustomTrip;
using Buisness.Core.Operator;
using Buisness.Core.TripBooking;
using Resolver;
using Unity;

namespace SoldeNor
{
    /// <summary>
    /// Web API set-up: the services in the container and the route api/{controller}/{action}/{id}.
    /// </summary>
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            var container = new UnityContainer();
            // RegisterType without a lifetime manager builds a new instance on every resolve, so
            // controllers never share a service.
            container.RegisterType<ICustomTripService, CustomTripService>();
            container.RegisterType<ITripBooking, TripBookingService>();
            container.RegisterType<IOperator, OperatorService>();
            config.DependencyResolver = new UnityResolver(container);

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional });
        }
    }
}
