/*
 * Keeps an undirected adjacency map of addresses joined by routes. AddRoute records a link in both
 * directions and RemoveRoute removes both, so each address's set lists its peers. A set that
 * becomes empty is dropped, so an address with no connections has no entry. The query methods read
 * or copy a set without changing the map.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
	sealed class RouteConnectionMap
	{
		/// <summary>
		/// Rule: no key maps to an empty set, because RemoveConnection deletes any set it empties.
		/// </summary>
		private readonly Dictionary<PRIRORA.SolraLor.Address, HashSet<PRIRORA.SolraLor.Address>> connections = new Dictionary<PRIRORA.SolraLor.Address, HashSet<PRIRORA.SolraLor.Address>>();

		public RouteConnectionMap()
		{
		}

		/// <summary>
		/// For an address that has no entry this returns null, not an empty array. Otherwise it
		/// returns a copied snapshot, so changing the array leaves the map untouched.
		/// </summary>
		public PRIRORA.SolraLor.Address[] GetConnectedAddresses(PRIRORA.SolraLor.Address address)
		{
			System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address> connected = PRIRORA.UtilsLib.DictionaryHelperFunctions.TryGetValueOrDefault<PRIRORA.SolraLor.Address, System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address>>(this.connections, address, (System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address>)null);
			if (connected == null) {
				return null;
			}
			return System.Linq.Enumerable.ToArray<PRIRORA.SolraLor.Address>(connected);
		}

		public bool HasConnections(PRIRORA.SolraLor.Address address)
		{
			System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address> connected = PRIRORA.UtilsLib.DictionaryHelperFunctions.TryGetValueOrDefault<PRIRORA.SolraLor.Address, System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address>>(this.connections, address, (System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address>)null);
			return connected != null && connected.Count != 0;
		}

		public uint GetConnectionCount(PRIRORA.SolraLor.Address address)
		{
			System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address> connected = PRIRORA.UtilsLib.DictionaryHelperFunctions.TryGetValueOrDefault<PRIRORA.SolraLor.Address, System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address>>(this.connections, address, (System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address>)null);
			if (connected == null) {
				return 0u;
			}
			return (uint)connected.Count;
		}

		/// <summary>
		/// Sets count distinct peers, not routes. After two routes A→B are added, A lists B once,
		/// and removing either route removes the link. A route whose source and destination are the
		/// same address adds that address to its own set once.
		/// </summary>
		public void AddRoute(PRIRORA.RoutingEngine.Route route)
		{
			AddConnection(route.Source.Address, route.Destination.Address);
			AddConnection(route.Destination.Address, route.Source.Address);
		}

		public void RemoveRoute(PRIRORA.RoutingEngine.Route route)
		{
			RemoveConnection(route.Source.Address, route.Destination.Address);
			RemoveConnection(route.Destination.Address, route.Source.Address);
		}

		/// <summary>
		/// The first link for an address creates its set; later links are added to that set, and
		/// duplicates are ignored.
		/// </summary>
		private void AddConnection(PRIRORA.SolraLor.Address address, PRIRORA.SolraLor.Address connectedAddress)
		{
			System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address> connected;
			if (!this.connections.TryGetValue(address, out connected)) {
				this.connections[address] = new System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address>() {
					connectedAddress
				};
			}
			else {
				connected.Add(connectedAddress);
			}
		}

		private void RemoveConnection(PRIRORA.SolraLor.Address address, PRIRORA.SolraLor.Address connectedAddress)
		{
			System.Collections.Generic.HashSet<PRIRORA.SolraLor.Address> connected;
			if (this.connections.TryGetValue(address, out connected)) {
				connected.Remove(connectedAddress);
				if (connected.Count == 0) {
					this.connections.Remove(address);
				}
			}
		}
	}
}
