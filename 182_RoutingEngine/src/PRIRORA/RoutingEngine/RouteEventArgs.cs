/*
 * Carries a route to event handlers; each read of Route returns a new deep clone.
 */
namespace PRIRORA.RoutingEngine
{
    using System;

    public class RouteEventArgs : EventArgs
    {
        private readonly Route _route;

        public RouteEventArgs(Route theRoute)
        {
            _route = theRoute;
        }

        public Route Route => (Route)_route.DeepClone();
    }
}
