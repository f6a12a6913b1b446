/*
 * Extension methods over route lists. One collects the distinct dynamic through nodes of the
 * routes. The other reorders routes so that routes through preferred nodes come first.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal static class ReferenceQueueConditionInfo
    {
        public static DynamicStreamingNode[] DynamicThroughNodes(this IEnumerable<ViewTypeConditionInfo> routes)
        {
            // Routes without a dynamic through node add a single null entry.
            return routes.Select(route => route.DynamicThroughNode).Distinct().ToArray();
        }

        public static IEnumerable<ViewTypeConditionInfo> PreferNodes(this IEnumerable<ViewTypeConditionInfo> routes, HashSet<DynamicStreamingNode> nodes)
        {
            var groups = routes.GroupBy(route => nodes.Contains(route.DynamicThroughNode)).ToDictionary(g => g.Key, g => g.ToArray().AsEnumerable());
            // The keys true then false put preferred routes first and the rest after, each group
            // in its original order. For example, r1(X), r2(Y), r3(X) with nodes {Y} gives r2, r1,
            // r3.
            return new[] {true, false}.SelectMany(key => groups.TryGetValueOrDefault(key, Enumerable.Empty<ViewTypeConditionInfo>()));
        }
    }
}
