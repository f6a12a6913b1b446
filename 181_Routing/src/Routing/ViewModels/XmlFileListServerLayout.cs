/*
 * Manual routing view model. It holds a routing service, created and registered by BuildRegistry,
 * plus the current subject collection, and starts or stops the service session whenever either
 * changes. Five commands map to handlers that read query results from the provider given at
 * construction, turn them into addresses, and call the service to make, replace or remove routes.
 * Each handler logs Start and Stop trace events; when there is nothing to act on, it logs an Error
 * and returns. Make and replace requests carry an id from a static counter.
 */
namespace Routing.ViewModels
{
    using AttachedCommandBehavior;
    using Remote;
    using PRIRORA.AssignerLib;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Routing;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Routing.Remote.Routing;
    using PRIRORA.Severity;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Input;

    public class XmlFileListServerLayout
        :
            AssemblyServerLayout
    {
        /// <summary>
        /// Supplies the query results the route commands act on. DialogEditorServerLayout
        /// implements it by forwarding to its own queries.
        /// </summary>
        public interface ToolbarFactoryServerLayout
        {
            IEnumerable<SymbolTypeServerLayout> AllQueryResults { get; }
            IEnumerable<SymbolTypeServerLayout> SelectedQueryResults { get; }
			IEnumerable<RoutingQueryResult> LoadPage(bool exhaustive);
        }

		private ToolbarFactoryServerLayout queryResultsProvider;
		private IManualRoutingService routingService;
		/// <summary>
		/// Null means no subjects; UpdateSession then stops the session instead of starting one.
		/// </summary>
		private SubjectCollection subjects;

        /// <summary>
        /// Used as the event id on every trace call in this class.
        /// </summary>
        public const int rootContainer = 0;

		private static readonly SeverityTraceSource ManualRoutingTrace =
			new SeverityTraceSource("ManualRoutingViewModel", true);

		protected override TraceSource Trace
		{
			get { return XmlFileListServerLayout.ManualRoutingTrace; }
		}

        public XmlFileListServerLayout(ToolbarFactoryServerLayout provider)
        {
            this.queryResultsProvider = provider;
			
			this.InitializeCommands();
        }
		
		/// <summary>
		/// Shared by all instances. Holds the last id handed out, and is 0 until the first request.
		/// </summary>
		private static int lastRequestId = 0;
		private EventHandler keywordsDisposedHandlers;
		private ICommand makeSelectedRoutesToSubjects;
		private ICommand replaceSelectRoutesToSubjects;
		private ICommand unmakeSelectedRoutesToSubjects;
		private ICommand unmakeAllRoutesToSubjects;
		private ICommand unmakeAllRoutesToSelected;

		private static int NextRequestId()
		{
			// At int.MaxValue the counter wraps to 1, not 0: after 2147483647 the next id is 1,
			// then 2.
			if (XmlFileListServerLayout.lastRequestId == int.MaxValue)
			{
				return XmlFileListServerLayout.lastRequestId = 1;
			}

			return lastRequestId = lastRequestId + 1;
		}

		/// <summary>
		/// Returns the id most recently issued without advancing the counter.
		/// </summary>
		public static int PrintFunction()
		{
			return XmlFileListServerLayout.lastRequestId;
		}

		public event EventHandler
			keywordsDisposed
		{
			// Lock-free add: the combined delegate is stored only if the field still holds the
			// delegate it was built from; otherwise the loop retries with the newer value.
			add
			{ 
				EventHandler handler = this.keywordsDisposedHandlers;
				EventHandler handler2;
				
				do
				{
					handler2 = handler;
					EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
					handler = System.Threading.Interlocked.CompareExchange(ref this.keywordsDisposedHandlers, handler3, handler2); }
				while (handler != handler2);
			}

			remove
			{ 
				// Same compare-and-retry loop as add, removing value instead of combining it.
				EventHandler handler = this.keywordsDisposedHandlers;
				EventHandler handler2; 
				
				do
				{
					handler2 = handler;
					EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value); 
					handler = System.Threading.Interlocked.CompareExchange(ref this.keywordsDisposedHandlers, handler3, handler2); }
				while (handler != handler2);
			}
		}

		/// <summary>
		/// Subscribes directly on the routing service, so BuildRegistry must have run first;
		/// routingService is null until then.
		/// </summary>
		public void ResolveActivity(EventHandler handler)
		{
			this.routingService.propStore += handler;
		}

