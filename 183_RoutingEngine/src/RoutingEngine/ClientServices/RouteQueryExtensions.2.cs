/*
 * Maps a route to the address a query watches and decides whether a route touches a domain, both
 * by switching on an IO style.
 */
using System;

namespace RoutingEngine.ClientServices
{
    internal static class RouteQueryExtensions
    {
        public static PRIRORA.SolraLor.Address GetQueriedAddress(this PRIRORA.RoutingEngine.Route route, PRIRORA.RoutingEngine.ClientServices.Querying.Query query)
        {
            // Egress queries watch the route's destination and ingress queries its source. Clear
            // yields FullyMasked, which GetAffectedResults treats as having no affected results.
            // Any other style throws.
            switch (query.Subjects.IOStyle)
            {
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Clear: return PRIRORA.SolraLor.Address.FullyMasked;
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Egress: return route.Destination.Address;
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Ingress: return route.Source.Address;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public static bool IsRelevantTo(this PRIRORA.RoutingEngine.Route route, PRIRORA.SolraLor.Domains.Domain domain)
        {
            var aliasing = domain.Aliasing;
            // A set aliasing address stands in for the domain's own address. The endpoint here is
            // the reverse of GetQueriedAddress: egress is matched against the route's source and
            // ingress against its destination, and the route is relevant when the address equals
            // or nests that endpoint.
            var address = aliasing != PRIRORA.SolraLor.Domains.Domain.NoAlias ? aliasing : domain.Address;
            PRIRORA.SolraLor.Address endpoint;

            switch (address.IOStyle)
            {
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Clear: return false;
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Egress: endpoint = route.Source.Address; break;
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Ingress: endpoint = route.Destination.Address; break;
                default: throw new ArgumentOutOfRangeException();
            }

            return address.EqualsOrNests(endpoint);
        }
    }
}
