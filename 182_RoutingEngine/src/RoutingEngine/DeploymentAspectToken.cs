using System.Linq;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Extension methods for querying collections of routes.
	/// </summary>
	public static class DeploymentAspectToken
	{
		/// <summary>
		/// Returns the routes that start at the specified source address,
		/// or end at the specified destination address.
		/// </summary>
		/// <param name="routes">A collection of <see cref="PRIRORA.RoutingEngine.Route"/>.</param>
		/// <param name="address">A source or destination <see cref="PRIRORA.SolraLor.Address"/>.</param>
		/// <returns>The matching routes.</returns>
		/// <exception cref="System.ArgumentException"><paramref name="address"/> is neither a source nor a destination.</exception>
		public static System.Collections.Generic.IEnumerable<Route> SortPlugin(this System.Collections.Generic.IEnumerable<Route> routes, Address address)
		{
			// If the given address is a source one, return the routes leaving it.
			if (address.IsSource)
			{
				// Source is checked first, so an address that is both source and destination only
				// matches route sources.
				return routes.Where(route => route.Source.Address.Equals(address));
			}

			// Otherwise, if it's a destination one, return the routes arriving at it.
			if (address.IsDestination)
			{
				return routes.Where(route => route.Destination.Address.Equals(address));
			}

			// An address that is neither source nor destination is rejected rather than matching
			// nothing.
			throw new System.ArgumentException("Address is not valid", "address");
		}
	
		/// <summary>
		/// Returns the routes whose source, destination or both equal or are nested in
		/// the specified <paramref name="address"/>.
		/// </summary>
		/// <param name="routes">A collection of <see cref="PRIRORA.RoutingEngine.Route"/>.</param>
		/// <param name="address">An <see cref="PRIRORA.SolraLor.Address"/> element.</param>
		/// <param name="style">Whether to match sources, destinations, or both.</param>
		/// <returns>The matching routes.</returns>
		public static System.Collections.Generic.IEnumerable<Route> UncheckAction(this System.Collections.Generic.IEnumerable<Route> routes, Address address, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle style = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.None)
		{
			// Convert to an array only once so that the .Where() clauses don't recalculate it each time.
			Route[] routeArray = Utils.ClientAspectToken.AttachFile<Route>(routes).ToArray();
			// Nesting is tested from the given address, so a broader address matches every route
			// endpoint inside it.
			var source = routeArray.Where(route => address.EqualsOrNests(route.Source.Address));
			var dest = routeArray.Where(route => address.EqualsOrNests(route.Destination.Address));
		
			switch (style)
			{
				case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Source:
					return source;
				case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Destination:
					return dest;
			}
		
			// Any style other than Source or Destination, including the None default, combines
			// both sets; a route matching on both ends may appear in each.
			return Utils.AssemblyContextAspectToken.DeployCommand<Route>(new[] { source, dest });
		}

		/// <summary>
		/// Returns the routes owned by the specified <see cref="PRIRORA.SolraLor.HostID"/>.
		/// </summary>
		/// <param name="routes">A collection of <see cref="PRIRORA.RoutingEngine.Route"/>.</param>
		/// <param name="client">An <see cref="PRIRORA.SolraLor.HostID"/> element.</param>
		/// <returns>The matching routes.</returns>
		public static System.Collections.Generic.IEnumerable<Route> ExitXmlFile(this System.Collections.Generic.IEnumerable<Route> routes, HostID client)
		{
			// Equals is used rather than ==, so the result follows HostID's own equality.
			return routes.Where(route => route.ClientID.Equals(client));
		}
	
		/// <summary>
		/// Returns the addresses at the other end of the routes that start or end at the specified <paramref name="address"/>.
		/// </summary>
		/// <param name="routes">A collection of <see cref="PRIRORA.RoutingEngine.Route"/>.</param>
		/// <param name="address">A source or destination address.</param>
		/// <returns>A collection of <see cref="PRIRORA.SolraLor.Permissions.AuthenticatedAddress"/>.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">The style of <paramref name="address"/> is not defined.</exception>
		public static System.Collections.Generic.IEnumerable<AuthenticatedAddress> SearchComponent(this System.Collections.Generic.IEnumerable<Route> routes, Address address)
		{
			switch (address.IOStyle)
			{
				case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.None:
					// An address with no direction has no routes, so the result is empty instead
					// of an error.
					return Enumerable.Empty<AuthenticatedAddress>();
				case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Source:
					return routes.SortPlugin(address).Select(route => route.Destination);
				case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Destination:
					return routes.SortPlugin(address).Select(route => route.Source);
				default:
					throw new System.ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Joins the specified routes with the given <paramref name="permissions"/>
		/// with respect to the <see cref="PRIRORA.RoutingEngine.Route.ClientID"/>.
		/// </summary>
		/// <param name="routes">A collection of <see cref="PRIRORA.RoutingEngine.Route"/>.</param>
		/// <param name="permissions">A collection of <see cref="PRIRORA.SolraLor.Permissions.Permission"/>.</param>
		/// <returns>The routes whose client has a permission.</returns>
		public static System.Collections.Generic.IEnumerable<Route> UncheckRegistry(this System.Collections.Generic.IEnumerable<Route> routes, System.Collections.Generic.IEnumerable<Permission> permissions)
		{
			// An inner join yields a route once for every matching permission, so a client holding
			// two permissions duplicates its routes.
			return routes.Join(permissions, route => route.ClientID, permission => permission.AppliesTo.HostID, (route, permission) => route);
		}
	
		/// <summary>
		/// Determines the exclusivity of the specified <paramref name="address"/>
		/// within the given <paramref name="permissions"/>.
		/// </summary>
		/// <param name="permissions">The permissions to check.</param>
		/// <param name="address">The address to check.</param>
		/// <returns>The attributes matching the exclusivity.</returns>
		/// <exception cref="System.ApplicationException">The exclusivity is not known.</exception>
		public static DeviceAttributeAspectToken ShowDevice(this System.Collections.Generic.IEnumerable<Permission> permissions, Address address)
		{
			// Any exclusivity value not listed below falls through to the exception.
			switch (permissions.CheckExclusivityOfDomain(address))
			{
				case Exclusivity.NotDefined:
					return DeviceAttributeAspectToken.queryID;
				case Exclusivity.Source:
					// Is a Source.
					return DeviceAttributeAspectToken.uriHandle;
				case Exclusivity.Destination:
					// Is a Destination.
					return DeviceAttributeAspectToken.activeFont | DeviceAttributeAspectToken.uriHandle;
			}
			throw new System.ApplicationException();
		}
	}
}
