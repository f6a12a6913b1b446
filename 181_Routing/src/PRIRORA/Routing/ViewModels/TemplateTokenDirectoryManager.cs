/*
 * Chooses which routable-domains view model to build for a routing query result. Two fixed
 * addresses and results that fan out into several children with a non-NonRedundant arrangement get
 * a branch model; everything else gets a leaf model with an AddressingScope built from addresses.
 * IsBranch walks down the levels that do not fan out and counts them as depth. CollapseNested then
 * lifts Nested by that many levels, so the branch model starts where the fan-out begins.
 * HasUniformChildren and IndexOfDeepestChild choose which child to follow at each level.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels.MelleNor;
using PRIRORA.UtilsLib;

namespace PRIRORA.Routing.ViewModels
{
	static class TemplateTokenDirectoryManager
	{
		static readonly SeverityTraceSource priroraTraceSource = new SeverityTraceSource("XyRoutableDomainsViewModelFactory", SourceLevels.Information);

		public static XyRoutableDomainsViewModel ReplaceDomain(RoutingQueryResult myRoutingTable, RoutingQueryResult myScope)
		{
			var routingTableValue = myRoutingTable;

			PriroraAssert.Assert(routingTableValue != null);
			PriroraAssert.Assert(myScope != null);

			// These two addresses always get a branch model, whatever their nesting.
			if (routingTableValue.Address.Equals(Helpers.GetBlacklightVtlAddress()) || routingTableValue.Address.Equals(Helpers.GetSignalSwitcherAddress()))
			{
				return new XyRoutableDomainsBranchViewModel(routingTableValue, myScope);
			}

			var depth = default(int);
			// Example: a root with one child that holds two children in an arrangement other than
			// NonRedundant gives depth 1 and true, so the root's Nested becomes that child's
			// Nested.
			if (IsBranch(routingTableValue, out depth))
			{
				if (depth > 0)
				{
					routingTableValue = CollapseNested(routingTableValue, depth);
				}
				return new XyRoutableDomainsBranchViewModel(routingTableValue, myScope);
			}

			// Inside the signal switcher, a slot takes its grandchildren only through its first
			// child, and an IO takes its children. Any other address kind gets an empty scope
			// after a warning.
			if (Helpers.GetSignalSwitcherAddress().Nests(routingTableValue.Address))
			{
				var addresses = default(Address[]);
				if (routingTableValue.Address.IsSlot)
				{
					addresses = routingTableValue.Nested[0].Nested.Select(child => child.Address).ToArray();
				}
				else if (routingTableValue.Address.IsIO)
				{
					addresses = routingTableValue.Nested.Select(child => child.Address).ToArray();
				}
				else
				{
					priroraTraceSource.TraceEvent(TraceEventType.Warning, 0, "Could not build an AddressingScope for SignalSwitcher.");
					addresses = new Address[0];
				}
				var assigner = AddressingScope.Build(addresses);
				return new XyRoutableDomainsLeafViewModel(routingTableValue, assigner);
			}

			if (routingTableValue.Address.IsIO)
			{
				// For an IO address the scope comes from myScope, not from this result. It takes
				// the deepest descendants that share host, sub-host and IO index and are visible
				// components.
				var scope = AddressingScope.Build(myScope
				                                             .Nested.GetMostNestedChildren(child => child.Nested)
				                                              .Where(child => child.Address.Host.Equals(routingTableValue.Address.Host) && child.Address.SubHost.Equals(routingTableValue.Address.SubHost) && child.Address.IOIndex.Equals(routingTableValue.Address.IOIndex) && child.Address.IsComponent)
				                                               .Where(child => !child.IsHidden)
				                                                .Select(child => child.Address)
				                                                .ToArray());

				return new XyRoutableDomainsLeafViewModel(routingTableValue, scope);
			}
			else
			{
				// Other addresses collect visible component addresses from this result's whole
				// subtree.
				var scope = AddressingScope.Build(routingTableValue
				                               .Nested.DeepTraverseChildToParent(child => child.Nested)
				                                .Where(child => child.Address.IsComponent)
				                                 .Where(child => !child.IsHidden)
				                                  .Select(child => child.Address)
				                                  .ToArray());
				return new XyRoutableDomainsLeafViewModel(routingTableValue, scope);
			}
		}

		/// <summary>
		/// Each pass replaces result.Nested in place with the chosen child's Nested, which changes
		/// the caller's object. It stops early and returns what it has when there are no children
		/// or the chosen child's Nested is null.
		/// </summary>
		static RoutingQueryResult CollapseNested(RoutingQueryResult result, Int32 depth)
		{
			PriroraAssert.Assert(result != null);
			PriroraAssert.Assert(result.Nested != null);

			for (int i = 0; i < depth; ++i)
			{
				Func<RoutingQueryResult, int> selectChild;
				if (HasUniformChildren(result))
					selectChild = item => 0;
				else
					selectChild = IndexOfDeepestChild;

				if (!result.Nested.Any() || result.Nested[selectChild(result)].Nested == null)
				{
					return result;
				}

				result.Nested = result.Nested[selectChild(result)].Nested;
			}

			return result;
		}

		/// <summary>
		/// Returns true at the first level with several children whose arrangement is not
		/// NonRedundant. Returns false when a leaf is reached. Depth counts the levels descended
		/// before that point.
		/// </summary>
		static bool IsBranch(RoutingQueryResult result, out int depth)
		{
			PriroraAssert.Assert(result != null);
			depth = 0;

			while (result.HasAnyNested)
			{
				Func<RoutingQueryResult, int> selectChild;
				if (HasUniformChildren(result))
					selectChild = item => 0;
				else
					selectChild = IndexOfDeepestChild;

				var nested = result.Nested[selectChild(result)];
				if (result.Nested.Count == 1)
				{
					depth++;
					result = nested;
				}
				else if (result.ArrangementOfNested == IODevice.Arrangement.NonRedundant)
				{
					depth++;
					result = nested;
				}
				else
				{
					return true;
				}
			}
			return false;
		}

		static Int32 IndexOfDeepestChild(RoutingQueryResult result)
		{
			var current = result;
			while (HasUniformChildren(current) && current.Nested.Any())
				current.Nested = current.Nested.First().Nested;

			return IndexOfMostNested(current.Nested);
		}

		/// <summary>
		/// Returns the first index with the largest child count, so counts [2, 5, 5] give 1. An
		/// empty sequence or all-zero counts give 0.
		/// </summary>
		static Int32 IndexOfMostNested(System.Collections.Generic.IEnumerable<RoutingQueryResult> results)
		{
			var array = results.ToArray();
			var someIndex = 0;
			var some = 0;

			for (var i = 0; i < array.Length; i++)
			{
				if (array[i].Nested.Count > some)
				{
					some = array[i].Nested.Count;
					someIndex = i;
				}
			}

			return someIndex;
		}

		/// <summary>
		/// True when every child has the same number of children, as in [3, 3]. An empty Nested
		/// gives false, because there are no distinct counts.
		/// </summary>
		static Boolean HasUniformChildren(RoutingQueryResult result)
		{
			return result.Nested.Select(child => child.Nested.Count).Distinct()
			                           .Count() == 1;
		}
	}
}
