/*
 * Provides extension methods for route sequences. They filter by exact source or destination
 * address, by address nesting with a chosen direction, and by client host. Other methods map an
 * address to the endpoints at the opposite end of its routes, and keep only routes whose client
 * has a permission. The last method turns a domain's exclusivity under a set of permissions into a
 * combination of CommandSetServerLayout values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    public static class ProjectResolverServerLayout
    {
        public static IEnumerable<Route> DisconnectAspect(this IEnumerable<Route> routes, Address address)
        {
            // The direction comes from the address itself, with source checked first. Matching
            // uses exact Equals, not nesting. An address that is neither source nor destination
            // throws ArgumentException.
            if( address.IsSource ) return routes.Where(route => route.Source.Address.Equals(address));
            if( address.IsDestination ) return routes.Where(route => route.Destination.Address.Equals(address));

            throw new ArgumentException("Address is not valid", "address");
        }

        public static IEnumerable<Route> QuoteReference(this IEnumerable<Route> routes, Address address, IoStyle style = IoStyle.Any)
        {
            // The routes are materialized once so that both filters below scan the same array
            // instead of enumerating the input twice.
            var all = ToolboxOptionsServerLayout.LoadPage(routes).ToArray();

            // EqualsOrNests is called on the given address with each route endpoint, so a domain
            // address matches endpoints equal to it or nested under it.
            var bySource = all.Where(route => address.EqualsOrNests(route.Source.Address));
            var byDestination = all.Where(route => address.EqualsOrNests(route.Destination.Address));

            switch( style )
            {
                case IoStyle.Source:
                    return bySource;
                case IoStyle.Destination:
                    return byDestination;
                default:
                    // Any other style, including IoStyle.Any, passes both the source and
                    // destination matches to EnablePane.
                    return DeploymentTableServerLayout.EnablePane(new[] {bySource, byDestination});
            }
        }

        public static IEnumerable<Route> UncheckMethod(this IEnumerable<Route> routes, HostID clientId)
        {
            return routes.Where(route => route.ClientID.Equals(clientId));
        }

        public static IEnumerable<AuthenticatedAddress> GenerateDockingPane(this IEnumerable<Route> routes, Address address)
        {
            // Any yields nothing. Source yields the destinations of routes whose source equals the
            // address exactly, and Destination yields the matching sources. Any other value
            // throws.
            switch( address.IOStyle )
            {
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Any:
                    return Enumerable.Empty<AuthenticatedAddress>();
                case IoStyle.Source:
                    return routes.DisconnectAspect(address).Select(route => route.Destination);
                case IoStyle.Destination:
                    return routes.DisconnectAspect(address).Select(route => route.Source);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static IEnumerable<Route> DisableWindow(
            this IEnumerable<Route> routes, 
            IEnumerable<Permission> permissions)
        {
            // This is an inner join of route ClientID to the permission's host, so a route is
            // returned once per matching permission. Two permissions for the same host return it
            // twice, and a route with no permission is dropped.
            return routes.Join(
                permissions,
                route => route.ClientID,
                permission => permission.AppliesTo.HostID,
                (route, permission) => route);
        }

        public static CommandSetServerLayout ExitActivator(this IEnumerable<Permission> permissions, Address address)
        {
            // DoesNotApply maps to nextPropStore, Exact to wrapperDisposed, and Nesting to
            // syncObjectCache combined with wrapperDisposed by bitwise OR. Any other exclusivity
            // value throws ApplicationException.
            switch(permissions.CheckExclusivityOfDomain(address))
            {
                case Exclusivity.DoesNotApply:
                    return CommandSetServerLayout.nextPropStore;
                case Exclusivity.Exact:
                    return CommandSetServerLayout.wrapperDisposed;
                case Exclusivity.Nesting:
                    return CommandSetServerLayout.syncObjectCache | CommandSetServerLayout.wrapperDisposed;
                default:
                    throw new ApplicationException();
            }
        }
    }
}
