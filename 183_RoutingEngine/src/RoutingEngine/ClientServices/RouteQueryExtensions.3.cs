/*
 * Chooses which end of a route a query or a domain refers to, based on an IoStyle of Closed,
 * Ingress or Egress; any other style throws ArgumentOutOfRangeException.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;

namespace RoutingEngine.ClientServices
{
    static class RouteQueryExtensions
    {
        public static Address GetQueryAddress(this Route route, Query query)
        {
            // For Ingress the route's destination is used, for Egress its source, and Closed
            // returns the fully masked address without reading the route.
            switch (query.Subjects.IOStyle)
            {
                case IoStyle.Closed:
                    return Address.FullyMasked;
                case IoStyle.Ingress: 
                    return route.Destination.Address;
                case IoStyle.Egress: 
                    return route.Source.Address;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static bool MatchesDomain(this Route route, Domain domain)
        {
            var alias = domain.Aliasing;
            // A set alias replaces the domain's own address, including the IoStyle switched on
            // below.
            var domainAddress = alias != Domain.NoAlias ? alias : domain.Address;
            
            Address routeAddr;
            // Here Ingress reads the route's source and Egress its destination, and a Closed
            // domain matches no route.
            switch(domainAddress.IOStyle)
            {
                case IoStyle.Closed:
                    return false;
                case IoStyle.Ingress:
                    routeAddr = route.Source.Address;
                    break;
                case IoStyle.Egress:
                    routeAddr = route.Destination.Address;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();                    
            }

            return domainAddress.EqualsOrNests(routeAddr);
        }
    }
}
