/*
 * Picks the view model for a routing query result: a branch model when the result leads through
 * single or serially arranged children to a point where it splits, and otherwise a leaf model
 * holding an AddressingScope of component addresses. SaveStream is the entry point. It measures
 * the chain with TryGetSinglePathDepth, then PopulatePath collapses that chain so the result's
 * Nested lists the children at the split. Where a level's children have differing nested counts,
 * both walkers pick the next child through GetFirstEndpointIndex and GetIndexOfMostNested instead
 * of index 0.
 */
using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.MelleNor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;


namespace Routing.ViewModels
{
    internal static class PackageHelperSymbolSite
    {
        #region Helpers

        /// <summary>
        /// Only the warning in the signal switcher case is written to this source, and the one
        /// instance is shared by every call of this static class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("XyRoutableDomainsViewModelFactory", SourceLevels.Information);

    
        /// <summary>
        /// Both arguments must be non-null. The cases are tested in order, so a result with a split
        /// below it becomes a branch before any switcher or IO test is made.
        /// </summary>
        public static XyRoutableDomainsViewModel SaveStream(RoutingQueryResult result, RoutingQueryResult parent)
        {
            PriroraAssert.Assert(result != null);
            PriroraAssert.Assert(parent != null);

            // The two fixed addresses always become branches, whatever lies below them, and skip
            // the path walk.
            if(result.Address.Equals(Helpers.GetBlacklightVtlAddress()) || result.Address.Equals(Helpers.GetSignalSwitcherAddress()))
            {
                return new XyRoutableDomainsBranchViewModel(result, parent);
            }

            if (TryGetSinglePathDepth(result, out var depth))
            {
                // A depth of 0 means the result itself splits, so its Nested is already the list
                // the branch needs.
                if (depth > 0)
                {
                    result = PopulatePath(result, depth);
                }

                return new XyRoutableDomainsBranchViewModel(result, parent);
            }
            else if (Helpers.GetSignalSwitcherAddress().Nests(result.Address))
            {
                Address[] addressingScope;
                // For a slot the scope is the grandchildren reached through its first child, and
                // for an IO it is the direct children. Anything else under the switcher gets an
                // empty scope after a warning.
                if (result.Address.IsSlot)
                {
                    addressingScope = result.Nested[0].Nested.Select(child => child.Address).ToArray();
                }
                else if (result.Address.IsIO)
                {
                    addressingScope = result.Nested.Select(child => child.Address).ToArray();
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "Could not build an AddressingScope for SignalSwitcher.");

                    addressingScope = new Address[] { };
                }

                AddressingScope switcherScope = AddressingScope.Build(addressingScope);

                return new XyRoutableDomainsLeafViewModel(result, switcherScope);
            }
            else if (result.Address.IsIO)
            {
                // An IO outside the switcher takes its scope from the parent's tree. It keeps the
                // non-hidden component addresses from GetMostNestedChildren that share this IO's
                // host, subhost and IO index.
                AddressingScope ioScope = AddressingScope.Build(
                                           parent.Nested
                                           .GetMostNestedChildren(child => child.Nested)
                                           .Where(child => child.Address.Host.Equals(result.Address.Host)
                                                           && child.Address.SubHost.Equals(result.Address.SubHost)
                                                           && child.Address.IOIndex.Equals(result.Address.IOIndex)
                                                           && child.Address.IsComponent)
                                           .Where(child => !child.IsHidden)
                                           .Select(child => child.Address)
                                           .ToArray());

                return new XyRoutableDomainsLeafViewModel(result, ioScope);
            }
            else
            {
                // Any other result gets every non-hidden component address among the descendants
                // that DeepTraverseChildToParent yields from its own Nested.
                AddressingScope componentScope = AddressingScope.Build(
                                           result.Nested
                                           .DeepTraverseChildToParent(child => child.Nested)
                                           .Where(child => child.Address.IsComponent)
                                           .Where(child => !child.IsHidden)
                                           .Select(child => child.Address)
                                           .ToArray());

                return new XyRoutableDomainsLeafViewModel(result, componentScope);
            }
        }

