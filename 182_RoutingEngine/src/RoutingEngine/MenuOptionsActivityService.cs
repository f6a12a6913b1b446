#region Using directives

using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Keeps track of the "ghost" routes set up between addresses
	/// </summary>
	internal sealed class MenuOptionsActivityService
	{
		readonly Dictionary<Address, HashSet<Address>> toRouting = new Dictionary<Address, HashSet<Address>>();

		/// <summary>
		/// Returns a snapshot copy of the ghost targets, or null when the address has none.
		/// </summary>
		public Address[] ClonePane(Address address)
		{
			var targets = this.toRouting.TryGetValueOrDefault(address);
			return targets?.ToArray();
		}

		public bool LoadActivity(Address address)
		{
			var targets = this.toRouting.TryGetValueOrDefault(address);
			// An address with no entry and one with an empty set both count as having no ghosts.
			return targets != null && targets.Count != 0;
		}

		public uint IncreaseAction(Address address)
		{
			var targets = this.toRouting.TryGetValueOrDefault(address);
			// Yields 0 when the address has no entry.
			return (uint) (targets?.Count ?? 0);
		}

		/// <summary>
		/// Adds both directions so either end can act on the route; repeating it is harmless
		/// because the sets ignore duplicates.
		/// </summary>
		public void CloseStub(Route route)
		{
			// Setup an additional "ghost" route to allow the other client to unroute the route
			BuildAGhostRoute(route.Source.Address, route.Destination.Address);

			// Setup an additional "ghost" route to allow the other client to make the route
			BuildAGhostRoute(route.Destination.Address, route.Source.Address);
		}

		/// <summary>
		/// Removing a direction that was never added is a no-op.
		/// </summary>
		public void QuoteOptions(Route route)
		{
			// Remove the set up ghost route
			RemoveGhostRoute(route.Source.Address, route.Destination.Address);

			// Remove the set up ghost route
			RemoveGhostRoute(route.Destination.Address, route.Source.Address);
		}

		#region Private methods

		private void BuildAGhostRoute(Address source, Address dest)
		{
			if (!this.toRouting.TryGetValue(source, out HashSet<Address> targets))
			{
				this.toRouting[source] = new HashSet<Address> { dest };
			}
			else
			{
				targets.Add(dest);
			}
		}

		private void RemoveGhostRoute(Address source, Address dest)
		{
			if (!this.toRouting.TryGetValue(source, out HashSet<Address> targets))
				return;

			targets.Remove(dest);
			// Emptied sets are dropped so entries never linger with zero targets.
			if (targets.Count == 0)
			{
				// No more ghost routes from this routing service
				this.toRouting.Remove(source);
			}
		}

		#endregion
	}
}
