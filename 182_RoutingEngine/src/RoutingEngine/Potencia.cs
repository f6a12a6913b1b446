/*
 * Keeps an undirected link map between the addresses that routes connect. Adding a route records
 * each end under the other; removing a route takes both entries out and drops an address once it
 * has no links. Lookups return a copied array, a has-links flag or a link count, giving null,
 * false and zero for an unknown address. The abstract base class refuses GetRoutingBehaviour with
 * NotSupportedException.
 */
namespace PRIRORA.RoutingEngine
{
    using PRIRORA.RoutingEngine;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor;

    internal abstract class EmulatorServiceDatabaseEditor : ISpecifiesRoutingBehaviour
    {
        protected EmulatorServiceDatabaseEditor() { }

        /// <summary>
        /// This is an explicit implementation, so it runs only through the interface; a derived
        /// class must re-implement the interface to change it.
        /// </summary>
        RoutingBehaviour ISpecifiesRoutingBehaviour.GetRoutingBehaviour(Address source, Address destination)
        {
            throw new NotSupportedException();
        }
    }

    internal sealed class EmulatorScopeDatabaseEditor
    {
        private readonly Dictionary<Address, HashSet<Address>> connections = new Dictionary<Address, HashSet<Address>>();

        public EmulatorScopeDatabaseEditor() { }

        public Address[] ExtractControl(Address address)
        {
            HashSet<Address> linked = PRIRORA.UtilsLib.DictionaryHelperFunctions.TryGetValueOrDefault(this.connections, address, null);
            if (linked == null)
                return null;
            // ToArray gives a snapshot, so the caller cannot alter the stored set through it.
            return linked.ToArray();
        }

        public bool EnableQueue(Address address)
        {
            HashSet<Address> linked = PRIRORA.UtilsLib.DictionaryHelperFunctions.TryGetValueOrDefault(this.connections, address, null);
            return linked != null && linked.Count != 0;
        }

        public uint InsertXmlFile(Address address)
        {
            HashSet<Address> linked = PRIRORA.UtilsLib.DictionaryHelperFunctions.TryGetValueOrDefault(this.connections, address, null);
            if (linked == null)
                return 0;
            return (uint)linked.Count;
        }

        /// <summary>
        /// Example: route A→B stores A:{B} and B:{A}. Sets ignore duplicates, so routes A→B and B→A
        /// share those same entries, and removing either one removes the link for both.
        /// </summary>
        public void BatchBuildMemory(Route route)
        {
            SortStream(route.Source.Address, route.Destination.Address);
            SortStream(route.Destination.Address, route.Source.Address);
        }

        public void JoinCondition(Route route)
        {
            DisconnectStub(route.Source.Address, route.Destination.Address);
            DisconnectStub(route.Destination.Address, route.Source.Address);
        }

        private void SortStream(Address from, Address to)
        {
            HashSet<Address> linked;
            if (!this.connections.TryGetValue(from, out linked))
                this.connections[from] = new HashSet<Address> { to };
            else
                linked.Add(to);
        }

        private void DisconnectStub(Address from, Address to)
        {
            HashSet<Address> linked;
            if (!this.connections.TryGetValue(from, out linked))
                return;
            linked.Remove(to);
            // Removing an emptied set keeps the rule that every stored address has at least one
            // link.
            if (linked.Count == 0)
                this.connections.Remove(from);
        }
    }
}
