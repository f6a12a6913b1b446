/*
 * Keeps a symmetric map of which addresses are joined by routes, and saves or loads the whole
 * route set through a file. Adding or removing a route updates both endpoints, so each address
 * lists the other as a peer. The file helper serializes the route database's full list with a
 * DataContractSerializer and, on load, hands the deserialized list to the router's routing server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ControlServiceOutlineAttribute
    {
        /// <summary>
        /// Maps each address to its peers. An address keeps a key only while it has at least one
        /// peer, because empty sets are removed.
        /// </summary>
        private readonly Dictionary<Address, HashSet<Address>> connections = new Dictionary<Address, HashSet<Address>>();

        public ControlServiceOutlineAttribute()
        {
        }

        /// <summary>
        /// Returns a copy of the peers, so the caller cannot change the map through it, or null for
        /// an address with no entry.
        /// </summary>
        public Address[] ReplacePage(Address address)
        {
            var peers = DictionaryHelperFunctions.TryGetValueOrDefault(connections, address, null);
            if (peers == null)
                return null;
            return peers.ToArray();
        }

        public bool ShowNetwork(Address address)
        {
            var peers = DictionaryHelperFunctions.TryGetValueOrDefault(connections, address, null);
            return (peers != null) && (peers.Count != 0);
        }

        public uint AttachWindow(Address address)
        {
            var peers = DictionaryHelperFunctions.TryGetValueOrDefault(connections, address, null);
            if (peers == null)
                return 0;
            return (uint) peers.Count;
        }

        /// <summary>
        /// Peers are held in a set, so two routes joining A and B store B under A only once, and
        /// removing either route removes the connection for both.
        /// </summary>
        public void CopyBuilder(Route route)
        {
            AddConnection(route.Source.Address, route.Destination.Address);
            AddConnection(route.Destination.Address, route.Source.Address);
        }

        public void RegisterTreeNode(Route route)
        {
            RemoveConnection(route.Source.Address, route.Destination.Address);
            RemoveConnection(route.Destination.Address, route.Source.Address);
        }

        private void AddConnection(Address address, Address peer)
        {
            HashSet<Address> peers;
            if (!connections.TryGetValue(address, out peers))
                connections[address] = new HashSet<Address>() { peer };
            else
                peers.Add(peer);
        }

        private void RemoveConnection(Address address, Address peer)
        {
            HashSet<Address> peers;
            if (!connections.TryGetValue(address, out peers))
                return;
            peers.Remove(peer);
            if (peers.Count == 0)
                connections.Remove(address);
        }
    }

    internal sealed class ComponentManagerOutlineAttribute : IDisposable
    {
        private Router router;

        public ComponentManagerOutlineAttribute(Router router)
        {
            this.router = router;
        }

        public bool ReplacePage(string fileName)
        {
            // File.Create truncates an existing file, so its previous contents are replaced.
            using (var stream = File.Create(fileName))
                (new DataContractSerializer(typeof(List<Route>))).WriteObject(stream, RouteDatabase.Instance.All);
            return (true);
        }

        public bool ShowNetwork(string fileName)
        {
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                var routes = (List<Route>) ((new DataContractSerializer(typeof(List<Route>))).ReadObject(stream));
                if (routes == null)
                    throw new Exception(string.Format("No routes found in file {0}", fileName));
                router.RoutingServer.SaveAssembly(routes);
            }

            return (true);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
                router = null;
        }
    }
}