        /// <summary>
        /// If a path is missing nodes but has only one for each existing one, it can be populated with
        /// said nodes.
        /// </summary>
        private static RoutingQueryResult PopulatePath(RoutingQueryResult result, int depth)
        {
            PriroraAssert.Assert(result != null);
            PriroraAssert.Assert(result.Nested != null);

            // Each step replaces result.Nested with the chosen child's Nested, so the same object
            // comes back one level flatter per step. Example: Nested [A], A has [B], B has [C, D],
            // depth 2: step one gives [B], and step two gives [C, D].
            for (int i = 0; i < depth; i++)
            {
                Func<RoutingQueryResult, int> indexSelector;
                if (HasUniformNestedCount(result))
                {
                    indexSelector = node => 0;
                }
                else
                {
                    indexSelector = new Func<RoutingQueryResult, int>(GetFirstEndpointIndex);
                }

                // The loop stops early, leaving the result partly flattened, when there are no
                // children or the chosen child has no Nested.
                if (!result.Nested.Any() || result.Nested[indexSelector.Invoke(result)].Nested == null)
                {
                    return result;
                }

                result.Nested = result.Nested[indexSelector.Invoke(result)].Nested;
            }

            return result;
        }

        private static bool TryGetSinglePathDepth(RoutingQueryResult result, out int depth)
        {
            PriroraAssert.Assert(result != null);

            depth = 0;

            // Example: Nested [A], A has [B], and B has parallel [C, D]. Two steps give depth 2,
            // and the split at B returns true. A chain that ends at a node without nested children
            // returns false, so SaveStream falls through to the leaf cases.
            while (result.HasAnyNested)
            {
                Func<RoutingQueryResult, int> indexSelector;
                if (HasUniformNestedCount(result))
                {
                    indexSelector = node => 0;
                }
                else
                {
                    indexSelector = new Func<RoutingQueryResult, int>(GetFirstEndpointIndex);
                }

                RoutingQueryResult nextCh = result.Nested[indexSelector.Invoke(result)];
                if(result.Nested.Count == 1)
                {
                    ++depth;
                    result = nextCh;
                }
                else if(result.ArrangementOfNested == IODevice.Arrangement.Serial)
                {
                    ++depth;
                    result = nextCh;
                }
                else
                {
                    return true;
                }

                continue;
            }

            return false;
        }

        /// <summary>
        /// Force a nesting path quickly to the very first endpoint if a single access could be found.
        /// </summary>
        private static int GetFirstEndpointIndex(RoutingQueryResult result)
        {
            RoutingQueryResult iterator = result;

            // As long as all nested have the same number of children we continue to dive in.
            while (iterator.Nested != null && iterator.Nested.Any()
                   && iterator.Nested.All(child => child.Nested != null)
                   && HasUniformNestedCount(iterator))
            {
                iterator = iterator.Nested.First();
            }

            // The index is a position within the Nested of the node where the dive stopped.
            return GetIndexOfMostNested(iterator.Nested);
        }
        private static int GetIndexOfMostNested(System.Collections.Generic.IEnumerable<RoutingQueryResult> results)
        {
            RoutingQueryResult[] resultArray = results.ToArray();

            int fMaxIndex = 0;
            int maxCount = 0;
            // The strict comparison keeps the earliest index on ties, and children with a null
            // Nested are skipped. Counts 2, 5, 5 give index 1, while an empty input or all-empty
            // children give 0.
            for (int i = 0; i < resultArray.Length; ++i)
            {
                if (resultArray[i].Nested != null && resultArray[i].Nested.Count > maxCount)
                {
                    maxCount = resultArray[i].Nested.Count;
                    fMaxIndex = i;
                }
            }

            return fMaxIndex;
        }

        /// <summary>
        /// Checks if all nested children have the same number of nested children.
        /// </summary>
        /// <returns>True if exactly one distinct nested count exists among the nested.</returns>
        private static bool HasUniformNestedCount(RoutingQueryResult result)
        {
            // An empty Nested yields no distinct counts, so this returns false and callers then
            // use GetFirstEndpointIndex.
            return result.Nested.Select(child => child.Nested.Count).Distinct().Count() == 1;
        }

        #endregion
    }
}
