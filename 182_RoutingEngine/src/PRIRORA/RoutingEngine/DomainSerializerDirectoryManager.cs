/*
 * Tracks which addresses are linked by routes, treating each route as a link in both directions.
 * Adding a route counts each directed link in linkCounts and records the neighbour in links;
 * removing a route lowers the count and drops the neighbour only when the count runs out. This
 * lets overlapping routes share a link without the first removal cutting it. The three query
 * methods read only links, and an unknown address reads as no neighbours.
 */
using PRIRORA.SolraLor;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class DomainSerializerDirectoryManager
    {
        /// <summary>
        /// Invariant: an address is a key here only while its set holds at least one neighbour,
        /// because RemoveLink deletes the key when the set empties.
        /// </summary>
        private readonly Dictionary<Address, HashSet<Address>> links = new Dictionary<Address, HashSet<Address>>();
        // How many times each directed link was added and not yet removed.
        private readonly Dictionary<Tuple<Address, Address>, int> linkCounts = new Dictionary<Tuple<Address, Address>, int>();
        public DomainSerializerDirectoryManager() { }
        /// <summary>
        /// Returns a snapshot array of the neighbours, or null rather than an empty array for an
        /// address with no links.
        /// </summary>
        public Address[] ReplaceDomain(Address address) =>
            this.links.TryGetValueOrDefault(address, null)?.ToArray();
        public bool ConnectToolbox(Address address) =>
            this.links.TryGetValueOrDefault(address, null)?.Count > 0;
        /// <summary>
        /// An unknown address gives a null count from the null-conditional chain, which the ??
        /// turns into 0.
        /// </summary>
        public uint SortStore(Address address) =>
            (uint?)this.links.TryGetValueOrDefault(address, null)?.Count ?? 0;
        /// <summary>
        /// A route whose source equals its destination adds the same key twice, so its count
        /// becomes 2 and BatchBuildServer's two removals bring it back to none.
        /// </summary>
        public void DisconnectEditor(Route route)
        {
            AddLink(route.Source.Address, route.Destination.Address);
            AddLink(route.Destination.Address, route.Source.Address);
        }
        /// <summary>
        /// Removes both directions, mirroring DisconnectEditor; removing an absent link does
        /// nothing, and a link another route still uses stays.
        /// </summary>
        public void BatchBuildServer(Route route)
        {
            RemoveLink(route.Source.Address, route.Destination.Address);
            RemoveLink(route.Destination.Address, route.Source.Address);
        }
        private void AddLink(Address address, Address linkedAddress)
        {
            var key = Tuple.Create(address, linkedAddress);
            // On a miss TryGetValue leaves count at 0, so the first add stores 1.
            this.linkCounts.TryGetValue(key, out int count);
            this.linkCounts[key] = count + 1;
            if (!this.links.TryGetValue(address, out HashSet<Address> linkedAddresses)) {
                // no linked addresses yet, create the set
                this.links[address] = new HashSet<Address>() { linkedAddress };
            }
            else {
                // already have linked addresses, add one more
                linkedAddresses.Add(linkedAddress);
            }
        }
        private void RemoveLink(Address address, Address linkedAddress)
        {
            if (!this.links.TryGetValue(address, out HashSet<Address> linkedAddresses))
                return;
            var key = Tuple.Create(address, linkedAddress);
            // Example: two routes from A to B make the count of (A, B) 2; removing one lowers it
            // to 1 and returns with B still a neighbour of A, and removing the second deletes the
            // key and the neighbour.
            if (this.linkCounts.TryGetValue(key, out int count) && count > 1) {
                this.linkCounts[key] = count - 1;
                return;
            }
            this.linkCounts.Remove(key);
            linkedAddresses.Remove(linkedAddress);
            if (linkedAddresses.Count == 0) {
                this.links.Remove(address);
            }
        }
    }
}
