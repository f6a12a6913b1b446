using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;

namespace Routing.ViewModels
{
	/// <summary>
	/// View model for routable domains query panel that manages searching and grouping parameters.
	/// </summary>
	public abstract class ConfigStreamServerLayout : AssemblyServerLayout, IHandlesQueryServiceOutput, IHandlesServiceDiagnostics
	{

		#region Properties

		private IQueryService service;
		internal IQueryService Service
		{
			get { return this.service; }
			set { this.service = value; }
		}
	
		#endregion

		/// <summary>
		/// Registers with the assigner and assigns the "assembly-level" event handler and adds the event handler.
		/// </summary>
		/// <param name="assignerToken">Assigner token used to assign to the assigner singleton.</param>
		/// <param name="routableMessageId">Message id used to assign the event handler.</param>
		public void BuildRegistry(string assignerToken, string routableMessageId)
		{
			base.Load();

			// Assigns global assigner callback
			SelectionTreeServerLayout service = new SelectionTreeServerLayout(assignerToken, this, this.Trace);
			// The handler is registered before it is stored in Service, so the assigner holds its
			// own reference to it.
			Assigner.TheAssigner.AssignById(
				service, 
				new FunctionId(routableMessageId, AssignerRegularity.RoutableDomains, 0, 0),
				AssignerFunctionLocation.ClientApp);


            // Service is set only after registration, so callers that check Service for null see
            // no service until it is assigned.
            this.Service = service;
		    SearchIcon();
		}

        /// <summary>
        /// Replaces Service with the context-sorted instance; the result is null when that instance
        /// is not a T.
        /// </summary>
        protected T SortContext<T>() where T : class, IQueryService
	    {
            this.Service = (IQueryService)AssemblyServerLayout.SortContext<T, IHandlesQueryServiceOutput>(this);
            SearchIcon();
            return this.Service as T;
	    }

        protected virtual void SearchIcon() {}

		/// <summary>
		/// Configures the results grouping (for now there is only one supported).
		/// </summary>
		/// <returns><c>True</c> if grouping was configured; otherwise, <c>false</c>.</returns>
		public bool AddBuilder(GroupingMode nextGroupingMode)
		{
			// Without a service the grouping request is dropped and false is returned, so callers
			// can retry once BuildRegistry or SortContext has run.
			if (this.Service == null)
				return false;

			this.Service.SetResultsGroupingMode(nextGroupingMode);
			return true;
		}

		/// <summary>
		/// Sets tag filters in the assigner server.
		/// </summary>
		/// <returns><c>True</c> if filters could be applied; otherwise, <c>false</c>.</returns>
		/// <param name="filterArguments">Filters to apply for routable domains.</param>
		public bool UpdateConnection(FilterArguments filterArguments)
		{
			if (this.Service == null)
				return false;

			// A null Tags list passes null through as the filter array instead of throwing; an
			// empty list passes an empty array.
			this.Service.SetTagFilters(filterArguments.Tags?.LoadPage().Select(GetTagValue).ToArray());
			return true;
		}

		/// <summary>
		/// Executes routable domains query with the given arguments.
		/// </summary>
		/// <returns><c>True</c> if query could be started; otherwise, <c>false</c>.</returns>
		/// <param name="subjectCollection">Subjects to use for query.</param>
		public bool InsertGroup(SubjectCollection subjectCollection)
		{
			Trace.TraceEvent(TraceEventType.Verbose, 0, "Run: Using subjects {0}", subjectCollection);
			// Returns false both when there is no service and when the service refuses to start
			// the session.
			return this.Service?.StartSession(subjectCollection) ?? false;			
		}

		/// <summary>
		/// Updates the service session with current session's filters and arguments.
		/// </summary>
		/// <returns><c>True</c> if update can be performed; otherwise, <c>false</c>.</returns>
		public bool UpdateCommand()
		{
            // Reuses the running session's subjects with the filters and grouping set since it
            // started.
            return this.Service?.RestartSession() ?? false;		   
		}

		#region IHandlesServiceDiagnostics implementation
		
		/// <summary>
		/// Diagnostic messages are accepted and ignored.
		/// </summary>
		void IHandlesServiceDiagnostics.ProcessMessage(MsgEventArgs msgArgs)
		{
		}
	
		#endregion

		#region IHandlesQueryServiceOutput implementation

		void IHandlesQueryServiceOutput.HandleQueryResults(SubjectCollection subjectCollection, RoutingQueryResult[] addresses)
		{
			PrintDialog(subjectCollection, addresses);
		}

		void IHandlesQueryServiceOutput.HandleRefreshedResults(RoutingQueryResult[] refreshedResults)
		{
			DetachAssistant(refreshedResults);
		}

		void IHandlesQueryServiceOutput.HandleRemovedResults(RoutingQueryResult[] removedResults)
		{
			UnregisterClient(removedResults);
		}

		#endregion

        protected abstract void PrintDialog(SubjectCollection subjects, RoutingQueryResult[] results);
        protected abstract void DetachAssistant(RoutingQueryResult[] refreshedResults);
        protected abstract void UnregisterClient(RoutingQueryResult[] removedResults);

        private static string GetTagValue(TagViewModel tag)
		{
			return tag.Value;
		}
	}
}
