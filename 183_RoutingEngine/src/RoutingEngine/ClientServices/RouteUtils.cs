using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;

namespace RoutingEngine.ClientServices
{
    internal static class RouteUtils
    {
        public static Address AffectedAddress(this Route route, Query query)
        {
            return query.Subjects.IOStyle switch
            {
                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Undefined => Address.FullyMasked,
                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.In => route.Destination.Address,
                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Out => route.Source.Address,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public static bool AffectsLocalDomain(this Route route, Domain domain)
        {
            var domainAddress = domain.Aliasing;

            var address = domainAddress != Domain.NoAlias ? domainAddress : domain.Address;

            return address.IOStyle switch
            {
                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Undefined => false,
                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.In => address.EqualsOrNests(route.Source.Address),
                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Out => address.EqualsOrNests(route.Destination.Address),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }
}
