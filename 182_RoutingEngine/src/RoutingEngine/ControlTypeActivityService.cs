namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.UtilsLib;
    using PRIRORA.RoutingEngine.Streaming;

    /// <summary>
    /// Routines to handle collections of <see cref="PageTypeActivityService"/> objects.
    /// </summary>
    internal static class ControlTypeActivityService
    {
        /// <summary>
        /// Returns the dynamic streaming nodes for the specified <see cref="PageTypeActivityService"/> objects.
        /// </summary>
        public static DynamicStreamingNode[] BuildMemory(this IEnumerable<PageTypeActivityService> branches)
        {
            // Branches with no dynamic middle node contribute null, so the result can hold a
            // single null entry; duplicates shared by several branches appear once.
            return branches.Select(branch => branch.DynamicThroughNode).Distinct().ToArray();
        }

        /// <summary>
        /// Orders the <see cref="PageTypeActivityService"/> objects in <paramref name="branches"/> so that those serviced thru
        /// dynamic nodes that are in the <paramref name="preferredNodes"/> come first, followed by all the others.
        /// </summary>
        public static IEnumerable<PageTypeActivityService> ClonePane(this IEnumerable<PageTypeActivityService> branches, HashSet<DynamicStreamingNode> preferredNodes)
        {
            // Branches without a dynamic node have a null key in the preference test; this relies
            // on HashSet accepting null lookups, and they go to the non-preferred group unless
            // null is itself in the set.
            var branchesByPreference = branches
                .GroupBy(
                    branch => preferredNodes.Contains(branch.DynamicThroughNode)
                )
                .ToDictionary(
                    group => group.Key,
                    group => group.ToArray().AsEnumerable()
                );
            // Preferred first, then the rest; a missing group contributes nothing, and order
            // within each group follows the input.
            return new[] { true, false }.SelectMany(
                isPreferred => branchesByPreference.TryGetValueOrDefault(isPreferred, Enumerable.Empty<PageTypeActivityService>())
            );
        }
    }
}
