/*
 * Extension methods over streaming paths. One collects the distinct dynamic through nodes the
 * paths pass, and the other reorders the paths so that those whose through node is preferred come
 * first.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.RoutingEngine.Streaming;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Holds extension methods for intervals of type PathDescriptors.
    /// </summary>
    internal static class LineInfoDatabaseEditor
    {
        public static DynamicStreamingNode[] RegisterTreeNode(this IEnumerable<SymbolEventArgsDatabaseEditor> paths)
        {
            // A path without a dynamic through node contributes null, and Distinct keeps a single
            // null entry.
            return paths.Select(path => path.DynamicThroughNode).Distinct().ToArray();
        }

        public static IEnumerable<SymbolEventArgsDatabaseEditor> ExtractControl(this IEnumerable<SymbolEventArgsDatabaseEditor> paths, HashSet<DynamicStreamingNode> preferredNodes)
        {
            var partition = new PathPartition
            {
                preferredNodes = preferredNodes
            };
            // The grouping runs at once, and GroupBy keeps the input order within each group. For
            // example, paths A (preferred), B, C (preferred) yield A, C, B.
            partition.groups = paths.GroupBy(partition.IsPreferred).ToDictionary(group => group.Key, group => group.ToArray().AsEnumerable());
            return new[] { true, false }.SelectMany(partition.GetGroup);
        }

        #region	Nested Types

        private sealed class PathPartition
        {
            public HashSet<DynamicStreamingNode> preferredNodes;

            public Dictionary<bool, IEnumerable<SymbolEventArgsDatabaseEditor>> groups;

            public bool IsPreferred(SymbolEventArgsDatabaseEditor path)
            {
                return preferredNodes.Contains(path.DynamicThroughNode);
            }

            public IEnumerable<SymbolEventArgsDatabaseEditor> GetGroup(bool preferred)
            {
                // A missing key yields an empty sequence, so inputs with no preferred paths, or
                // only preferred paths, still enumerate.
                return groups.TryGetValueOrDefault(preferred, Enumerable.Empty<SymbolEventArgsDatabaseEditor>());
            }
        }

        #endregion
    }
}
