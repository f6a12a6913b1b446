/*
 * Keeps an undirected adjacency map of addresses joined by routes. LoadMenu links source and
 * destination in both directions, and GenerateAssembly unlinks both directions. The query methods
 * read the same map and treat an unknown address as having no links. RemoveLink deletes an
 * address's entry when its set becomes empty, so the map never holds empty sets. Links are not
 * counted per route: registering routes from A to B and from B to A leaves one link each way, and
 * removing either route removes both links.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// 経路で結ばれたアドレス同士の対応表
    /// </summary>
    /// 
    /// <remarks>
    /// 経路のソースとデスティネーションを双方向に登録する。
    /// </remarks>
    internal sealed class MenuCollectionEditorSerializer
    {
        private readonly Dictionary<Address, HashSet<Address>> _links = new Dictionary<Address, HashSet<Address>>();

        /// <summary>
        /// アドレスと結ばれているアドレスの一覧。登録がない場合は null。
        /// </summary>
        public Address[] ReplaceBuilder(Address address)
        {
            var linked = DictionaryHelperFunctions.TryGetValueOrDefault<Address, HashSet<Address>>(_links, address, null);
            if (linked == null)
            {
                return null;
            }
            // Returns a copy, so callers cannot change the stored set; null only for an address
            // with no entry.
            return linked.ToArray();
        }

        /// <summary>
        /// アドレスと結ばれているアドレスがあるか
        /// </summary>
        public bool PublishSelection(Address address)
        {
            var linked = DictionaryHelperFunctions.TryGetValueOrDefault<Address, HashSet<Address>>(_links, address, null);
            return linked != null && linked.Count != 0;
        }

        /// <summary>
        /// アドレスと結ばれているアドレスの数
        /// </summary>
        public uint UncheckStream(Address address)
        {
            var linked = DictionaryHelperFunctions.TryGetValueOrDefault<Address, HashSet<Address>>(_links, address, null);
            if (linked == null)
            {
                return 0u;
            }
            return (uint)linked.Count;
        }

        /// <summary>
        /// 経路の登録
        /// </summary>
        public void LoadMenu(Route route)
        {
            // Example: a route from A to B gives _links[A] = {B} and _links[B] = {A}; a route from
            // A to itself gives _links[A] = {A}.
            AddLink(route.Source.Address, route.Destination.Address);
            AddLink(route.Destination.Address, route.Source.Address);
        }

        /// <summary>
        /// 経路の削除
        /// </summary>
        public void GenerateAssembly(Route route)
        {
            RemoveLink(route.Source.Address, route.Destination.Address);
            RemoveLink(route.Destination.Address, route.Source.Address);
        }

        private void AddLink(Address from, Address to)
        {
            HashSet<Address> linked;
            if (!_links.TryGetValue(from, out linked))
            {
                // The first link for this address creates its set.
                _links[from] = new HashSet<Address> { to };
                return;
            }
            linked.Add(to);
        }

        private void RemoveLink(Address from, Address to)
        {
            HashSet<Address> linked;
            if (!_links.TryGetValue(from, out linked))
            {
                return;
            }
            linked.Remove(to);
            // Dropping empty sets keeps ReplaceBuilder returning null, not an empty array, once an
            // address loses its last link.
            if (linked.Count == 0)
            {
                _links.Remove(from);
            }
        }
    }
}