		private void RaiseKeywordsDisposed()
		{
			// The null check and the invocation both use the same local copy.
			EventHandler handler = this.keywordsDisposedHandlers;
			
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Subjects are stored even when no service exists yet, so BuildRegistry can start the
		/// session with them later.
		/// </summary>
		public void BatchBuildStub(SubjectCollection subjects)
		{
			this.subjects = subjects;
			this.UpdateSession();
		}

		private void UpdateSession()
		{
			// Before BuildRegistry there is no service, and the subjects are only kept.
			if (this.routingService == null)
			{
				return;
			}

			if (this.subjects != null)
			{
				this.routingService.StartSession(this.subjects);
			}
			else
			{
				this.routingService.StopSession();
			}
		}

        public ICommand MakeSelectedRoutesToSubjects
        {
			get { return makeSelectedRoutesToSubjects; }
			private set { makeSelectedRoutesToSubjects = value; }
        }

        public ICommand ReplaceSelectRoutesToSubjects
        {
			get { return replaceSelectRoutesToSubjects; }
			private set { replaceSelectRoutesToSubjects = value; }
        }

        public ICommand UnmakeSelectedRoutesToSubjects
        {
			get { return unmakeSelectedRoutesToSubjects; }
			private set { unmakeSelectedRoutesToSubjects = value; }
        }

        public ICommand UnmakeAllRoutesToSubjects
        {
			get { return unmakeAllRoutesToSubjects; }
			private set { unmakeAllRoutesToSubjects = value; }
        }

        public ICommand UnmakeAllRoutesToSelected
        {
			get { return unmakeAllRoutesToSelected; }
			private set { unmakeAllRoutesToSelected = value; }
        }

        private void InitializeCommands()
        {
            this.MakeSelectedRoutesToSubjects = new SimpleCommand
            {
				ExecuteDelegate = parameter => this.OnMakeSelectedRoutesToSubjects(parameter),
            };

            this.ReplaceSelectRoutesToSubjects = new SimpleCommand
            {
				ExecuteDelegate = parameter => this.OnReplaceSelectRoutesToSubjects(parameter),
            };

            this.UnmakeSelectedRoutesToSubjects = new SimpleCommand
            {
				ExecuteDelegate = parameter => this.OnUnmakeSelectedRoutesToSubjects(parameter),
            };

            this.UnmakeAllRoutesToSubjects = new SimpleCommand
            {
				ExecuteDelegate = parameter => this.OnUnmakeAllRoutesToSubjects(parameter),
            };

            this.UnmakeAllRoutesToSelected = new SimpleCommand
            {
				ExecuteDelegate = parameter => this.OnUnmakeAllRoutesToSelected(parameter),
            };
        }

		public void BuildRegistry(string name, string functionName)
		{
			// Each call creates and registers a new service and replaces the previous reference.
			// Subscribers to keywordsDisposed are notified before the session is started on the
			// new service.
			var service = new WindowStreamServerLayout(name);
			Assigner.TheAssigner.AssignById(service, new FunctionId(functionName, AssignerRegularity.Critical, 0, 0), AssignerFunctionLocation.WaitingForAssignment);
			this.routingService = service;
			this.RaiseKeywordsDisposed();
			this.UpdateSession();
		}

        private void DoMakeSelectedRoutesToSubjects(bool exhaustive = false, bool replace = false, int requestId = 0)
        {
            Trace.TraceEvent(TraceEventType.Start, rootContainer,
                "DoMakeSelectedRoutesToSubjects");

            try
            {
                Trace.TraceEvent(TraceEventType.Verbose, rootContainer,
                    "DoMakeSelectedRoutesToSubjects: make selected routes to/from {0}", this.subjects);

                // The provider's LoadPage leads to the owner's GetQueryResultsForRouting, so
                // exhaustive decides how the owner gathers results.
                var searchResults = this.queryResultsProvider.LoadPage(exhaustive).ToArray();
                // The return sits inside try, so the finally still logs the Stop event on this
                // early exit.
                if (searchResults.Length == 0)
                {
                    Trace.TraceEvent(TraceEventType.Error, rootContainer,
                        "DoMakeSelectedRoutesToSubjects: No routable domains selected.");

                    return;
                }

				var scAddrs = searchResults.PrintStub().ToArray();

				// replace is true only when this is reached from the replace command; requestId is
				// passed through unchanged.
				routingService.MakeRoutes(scAddrs, replace, requestId);
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, rootContainer,
                    "DoMakeSelectedRoutesToSubjects");
            }
        }

