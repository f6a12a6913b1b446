using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

using PRIRORA.Utils;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PatchRouting
{
	/// <summary>
	/// Handles making/unmaking of CRF routes
	/// </summary>
	class ConditionLayoutOutlineAttribute
	{
		/// <summary>
		/// Trace source for logging.
		/// </summary>
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("PatchRoutingRouter", SourceLevels.Warning);

		/// <summary>
		/// Failures are ignored and existing routes are never replaced, so each clashing
		/// destination must be unmade first in ShowNetwork.
		/// </summary>
		private static readonly RoutingBehaviour RouteBehaviour = new RoutingBehaviour(FailurePolicy.PersistData, ReplaceMode.None, false);

		/// <summary>
		/// Create a routes to the destinations that already have source routes.
		/// </summary>
		/// <param name="destinations">New destinations</param>
		public void ShowNetwork(List<SolutionSiteOutlineAttribute> destinations)
		{
			List<SolutionSiteOutlineAttribute> routesToRemove = new List<SolutionSiteOutlineAttribute>();
			List<SolutionSiteOutlineAttribute> routesToMake = new List<SolutionSiteOutlineAttribute>();

			foreach (var destination in destinations)
			{
				// To access in the predicate
				DestinationMatch destinationMatch = new DestinationMatch();
				destinationMatch.route = destination;
				// Get routes that will be to the destination
				var existingRoute = RouteDatabase.Instance.GetRoutesToOrFrom(destinationMatch.route.DestAddress).FirstOrDefault();
				// If there isn't a route - nothing to unmake
				if (existingRoute != null)
				{
					if (destinationMatch.route.SourceAddress.IsFullyMasked)
					{
						routesToRemove.Add(new SolutionSiteOutlineAttribute(existingRoute.Source.Address, existingRoute.Destination.Address));
						// A fully masked source only clears the route, so nothing is added to
						// routesToMake, and an earlier new route to the destination is dropped.
						routesToMake.RemoveAll(destinationMatch.HasSameDestination);
						continue;
					}
					else
					{
						// If the new destination doesn't match with the new source - clash on a dest if we don't do it now
						if (existingRoute.UsesAddress(destinationMatch.route.SourceAddress))
						{
							// Kept as it is, over any earlier entry for the destination.
							routesToMake.RemoveAll(destinationMatch.HasSameDestination);
							routesToRemove.RemoveAll(r => r.SourceAddress.Equals(existingRoute.Source.Address) && r.DestAddress.Equals(existingRoute.Destination.Address));
							continue; // Ignore as it already has a Channel
						}
						else
						{
							routesToRemove.Add(new SolutionSiteOutlineAttribute(existingRoute.Source.Address, existingRoute.Destination.Address));
						}
					}
				}
				if (destinationMatch.route.SourceAddress.IsFullyMasked)
				{
					routesToMake.RemoveAll(destinationMatch.HasSameDestination);
					continue; // Nothing to clear and no route to make from a masked source
				}
				// Drops the earlier new route to the same destination and keeps this one, so the
				// last entry in the list wins.
				var clashingRoute = routesToMake.FirstOrDefault(destinationMatch.HasSameDestination);
				if (clashingRoute != null)
				{
					routesToMake.Remove(clashingRoute);
					Log.TraceEvent(TraceEventType.Warning, 0, "Not making route from {0} to {1} because it clashes with another new route.",
						clashingRoute.SourceAddress, clashingRoute.DestAddress);
				}
				routesToMake.Add(destinationMatch.route);
			}

			// Removal must come first. Because of ReplaceMode.None, a new route to an occupied
			// destination would not be made.
			RemoveRoutes(routesToRemove);
			MakeRoutes(routesToMake);
		}

		/// <summary>
		/// Removes the routes in the supplied set.
		/// </summary>
		/// <param name="routes">Routes to remove</param>
		private static void RemoveRoutes(List<SolutionSiteOutlineAttribute> routes)
		{
			foreach (var route in routes)
			{
				// Unmake Channel
				Router.Instance.RoutingServer.UnmakeRoutes(route.SourceAddress, route.DestAddress, "patch routing");
			}
		}

		/// <summary>
		/// Creates routes for the given destinations.
		/// </summary>
		/// <param name="routes">New routes</param>
		private static void MakeRoutes(List<SolutionSiteOutlineAttribute> routes)
		{
			// All new routes go in one request, with sources and destinations paired by position.
			var specification = new AddressedRoutesSpecifier(
				routes.Select(c => c.SourceAddress), routes.Select(c => c.DestAddress))
			{
				Behaviour = RouteBehaviour,
				ClientId = NetManager.Instance.LocalId
			};
			Router.Instance.RoutingServer.MakeRoutes(specification);
		}

		private sealed class DestinationMatch
		{
			public SolutionSiteOutlineAttribute route;
			internal bool HasSameDestination(SolutionSiteOutlineAttribute other) { return other.DestAddress.Equals(this.route.DestAddress); }
		}
	}

	/// <summary>
	/// Represents a routing from a source Address to a destination.
	/// </summary>
	class SolutionSiteOutlineAttribute
	{
		private readonly Address sourceAddress;
		private readonly Address destAddress;

		/// <summary>
		/// Initializes a new instance of the <see cref="SolutionSiteOutlineAttribute" /> class.
		/// </summary>
		/// <param name="sourceAddress">The source Address for the route.</param>
		/// <param name="destAddress">The destination Address for the route.</param>
		public SolutionSiteOutlineAttribute(Address sourceAddress = default(Address), Address destAddress = default(Address))
		{
			// At least one address must be set; a route with both defaulted is rejected.
			PriroraAssert.Assert((sourceAddress != default(Address)) || (destAddress != default(Address)));
			this.sourceAddress = sourceAddress;
			this.destAddress = destAddress;
		}

		/// <summary>
		/// Gets the SourceAddress Address of the route.
		/// </summary>
		/// <value>The SourceAddress.</value>
		public Address SourceAddress { get => sourceAddress; }

		/// <summary>
		/// Gets the destination Address of the route.
		/// </summary>
		/// <value>The destination.</value>
		public Address DestAddress { get => destAddress; }
	}

	/// <summary>
	/// Helper class for creating a set of routes w.r.t a destination address.
	/// </summary>
	class EditorFactoryOutlineAttribute
	{
		/// <summary>
		/// Gets a list of route descriptions including the address of requested destination address.
		/// </summary>
		public List<SolutionSiteOutlineAttribute> RouteSpecifications { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="EditorFactoryOutlineAttribute" /> class.
		/// </summary>
		public EditorFactoryOutlineAttribute()
		{
			RouteSpecifications = new List<SolutionSiteOutlineAttribute>();
		}

		/// <summary>
		/// Adds a route from the source address to the destination address.
		/// </summary>
		/// <param name="sourceAddress">The source address for the route.</param>
		/// <param name="destAddress">The requested destination address for the route request.</param>
		/// <returns>This instance.</returns>
		public EditorFactoryOutlineAttribute ReplacePage(Address sourceAddress, Address destAddress)
		{
			RouteSpecifications.Add(new SolutionSiteOutlineAttribute(sourceAddress, destAddress));
			return this;
		}
	}
}
