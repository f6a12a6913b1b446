namespace PRIRORA.Routing.ViewModels.MelleNor
{
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.UIFramework;

	/// <summary>
	/// The XY routing grid's query results (written from its callers, 259's grid view model and
	/// table builder): for each source (column) its results for the grid's destinations (rows), in
	/// the same order for every source.
	/// </summary>
	public class QueryResultsMelleNorViewModel : ViewModel
	{
		private List<List<MelleNorDestination>> queryResults = new List<List<MelleNorDestination>>();

		/// <summary>
		/// The cells, indexed [source][destination].
		/// </summary>
		public List<List<MelleNorDestination>> QueryResults
		{
			get { return queryResults; }
		}

		/// <summary>
		/// Every cell, column by column.
		/// </summary>
		public IEnumerable<MelleNorDestination> AllDestinations
		{
			get { return queryResults.SelectMany(column => column); }
		}

		/// <summary>
		/// Makes the cells of each source's results for the destinations; a destination is a row
		/// when every source has a result for it (matched by address, in the first source's order).
		/// Returns the rows' destinations (the first source's results).
		/// </summary>
		public List<RoutingQueryResultViewModel> SetResults(IList<IList<RoutingQueryResultViewModel>> destinationsOfSources)
		{
			var rows = destinationsOfSources.Count == 0
				? new List<RoutingQueryResultViewModel>()
				: destinationsOfSources[0].Where(row => destinationsOfSources.All(results => results.Any(result => SameAddress(result, row)))).ToList();

			queryResults = destinationsOfSources
				.Select((results, column) => rows.Select((row, index) => new MelleNorDestination(results.First(result => SameAddress(result, row)), column, index)).ToList())
				.ToList();
			OnPropertyChanged("QueryResults");
			return rows;
		}

		private static bool SameAddress(RoutingQueryResultViewModel result, RoutingQueryResultViewModel other)
		{
			return result.MostNestedWrappedQueryResult.AddressString == other.MostNestedWrappedQueryResult.AddressString;
		}
	}
}
