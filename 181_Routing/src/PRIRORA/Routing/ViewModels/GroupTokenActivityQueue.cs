/*
 * Picks the routing view model for a query result, either a branch model or a leaf model with an
 * addressing scope. IsBranch walks down single-child or parallel levels and counts them until it
 * meets a level with several non-parallel children. Descend then reuses that count. Leaf scopes
 * are built from addresses gathered by shape: switcher slots or IOs, plain IOs, or other results.
 * HasUniformChildCount and GetIndexOfLargestChild choose which child stands for a level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels.MelleNor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;



namespace PRIRORA.Routing.ViewModels
{
	internal static class GroupTokenActivityQueue
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("XyRoutableDomainsViewModelFactory", SourceLevels.Information);

		public static XyRoutableDomainsViewModel FindStore(RoutingQueryResult queryResult, RoutingQueryResult rootResult)
		{
			PriroraAssert.Assert(queryResult != null);
			PriroraAssert.Assert(rootResult != null);

			if (queryResult.Address.Equals(Helpers.GetBlacklightVtlAddress()) || queryResult.Address.Equals(Helpers.GetSignalSwitcherAddress()))
			{
				return new XyRoutableDomainsBranchViewModel(queryResult, rootResult);
			}

			// Example trace: root with one child gives depth 1, then two parallel children give
			// depth 2, then a level with three non-parallel children returns true with depth 2.
			if (IsBranch(queryResult, out var indexOfLastParallelQuery))
			{
				// A depth of 0 means the branching level is the query result itself, so nothing is
				// replaced.
				if (indexOfLastParallelQuery > 0)
				{
					queryResult = Descend(queryResult, indexOfLastParallelQuery);
				}
				return new XyRoutableDomainsBranchViewModel(queryResult, rootResult);
			}

			if (Helpers.GetSignalSwitcherAddress().Nests(queryResult.Address))
			{
				Address[] addresses;
				if (queryResult.Address.IsSlot)
				{
					// A slot's addresses come from the grandchildren under its first nested
					// result, while an IO's addresses come from its direct children.
					addresses = queryResult.Nested[0].Nested.Select(x => x.Address).ToArray();
				}
				else if (queryResult.Address.IsIO)
				{
					addresses = queryResult.Nested.Select(x => x.Address).ToArray();
				}
				else
				{
					((TraceSource)traceSource).TraceEvent(TraceEventType.Warning, 0, "Could not build an AddressingScope for SignalSwitcher.");
					addresses = new Address[0];
				}

				var scope = AddressingScope.Build(addresses);
				return new XyRoutableDomainsLeafViewModel(queryResult, scope);
			}

			if (queryResult.Address.IsIO)
			{
				// Scans the whole root tree for non-hidden components that share host, sub-host
				// and IO index with this IO.
				var ioScope = AddressingScope.Build(rootResult.Nested.GetMostNestedChildren(x => x.Nested).Where(x => IsComponentOfSameIO(x, queryResult)).Where(x => !x.IsHidden).Select(x => x.Address).ToArray());
				return new XyRoutableDomainsLeafViewModel(queryResult, ioScope);
			}

			else
			{
				// Any other result is scoped to the non-hidden component addresses found anywhere
				// in its own nested tree.
				var componentScope = AddressingScope.Build(queryResult.Nested.DeepTraverseChildToParent(x => x.Nested).Where(x => x.Address.IsComponent).Where(x => !x.IsHidden).Select(x => x.Address).ToArray());
				return new XyRoutableDomainsLeafViewModel(queryResult, componentScope);
			}
		}

		private static bool IsComponentOfSameIO(RoutingQueryResult candidate, RoutingQueryResult queryResult)
		{
			return candidate.Address.Host.Equals(queryResult.Address.Host) && candidate.Address.SubHost.Equals(queryResult.Address.SubHost) && candidate.Address.IOIndex.Equals(queryResult.Address.IOIndex) && candidate.Address.IsComponent;
		}

		/// <summary>
		/// Returns the same instance after assigning each chosen child's Nested list to its Nested,
		/// so the caller's object is changed rather than a child returned.
		/// </summary>
		private static RoutingQueryResult Descend(RoutingQueryResult queryResult, int depth)
		{
			PriroraAssert.Assert(queryResult != null);
			PriroraAssert.Assert(queryResult.Nested != null);

			// At each level, when every child has the same number of children, the first child
			// stands for all of them; otherwise the path follows the largest child.
			var getChildIndex = (Func<RoutingQueryResult, int>)(x => HasUniformChildCount(x) ? 0 : GetChildIndex(x)); 
			for (var x = 0; x < depth; x++)
			{
				// Stops early at an empty level or when the chosen child has no Nested list,
				// keeping the levels reached so far.
				if (!queryResult.Nested.Any() || queryResult.Nested[getChildIndex(queryResult)].Nested == null)
				{
					return queryResult;
				}
				queryResult.Nested = queryResult.Nested[getChildIndex(queryResult)].Nested;
			}
			return queryResult;
		}

		private static bool IsBranch(RoutingQueryResult queryResult, out int depth)
		{
			PriroraAssert.Assert(queryResult != null);
			depth = 0;

			// Returns false when the walk reaches a result with no nested results before any
			// non-parallel split.
			while (queryResult.HasAnyNested)
			{
				var getChildIndex = HasUniformChildCount(queryResult) ? (Func<RoutingQueryResult, int>)(x => 0) : GetChildIndex; 
				var child = queryResult.Nested[getChildIndex(queryResult)];
				if (queryResult.Nested.Count == 1)
				{
					depth++;
					queryResult = child;
				}
				else if (queryResult.ArrangementOfNested == IODevice.Arrangement.Parallel)
				{
					depth++;
					queryResult = child;
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Like Descend, assigns to the passed result's Nested while skipping uniform levels, so
		/// the result's Nested list is replaced.
		/// </summary>
		private static int GetChildIndex(RoutingQueryResult queryResult)
		{
			var current = queryResult;
			while (HasUniformChildCount(current) && current.Nested.Any())
			{
				current.Nested = current.Nested.First().Nested;
			}
			return GetIndexOfLargestChild(current.Nested);
		}

		private static int GetIndexOfLargestChild(IEnumerable<RoutingQueryResult> results)
		{
			var children = results.ToArray();

			// Ties keep the earliest index, and when every child has zero children the result is
			// 0; counts [2, 5, 5] give index 1.
			var indexOfLargest = 0;
			var maxChildCount = 0;

			for (var x = 0; x < children.Length; x++)
			{
				if (children[x].Nested.Count > maxChildCount)
				{
					maxChildCount = children[x].Nested.Count;
					indexOfLargest = x;
				}
			}
			return indexOfLargest;
		}

		private static bool HasUniformChildCount(RoutingQueryResult queryResult)
		{
			// An empty Nested list yields zero distinct counts and therefore false.
			return queryResult.Nested.Select(x => x.Nested.Count).Distinct().Count() == 1;
		}
	}
}
