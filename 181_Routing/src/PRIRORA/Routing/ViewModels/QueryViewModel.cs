namespace PRIRORA.Routing.ViewModels
{
	using System.Diagnostics;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.Routing;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;
	using PRIRORA.RemotingFramework;
	using PRIRORA.Severity;
	using Remote.Querying;

	/// <summary>
	/// Base of the clients of a query service (written from its callers, RoutedDomainsQueryViewModel
	/// and 031's RoutesQueryViewModel): on loading it makes its own settings and connects to the
	/// service with a callback that hands a session's results, refreshed and removed results,
	/// re-resolved subjects and busy state to the handlers; <see cref="Run"/> starts a session on
	/// subjects and <see cref="Stop"/> ends it. The results grouping mode is kept and sent again
	/// each time the callback subscribes.
	/// </summary>
	public abstract class QueryViewModel<TService> : ServiceClientViewModel<TService, IQueryServiceCallback>
		where TService : class, IQueryService
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("QueryViewModel", SourceLevels.Warning);

		private readonly IServiceClientContextProvider contextProvider;

		private GroupingMode groupingMode;

		protected QueryViewModel(IServiceClientContextProvider contextProvider)
			: base(trace)
		{
			this.contextProvider = contextProvider;
		}

		public override void Load()
		{
			base.Load();

			CheckBitmapAndAddCommand();
			ConnectToService(new QueryServiceCallback(this), contextProvider.GetServiceClientContext(GetType().ToString()));
		}

		/// <summary>
		/// The query's own settings, made on loading before it connects.
		/// </summary>
		internal virtual void CheckBitmapAndAddCommand()
		{
		}

		/// <summary>
		/// Keeps the grouping mode of the results and sends it to the service once connected.
		/// </summary>
		public void SetResultsGroupingMode(GroupingMode mode)
		{
			groupingMode = mode;
			if (ServiceIsReady)
			{
				AccessService(service => service.SetResultsGroupingMode(mode));
			}
		}

		/// <summary>
		/// Starts a session on the subjects; false when the service is not available or refuses them.
		/// </summary>
		public bool Run(SubjectCollection subjects)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "Run: Using subjects {0}", subjects);
			var started = false;
			return AccessService(service => started = service.StartSession(subjects)) && started;
		}

		/// <summary>
		/// Ends the session.
		/// </summary>
		public void Stop()
		{
			AccessService(service => service.StopSession());
		}

		public abstract void BuildResults(SubjectCollection subjects, SubjectAndQueryResults[] subjectAndQueryResults);

		public abstract void RefreshInResults(SubjectAndQueryResults[] refreshedResults);

		public abstract void RemoveFromResults(SubjectAndQueryResults[] removedResults);

		public abstract void RefreshSubjects(SubjectCollection subjects);

		public abstract void RefreshIsSessionBusy(bool isSessionBusy);

		/// <summary>
		/// Hands the service's calls to the view model.
		/// </summary>
		private class QueryServiceCallback : ServiceCallback<TService>, IQueryServiceCallback
		{
			private readonly QueryViewModel<TService> owner;

			public QueryServiceCallback(QueryViewModel<TService> owner)
			{
				this.owner = owner;
			}

			public override void SubscribeToService(TService service)
			{
				base.SubscribeToService(service);
				service.SetResultsGroupingMode(owner.groupingMode);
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
				owner.RefreshSubjects(subjects);
			}

			public void HandleIsSessionBusyChanged(bool isSessionBusy)
			{
				owner.RefreshIsSessionBusy(isSessionBusy);
			}
		}
	}
}
