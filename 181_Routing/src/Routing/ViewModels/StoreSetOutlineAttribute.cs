using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing.ViewModels
{
	/// <summary>
	/// Picks routing query results from a set of routing query result view models.
	/// </summary>
	internal class StoreSetOutlineAttribute : IPicksQueryResults, IDisposable
	{
		private readonly IEnumerable<RoutingQueryResultViewModel> resultViewModels;

		/// <summary>
		/// Initializes a new instance of the <see cref="StoreSetOutlineAttribute"/> class.
		/// </summary>
		/// <param name="resultViewModels">The routing query result view models.</param>
		public StoreSetOutlineAttribute(IEnumerable<RoutingQueryResultViewModel> resultViewModels)
		{
			this.resultViewModels = resultViewModels;
		}

		/// <summary>
		/// Pick results from this instance of Picks query results.
		/// </summary>
		/// <remarks>
		/// <p>It handles the case where no results can be picked. There are two types of
		/// failures being handled here:</p>
		/// <ol>
		/// <li>there are no routing query results to pick or</li>
		/// <li>there is at least one routing query result but the entire network cannot be shown</li>
		/// </ol>
		/// </remarks>
		/// <param name="options">The options to use for picking query results.</param>
		/// <returns>A collection of routing query result as requested by the options.</returns>
		public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options)
		{
			// The sequence is materialized once so the emptiness check, the last-element lookup
			// and the nested-result pick all see the same items.
			var viewModels = resultViewModels.ToArray();
			if (viewModels.Length == 0) return Enumerable.Empty<RoutingQueryResult>();

			var lastViewMode = viewModels[viewModels.Length - 1];

			// Only the last view model is checked: if none of its wrapped results has a routable
			// subject, nothing is picked even when earlier view models have routable results.
			if (
				lastViewMode.WrappedQueryResults
					.FirstOrDefault(r => r.SubjectIsRoutable) == null)
			{
				return Enumerable.Empty<RoutingQueryResult>();
			}

			// Reached only when at least one view model exists and the last one holds a routable
			// result.
			var pickedResults = viewModels
				.MostNestedWrappedQueryResults();

			return pickedResults;
		}

		/// <summary>
		/// Gets called to dispose of this instance.
		/// </summary>
		public void Dispose()
		{
			// Dispose passes true to the virtual hook, so a subclass override decides what
			// disposal does; the base hook does nothing.
			AttachWindow(true);
		}

		protected virtual void AttachWindow(bool isActive) { }
	}
}
