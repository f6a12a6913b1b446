/*
 * Turns routing query results into domain view models and picks which results can be routed.
 * RoutableResultPicker yields the most nested wrapped results, but only when the last view model
 * holds a routable subject. XyRoutableDomainsFactory first looks down each result's chain of
 * children for a level that cannot be collapsed. A chain that ends in such a level becomes a
 * branch domain over that level. Otherwise the result becomes a leaf domain whose addressing scope
 * comes from matching components under the root, for IO addresses, or under the result itself.
 */
namespace Routing.ViewModels {
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Text;
	using PRIRORA.SolraLor;
	using PRIRORA.Routing.Remote.Querying;
	using PRIRORA.UtilsLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Routing.ViewModels;
	using PRIRORA.Routing.ViewModels.ResultPicking;
	using PRIRORA.Routing.ViewModels.MelleNor;


	internal class RoutableResultPicker : IPicksQueryResults, IDisposable {
		private readonly IEnumerable<RoutingQueryResultViewModel> resultViewModels;
		public RoutableResultPicker(IEnumerable<RoutingQueryResultViewModel> resultViewModels) {
			this.resultViewModels = resultViewModels;
		}

		public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options) {
			// The sequence is copied once so the emptiness check, the index of the last item and
			// the final call all see the same items.
			RoutingQueryResultViewModel[] viewModels = this.resultViewModels.ToArray();
			if (viewModels.Length == 0) {
				return Enumerable.Empty<RoutingQueryResult>();
			}

			// Only the last view model is checked; if none of its wrapped results has a routable
			// subject, nothing is picked, whatever the earlier view models hold.
			if (viewModels[viewModels.Length - 1].WrappedQueryResults.FirstOrDefault(result => result.SubjectIsRoutable) == null) {
				return Enumerable.Empty<RoutingQueryResult>();
			}

			return viewModels.MostNestedWrappedQueryResults();
		}
		public void Dispose() {
			this.Dispose(true);
		}
		protected virtual void Dispose(Boolean disposing) {
		}
	}

	internal class XyRoutableDomainsFactory {
		public static XyRoutableDomainsViewModel CreateDomain(RoutingQueryResult result, RoutingQueryResult root) {
			// The filter carries the current result into the IO component predicate used below, so
			// it must be set again whenever the result is replaced.
			SameIOComponentFilter filter = new SameIOComponentFilter();
			filter.result = result;
			PriroraAssert.Assert(filter.result != null);
			PriroraAssert.Assert(root != null);
			if (filter.result.Address.Equals(PRIRORA.Routing.ViewModels.MelleNor.Helpers.GetBlacklightVtlAddress())) {
				return new XyRoutableDomainsBranchViewModel(filter.result, root);
			}

			Int32 depth;
			if (XyRoutableDomainsFactory.TryGetCollapsibleDepth(filter.result, out depth)) {
				if (depth > 0) {
					// A depth of 0 means the result itself already has several serial children, so
					// it is used as the branch without descending.
					filter.result = XyRoutableDomainsFactory.DescendNested(filter.result, depth);
				}

				return new XyRoutableDomainsBranchViewModel(filter.result, root);
			} else if (filter.result.Address.IsIO) {
				AddressingScope ioScope = AddressingScope.Build(
					root.Nested.GetMostNestedChildren(child => child.Nested)
						.Where(filter.IsComponentOfSameIO)
						.Where(child => !child.IsHidden)
						.Select(child => child.Address)
						.ToArray()
				);
				return new XyRoutableDomainsLeafViewModel(filter.result, ioScope);
			} else {
				AddressingScope componentScope = AddressingScope.Build(
					filter.result.Nested.DeepTraverseChildToParent(child => child.Nested)
						.Where(child => child.Address.IsComponent)
						.Where(child => !child.IsHidden)
						.Select(child => child.Address)
						.ToArray()
				);
				return new XyRoutableDomainsLeafViewModel(filter.result, componentScope);
			}
		}
		internal static XyRoutableDomainsViewModel[] CreateDomains(XyRoutableDomainsViewModel parentDomain, RoutingQueryResult[] results, RoutingQueryResult root) {
			PriroraAssert.Assert(results != null);
			PriroraAssert.Assert(results.All(result => result != null));
			PriroraAssert.Assert(root != null);
			XyRoutableDomainsViewModel[] domains = new XyRoutableDomainsViewModel[results.Length];
			for (Int32 i = 0; i < results.Length; ++i) {
				domains[i] = XyRoutableDomainsFactory.CreateDomain(results[i], root);
			}

			foreach (XyRoutableDomainsViewModel domain in domains) {
				if (domain is XyRoutableDomainsLeafViewModel) {
					// parentDomain is dereferenced here for each IO leaf. A parent "Rack" and an
					// IO leaf "In 3" give "Rack In 3", unless "Rack" already appears in the
					// extended name.
					if (domain.Address.IsIO && !domain.ExtendedDisplayName.Contains(parentDomain.DisplayName)) {
						domain.ExtendedDisplayName = new StringBuilder(parentDomain.DisplayName)
							.Append(" ")
							.Append(domain.DisplayName)
							.ToString();
					}
				}
			}

			return domains;
		}
		/// <summary>
		/// Steps down depth levels by assigning the chosen child's children to result.Nested, so
		/// the returned node is the passed object with its children replaced. It stops early when
		/// there are no children or the chosen child has none.
		/// </summary>
		private static RoutingQueryResult DescendNested(RoutingQueryResult result, Int32 depth) {
			PriroraAssert.Assert(result != null);
			PriroraAssert.Assert(result.Nested != null);
			for (Int32 level = 0; level < depth; ++level) {
				Func<RoutingQueryResult, Int32> selectChild;
				if (!XyRoutableDomainsFactory.HasUniformNestedCounts(result)) {
					selectChild = XyRoutableDomainsFactory.SelectChildIndex;
				} else {
					selectChild = (node => 0);
				}

				if (!result.Nested.Any() || result.Nested[selectChild(result)].Nested == null) {
					return result;
				}

				result.Nested = result.Nested[selectChild(result)].Nested;
			}

			return result;
		}
		/// <summary>
		/// Counts the levels passed through single or parallel children. One child, then one child,
		/// then three serial children gives depth 2 and true. Reaching a node with no children
		/// returns false.
		/// </summary>
		private static bool TryGetCollapsibleDepth(RoutingQueryResult result, out Int32 depth) {
			PriroraAssert.Assert(result != null);
			depth = 0;
			while (result.HasAnyNested) {
				Func<RoutingQueryResult, Int32> selectChild;
				if (!XyRoutableDomainsFactory.HasUniformNestedCounts(result)) {
					selectChild = XyRoutableDomainsFactory.SelectChildIndex;
				} else {
					selectChild = node => 0;
				}

				RoutingQueryResult child = result.Nested[selectChild(result)];
				if (result.Nested.Count == 1) {
					++depth;
					result = child;
				} else if (result.ArrangementOfNested == IODevice.Arrangement.Parallel) {
					++depth;
					result = child;
				} else {
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// First walks down first children while sibling child counts match, then picks, among the
		/// children of where it stopped, the one with the most children.
		/// </summary>
		private static Int32 SelectChildIndex(RoutingQueryResult result) {
			RoutingQueryResult current = result;
			// Keeps descending through the first child while counts stay uniform, moving current
			// to that child.
			while (XyRoutableDomainsFactory.HasUniformNestedCounts(current) && current.Nested.Any()) {
				current = current.Nested.First();
			}

			return XyRoutableDomainsFactory.IndexOfMostNested(current.Nested);
		}
		/// <summary>
		/// Ties go to the earliest index, and an empty sequence or one where every item has no
		/// children gives 0.
		/// </summary>
		private static Int32 IndexOfMostNested(IEnumerable<RoutingQueryResult> results) {
			RoutingQueryResult[] items = results.ToArray();
			Int32 bestIndex = 0;
			Int32 maxCount = 0;
			for (Int32 i = 0; i < items.Length; ++i) {
				if (items[i].Nested.Count > maxCount) {
					maxCount = items[i].Nested.Count;
					bestIndex = i;
				}
			}

			return bestIndex;
		}
		private static Boolean HasUniformNestedCounts(RoutingQueryResult result) {
			// True only when there is at least one child and all children have the same number of
			// children. No children gives a distinct count of 0, so the result is false.
			return result.Nested.Select(child => child.Nested.Count).Distinct().Count() == 1;
		}

		private sealed class SameIOComponentFilter {
			public RoutingQueryResult result;
			internal Boolean IsComponentOfSameIO(RoutingQueryResult candidate) {
				// A candidate matches when its host, sub host and IO index all equal those of the
				// stored result and its address is a component.
				return candidate.Address.Host.Equals(this.result.Address.Host) && candidate.Address.SubHost.Equals(this.result.Address.SubHost) && candidate.Address.IOIndex.Equals(this.result.Address.IOIndex) && candidate.Address.IsComponent;
			}
		}
	}
}
