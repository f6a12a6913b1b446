/*
 * Turns a routing query result into either a branch or a leaf routable-domains view model, using
 * root as the full query tree for lookups. The entry method first checks two fixed addresses, then
 * walks down through levels that have one child or a shared arrangement to find where the tree
 * really branches. If it branches, those levels are lifted into the result's own Nested before a
 * branch model is built. Otherwise a leaf model gets an addressing scope of component addresses,
 * gathered one way under the signal switcher, another for IO nodes and a third for everything
 * else. The helpers decide which child to follow: the first when all children are equally wide,
 * else the widest.
 */
namespace Routing.ViewModels
{
    using PRIRORA.SolraLor;
    using PRIRORA.Routing.ViewModels;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.UtilsLib;
    using PRIRORA.Routing.ViewModels.MelleNor;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal static class StubDriveConverter
    {
        /// <summary>
        /// Only used for the warning when a signal switcher node is neither a slot nor an IO.
        /// </summary>
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("XyRoutableDomainsViewModelFactory", SourceLevels.Information);

        public static XyRoutableDomainsViewModel AddCommand(RoutingQueryResult result, RoutingQueryResult root)
        {
            PriroraAssert.Assert(result != null);
            PriroraAssert.Assert(root != null);
            // These two fixed addresses always become branch models as they are, with no level
            // skipping.
            if (result.Address.Equals(Helpers.GetBlacklightVtlAddress()) || result.Address.Equals(Helpers.GetSignalSwitcherAddress()))
            {
                return new XyRoutableDomainsBranchViewModel(result, root);
            }
            int skipCount;
            // Example: a node with one child whose three children are each two wide and not shared
            // gives true with skipCount 1.
            if(FindBranchingLevel(result, out skipCount))
            {
                if (skipCount > 0)
                {
                    // SkipLevels overwrites result.Nested in place, so the branch model keeps the
                    // original address but shows the deeper children.
                    result = SkipLevels(result, skipCount);
                }
                return new XyRoutableDomainsBranchViewModel(result, root);
            }
            else if(Helpers.GetSignalSwitcherAddress().Nests(result.Address))
            {
                Address[] scope;
                if(result.Address.IsSlot)
                {
                    // A slot's scope comes from the grandchildren reached through its first child
                    // only.
                    scope = result.Nested[0].Nested.Select(child => child.Address).ToArray();
                }
                else if (result.Address.IsIO)
                {
                    scope = result.Nested.Select(child => child.Address).ToArray();
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "Could not build an AddressingScope for SignalSwitcher.");
                    // An empty scope still lets a leaf model be built instead of failing.
                    scope = new Address[0];
                }
                AddressingScope sc = AddressingScope.Build(scope);
                return new XyRoutableDomainsLeafViewModel(result, sc);
            }
            if (result.Address.IsIO)
            {
                // For IO nodes the scope is searched across the deepest nodes of the whole root
                // tree, keeping visible components with the same host, sub-host and IO index as
                // this result.
                AddressingScope scope = AddressingScope.Build(
                    root.Nested.GetMostNestedChildren(node => node.Nested)
                    .Where(child => child.Address.Host.Equals(result.Address.Host)
                        && child.Address.SubHost.Equals(result.Address.SubHost)
                        && child.Address.IOIndex.Equals(result.Address.IOIndex)
                        && child.Address.IsComponent)
                    .Where(child => !child.IsHidden)
                    .Select(child => child.Address).ToArray());
                return new XyRoutableDomainsLeafViewModel(result, scope);
            }
            else
            {
                // For other nodes the scope is every visible component descendant of this result,
                // in child-to-parent traversal order.
                AddressingScope scope = AddressingScope.Build(
                    result.Nested
                    .DeepTraverseChildToParent(node => node.Nested)
                    .Where(descriptor => descriptor.Address.IsComponent)
                    .Where(child => !child.IsHidden)
                    .Select(child => child.Address).ToArray());
                return new XyRoutableDomainsLeafViewModel(result, scope);
            }
        }

        /// <summary>
        /// Follows the same child-selection rule as FindBranchingLevel so it descends along the
        /// same path; it stops early when there are no children or the chosen child's Nested is
        /// null.
        /// </summary>
        private static RoutingQueryResult SkipLevels(RoutingQueryResult result, int skipCount)
        {
            PriroraAssert.Assert(result != null);
            PriroraAssert.Assert(result.Nested != null);
            
            for (int i = 0; i < skipCount; ++i)
            {
                Func<RoutingQueryResult, int> selectIndex = SelectWidestChild;
                if (HaveUniformWidth(result))
                {
                    selectIndex = node => 0;
                }
                // selectIndex runs twice here, once to check and once to descend, and both calls
                // see the same Nested.
                if (result.Nested.Any() && result.Nested[selectIndex(result)].Nested != null)
                {
                    result.Nested = result.Nested[selectIndex(result)].Nested;
                    continue;
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// Counts levels that can be skipped and returns true at the first node that has several
        /// children without a shared arrangement.
        /// </summary>
        private static bool FindBranchingLevel(RoutingQueryResult result, out int skipCount)
        {
            PriroraAssert.Assert(result != null);
            skipCount = 0;
            while (result.HasAnyNested)
            {
                Func<RoutingQueryResult, int> selectIndex = SelectWidestChild;
                if (HaveUniformWidth(result))
                {
                    selectIndex = node => 0;
                }
                RoutingQueryResult candidate = result.Nested[selectIndex(result)];
                if (result.Nested.Count == 1)
                {
                    ++skipCount;
                    result = candidate;
                }
                else if (result.ArrangementOfNested == IODevice.Arrangement.Shared)
                {
                    ++skipCount;
                    result = candidate;
                }
                else
                {
                    return true;
                }
            }

            // Reached a node with no children, so the tree never branches below result.
            return false;
        }

        private static int SelectWidestChild(RoutingQueryResult result)
        {
            RoutingQueryResult current = result;
            // From these callers the node is never uniform, so this loop does not run; when it
            // does, it replaces the argument's own Nested, because current is the same object.
            while (HaveUniformWidth(current) && current.Nested.Any())
            {
                current.Nested = current.Nested.First().Nested;
            }
            return IndexOfWidest(current.Nested);
        }

        /// <summary>
        /// Returns the first index with the strictly largest child count: counts 2, 5, 5 give 1,
        /// and all zeros give 0.
        /// </summary>
        private static int IndexOfWidest(IEnumerable<RoutingQueryResult> results)
        {
            RoutingQueryResult[] arr = results.ToArray();
            int result = 0;
            int maxCount = 0;
            for (int i = 0; i < arr.Length; ++i)
            {
                if (arr[i].Nested.Count > maxCount)
                {
                    maxCount = arr[i].Nested.Count;
                    result = i;
                }
            }
            return result;
        }

        private static bool HaveUniformWidth(RoutingQueryResult result)
        {
            // True only when exactly one distinct child count exists; an empty Nested gives zero
            // distinct counts and so false.
            return result.Nested.Select(child => child.Nested.Count).Distinct().Count() == 1;
        }
    }
}
