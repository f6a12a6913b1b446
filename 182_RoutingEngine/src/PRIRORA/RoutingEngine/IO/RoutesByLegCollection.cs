/*
 * Wraps a dictionary from leg number to route and exposes lookup, add, remove, enumeration and a
 * deep-clone snapshot. The indexer getter throws KeyNotFoundException for an unknown leg, so
 * callers check ContainsLeg first, as LegRoutesDatabase does.
 */
using PRIRORA.UtilsLib;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine.IO
{
    public sealed class RoutesByLegCollection<TRoute>
        : IEnumerable<KeyValuePair<int, TRoute>>
        where TRoute : IDeepCloneable
    {
        private readonly Dictionary<int, TRoute> routesByLeg = new Dictionary<int, TRoute>();

        public RoutesByLegCollection()
        {}

        public TRoute this[int leg]
        {
            get { return routesByLeg[leg]; }
            set { routesByLeg[leg] = value; }
        }

        public int Count => routesByLeg.Count;

        public IEnumerable<TRoute> Routes
        {
            get { return routesByLeg.Values; }
        }

        /// <summary>
        /// Unlike the indexer setter, Add throws if the leg is already present.
        /// </summary>
        public void Add(int key, TRoute value)
        {
            routesByLeg.Add(key, value);
        }

        public bool Remove(int leg)
        {
            return routesByLeg.Remove(leg);
        }

        // Make a deep copy of this object with respect to keys
        public Dictionary<int, TRoute> DeepClone
        {
            // Builds a new dictionary on each access: keys are copied as they are, and each value
            // is replaced by what its DeepClone returns, cast back to TRoute.
            get { return routesByLeg.ToDictionary(x => x.Key, x => (TRoute) x.Value.DeepClone()); }
        }

        public bool ContainsLeg(int leg)
        {
            return routesByLeg.ContainsKey(leg);
        }

        public void Clear()
        {
            routesByLeg.Clear();
        }

        public IEnumerator<KeyValuePair<int, TRoute>> GetEnumerator()
        {
            return routesByLeg.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
