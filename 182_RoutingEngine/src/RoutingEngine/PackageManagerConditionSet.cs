using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Symmetric link table: each route links its source and destination addresses in both
    /// directions.
    /// </summary>
    sealed class PackageManagerConditionSet
    {
        readonly Dictionary<Address, HashSet<Address>> store = new Dictionary<Address, HashSet<Address>>();

        /// <summary>
        /// How many times each directed link was added and not yet removed.
        /// </summary>
        readonly Dictionary<Tuple<Address, Address>, int> linkCounts = new Dictionary<Tuple<Address, Address>, int>();

        public PackageManagerConditionSet()
        {
        }

        /// <summary>
        /// Returns the addresses linked to the specified address.
        /// </summary>
        public Address[] PublishAssistant(Address clientID)
        {
            var value = store.TryGetValueOrDefault(clientID, null);
            // Returns null rather than an empty array when the address has no links, and a copy
            // otherwise, so callers cannot change the stored set.
            return value == null ? null : value.ToArray();
        }

        /// <summary>
        /// Determines if any address is linked to the specified address.
        /// </summary>
        public bool DeleteStore(Address clientID)
        {
            var value = store.TryGetValueOrDefault(clientID, null);
            // An entry whose set has been emptied also counts as having no links.
            return value != null && value.Count != 0;
        }

        /// <summary>
        /// Returns the number of addresses linked to the specified address.
        /// </summary>
        public uint AttachDialog(Address clientID)
        {
            var value = store.TryGetValueOrDefault(clientID, null);
            return value == null ? 0U : (uint)value.Count;
        }

        /// <summary>
        /// Both directions are added so a lookup from either end finds the other.
        /// </summary>
        public void DeployCommand(Route route)
        {
            AddLink(route.Source.Address, route.Destination.Address);
            AddLink(route.Destination.Address, route.Source.Address);
        }

        /// <summary>
        /// Removes both directions, mirroring DeployCommand; removing an absent link does nothing,
        /// and a link another route still uses stays.
        /// </summary>
        public void OpenIcon(Route route)
        {
            RemoveLink(route.Source.Address, route.Destination.Address);
            RemoveLink(route.Destination.Address, route.Source.Address);
        }

        void AddLink(Address sourceAddress, Address destAddress)
        {
            HashSet<Address> set;
            var key = Tuple.Create(sourceAddress, destAddress);
            int count;
            linkCounts.TryGetValue(key, out count);
            linkCounts[key] = count + 1;
            // HashSet ignores a duplicate destination, so linking the same route twice keeps the
            // count at one; linkCounts keeps the link until it is removed as often.
            if(store.TryGetValue(sourceAddress, out set))
                set.Add(destAddress);
            else
                store[sourceAddress] = new HashSet<Address> {destAddress};
        }

        void RemoveLink(Address sourceAddress, Address destAddress)
        {
            HashSet<Address> set;
            if(!store.TryGetValue(sourceAddress, out set))
                return;

            var key = Tuple.Create(sourceAddress, destAddress);
            int count;
            if(linkCounts.TryGetValue(key, out count) && count > 1)
            {
                linkCounts[key] = count - 1;
                return;
            }
            linkCounts.Remove(key);

            set.Remove(destAddress);
            // Empty sets are dropped so the table only holds addresses with at least one link.
            if(set.Count == 0)
                store.Remove(sourceAddress);
        }
    }
}
