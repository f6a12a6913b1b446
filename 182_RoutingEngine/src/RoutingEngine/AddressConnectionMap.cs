/*
 * Tracks which addresses are joined by routes, as a symmetric map from each address to the set of
 * addresses at the other ends of its routes. AddRoute and RemoveRoute update both directions, and
 * the query methods only read the map. An address whose set becomes empty is dropped, so a missing
 * key means the address has no connections.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
   // Keeps, for each address, the set of addresses it is connected to by routes.
   internal sealed class AddressConnectionMap
   {
      /// <summary>
      /// Each neighbour is held once per set, so two routes joining the same pair give one entry,
      /// and removing either route removes that entry.
      /// </summary>
      private readonly Dictionary<Address, HashSet<Address>> m_connections = new Dictionary<Address, HashSet<Address>>();

      public Address[] GetConnectedAddresses(Address address)
      {
         // An address with no entry gives null, not an empty array; otherwise the caller gets a
         // fresh array copied from the set.
         HashSet<Address> connections = DictionaryHelperFunctions.TryGetValueOrDefault<Address, HashSet<Address>>(m_connections, address, null);
         if (connections == null)
            return null;
         return connections.ToArray();
      }

      public bool HasConnections(Address address)
      {
         HashSet<Address> connections = DictionaryHelperFunctions.TryGetValueOrDefault<Address, HashSet<Address>>(m_connections, address, null);
         return connections != null && connections.Count != 0;
      }

      public uint GetConnectionCount(Address address)
      {
         HashSet<Address> connections = DictionaryHelperFunctions.TryGetValueOrDefault<Address, HashSet<Address>>(m_connections, address, null);
         if (connections == null)
            return 0u;
         return (uint)connections.Count;
      }

      public void AddRoute(Route route)
      {
         // Both directions are stored: a route from A to B yields A:{B} and B:{A}, so lookups work
         // from either end.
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
         HashSet<Address> connections;
         if (!m_connections.TryGetValue(from, out connections))
         {
            m_connections[from] = new HashSet<Address> { to };
            return;
         }
         connections.Add(to);
      }

      private void RemoveConnection(Address from, Address to)
      {
         HashSet<Address> connections;
         if (!m_connections.TryGetValue(from, out connections))
            return;
         connections.Remove(to);
         // Dropping emptied sets keeps HasConnections and the null return of GetConnectedAddresses
         // consistent.
         if (connections.Count == 0)
            m_connections.Remove(from);
      }
   }
}
