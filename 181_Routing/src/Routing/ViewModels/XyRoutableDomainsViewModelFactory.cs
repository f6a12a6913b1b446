/*
 * Turns routing query results into branch or leaf view models. Build first sends the blacklight
 * VTL address straight to a branch. It then walks down through single-child or SingleSource
 * levels, and a result that reaches a level with several children becomes a branch. Any other
 * result becomes a leaf whose AddressingScope holds visible component addresses. For IO addresses
 * these come from parentContext; otherwise they come from the result's own nested tree. BuildAll
 * runs Build over an array and then prefixes IO leaf names with the parent's display name. The
 * private helpers pick which child to follow when nested results differ in size.
 */
namespace Routing.ViewModels
{
    using System;
    using System.Linq;
    using System.Text;
    using PRIRORA.SolraLor;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Routing.ViewModels;
    using PRIRORA.Routing.ViewModels.MelleNor;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Builds routable view models from routing query results.
    /// </summary>
    internal class XyRoutableDomainsViewModelFactory
    {
        /// <summary>
        /// Builds a branch or leaf view model for the given query result.
        /// </summary>
        /// <param name="queryResult">The signal on which the view model is based.</param>
        /// <param name="parentContext">The surrounding query result, used for the branch and for finding destinations.</param>
        public static XyRoutableDomainsViewModel Build(RoutingQueryResult queryResult, RoutingQueryResult parentContext)
        {
            PriroraAssert.Assert(queryResult != null);
            PriroraAssert.Assert(parentContext != null);

            if (queryResult.Address.Equals(Helpers.GetBlacklightVtlAddress()))
            {
                //special case for blacklight videos to totally ignore the video parent
                return new XyRoutableDomainsBranchViewModel(queryResult, parentContext);
            }

            // A true result with depthOfParent 0 means queryResult itself already has several
            // children and is not SingleSource, so it becomes a branch without descending.
            if (TryGetBranchDepth(queryResult, out var depthOfParent))
            {
                if (depthOfParent > 0)
                {
                    queryResult = AdvanceToDepth(queryResult, depthOfParent);
                }
                return new XyRoutableDomainsBranchViewModel(queryResult, parentContext);
            }

            if (queryResult.Address.IsIO)
            {
                // An IO leaf takes its scope from the whole surrounding context rather than its
                // own children. It keeps only visible components on the same host, sub-host and IO
                // index as queryResult.
                var addresses = AddressingScope.Build(parentContext.Nested.DeepTraverseParentToChild(result => result.Nested)
                                                                          .Where(query => query.Address.Host.Equals(queryResult.Address.Host)
                                                                                          && query.Address.SubHost.Equals(queryResult.Address.SubHost)
                                                                                          && query.Address.IOIndex.Equals(queryResult.Address.IOIndex)
                                                                                          && query.Address.IsComponent)
                                                                          .Where(query => !query.IsHidden)
                                                                          .Select(query => query.Address).ToArray());
                return new XyRoutableDomainsLeafViewModel(queryResult, addresses);
            }
            else
            {
                // A non-IO leaf gathers its scope from its own nested results, keeping only
                // visible components.
                var addresses = AddressingScope.Build(queryResult.Nested.DeepTraverseChildToParent(result => result.Nested)
                                                                        .Where(query => query.Address.IsComponent)
                                                                        .Where(query => !query.IsHidden)
                                                                        .Select(query => query.Address).ToArray());
                return new XyRoutableDomainsLeafViewModel(queryResult, addresses);
            }
        }

        internal static XyRoutableDomainsViewModel[] BuildAll(XyRoutableDomainsViewModel parentViewModel, RoutingQueryResult[] queryResults, RoutingQueryResult parentContext)
        {
            PriroraAssert.Assert(queryResults != null);
            PriroraAssert.Assert(queryResults.All(result => result != null));
            PriroraAssert.Assert(parentContext != null);

            var viewModels = new XyRoutableDomainsViewModel[queryResults.Length];
            for (var i = 0; i < queryResults.Length; i++)
            {
                viewModels[i] = Build(queryResults[i], parentContext);
            }

            // The names are adjusted only after every entry is built, and only IO leaves are
            // changed. Branches and non-IO leaves keep their names.
            foreach (var entry in viewModels)
            {
                if (entry is XyRoutableDomainsLeafViewModel)
                {
                    if (entry.Address.IsIO)
                    {
                        // The Contains check keeps the prefix from being added twice. For example,
                        // parent "Studio A" and entry "Mic 1" give "Studio A Mic 1", but an
                        // extended name that already contains "Studio A" is left alone.
                        if (!entry.ExtendedDisplayName.Contains(parentViewModel.DisplayName))
                        {
                            entry.ExtendedDisplayName = new StringBuilder(parentViewModel.DisplayName)
                                .Append(" ")
                                .Append(entry.DisplayName)
                                .ToString();
                        }
                    }
                }
            }

            return viewModels;
        }

