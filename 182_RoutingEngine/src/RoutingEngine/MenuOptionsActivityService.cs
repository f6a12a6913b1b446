#region Using directives

using System;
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
		/// How many times each ghost route was set up and not yet removed.
		/// </summary>
		readonly Dictionary<Tuple<Address, Address>, int> ghostCounts = new Dictionary<Tuple<Address, Address>, int>();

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
		/// Adds both directions so either end can act on the route; each set-up is counted, so a
		/// ghost route stays until it has been removed as often.
		/// </summary>
		public void CloseStub(Route route)
		{
			// Setup an additional "ghost" route to allow the other client to unroute the route
			BuildAGhostRoute(route.Source.Address, route.Destination.Address);

			// Setup an additional "ghost" route to allow the other client to make the route
			BuildAGhostRoute(route.Destination.Address, route.Source.Address);
		}

		/// <summary>
		/// Removing a direction that was never added is a no-op; a direction another route still
		/// uses stays.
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
			var key = Tuple.Create(source, dest);
			this.ghostCounts.TryGetValue(key, out int count);
			this.ghostCounts[key] = count + 1;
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

			var key = Tuple.Create(source, dest);
			if (this.ghostCounts.TryGetValue(key, out int count) && count > 1)
			{
				this.ghostCounts[key] = count - 1;
				return;
			}
			this.ghostCounts.Remove(key);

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
