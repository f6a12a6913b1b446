/*
 * Drives an auto-route switch function from routing query results. EnableAutoRouting starts
 * sessions on a query service and an auto-route service with the given subjects. The query service
 * later reports through the nested QueryResultsHandler, which calls back into the owner to store
 * the first subject and the addresses and then set the legends and validity. When the switch
 * triggers, the stored addresses are handed to MakeAutoRoute. ServiceMessageHandler forwards
 * diagnostics from either service to the assigner function through SendMessage.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices;
using Routing.Remote;

namespace ConsoleRouting
{
    internal class AutoRouteFunction : TriggerSwitchAssignerFunction
    {
        private const string EnabledShortLegend = "AuRt";
        private const string EnabledLegend = "Auto-route";
        private static readonly string[] DisabledLegends = new[] { "None", "No auto-route" };

        private readonly SymbolTreeServerLayout queryService;
        private readonly MemoryServiceServerLayout autoRouteService;

        /// <summary>
        /// Set by HandleQueryResults from the first queried subject. While it is null,
        /// ShowAutoRouteEnabled refuses to show the enabled legends.
        /// </summary>
        private Subject autoRoutingSubject;
        /// <summary>
        /// These are the addresses TriggerInput routes to. The field is null after
        /// ClearAutoRoutableAddresses, so a trigger at that point does nothing.
        /// </summary>
        private Address[] autoRoutableAddresses;
        private bool includeRoutingSubjectNameInLegend;

        public AutoRouteFunction(string functionName)
            : base(functionName,
                   AssignerRegularity.Source,
                   0,
                   0, LedStatus.Red, LedStatus.Green)
        {
            IncludeRoutingSubjectNameInLegend = true;

            // One handler serves both services, so query results and diagnostics from either
            // service reach this function through the same owner reference.
            var resultsHandler = new QueryResultsHandler(this);
            queryService = new SymbolTreeServerLayout { QueryOutputHandler = resultsHandler };
            autoRouteService = new MemoryServiceServerLayout { DiagnosticsHandler = resultsHandler };
        }

        private Subject AutoRoutingSubject
        {
            get { return autoRoutingSubject;  }
            set { autoRoutingSubject = value; }
        }

        private Address[] AutoRoutableAddresses
        {
            get { return autoRoutableAddresses; }
            set { autoRoutableAddresses = value; }
        }

        public bool IncludeRoutingSubjectNameInLegend
        {
            get { return includeRoutingSubjectNameInLegend; }
            set { includeRoutingSubjectNameInLegend = value; }
        }

        #region AssignerFunction Overrides

        /// <summary>
        /// If the assigner is switched on, enable auto-routing to the current auto-routable
        /// addresses. This method is called if the switch value changes to "Enabled".
        /// </summary>
        protected override void TriggerInput()
        {
            var addresses = AutoRoutableAddresses;

            // This is null when no results have arrived or they were removed. ToArray hands the
            // service its own copy of the stored array.
            if (addresses != null)
                autoRouteService.MakeAutoRoute(addresses.ToArray());
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Enable auto-routing.
        /// </summary>
        /// <param name="subjects">Subjects to auto-route.</param>
        public void EnableAutoRouting(SubjectCollection subjects)
        {
            // Cancel old auto-routing
            if (!HasSubjects(subjects))
            {
                // Null or empty subjects start no session. Only the legends switch to the disabled
                // pair; any stored subject and addresses are left as they are.
                ShowAutoRouteDisabled();
                return;
            }

            // Configure the new context.
            if (!queryService.StartSession(subjects))
                ShowAutoRouteDisabled();

            // Both sessions are started even if the first one fails, and a failure in either shows
            // the disabled legends.
            if (!autoRouteService.StartSession(subjects))
                ShowAutoRouteDisabled();
        }

        #endregion

        #region Private Methods

        private static bool HasSubjects(SubjectCollection subjects)
        {
            return (subjects != null) && (subjects.Subjects.Length > 0);
        }

        private bool ShowAutoRouteEnabled()
        {
            var newSubject = AutoRoutingSubject;
            if (newSubject == null)
                return false;

            // The subject is passed to autoRouteService.UnregisterFunction, and a non-null result
            // supplies the Name shown in the legend. A null result leaves the legends unchanged
            // and returns false.
            var newContext = autoRouteService.UnregisterFunction(newSubject);
            if (newContext == null)
                return false;

            // Example: with the flag on and a Name of Main, the legends become AuRt and Auto-route
            // Main. With the flag off, they become AuRt and Auto-route.
            var newContextString = IncludeRoutingSubjectNameInLegend
                                ? string.Format("{0} {1}", EnabledLegend, newContext.Name)
                                : EnabledLegend;

            SetValidity(true);
            ReplaceLegends(new[] { EnabledShortLegend, newContextString });
            return true;
        }

        private void ShowAutoRouteDisabled()
        {
            SetValidity(false);
            ReplaceLegends(DisabledLegends);
        }

        private void HandleQueryResults(IEnumerable<Subject> subjects, IEnumerable<Address> addresses)
        {
            // Only the first subject is kept. Null or empty subjects clear the stored subject and
            // disable the legends before any addresses are stored.
            AutoRoutingSubject = subjects != null ? subjects.FirstOrDefault() : null;
            if (AutoRoutingSubject == null)
            {
                ShowAutoRouteDisabled();
                return;
            }

            UpdateAutoRoutableAddresses(addresses);
        }

        private void UpdateAutoRoutableAddresses(IEnumerable<Address> addresses)
        {
            // Replaces the stored addresses as a whole. An empty result disables the legends,
            // while a non-empty one re-runs ShowAutoRouteEnabled with the subject saved by the
            // last HandleQueryResults.
            AutoRoutableAddresses = addresses.ToArray();

            if (AutoRoutableAddresses == null || AutoRoutableAddresses.Length == 0)
            {
                ShowAutoRouteDisabled();
                return;
            }

            // A failure to enable is logged as an error, but the addresses stay stored for
            // TriggerInput.
            if (!ShowAutoRouteEnabled())
                autoRouteService.colorLength.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Service session has started, but auto-routing function could not be enabled");
        }

        private void ClearAutoRoutableAddresses()
        {
            AutoRoutableAddresses = null;
            ShowAutoRouteDisabled();
        }

        #endregion

        /// <summary>
        /// Handles results from a query.
        /// </summary>
        private class QueryResultsHandler : ServiceMessageHandler, IHandlesQueryServiceOutput
        {
            private readonly AutoRouteFunction owner;

            public QueryResultsHandler(AutoRouteFunction owner)
                : base(owner)
            {
                this.owner = owner;
            }

            #region IHandleQueryServiceOutput Members

            /// <summary>
            /// Handle the results from a route query.
            /// </summary>
            /// <param name="subjects">Subjects being queried.</param>
            /// <param name="queryResults">Results of the queries.</param>
            void IHandlesQueryServiceOutput.HandleQueryResults(SubjectCollection subjects, RoutingQueryResult[] queryResults)
            {
                // The result of PrintStub is passed on as the owner's addresses, and the queried
                // collection as its subjects.
                owner.HandleQueryResults(subjects, BitmapTreeServerLayout.PrintStub(queryResults));
            }
            
            /// <summary>
            /// Handle the results of an automatically registered query.
            /// </summary>
            void IHandlesQueryServiceOutput.HandleRefreshedResults(RoutingQueryResult[] queryResults)
            {
                // Refreshed results keep the current subject and only replace the addresses.
                owner.UpdateAutoRoutableAddresses(BitmapTreeServerLayout.PrintStub(queryResults));
            }

            /// <summary>
            /// Handle the removal of a previous result.
            /// </summary>
            void IHandlesQueryServiceOutput.HandleRemovedResults(RoutingQueryResult[] queryResults)
            {
                // The removed results are not examined, so any removal clears all stored
                // addresses.
                owner.ClearAutoRoutableAddresses();
            }

            #endregion
        }
    }
    
    /// <summary>
    /// Base class for the query handlers. Diagnostics messages are forwarded unchanged to the
    /// wrapped assigner function, and subclasses reach that function through Function.
    /// </summary>
    class ServiceMessageHandler : IHandlesServiceDiagnostics
    {
        private readonly AssignerFunction function;

        public ServiceMessageHandler(AssignerFunction function)
        {
            this.function = function;
        }

        public AssignerFunction Function
        {
            get { return function;  }
        }

        #region IHandleServiceDiagnostics Members

        /// <summary>
        /// Handles a message from the routing service.
        /// </summary>
        /// <param name="message">Routing service message.</param>
        void IHandlesServiceDiagnostics.ProcessMessage(MsgEventArgs message)
        {
            function.SendMessage(message);
        }

        #endregion
    }
}
