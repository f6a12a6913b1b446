namespace PRIRORA.Routing.ViewModels
{
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.Routing;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;
	using PRIRORA.RemotingFramework;
	using PRIRORA.Severity;
	using Remote.Querying;

	/// <summary>
	/// Client of the routing query service: a session on the subjects finds the domains they can
	/// be routed with. The results of each subject are kept as a list of result trees, all of them
	/// (unfiltered) and those not hidden (filtered), in the order of the session's subjects;
	/// refreshed results are handed to the refresher, removed results leave both lists.
	/// </summary>
	public class RoutableDomainsQueryViewModel : ServiceClientViewModel<IRoutingQueryService, IQueryServiceCallback>
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutableDomainsQueryViewModel", SourceLevels.Warning);

		private readonly object resultsLock = new object();

		private readonly RoutableQueryRefresher refreshHandler;

		private readonly IServiceClientContextProvider contextProvider;

		private Subject[] subjects = new Subject[0];

		private List<List<RoutingQueryResultViewModel>> unfilteredResults = new List<List<RoutingQueryResultViewModel>>();

		private List<List<RoutingQueryResultViewModel>> filteredResults = new List<List<RoutingQueryResultViewModel>>();

		public RoutableDomainsQueryViewModel(RoutableQueryRefresher refreshHandler, IServiceClientContextProvider contextProvider)
			: base(trace)
		{
			this.refreshHandler = refreshHandler;
			this.contextProvider = contextProvider;
		}

		/// <summary>
		/// The result trees of each subject.
		/// </summary>
		public List<List<RoutingQueryResultViewModel>> UnfilteredResults
		{
			get { lock (resultsLock) { return unfilteredResults; } }
		}

		/// <summary>
		/// The result trees of each subject that are not hidden.
		/// </summary>
		public List<List<RoutingQueryResultViewModel>> FilteredResults
		{
			get { lock (resultsLock) { return filteredResults; } }
		}

		public override void Load()
		{
			base.Load();

			ConnectToService(new QueryServiceCallback(this), contextProvider.GetServiceClientContext(GetType().ToString()));
		}

		/// <summary>
		/// Starts a session on the subjects; false when the service is not available or refuses them.
		/// </summary>
		public bool Run(SubjectCollection subjectCollection)
		{
			var started = false;
			return AccessService(service => started = service.StartSession(subjectCollection)) && started;
		}

		/// <summary>
		/// Sets the grouping mode of the next session's results; false when the service is not available.
		/// </summary>
		public bool SetResultsGroupingMode(GroupingMode groupingMode)
		{
			return AccessService(service => service.SetResultsGroupingMode(groupingMode));
		}

		/// <summary>
		/// Ends the session.
		/// </summary>
		public void Stop()
		{
			AccessService(service => service.StopSession());
		}

		protected virtual void BuildResults(SubjectCollection subjectCollection, SubjectAndQueryResults[] subjectAndQueryResults)
		{
			lock (resultsLock)
			{
				subjects = subjectAndQueryResults.Select(result => result.Subject).ToArray();
				unfilteredResults = subjectAndQueryResults.Select(result => (result.QueryResults ?? new RoutingQueryResult[0]).Select(queryResult => new RoutingQueryResultViewModel(queryResult)).ToList()).ToList();
				filteredResults = unfilteredResults.Select(results => results.Where(result => !result.IsHidden).ToList()).ToList();
			}

			OnResultsChanged();
		}

		protected virtual void RefreshInResults(SubjectAndQueryResults[] queryResultsToRefresh)
		{
			lock (resultsLock)
			{
				refreshHandler.HandleRefresh(queryResultsToRefresh, unfilteredResults, filteredResults);
			}

			OnResultsChanged();
		}

		/// <summary>
		/// Drops the result trees that wrap a removed result from the lists of its subject.
		/// </summary>
		protected virtual void RemoveFromResults(SubjectAndQueryResults[] queryResultsToRemove)
		{
			lock (resultsLock)
			{
				foreach (var subjectAndQueryResults in queryResultsToRemove)
				{
					var index = System.Array.IndexOf(subjects, subjectAndQueryResults.Subject);
					if (index < 0 || subjectAndQueryResults.QueryResults == null)
					{
						trace.TraceEvent(TraceEventType.Warning, 0, "RemoveFromResults: no results of {0}.", subjectAndQueryResults.Subject);
						continue;
					}

					unfilteredResults[index].RemoveAll(result => subjectAndQueryResults.QueryResults.Any(result.Wraps));
					filteredResults[index].RemoveAll(result => subjectAndQueryResults.QueryResults.Any(result.Wraps));
				}
			}

			OnResultsChanged();
		}

		private void OnResultsChanged()
		{
			OnPropertyChanged("UnfilteredResults");
			OnPropertyChanged("FilteredResults");
		}

		/// <summary>
		/// Hands the session's results to the view model.
		/// </summary>
		private class QueryServiceCallback : ServiceCallback<IRoutingQueryService>, IQueryServiceCallback
		{
			private readonly RoutableDomainsQueryViewModel owner;

			public QueryServiceCallback(RoutableDomainsQueryViewModel owner)
			{
				this.owner = owner;
			}

			public void ProcessMessage(MsgEventArgs message)
			{
			}

			public void HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] queryResults)
			{
				owner.BuildResults(subjects, queryResults);
			}

			public void HandleRefreshedResults(SubjectAndQueryResults[] refreshedResults)
			{
				owner.RefreshInResults(refreshedResults);
			}

			public void HandleRemovedResults(SubjectAndQueryResults[] removedResults)
			{
				owner.RemoveFromResults(removedResults);
			}

			public void HandleRefreshedSubjects(SubjectCollection subjects)
			{
			}

			public void HandleIsSessionBusyChanged(bool isSessionBusy)
			{
			}
		}
	}
}
