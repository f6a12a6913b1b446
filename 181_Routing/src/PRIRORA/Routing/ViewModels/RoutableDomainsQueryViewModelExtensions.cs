namespace PRIRORA.Routing.ViewModels
{
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// Extensions that flatten the nested result trees of a RoutableDomainsQueryViewModel into
	/// single sequences, visiting every parent before its children.
	/// </summary>
	public static class RoutableDomainsQueryViewModelExtensions
	{
		/// <summary>
		/// Returns all filtered results in a flat (1 dimensional) enumeration.
		/// </summary>
		/// <param name="routableDomainsQuery"> Non-null <see cref="RoutableDomainsQueryViewModel" />. </param>
		/// <returns>
		/// This method accesses the <see cref="RoutableDomainsQueryViewModel.FilteredResults" />
		/// collection from the passed in <paramref name="routableDomainsQuery" />.
		/// All items of each collection in <see cref="RoutableDomainsQueryViewModel.FilteredResults" />
		/// are traversed from parent to child and added to the enumeration which is returned to the caller.
		/// </returns>
		public static IEnumerable<RoutingQueryResultViewModel> TraverseFilteredResults(this RoutableDomainsQueryViewModel routableDomainsQuery)
		{
			// Handles an edge case in which the 'routableDomainsQuery' param is not null,
			// but contains no filtered results.
			if (routableDomainsQuery.FilteredResults.IsNullOrEmpty())
			{
				// Returning an empty sequence here means callers can enumerate the result without
				// checking for null.
				return Enumerable.Empty<RoutingQueryResultViewModel>();
			}
			// Each top-level item is expanded with its whole subtree, so an item nested at any
			// depth appears exactly once per occurrence in the tree.
			return routableDomainsQuery.FilteredResults.SelectMany(i => i.DeepTraverseParentToChild(r => r));
		}

		/// <summary>
		/// Returns all unfiltered results in a flat (1 dimensional) enumeration.
		/// </summary>
		/// <param name="routableDomainsQuery"> Non-null <see cref="RoutableDomainsQueryViewModel" />. </param>
		/// <returns>
		/// This method accesses the <see cref="RoutableDomainsQueryViewModel.UnfilteredResults" />
		/// collection from the passed in <paramref name="routableDomainsQuery" />.
		/// All items of each collection in <see cref="RoutableDomainsQueryViewModel.UnfilteredResults" />
		/// are traversed from parent to child and added to the enumeration which is returned to the caller.
		/// </returns>
		public static IEnumerable<RoutingQueryResultViewModel> TraverseUnfilteredResults(this RoutableDomainsQueryViewModel routableDomainsQuery)
		{
			// Handles an edge case in which the 'routableDomainsQuery' param is not null,
			// but contains no unfiltered results.
			if (routableDomainsQuery.UnfilteredResults.IsNullOrEmpty())
			{
				// Same guard as for the filtered results: a null or empty source yields an empty
				// sequence, never null.
				return Enumerable.Empty<RoutingQueryResultViewModel>();
			}
			return routableDomainsQuery.UnfilteredResults.SelectMany(i => i.DeepTraverseParentToChild(r => r));
		}
	}
}
