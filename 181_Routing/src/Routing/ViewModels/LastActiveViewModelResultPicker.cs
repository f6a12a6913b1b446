using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels
{
	/// <summary>
	/// Picks results based on the last active view model in the collection of passed viewmodels.
	/// </summary>
	internal class LastActiveViewModelResultPicker : DisposableObject, IPicksQueryResults
	{
		private readonly IEnumerable<RoutingQueryResultViewModel> viewModels;

		/// <summary>
		/// Initializes a new instance of the <see cref="LastActiveViewModelResultPicker" /> class.
		/// </summary>
		/// <param name="viewModels">The active viewmodels.</param>
		public LastActiveViewModelResultPicker(IEnumerable<RoutingQueryResultViewModel> viewModels)
		{
			this.viewModels = viewModels;
		}

		/// <summary>
		/// Returns the most nested wrapped queryresults of the active viewmodels, provided the last
		/// active viewmodel holds a routable queryresult.
		/// </summary>
		/// <param name="options"></param>
		/// <returns></returns>
		public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options)
		{
			// Copied once so the same snapshot is used for the emptiness check, the last item and
			// the result.
			var activeViewModels = viewModels.ToArray();

			// If there are no active viewmodels, there's nothing to return
			if (activeViewModels.Length == 0)
			{ return Enumerable.Empty<RoutingQueryResult>(); }

			// The last item in the sequence is treated as the last active view model.
			var lastActiveViewModel = activeViewModels[activeViewModels.Length - 1];
			// Only the routability of the last view model gates the result; the others are
			// returned whether routable or not.
			var lastActiveQueryResult = lastActiveViewModel.WrappedQueryResults.FirstOrDefault(_ => _.SubjectIsRoutable);

			// If the last active viewmodel holds no routable queryresult, there's nothing to return
			if (lastActiveQueryResult == null)
			{ return Enumerable.Empty<RoutingQueryResult>(); }

			// Return the most nested wrapped queryresults of the active viewmodels.
			return activeViewModels.MostNestedWrappedQueryResults();
		}
	}
}
