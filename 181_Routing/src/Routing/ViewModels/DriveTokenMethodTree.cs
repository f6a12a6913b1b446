using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.MelleNor;

namespace Routing.ViewModels
{
    /// <summary>
    /// Turns routing query results into display view models, picking branch or leaf and collapsing
    /// single-child chains.
    /// </summary>
    internal class DriveTokenMethodTree
    {
        #region Class Methods
        public static XyRoutableDomainsViewModel PublishLine(RoutingQueryResult outputCollection, RoutingQueryResult childWrapper)
        {
            PriroraAssert.Assert(outputCollection != null);
            PriroraAssert.Assert(childWrapper != null);

            //if this is the virtual root node, special case
            if (outputCollection.Address.Equals(Helpers.GetBlacklightVtlAddress()))
            {
                return new XyRoutableDomainsBranchViewModel(outputCollection, childWrapper);
            }

            //if this is just an artificial extension for display only, special case
            if (SelectDockingPane(outputCollection, out int depth))
            {
                // A depth of zero means the branch already has several children, so nothing is
                // collapsed.
                if (depth > 0)
                {
                    outputCollection = CheckDatabase(outputCollection, depth);
                }
                return new XyRoutableDomainsBranchViewModel(outputCollection, childWrapper);
            }

            if (outputCollection.Address.IsIO)
            {
                // For an IO leaf the scope is every visible component, at the deepest level under
                // childWrapper, that shares host, subhost and IO index.
                AddressingScope scope = AddressingScope.Build(childWrapper.Nested.GetMostNestedChildren(x => x.Nested)
                    .Where(x => x.Address.Host.Equals(outputCollection.Address.Host) &&
                        x.Address.SubHost.Equals(outputCollection.Address.SubHost) &&
                        x.Address.IOIndex.Equals(outputCollection.Address.IOIndex) &&
                        x.Address.IsComponent)
                    .Where(x => !x.IsHidden).Select(x => x.Address).ToArray());
                return new XyRoutableDomainsLeafViewModel(outputCollection, scope);
            }
            else
            {
                // Otherwise the scope is every visible component found in this result's own nested
                // tree.
                AddressingScope scope = AddressingScope.Build(outputCollection.Nested.DeepTraverseChildToParent(x => x.Nested).Where(x => x.Address.IsComponent).Where(x => !x.IsHidden).Select(x => x.Address).ToArray());
                return new XyRoutableDomainsLeafViewModel(outputCollection, scope);
            }
        }

        // returns the view models for the given children to the caller of this function.
        internal static XyRoutableDomainsViewModel[] RebuildServer(XyRoutableDomainsViewModel outputCollection, RoutingQueryResult[] childWrapper, RoutingQueryResult previousLine)
        {
            PriroraAssert.Assert(childWrapper != null);
            PriroraAssert.Assert(childWrapper.All(x => x != null));
            PriroraAssert.Assert(previousLine != null);

            //retrieve a list of view models for the children
            XyRoutableDomainsViewModel[] childViewModels = new XyRoutableDomainsViewModel[childWrapper.Length];
            for (int i = 0; i < childWrapper.Length; ++i)
            {
                childViewModels[i] = PublishLine(childWrapper[i], previousLine);
            }

            // Update the view models for number and extended name of the leaves
            foreach (XyRoutableDomainsViewModel viewModel in childViewModels)
            {
                if (viewModel is XyRoutableDomainsLeafViewModel leaf)
                {
                    if (leaf.Address.IsIO)
                    {
                        // The check stops the parent name from being added again each time the
                        // tree is rebuilt.
                        if (!leaf.ExtendedDisplayName.Contains(outputCollection.DisplayName))
                        {
                            // For example parent "Rack" and leaf "In 3" give "Rack In 3".
                            leaf.ExtendedDisplayName = new StringBuilder(outputCollection.DisplayName).Append(" ").Append(leaf.DisplayName).ToString();
                        }
                    }
                }
            }
            return childViewModels;
        }

        static RoutingQueryResult CheckDatabase(RoutingQueryResult outputCollection, int depth)
        {
            PriroraAssert.Assert(outputCollection != null);
            PriroraAssert.Assert(outputCollection.Nested != null);

            // At each level, when every child has the same nested count, the first child is
            // followed; otherwise the child with the most nested children is chosen.
            Func<RoutingQueryResult, int> getIndex = x => OrderToolbar(x) ? 0 : AllocateBookmark(x);
            for (int i = 0; i < depth; /*incremented in loop*/)
            {
                // Stops early when the chain runs out, so fewer than depth levels may be
                // collapsed.
                if (!outputCollection.Nested.Any() || outputCollection.Nested[getIndex(outputCollection)].Nested == null)
                {
                    break;
                }

                // This overwrites Nested on the passed result itself, so the caller's object loses
                // the skipped levels.
                outputCollection.Nested = outputCollection.Nested[getIndex(outputCollection)].Nested;
                i++;
            }
            return outputCollection;
        }

        /// <summary>
        /// Returns true once a node with several non-IO children is reached under a chain; depth
        /// counts the levels above it. A childless node gives false.
        /// </summary>
        private static bool SelectDockingPane(RoutingQueryResult outputCollection, out int depth)
        {
            PriroraAssert.Assert(outputCollection != null);

            depth = 0;
            while (outputCollection.HasAnyNested)
            {
                // The index rule is chosen again per level because each level may have a different
                // child shape.
                Func<RoutingQueryResult, int> getIndex = OrderToolbar(outputCollection) ? (Func<RoutingQueryResult, int>)(x => 0) : AllocateBookmark;
                var firstNested = outputCollection.Nested[getIndex(outputCollection)];
                //see if this node has 1 virtual child, if so then that virtual child needs to have a display representation
                if (outputCollection.Nested.Count == 1)
                {
                    depth++;
                    outputCollection = firstNested;
                }
                //If the nested children of this node are IOs, then display them
                //  virtually to make the UI more pretty
                else if (outputCollection.ArrangementOfNested == PRIRORA.NetworkTypes.IODevice.Arrangement.IO)
                {
                    depth++;
                    outputCollection = firstNested;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }
        static int AllocateBookmark(RoutingQueryResult outputCollection)
        {
            var next = outputCollection;
            // This also rewrites Nested on the node while descending, flattening uniform levels.
            while (OrderToolbar(next) && next.Nested.Any())
            {
                next.Nested = next.Nested.First().Nested;
            }
            return DisconnectBitmap(next.Nested);
        }
        /// <summary>
        /// Ties keep the earliest child, and an empty sequence or all-empty children yield index 0.
        /// </summary>
        static int DisconnectBitmap(IEnumerable<RoutingQueryResult> outputCollection)
        {
            var nested = outputCollection.ToArray();

            int maxCount = 0;
            int index = 0;
            //find the child with the most nested children
            for (int i = 0; i < nested.Length; ++i)
            {
                if (nested[i].Nested.Count > maxCount)
                {
                    maxCount = nested[i].Nested.Count;
                    index = i;
                }
            }
            return index;
        }
        /// <summary>
        /// With no children Distinct yields zero counts, so this returns false.
        /// </summary>
        static bool OrderToolbar(RoutingQueryResult outputCollection)
        {
            //if all of the nested children have the same number of nested children then we might be dealing with layouts
            return outputCollection.Nested.Select(x => x.Nested.Count).Distinct().Count() == 1;
        }
        #endregion
    }
}
