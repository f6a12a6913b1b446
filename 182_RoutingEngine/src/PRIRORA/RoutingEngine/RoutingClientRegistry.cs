/*
 * Keeps a process-wide map from host id to IRoutingClient and delivers route events to the client
 * registered under a route's ClientID. Each Notify method looks the client up, calls the matching
 * handler and returns Ok, or returns UnknownClient without calling anything when no client is
 * registered; the router uses that result to orphan the route. It also decides whether a client
 * address may unmake a given route.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    public static class RoutingClientRegistry
    {
        /// <summary>
        /// Static, so registrations last for the life of the process and are shared by every router
        /// operation.
        /// </summary>
        private static readonly Registry<HostID, IRoutingClient> Registry = new Registry<HostID, IRoutingClient>();

        public static bool Register(HostID hostID, IRoutingClient routingClient)
        {
            return Registry.Register(hostID, routingClient);
        }

        public static bool Deregister(HostID hostID)
        {
            // Returns whatever Registry.AddCommand reports for this host id.
            return Registry.AddCommand(hostID);
        }

        /// <summary>
        /// Only builds a ClientValidator from the two addresses; no check is made at this point.
        /// </summary>
        public static ClientValidator AuthenticateClientWithRespectToAddress(Address clientAddress, Address targetAddress)
        {
            return new ClientValidator(clientAddress, targetAddress);
        }

        internal static Result NotifyRouteMade(Route route)
        {
            PriroraAssert.Assert(route != null, "route is null");
            var recipient = Registry.Get(route.ClientID);

            if (recipient != null)
            {
                recipient.HandleRouteMade(route);
                return Result.Ok;
            }

            return Result.UnknownClient;
        }

        internal static Result NotifyRouteUnmade(Route route)
        {
            PriroraAssert.Assert(route != null, "route is null");
            var recipient = Registry.Get(route.ClientID);

            if (recipient != null)
            {
                recipient.HandleRouteUnmade(route);
                return Result.Ok;
            }

            return Result.UnknownClient;
        }

        internal static Result NotifyRouteInitialised(Route route)
        {
            PriroraAssert.Assert(route != null, "route is null");
            var recipient = Registry.Get(route.ClientID);

            if (recipient != null)
            {
                recipient.HandleRouteInitialised(route);
                return Result.Ok;
            }

            return Result.UnknownClient;
        }

        internal static Result NotifyRouteAdjusted(Route route)
        {
            PriroraAssert.Assert(route != null, "route is null");
            var recipient = Registry.Get(route.ClientID);

            if (recipient != null)
            {
                recipient.HandleRouteAdjusted(route);
                return Result.Ok;
            }

            return Result.UnknownClient;
        }

        internal static Result NotifyMakeRouteFailed(Route route, Result result)
        {
            PriroraAssert.Assert(route != null, "route is null");
            var recipient = Registry.Get(route.ClientID);

            if (recipient != null)
            {
                recipient.HandleMakeRouteFailed(route, result);
                return Result.Ok;
            }

            return Result.UnknownClient;
        }

        /// <summary>
        /// Allowed when the client is the route's own operator, or when the permissions list that
        /// client as owner of the operator: for a route of host H, client H passes, and client P
        /// passes if P owns H; with no owner recorded the answer is false.
        /// </summary>
        internal static bool ClientCanUnmakeRoute(Address clientAddress, Route route)
        {
            PriroraAssert.Assert(route != null, "ClientCanUnmakeRoute: route is null");

            Address operatorAddress = new Address(route.ClientID);
            if (operatorAddress == clientAddress)
                return true;

            var routeOwner = NetManager.Instance.Permissions.GetOwnerOf(operatorAddress);
            return routeOwner != null && routeOwner.Address == clientAddress;
        }
    }
}
