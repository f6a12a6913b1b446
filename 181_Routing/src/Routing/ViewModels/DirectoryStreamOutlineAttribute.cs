namespace Routing.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using PRIRORA.SolraLor;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Routing.Remote.Querying;
	using PRIRORA.Routing.ViewModels;
	using PRIRORA.Routing.ViewModels.MelleNor;
	using PRIRORA.Severity;
	using PRIRORA.UtilsLib;

	internal static class DirectoryStreamOutlineAttribute
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("XyRoutableDomainsViewModelFactory", SourceLevels.Information);

		/// <param name="node">Query result of the selected node</param>
		/// <param name="parent">The query result of the parent node</param>
		public static XyRoutableDomainsViewModel ReplacePage(RoutingQueryResult node, RoutingQueryResult parent)
		{
			PriroraAssert.Assert(node != null);
			PriroraAssert.Assert(parent != null);

			#region Two Exceptions
			// Add two expections that return node without showing network by hiding children.
			if (node.Address.Equals(Helpers.GetBlacklightVtlAddress()) ||
				node.Address.Equals(Helpers.GetSignalSwitcherAddress()))
			{
				// These two addresses always become a branch, before any depth or scope is worked
				// out.
				return new XyRoutableDomainsBranchViewModel(node, parent);
			}
			#endregion

			int depth;
			if (TryGetNetworkDepth(node, out depth))
			{
				// Determine whether a network for the selected node should be shown.
				// Check consistency of host and subhost of the node and its nested nodes
				// Show network for BlackLIGHT VTL in any normal case

				// depth indicates if we should show network
				if (depth > 0)
				{
					// Depth 0 means the first level already has several non-ring children, so the
					// node is used unchanged.
					node = ShowNetwork(node, depth);
				}

				return new XyRoutableDomainsBranchViewModel(node, parent);
			}

			// Special case for Signal Switch
			if (Helpers.GetSignalSwitcherAddress().Nests(node.Address))
			{
				Address[] addresses;
				if (node.Address.IsSlot)
				{
					// A slot is expected to have at least one child; the scope is taken from the
					// children of its first child.
					addresses = node.Nested[0].Nested
						.Select(child => child.Address).ToArray();
				}
				else if (node.Address.IsIO)
				{
					addresses = node.Nested
						.Select(child => child.Address).ToArray();
				}
				else
				{
					trace.TraceEvent(TraceEventType.Warning, 0,
						"Could not build an AddressingScope for SignalSwitcher.");
					// An empty scope still builds a leaf, so the node is shown without addresses
					// rather than failing.
					addresses = new Address[0];
				}

				AddressingScope scope = AddressingScope.Build(addresses);

				return new XyRoutableDomainsLeafViewModel(node, scope);
			}

			// No Network exists in any situation like following:
			// Two Leaves in the hierarchy
			// The host of nested node is different from the parent node in any case
			if (node.Address.IsIO)
			{
				// For an IO node the scope comes from the parent's deepest descendants that share
				// host, subhost and IO index and are components.
				AddressingScope scope = AddressingScope.Build(parent.Nested
					.GetMostNestedChildren(child => child.Nested)
					.Where(child => child.Address.Host.Equals(node.Address.Host)
						&& child.Address.SubHost.Equals(node.Address.SubHost)
						&& child.Address.IOIndex.Equals(node.Address.IOIndex)
						&& child.Address.IsComponent)
					.Where(child => !child.IsHidden)
					.Select(child => child.Address).ToArray()); // only included the cards that control display (exclude duplicated cards).

				return new XyRoutableDomainsLeafViewModel(node, scope);
			}
			else
			{
				// Other nodes take their scope from all component descendants of their own
				// subtree.
				AddressingScope scope = AddressingScope.Build(node.Nested.DeepTraverseChildToParent(child => child.Nested)
					.Where(child => child.Address.IsComponent).Where(child => !child.IsHidden) // only included the cards that control display (exclude duplicated cards).
					.Select(child => child.Address).ToArray());

				return new XyRoutableDomainsLeafViewModel(node, scope);
			}
		}

		/// <summary>
		/// Show network for nodes that has nested node(s) with specific level.
		/// </summary>
		/// <param name="node">Query result of the specified node</param>
		/// <param name="level">the number of levels to add nested node to</param>
		/// <returns></returns>
		private static RoutingQueryResult ShowNetwork(RoutingQueryResult node, int level)
		{
			PriroraAssert.Assert(node != null);
			PriroraAssert.Assert(node.Nested != null);

			// Select the only nested node in each level from new data set
			// PS. The so-called "new data set" means that node in the tree until reaching the level specified. 
			for (int i = 0; i < level; i++)
			{
				Func<RoutingQueryResult, int> getNestedIndex;
				if (!HaveSameNestedCount(node))
				{
					getNestedIndex = GetNestedIndex;
				}
				else
				{
					// All children share one count, so any of them can be followed and the first is
					// used.
					getNestedIndex = current => 0;
				}

				// Stops early when there are no children or the chosen child has no Nested,
				// leaving the levels lifted so far.
				if (!node.Nested.Any() || node.Nested[getNestedIndex(node)].Nested == null)
				{
					return node;
				}

				// This replaces Nested of the node passed in, so the caller's node is changed, not
				// a copy. Each pass lifts the chosen grandchildren one level up.
				node.Nested = node.Nested[getNestedIndex(node)].Nested;
			}

			return node;
		}

		/// <summary>
		/// For showing network, we need to know how many levels should be slected from the current node.
		/// The nodes to network are in any case: "There is only one nested node in each level".
		/// </summary>
		/// <param name="node">Query result of the specified node</param>
		/// <param name="depth">The number of levels to be added for network</param>
		/// <returns></returns>
		private static bool TryGetNetworkDepth(RoutingQueryResult node, out int depth)
		{
			PriroraAssert.Assert(node != null);

			depth = 0;

			while (node.HasAnyNested)
			{
				Func<RoutingQueryResult, int> getNestedIndex;
				if (!HaveSameNestedCount(node))
				{
					getNestedIndex = GetNestedIndex;
				}
				else
				{
					getNestedIndex = current => 0;
				}

				// When every child has the same number of children, the first child stands for
				// them all; otherwise the child with the most children is followed.
				RoutingQueryResult nested = node.Nested[getNestedIndex(node)];
				if (node.Nested.Count == 1)
				{
					// It has and only has one nested node in each level.
					depth++;
					node = nested;
				}
				else if (node.ArrangementOfNested == IODevice.Arrangement.Ring)
				{
					// If it has more than one nested nodes, whether network it depends on if it is a ring.
					depth++;
					node = nested;
				}
				else
				{
					// True only when a level with several children that are not a ring is reached.
					// Example: one child, then one child, then three non-ring children gives depth
					// 2 and true.
					return true;
				}
			}

			// The chain ran out of children without meeting such a level, so no branch is shown.
			return false;
		}

		/// <summary>
		/// Determine which node should be replaced with child's child
		/// </summary>
		/// <param name="node">he specified node</param>
		/// <returns>Nested index</returns>
		private static int GetNestedIndex(RoutingQueryResult node)
		{
			RoutingQueryResult current = node;

			while (HaveSameNestedCount(current) && current.Nested.Any())
			{
				// The loop assigns to Nested of the node it was given, so the caller's node loses
				// levels while the index is searched.
				current.Nested = current.Nested.First().Nested;
			}

			// Ties keep the lowest index. An empty collection or one where no node has children
			// gives 0.
			return GetIndexOfMostNested(current.Nested);
		}

		/// <summary>
		/// Get Index  which has maximum number of nested nodes
		/// </summary>
		/// <param name="collection">Collection of nodes</param>
		/// <returns>Nested index</returns>
		private static int GetIndexOfMostNested(IEnumerable<RoutingQueryResult> collection)
		{
			RoutingQueryResult[] data = collection.ToArray();

			int index = 0;
			int maxCount = 0;
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i].Nested.Count > maxCount)
				{
					maxCount = data[i].Nested.Count;
					index = i;
				}
			}

			return index;
		}

		/// <summary>
		/// Determine if all nested nodes belong to same treeBox and those nested nodes should be replaced by child's child for network.
		/// </summary>
		/// <param name="node">The specified node</param>
		/// <returns>Nested index</returns>
		private static bool HaveSameNestedCount(RoutingQueryResult node)
		{
			// An empty Nested yields zero distinct counts, so this returns false for a node
			// without children.
			return
				node.Nested.Select(child => child.Nested.Count).Distinct().Count() == 1;
		}
	}
}
