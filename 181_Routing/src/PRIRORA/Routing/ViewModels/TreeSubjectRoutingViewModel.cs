namespace PRIRORA.Routing.ViewModels
{
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;
	using Remote.Querying;

	/// <summary>
	/// A routing panel whose results are result trees (written from its caller, 253's
	/// RoutingSubjectRoutingViewModel): its query results have the given grouping mode, and a
	/// refreshed result stands in place of the tree that wraps it, in the unfiltered results and,
	/// when not hidden, in the filtered ones.
	/// </summary>
	public abstract class TreeSubjectRoutingViewModel : SubjectRoutingViewModel
	{
		protected TreeSubjectRoutingViewModel(QueryResultsViewModel queryResults, IServiceClientContextProvider contextProvider, GroupingMode subjectsGroupingMode)
			: base(queryResults, contextProvider, new TreeRefresher())
		{
			defaultGroupingMode = subjectsGroupingMode;
			ResultsGroupingMode = subjectsGroupingMode;
		}

		private readonly GroupingMode defaultGroupingMode;

		/// <summary>
		/// The results of the next query have the grouping mode the panel was made with.
		/// </summary>
		public void SetDefaultDomainGroupingMode()
		{
			ResultsGroupingMode = defaultGroupingMode;
		}

		private sealed class TreeRefresher : RoutableQueryRefresher
		{
			public override void HandleRefresh(SubjectAndQueryResults[] subjectAndQueryResults, List<List<RoutingQueryResultViewModel>> unfilteredResults, List<List<RoutingQueryResultViewModel>> filteredResults)
			{
				if (!ValidateArguments(subjectAndQueryResults, unfilteredResults, filteredResults))
				{
					return;
				}

				for (var index = 0; index < subjectAndQueryResults.Length; index++)
				{
					foreach (var queryResult in subjectAndQueryResults[index].QueryResults ?? new RoutingQueryResult[0])
					{
						var refreshed = new RoutingQueryResultViewModel(queryResult);
						Replace(unfilteredResults[index], queryResult, refreshed);
						Replace(filteredResults[index], queryResult, refreshed.IsHidden ? null : refreshed);
					}
				}
			}

			private static void Replace(List<RoutingQueryResultViewModel> results, RoutingQueryResult queryResult, RoutingQueryResultViewModel refreshed)
			{
				var index = results.FindIndex(result => result.Wraps(queryResult));
				if (index >= 0)
				{
					results.RemoveAt(index);
				}
				else
				{
					index = results.Count;
				}

				if (refreshed != null)
				{
					results.Insert(index, refreshed);
				}
			}
		}
	}
}
