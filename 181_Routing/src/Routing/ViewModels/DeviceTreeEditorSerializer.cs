/*
 * Picks query results from a set of view models. It returns an empty sequence when there are no
 * view models, or when the last one wraps no routable result. Otherwise it returns the most nested
 * wrapped results across the whole set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;


namespace Routing.ViewModels
{
	internal class DeviceTreeEditorSerializer : IPicksQueryResults, IDisposable
	{
		private readonly IEnumerable<RoutingQueryResultViewModel> results;


		public DeviceTreeEditorSerializer(IEnumerable<RoutingQueryResultViewModel> results) {
			this.results = results;
		}


		public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options) {
			// The sequence is copied into an array once, so the emptiness check and the
			// last-element lookup read the same snapshot.
			RoutingQueryResultViewModel[] resultArray = results.ToArray();

			if (resultArray.Length == 0) { return Enumerable.Empty<RoutingQueryResult>(); }

			// Only the last view model is checked. For example, with three view models where only
			// the first two wrap routable results, the result is still empty.
			if (resultArray[resultArray.Length - 1].WrappedQueryResults.FirstOrDefault(n => n.SubjectIsRoutable) == null) { return Enumerable.Empty<RoutingQueryResult>(); }

			return resultArray.MostNestedWrappedQueryResults();
		}


		public void Dispose() { UncheckStream(true); }


		protected virtual void UncheckStream(bool disposing) { }
	}
}