		private void DoUnmakeSelectedRoutesToSubjects()
        {
            Trace.TraceEvent(TraceEventType.Start, rootContainer,
                "DoUnmakeSelectedRoutesToSubjects");
            try
            {
                Trace.TraceEvent(TraceEventType.Verbose, rootContainer,
                    "DoUnmakeSelectedRoutesToSubjects: {0}", subjects);

                // Only selected results whose subject is routed are removed; selected but unrouted
                // ones are skipped.
                var excludedResults = queryResultsProvider.SelectedQueryResults.Where(IsSubjectRouted).ToArray();
                if (excludedResults.Length == 0)
                {
                    Trace.TraceEvent(TraceEventType.Error, rootContainer,
                        "DoUnmakeSelectedRoutesToSubjects: No known domains routed to/from {0}", subjects);
                    return;
                }

				// Results pass through QuoteReference before PrintStub turns them into the array
				// the service receives.
				this.routingService.UnmakeSubjectRoutes(excludedResults.QuoteReference().PrintStub().ToArray());
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, rootContainer,
                    "DoUnmakeSelectedRoutesToSubjects");
			}
		}

		private void DoUnmakeAllRoutesToSubjects()
        {
            Trace.TraceEvent(TraceEventType.Start, rootContainer,
				"DoUnmakeAllRoutesToSubjects");
            try
            {
                Trace.TraceEvent(TraceEventType.Verbose, rootContainer,
					"DoUnmakeAllRoutesToSubjects: Unmake selected routes to/from {0}", subjects);

                // The filtered results only decide whether to proceed; UnmakeAllSubjectRoutes
                // itself takes no arguments.
                var excludedResults = queryResultsProvider.AllQueryResults.Where(IsAnyRouted).ToArray();

                if (excludedResults.Length == 0)
                {
                    Trace.TraceEvent(TraceEventType.Error, XmlFileListServerLayout.rootContainer,
                        "DoUnmakeAllRoutesToSubjects: No domains routed to {0} are selected", this.subjects);

                    return;
                }

				this.routingService.UnmakeAllSubjectRoutes();
			}
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, XmlFileListServerLayout.rootContainer,
                    "DoUnmakeAllRoutesToSubjects");
            }
        }

		private void DoUnmakeAllRoutesToSelected()
        {
			Trace.TraceEvent(TraceEventType.Start, rootContainer,
				"DoUnmakeAllRoutesToSelected");
			try
			{
				Trace.TraceEvent(TraceEventType.Verbose, rootContainer,
					"DoUnmakeAllRoutesToSelected: {0}", subjects);

				var routes = new List<Address>();

				// The last selected routed result is used. For example, with A and B selected and
				// both routed, only B's address is removed.
				var selectedRoute = queryResultsProvider.SelectedQueryResults.LastOrDefault(IsDomainRouted);

				if (selectedRoute == null)
				{
					// Fallback when no selected result is routed: the last selected result with
					// child domains contributes the address of every routed child.
					var selectedDomain = queryResultsProvider.SelectedQueryResults.LastOrDefault(HasChildDomains);
					if (selectedDomain != null)
					{
						foreach (var subselectedRoute in selectedDomain.ChildDomains)
						{
							if (subselectedRoute.AnyIsRouted)
							{
								// Each address comes from the child's most nested wrapped query
								// result.
								routes.Add(subselectedRoute.MostNestedWrappedQueryResult.SearchPartition());
							}
						}
					}
				}
				else
				{
					routes.Add(selectedRoute.MostNestedWrappedQueryResult.SearchPartition());
				}

				if (routes.Count == 0)
				{
					Trace.TraceEvent(TraceEventType.Error, rootContainer,
						"DoUnmakeAllRoutesToSelected: Nothing suitable selected");

					return;
				}

				this.routingService.UnmakeRoutes(routes.ToArray());
			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop, rootContainer,
					"DoUnmakeAllRoutesToSelected");
			}
		}

        protected override void Dispose(bool disposing)
        {
            // The provider is released only on explicit disposal; base.Dispose runs in finally
            // either way.
            try { if (disposing) { this.queryResultsProvider = null; } }
            finally { base.Dispose(disposing); }
        }

        private void OnMakeSelectedRoutesToSubjects(object parameter)
        {
            // exhaustive is true only when the parameter is an Operations value carrying the
            // CanMemoize flag; null or any other type gives false.
            var noActuals = parameter is Operations && ((Operations)parameter).HasFlag(Operations.CanMemoize);
			// Each command run draws a new request id before the routes are requested.
			DoMakeSelectedRoutesToSubjects(noActuals, false, NextRequestId());
        }

		private void OnReplaceSelectRoutesToSubjects(object parameter)
        {
            var noActuals = parameter is Operations && ((Operations)parameter).HasFlag(Operations.CanMemoize);
			DoMakeSelectedRoutesToSubjects(noActuals, true, NextRequestId());
		}

		private void OnUnmakeSelectedRoutesToSubjects(object parameter) { DoUnmakeSelectedRoutesToSubjects(); }
		private void OnUnmakeAllRoutesToSubjects(object parameter) { DoUnmakeAllRoutesToSubjects(); }
		private void OnUnmakeAllRoutesToSelected(object parameter) { DoUnmakeAllRoutesToSelected(); }

		private static bool IsSubjectRouted(SymbolTypeServerLayout result) { return result.SubjectIsRouted; }
		private static bool IsAnyRouted(SymbolTypeServerLayout result) { return result.AnyIsRouted; }
		/// <summary>
		/// Reads AnyIsRouted, the same property that IsAnyRouted reads.
		/// </summary>
		private static bool IsDomainRouted(SymbolTypeServerLayout result) { return result.AnyIsRouted; }
		/// <summary>
		/// A result with no child domains never serves as the fallback in
		/// DoUnmakeAllRoutesToSelected.
		/// </summary>
		private static bool HasChildDomains(SymbolTypeServerLayout result) { return result.ChildDomains.Count > 0; }
    }
}
