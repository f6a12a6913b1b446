/*
 * Tracks which addresses are joined by routes as an undirected adjacency map. Adding a route links
 * each end to the other, and removing it unlinks both directions and drops a neighbour set once it
 * is empty. Neighbours are sets, so two routes between the same pair count once and a single
 * RemoveRoute clears the link.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	internal sealed class RouteConnectionMap
	{
		/// <summary>
		/// Holds only non-empty sets, because RemoveConnection deletes a key when its last
		/// neighbour goes.
		/// </summary>
		private readonly Dictionary<Address, HashSet<Address>> connections = new Dictionary<Address, HashSet<Address>>();

		public Address[] GetConnectedAddresses(Address address)
		{
			HashSet<Address> connected = DictionaryHelperFunctions.TryGetValueOrDefault(connections, address, null);
			if (connected == null)
			{
				// An unknown address gives null, not an empty array.
				return null;
			}
			// Copies the set, so callers cannot change the map through the result.
			return connected.ToArray();
		}

		public bool HasConnections(Address address)
		{
			HashSet<Address> connected = DictionaryHelperFunctions.TryGetValueOrDefault(connections, address, null);
			if (connected != null)
			{
				return connected.Count != 0;
			}
			return false;
		}

		public uint GetConnectionCount(Address address)
		{
			HashSet<Address> connected = DictionaryHelperFunctions.TryGetValueOrDefault(connections, address, null);
			if (connected == null)
			{
				return 0u;
			}
			return (uint)connected.Count;
		}

		public void AddRoute(Route route)
		{
			AddConnection(route.Source.Address, route.Destination.Address);
			AddConnection(route.Destination.Address, route.Source.Address);
		}

		public void RemoveRoute(Route route)
		{
			RemoveConnection(route.Source.Address, route.Destination.Address);
			RemoveConnection(route.Destination.Address, route.Source.Address);
		}

		private void AddConnection(Address from, Address to)
		{
			if (!connections.TryGetValue(from, out var value))
			{
				connections[from] = new HashSet<Address> { to };
			}
			else
			{
				value.Add(to);
			}
		}

		private void RemoveConnection(Address from, Address to)
		{
			if (connections.TryGetValue(from, out var value))
			{
				value.Remove(to);
				if (value.Count == 0)
				{
					connections.Remove(from);
				}
			}
		}
	}
}
