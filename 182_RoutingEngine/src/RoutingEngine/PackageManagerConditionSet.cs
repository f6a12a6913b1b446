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
        /// Removes both directions, mirroring DeployCommand; removing an absent link does nothing.
        /// </summary>
        public void OpenIcon(Route route)
        {
            RemoveLink(route.Source.Address, route.Destination.Address);
            RemoveLink(route.Destination.Address, route.Source.Address);
        }

        void AddLink(Address sourceAddress, Address destAddress)
        {
            HashSet<Address> set;
            // HashSet ignores a duplicate destination, so linking the same route twice keeps the
            // count at one.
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

            set.Remove(destAddress);
            // Empty sets are dropped so the table only holds addresses with at least one link.
            if(set.Count == 0)
                store.Remove(sourceAddress);
        }
    }
}
