/*
 * Extension methods on Route that choose which end of a route matters. AttachComponent picks the
 * destination or source address from the IO style of the query's subjects. ReplaceDomain tells
 * whether the subject domain's address, or its aliasing address if it has one, equals or nests the
 * opposite end of the route, after that end is mapped back to its original domain. Both throw
 * ArgumentOutOfRangeException for any IO style outside the three handled values.
 */
namespace RoutingEngine.ClientServices {
    using System;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.UtilsLib;

    internal static class RouteQueryExtensions {
        public static Address AttachComponent(this Route route, Query query) {
            switch (query.Subjects.IOStyle) {
                case RoutingAssignerArgs.IoStyle.Uninitialized:
                    // FullyMasked signals that there is no usable address; GetDirectResults stops
                    // when it gets this value.
                    return Address.FullyMasked;

                case RoutingAssignerArgs.IoStyle.Destination:
                    return route.Destination.Address;

                case RoutingAssignerArgs.IoStyle.Source:
                    return route.Source.Address;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static bool ReplaceDomain(this Route route, Domain subjectDomain) {
            Address aliasingAddress = subjectDomain.Aliasing;
            Address address =
                aliasingAddress != Domain.NoAlias ? aliasingAddress : subjectDomain.Address;

            // The switch is on the subject address's own IO style, not on the query's.
            switch (address.IOStyle) {
                case RoutingAssignerArgs.IoStyle.Uninitialized:
                    return false;

                case RoutingAssignerArgs.IoStyle.Destination:
                    // A destination-style subject is compared with the route's source; a
                    // redirected source is first mapped to its original, and if there is none the
                    // source address is used as is.
                    Address routesSourceDomainAddress =
                        NetManager.Instance.Domains
                            .Redirector.GetOriginalDomain(route.Source.Address)?.Address
                        ?? route.Source.Address;
                    return address.EqualsOrNests(routesSourceDomainAddress);

                case RoutingAssignerArgs.IoStyle.Source:
                    // Mirrors the destination case: a source-style subject is compared with the
                    // route's destination, mapped to its original domain if redirected.
                    Address routesDestinationDomainAddress =
                        NetManager.Instance.Domains
                            .Redirector.GetOriginalDomain(route.Destination.Address)?.Address
                        ?? route.Destination.Address;
                    return address.EqualsOrNests(routesDestinationDomainAddress);

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
