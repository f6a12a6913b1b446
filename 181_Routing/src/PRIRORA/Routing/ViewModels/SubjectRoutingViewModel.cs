namespace PRIRORA.Routing.ViewModels
{
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using PRIRORA.NetworkTypes.Routing;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;
	using PRIRORA.UIFramework;
	using ResultPicking;

	/// <summary>
	/// Base of the routing panels of a subject (written from its callers, 253's routing subject view
	/// models and the result pickers): the subjects the panel's settings give are queried for the
	/// domains they can be routed with (a routable domains query), whose result trees the panel's
	/// query results show; the results the user selects are picked for routing by the panel's picker.
	/// </summary>
	public abstract class SubjectRoutingViewModel : ViewModel
	{
		private readonly RoutableDomainsQueryViewModel routableDomainsQuery;

		private SubjectCollection subjects = SubjectCollection.Empty;

		protected SubjectRoutingViewModel(QueryResultsViewModel queryResults, IServiceClientContextProvider contextProvider, RoutableQueryRefresher refreshHandler)
		{
			QueryResults = queryResults;
			routableDomainsQuery = new RoutableDomainsQueryViewModel(refreshHandler, contextProvider);
			routableDomainsQuery.PropertyChanged += OnQueryPropertyChanged;
		}

		/// <summary>
		/// The results shown.
		/// </summary>
		public QueryResultsViewModel QueryResults { get; private set; }

		/// <summary>
		/// The subjects last queried.
		/// </summary>
		public SubjectCollection Subjects
		{
			get { return subjects; }
		}

		/// <summary>
		/// The results the user selected.
		/// </summary>
		public IEnumerable<RoutingQueryResultViewModel> SelectedResults
		{
			get { return QueryResults.SelectedResults; }
		}

		/// <summary>
		/// True while there are subjects to query.
		/// </summary>
		public virtual bool Enabled
		{
			get { return subjects.Any(); }
		}

		/// <summary>
		/// The grouping mode the results of the next query are to have.
		/// </summary>
		protected GroupingMode ResultsGroupingMode { get; set; }

		/// <summary>
		/// Connects the query to the routing query service.
		/// </summary>
		public virtual void Load()
		{
			routableDomainsQuery.Load();
		}

		/// <summary>
		/// The subjects of the panel's settings.
		/// </summary>
		protected abstract SubjectCollection GetSubjects();

		/// <summary>
		/// The picker of the selected results to route.
		/// </summary>
		public abstract IPicksQueryResults GetQueryResultsPicker();

		/// <summary>
		/// Queries the subjects of the panel's settings again; while the panel is not enabled its
		/// query is stopped and it shows no results.
		/// </summary>
		public void ReRunQueries()
		{
			subjects = GetSubjects() ?? SubjectCollection.Empty;
			OnPropertyChanged("Subjects");
			OnPropertyChanged("Enabled");

			if (Enabled)
			{
				routableDomainsQuery.SetResultsGroupingMode(ResultsGroupingMode);
				if (routableDomainsQuery.Run(subjects))
				{
					return;
				}
			}

			routableDomainsQuery.Stop();
			QueryResults.SetResults(Enumerable.Empty<IEnumerable<RoutingQueryResultViewModel>>());
		}

		private void OnQueryPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "FilteredResults")
			{
				QueryResults.SetResults(routableDomainsQuery.FilteredResults);
			}
		}
	}
}
