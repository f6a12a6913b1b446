/*
 * Turns routing query results into tree view models, choosing a branch or a leaf for each result.
 * RegisterTreeNode decides the kind: TryGetStackDepth walks down through single-child and stacked
 * levels until it reaches a level that branches without a stack arrangement, and CollapseNested
 * then lifts that level's children up to the result. CollapseNested changes the passed result
 * object in place. Results without such a level become leaves whose addressing scope is built from
 * non-hidden component addresses. Those addresses come from the parent for IO addresses and from
 * the result's own descendants otherwise. ExtractControl applies this to a batch and prefixes IO
 * leaf names with the parent's display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.MelleNor;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels
{
    class OptionsLayoutDatabaseEditor
    {
        public static XyRoutableDomainsViewModel RegisterTreeNode(RoutingQueryResult queryResult, RoutingQueryResult parentResult)
        {
            PriroraAssert.Assert(queryResult != null);
            PriroraAssert.Assert(parentResult != null);
            // This address always becomes a branch as it stands, with no depth walk and no
            // collapsing.
            if (queryResult.Address.Equals(Helpers.GetBlacklightVtlAddress()))
                return new XyRoutableDomainsBranchViewModel(queryResult, parentResult);

            int depth;
            // Example: a root with one child A, where A has three children in a non-stack
            // arrangement, gives depth 1 and true; collapsing then replaces the root's children
            // with A's three children.
            if (TryGetStackDepth(queryResult, out depth))
            {
                if (depth > 0)
                    queryResult = CollapseNested(queryResult, depth);

                return new XyRoutableDomainsBranchViewModel(queryResult, parentResult);
            }
            else if (queryResult.Address.IsIO)
            {
                // For an IO address the scope comes from the parent's deepest descendants that
                // share this result's host, sub-host and IO index.
                var scope =
                    AddressingScope.Build(
                        parentResult.Nested
                            .GetMostNestedChildren(n => n.Nested)
                            .Where(c => IsComponentOfSameIO(c, queryResult))
                            .Where(c => !c.IsHidden)
                            .Select(n => n.Address)
                            .ToArray());
                return new XyRoutableDomainsLeafViewModel(queryResult, scope);
            }
            else
            {
                // Otherwise the scope comes from this result's own non-hidden component
                // descendants, gathered child to parent.
                var scope =
                    AddressingScope.Build(
                        queryResult.Nested
                            .DeepTraverseChildToParent(n => n.Nested)
                            .Where(r => r.Address.IsComponent)
                            .Where(r => !r.IsHidden)
                            .Select(n => n.Address)
                            .ToArray());
                return new XyRoutableDomainsLeafViewModel(queryResult, scope);
            }
        }

        internal static XyRoutableDomainsViewModel[] ExtractControl(
            XyRoutableDomainsViewModel parentViewModel,
            RoutingQueryResult[] queryResults,
            RoutingQueryResult parentResult)
        {
            PriroraAssert.Assert(queryResults != null);
            PriroraAssert.Assert(queryResults.All(r => r != null));
            PriroraAssert.Assert(parentResult != null);
            var viewModels = new XyRoutableDomainsViewModel[queryResults.Length];
            for (int i = 0; i < queryResults.Length; i++)
            {
                viewModels[i] = RegisterTreeNode(queryResults[i], parentResult);
            }

            foreach (var routableDomains in viewModels)
            {
                // The Contains check keeps a name that already holds the parent's display name
                // from getting a second prefix.
                if (routableDomains is XyRoutableDomainsLeafViewModel &&
                    routableDomains.Address.IsIO &&
                    (!routableDomains.ExtendedDisplayName.Contains(parentViewModel.DisplayName)))
                {
                    routableDomains.ExtendedDisplayName = new StringBuilder(parentViewModel.DisplayName).Append(" ").Append(routableDomains.DisplayName).ToString();
                }
            }

            return viewModels;
        }

        /// <summary>
        /// Mutates queryResult by replacing its Nested list once per level. It stops early when
        /// there are no children or the selected child has a null Nested list.
        /// </summary>
        private static RoutingQueryResult CollapseNested(RoutingQueryResult queryResult, int depth)
        {
            PriroraAssert.Assert(queryResult != null);
            PriroraAssert.Assert(queryResult.Nested != null);
            // At each level, when every child has the same nested count, the first child stands
            // for all of them; otherwise the branch with the most grandchildren is followed.
            var indexSelector = (Func<RoutingQueryResult, int>)(n => HasUniformNestedCount(n) ? 0 : IndexOfDeepestBranch(n));
            for (int i = 0; i < depth; i++)
            {
                if (!queryResult.Nested.Any() || queryResult.Nested[indexSelector(queryResult)].Nested == null)
                    return queryResult;

                queryResult.Nested = queryResult.Nested[indexSelector(queryResult)].Nested;
            }

            return queryResult;
        }



        /// <summary>
        /// Returns true only when the walk reaches a level with several children whose arrangement
        /// is not Stack. Depth then counts the levels passed above it. If the walk runs out of
        /// children, the result is false.
        /// </summary>
        private static bool TryGetStackDepth(RoutingQueryResult queryResult, out int depth)
        {
            PriroraAssert.Assert(queryResult != null);
            depth = 0;

            while (queryResult.HasAnyNested)
            {
                var indexSelector = HasUniformNestedCount(queryResult) ? (n => 0) : (Func<RoutingQueryResult, int>) IndexOfDeepestBranch;
                var firstChild = queryResult.Nested[indexSelector(queryResult)];

                // A lone child counts as a level whatever the arrangement, and is always followed
                // at index 0 because one child is uniform by definition.
                if (queryResult.Nested.Count == 1)
                {
                    depth += 1;
                    queryResult = firstChild;
                    continue;
                }

                if (queryResult.ArrangementOfNested != PRIRORA.NetworkTypes.IODevice.Arrangement.Stack) return true;

                depth += 1;
                queryResult = firstChild;
            }

            return false;
        }

        /// <summary>
        /// Picks the first item with the strictly largest child count, so ties go to the earliest
        /// item. An empty sequence or all-empty children give 0.
        /// </summary>
        private static int IndexOfMostNested(IEnumerable<RoutingQueryResult> queryResults)
        {
            var queryResultArray = queryResults.ToArray();
            var maxSlot = 0;
            var maxCount = 0;

            for (int i = 0; i < queryResultArray.Length; i++)
            {
                if (queryResultArray[i].Nested.Count <= maxCount) continue;

                maxCount = queryResultArray[i].Nested.Count;
                maxSlot = i;
            }

            return maxSlot;
        }


        /// <summary>
        /// The returned index refers to the children of the first non-uniform level reached, which
        /// is queryResult itself when its own children already differ in count.
        /// </summary>
        private static int IndexOfDeepestBranch(RoutingQueryResult queryResult)
        {
            var leafNode = queryResult;

            // Uniform levels are walked down through their first child without changing the tree.
            while (HasUniformNestedCount(leafNode) && leafNode.Nested.Any())
                leafNode = leafNode.Nested.First();

            return IndexOfMostNested(leafNode.Nested);
        }

        /// <summary>
        /// True when all children have equal child counts, including all zero. It is false when
        /// there are no children, since there are then no distinct counts.
        /// </summary>
        private static bool HasUniformNestedCount(RoutingQueryResult queryResult)
        {
            return (queryResult.Nested.Select(r => r.Nested.Count).Distinct().Count() == 1);
        }

        /// <summary>
        /// Matches on host, sub-host and IO index, and additionally requires the candidate to be a
        /// component.
        /// </summary>
        static bool IsComponentOfSameIO(RoutingQueryResult candidate, RoutingQueryResult queryResult)
        {
            return candidate.Address.Host == queryResult.Address.Host && candidate.Address.SubHost == queryResult.Address.SubHost &&
                   candidate.Address.IOIndex == queryResult.Address.IOIndex && candidate.Address.IsComponent;
        }
    }
}
