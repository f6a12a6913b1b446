namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>Extension methods for sequences of <see cref="ConnectionRoute">connection routes</see>.</summary>
    static class ConnectionRouteExtensions
    {
        /// <summary>Gets the set of all dynamic through nodes of the given routes, as an array.</summary>
        /// <param name="routes">The routes.</param>
        /// <returns>The set of distinct dynamic streaming nodes.</returns>
        public static DynamicStreamingNode[] ThroughNodes(this IEnumerable<ConnectionRoute> routes)
        {
            // Routes without a through node contribute null, so the array can hold a single null
            // entry.
            return routes.Select(Ref => Ref.DynamicThroughNode).Distinct().ToArray();
        }

        /// <summary>
        /// Reorders a sequence of routes so that those whose dynamic through node is in the given "supports" set come first,
        /// followed by the remaining ones.
        /// </summary>
        /// <param name="routes">The routes.</param>
        /// <param name="supported">Nodes that are claimed to be supported.</param>
        /// <returns>The routes through supported nodes, then the others.</returns>
        public static IEnumerable<ConnectionRoute> SupportedFirst(this IEnumerable<ConnectionRoute> routes, HashSet<DynamicStreamingNode> supported)
        {
            // Grouping by membership gives at most two groups, keyed true and false; a group with
            // no routes is missing from the dictionary.
            var Tmp = routes
                .GroupBy(Ref => supported.Contains(Ref.DynamicThroughNode))
                .ToDictionary(Gr => Gr.Key, Gr => (IEnumerable<ConnectionRoute>)Gr.ToArray());
            // Supported routes are listed first, then the rest; a missing group yields nothing
            // instead of throwing, and each group keeps its original order.
            return new[] { true, false }.SelectMany(Sup => Tmp.TryGetValueOrDefault(Sup, Enumerable.Empty<ConnectionRoute>()));
        }
    }
}
