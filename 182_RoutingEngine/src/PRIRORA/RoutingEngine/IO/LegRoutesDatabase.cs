/*
 * Stores routed objects in two levels: an outer dictionary by key, each entry holding a per-leg
 * collection keyed by leg number. Store creates the inner collection the first time a key is used.
 * Reads return null or default for an absent key or leg instead of throwing. The whole-key read
 * returns a new dictionary of deep clones rather than the stored entries.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.IO
{
    public sealed class LegRoutesDatabase<TKey, TRouted>
        where TRouted : IDeepCloneable
    {
        private readonly Dictionary<TKey, RoutesByLegCollection<TRouted>> routesByKey =
            new Dictionary<TKey, RoutesByLegCollection<TRouted>>();

        public LegRoutesDatabase()
        {}

        public bool ContainsKey(TKey key)
        {
            return routesByKey.ContainsKey(key);
        }

        public Dictionary<int, TRouted> GetRouted(TKey key)
        {
            // An absent key gives null, not an empty dictionary, so callers must check for null.
            return routesByKey.ContainsKey(key) ? routesByKey[key].DeepClone : null;
        }

        public TRouted GetRouted(TKey key, int legNumber)
        {
            if (!routesByKey.ContainsKey(key)) return default(TRouted);
            RoutesByLegCollection<TRouted> dict = routesByKey[key];
            return dict.ContainsLeg(legNumber) ? dict[legNumber] : default(TRouted);
        }

        public void Store(TKey key, int legNumber, TRouted routed)
        {
            RoutesByLegCollection<TRouted> dict;
            if (!routesByKey.ContainsKey(key))
            {
                dict = new RoutesByLegCollection<TRouted>();
                routesByKey.Add(key, dict);
            }
            else
            {
                dict = routesByKey[key];
            }

            // Indexer assignment replaces any route already stored for this leg instead of
            // throwing.
            dict[legNumber] = routed;
        }

        public void Remove(TKey key)
        {
            routesByKey.Remove(key);
        }

        public void Remove(TKey key, int legNumber)
        {
            if (!routesByKey.ContainsKey(key)) return;
            // Removing the last leg leaves an empty inner collection under the key, so ContainsKey
            // still reports true afterwards.
            routesByKey[key].Remove(legNumber);
        }
    }
}