        private static RoutingQueryResult AdvanceToDepth(RoutingQueryResult queryResult, int depth)
        {
            PriroraAssert.Assert(queryResult != null);
            PriroraAssert.Assert(queryResult.Nested != null);
            // Follows child 0 when all children are the same size, and otherwise lets
            // SelectChildIndex choose.
            var selectChildIndex = (Func<RoutingQueryResult, int>)(result => HaveEqualNestedCounts(result)
                                       ? 0
                                       : SelectChildIndex(result));
            for (var i = 0; i < depth; i++)
            {
                // Stops early when there are no children or the chosen child has no nested list,
                // so depth is an upper bound on the levels advanced.
                var reachedEnd = !queryResult.Nested.Any() || queryResult.Nested[selectChildIndex(queryResult)].Nested is null;
                if (reachedEnd)
                {
                    return queryResult;
                }
                // queryResult keeps its own identity and address. Only its Nested list is replaced
                // by the chosen child's list, one level per step.
                queryResult.Nested = queryResult.Nested[selectChildIndex(queryResult)].Nested;
            }

            return queryResult;
        }

        private static bool TryGetBranchDepth(RoutingQueryResult queryResult, out int depth)
        {
            PriroraAssert.Assert(queryResult != null);

            depth = 0;
            // Descends while a level has exactly one child or a SingleSource arrangement, counting
            // each step in depth. Reaching a result with no nested results returns false, even
            // after some steps. For example, one child holding three non-SingleSource children
            // gives true with depth 1.
            do
            {
                if (!queryResult.HasAnyNested)
                {
                    //no nested, no need to distill to children
                    return false;
                }
                var childIndex = HaveEqualNestedCounts(queryResult)
                                        ? 0
                                        : SelectChildIndex(queryResult);
                var childrenResult = queryResult.Nested[childIndex];

                // A single child is always followed, whatever the arrangement.
                if (queryResult.Nested.Count == 1)
                {
                    ++depth;
                    queryResult = childrenResult;
                    continue;
                }

                if (queryResult.Arrangement is PRIRORA.NetworkTypes.IODevice.Arrangement.SingleSource)
                {
                    ++depth;
                    queryResult = childrenResult;
                    continue;
                }
                break;
            }
            while (true);
            return true;
        }

        private static int SelectChildIndex(RoutingQueryResult queryResult)
        {
            var destinations = queryResult;

            // Keeps replacing Nested with the first child's list while all children are the same
            // size. For example, counts [2,2] step down one level, while counts [1,3] stop at
            // once.
            while (HaveEqualNestedCounts(destinations)
                   && destinations.Nested.Any())
            {
                //ASSUMPTION; when all children have the same number of nested results,
                //we want the children of the first child, not all of the children as
                //nested views
                destinations.Nested = destinations.Nested.First().Nested;
            }

            // The index is taken from the level where the loop stopped.
            return IndexOfMostNested(destinations.Nested);
        }

        private static int IndexOfMostNested(IEnumerable<RoutingQueryResult> queryResults)
        {
            var results = queryResults.ToArray();

            var bestIndex = 0;
            var mostNested = 0;
            // The strict greater-than makes the first largest entry win. Counts [2,5,5] give index
            // 1, and all-zero or empty input gives 0.
            for (var i = 0; i < results.Length; i++)
            {
                if (results[i].Nested.Count > mostNested)
                {
                    mostNested = results[i].Nested.Count;
                    bestIndex = i;
                }
            }

            return bestIndex;
        }

        /// <summary>
        /// True when every nested result has the same number of nested results.
        /// </summary>
        private static bool HaveEqualNestedCounts(RoutingQueryResult queryResult)
        {
            // Counts [2,2,2] give true and [1,3] give false. An empty Nested list gives zero
            // distinct counts, so it returns false.
            return queryResult.Nested.Select(query => query.Nested.Count).Distinct().Count() == 1;
        }
    }
}
