/*
 * LINQ filters over routes and permissions. They pick routes by an exact endpoint address, by
 * domain nesting, by client host or by matching permissions, and one method turns a domain
 * exclusivity check into validation flags. Each route filter returns a new array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Compares endpoints with Equals, not nesting. An address is tested as a source first; one
        /// that is neither source nor destination throws ArgumentException.
        /// </summary>
        public static Route[] ToOrFrom(this IEnumerable<Route> routes, Address address)
        {
            if (address.IsSource)
            {
                return routes.Where(route => route.Source.Address.Equals(address)).ToArray();
            }
            if (address.IsDestination)
            {
                return routes.Where(route => route.Destination.Address.Equals(address)).ToArray();
            }
            throw new ArgumentException("Address is not valid", nameof(address));
        }

		public static Route[] WithinDomain(this IEnumerable<Route> routes, Address address,
			NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle = NetworkTypes.RoutingAssignerArgs.IoStyle.Any)
		{
			// Null routes are dropped here only; the other filters assume non-null routes.
			var arrayRoutes = routes.WhereNotNull().ToArray();

			switch (ioStyle)
			{
				case NetworkTypes.RoutingAssignerArgs.IoStyle.Source:
					return arrayRoutes.Where(route => address.EqualsOrNests(route.Source.Address)).ToArray();

				case NetworkTypes.RoutingAssignerArgs.IoStyle.Destination:
					return arrayRoutes.Where(route => address.EqualsOrNests(route.Destination.Address)).ToArray();

				default:
					// With IoStyle.Any, source matches are passed first and destination matches
					// second; a route whose two ends both lie in the address is in both inputs.
					return Enumerables.Flatten(
							arrayRoutes.Where(route => address.EqualsOrNests(route.Source.Address)),
							arrayRoutes.Where(route => address.EqualsOrNests(route.Destination.Address))
						).ToArray();
			}
		}

		public static Route[] OfClient(this IEnumerable<Route> routes, HostID clientId)
        {
            return routes.Where(route => route.ClientID.Equals(clientId)).ToArray();
        }

        public static Route[] CrossReferenceByClient(this IEnumerable<Route> routes,
            IEnumerable<Permission> permissions)
        {
            // Inner join on host id: routes without a permission for their client are dropped, and
            // a route is emitted once for each matching permission, so it can appear several
            // times.
            return routes.Join(permissions, route => route.ClientID, permission => permission.AppliesTo.HostID,
                (lhs, rhs) => lhs).ToArray();
        }

        public static ValidationCodes CheckExclusivity(this IEnumerable<Permission> permissions, Address clientAddress)
        {
            // Another host's exclusivity grants nothing, own exclusivity gives Exclusive only, and
            // no exclusivity gives Permitted and Exclusive.
            switch (permissions.CheckExclusivityOfDomain(clientAddress))
            {
                case Exclusivity.SomeoneElse:
                    return ValidationCodes.None;
                case Exclusivity.Self:
                    return ValidationCodes.Exclusive;
                case Exclusivity.None:
                    return ValidationCodes.Permitted | ValidationCodes.Exclusive;
                default:
                    // Reached only for an Exclusivity value not handled above.
                    throw new ApplicationException();
            }
        }
    }
}
