/*
 * Extension methods that filter route sequences by address, client or permission, and map a
 * permission set's exclusivity for an address to a flag value. RebuildStore keeps routes whose
 * source or destination equals an address, depending on the address's role. AttachContext builds
 * on RebuildStore to return the opposite endpoint of each matching route. AttachAssistant instead
 * matches addresses that equal or nest the given one. Apart from the array built in
 * AttachAssistant, results are deferred LINQ queries that run when enumerated.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	public static class ClientAttributePaneSite
	{
		/// <summary>
		/// The source check runs first, so an address flagged as both source and destination
		/// matches on source only. The ArgumentException for an address with neither flag is thrown
		/// at call time, not during enumeration.
		/// </summary>
		public static IEnumerable<Route> RebuildStore(this IEnumerable<Route> routes, Address address)
		{
			if (address.IsSource)
			{
				return routes.Where(route => route.Source.Address.Equals(address));
			}

			if (address.IsDestination)
			{
				return routes.Where(route => (route.Destination.Address.Equals(address)));
			}
			throw new ArgumentException("Address is not valid", "address");
		}

		/// <summary>
		/// ToArray runs Utils.PaneTokenPaneSite.RebuildNode once, so both filters read the same
		/// snapshot. Any ioStyle other than Source or Destination, including the default None, goes
		/// to the combined case.
		/// </summary>
		public static IEnumerable<Route> AttachAssistant(this IEnumerable<Route> routes, Address address, NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle = NetworkTypes.RoutingAssignerArgs.IoStyle.None)
		{
			var sourceArray = Utils.PaneTokenPaneSite.RebuildNode(routes).ToArray();

			IEnumerable<Route> sourceRoutes = sourceArray.Where(route => address.EqualsOrNests(route.Source.Address));

			var destRoutes = sourceArray.Where(route => address.EqualsOrNests(route.Destination.Address));

			switch (ioStyle)
			{
				case NetworkTypes.RoutingAssignerArgs.IoStyle.Source:
					return sourceRoutes;
				case NetworkTypes.RoutingAssignerArgs.IoStyle.Destination:
					return destRoutes;
				default:
					return Utils.ActivatorLayoutPaneSite.LoadMenuItem(new[] { sourceRoutes, destRoutes });
			}
		}

		public static IEnumerable<Route> DisconnectServer(this IEnumerable<Route> routes, HostID clientId)
		{
			return routes.Where(route => route.ClientID.Equals(clientId));
		}

		/// <summary>
		/// A source address yields the destination of each route it starts, a destination address
		/// yields the sources, and None yields an empty sequence.
		/// </summary>
		public static IEnumerable<AuthenticatedAddress> AttachContext(this IEnumerable<Route> routes, Address address)
		{
			switch (address.IOStyle)
			{
				case NetworkTypes.RoutingAssignerArgs.IoStyle.None:
					return Enumerable.Empty<AuthenticatedAddress>();
				case NetworkTypes.RoutingAssignerArgs.IoStyle.Source:
					return routes.RebuildStore(address).Select(GetDestination);
				case NetworkTypes.RoutingAssignerArgs.IoStyle.Destination:
					return routes.RebuildStore(address).Select(GetSource);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// This is an inner join, so a route appears once per matching permission. For example, a
		/// route whose ClientID matches two permissions' AppliesTo.HostID is returned twice, and
		/// one matching none is dropped.
		/// </summary>
		public static IEnumerable<Route> CloseConfig(this IEnumerable<Route> routes, IEnumerable<Permission> permissions)
		{
			return routes.Join(permissions,
				GetClientId,
				GetPermissionHostId,
				SelectRoute);
		}

		/// <summary>
		/// Non-exclusive combines two flags with bitwise OR. An Exclusivity value outside the three
		/// cases throws ApplicationException.
		/// </summary>
		public static MenuItemTreePaneSite DisableNode(this IEnumerable<Permission> permissions, Address address)
		{
			switch (permissions.CheckExclusivityOfDomain(address))
			{
				case Exclusivity.NA:
					return MenuItemTreePaneSite.childHandler;
				case Exclusivity.IsExclusive:
					return MenuItemTreePaneSite.userDataAvailable;
				case Exclusivity.IsNotExclusive:
					return MenuItemTreePaneSite.sessionPosition | MenuItemTreePaneSite.userDataAvailable;
				default:
					throw new ApplicationException();
			}
		}

		private static AuthenticatedAddress GetDestination(Route route)
		{
			return route.Destination;
		}

		private static AuthenticatedAddress GetSource(Route route)
		{
			return route.Source;
		}

		private static HostID GetClientId(Route route)
		{
			return route.ClientID;
		}

		private static HostID GetPermissionHostId(Permission permission)
		{
			return permission.AppliesTo.HostID;
		}

		private static Route SelectRoute(Route route, Permission permission)
		{
			return route;
		}
	}
}
