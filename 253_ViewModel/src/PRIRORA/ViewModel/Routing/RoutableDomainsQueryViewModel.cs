/*
 * Sends routing queries through the attached assigner control and keeps a tree of routing domain
 * view models in step with the responses that come back. Requests leave through RunQuery and
 * SendValue, and replies arrive later through the HandlePrepare and HandleDisplay overrides.
 * HandlePrepare publishes the supported regularities. HandleDisplay sends each reply by its
 * request kind to code that rebuilds, updates or prunes the tree. That tree work runs inside
 * delegates passed to UpdateUI and is serialized by a shared lock. Each kind of change is followed
 * by its own event: built, adjusted or cleared.
 */
namespace PRIRORA.ViewModel.Routing
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Routing;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.UIFramework.Assigner;

    using Utils;

    // ReSharper disable ClassTooBig
    public class RoutableDomainsQueryViewModel : AssignerControlViewModel
    {
    // ReSharper restore ClassTooBig
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("RoutableDomainsQueryVM", true);

        /// <summary>
        /// Held around every change to ResultsTree in BuildResults, RefreshInResults and
        /// RemoveFromResults, so only one response changes the tree at a time.
        /// </summary>
        private readonly object responseProtector = new object();

        #region Supported Subject Regularities
        /// <summary>
        /// The setter has no equality check, so assigning the same collection again still raises
        /// both PropertyChanged and SupportedSubjectRegularitiesChanged, in that order.
        /// </summary>
        public ReadOnlyCollection<RegularityViewModel> SupportedSubjectRegularities
        {
            get
            { return this.supportedSubjectRegularities; }

            set
            {
                this.supportedSubjectRegularities = value;

                this.OnPropertyChanged("SupportedSubjectRegularities");

                // Notify listeners
                this.RaiseSupportedSubjectRegularitiesChanged();
            }
        }
        private ReadOnlyCollection<RegularityViewModel> supportedSubjectRegularities;

        public event EventHandler SupportedSubjectRegularitiesChanged;

        private void RaiseSupportedSubjectRegularitiesChanged()
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            var handler = this.SupportedSubjectRegularitiesChanged;

            if (handler != null)
            { handler(this, EventArgs.Empty); }
        }
        #endregion

        #region Results Tree
        /// <summary>
        /// Replaced as a whole by ClearResults and BuildResults rather than cleared in place. It
        /// stays null until one of them runs, which is why the refresh and remove paths check for
        /// null.
        /// </summary>
        public ObservableCollection<RoutingDomainViewModel> ResultsTree
        {
            get { return this.resultsTree; }
            private set { this.resultsTree = value; }
        }
        private ObservableCollection<RoutingDomainViewModel> resultsTree;
        #endregion

        #region Subjects
        /// <summary>
        /// Holds the subjects of the reply that built the current tree. It is set by BuildResults
        /// and reset to null by ClearResults.
        /// </summary>
        internal SubjectCollection Subjects
        {
            get { return this.subjects; }
            private set { this.subjects = value; }
        }
        private SubjectCollection subjects;
        #endregion

        #region Commands
        internal void SendValue(ValueEventArgs args)
        {
            // When no assigner control is attached, the request is dropped without an error or a
            // trace.
            var control = this.EventAssignerControl;

            if (control != null)
            { control.Send(args); }
        }

        #region RunQueryCommand
        /// <summary>
        /// Fire-and-forget: the results are not returned here but arrive later through
        /// HandleDisplay with the BuildResults request kind. The finally block writes the Stop
        /// trace even when sending throws.
        /// </summary>
        internal void RunQuery(SubjectCollection subjects)
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "RunQuery");
            try
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "RunQuery: Using subjects {0}", subjects.PrintArray(fullDetails: false));

                var request = new RoutingValueEventArgs { Request = RoutingRequest.BuildResults, Subjects = subjects };

                this.SendValue(request);
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "RunQuery");
            }
        }
        #endregion

        #region ClearResultsCommand
        /// <summary>
        /// Swaps in a new empty collection instead of clearing the old one, then resets Subjects
        /// and raises ClearedResults. BuildResults also calls this, so ClearedResults fires before
        /// every BuiltResults.
        /// </summary>
        internal void ClearResults()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "ClearResults");
            try
            {
                // Clear model without creating a null ObservableCollection<RoutingDomainViewModel> to attach an event handler to...
                this.ResultsTree = new ObservableCollection<RoutingDomainViewModel>();
                this.Subjects = null;

                this.RaiseClearedResults();
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "ClearResults");
            }
        }
        #endregion
        #endregion

        #region Response handling
        /// <summary>
        /// The base handler runs first. The args are expected to be RoutingPrepareEventArgs,
        /// because the result of the cast is used without a null check.
        /// </summary>
        protected override void HandlePrepare(object sender, PrepareEventArgs e)
        {
            base.HandlePrepare(sender, e);

            var readyArgs = e as RoutingPrepareEventArgs;

            var regularities = readyArgs.SupportedRegularities;

            // When no regularities are supplied, the previously published collection is kept
            // unchanged.
            if (regularities != null)
            { this.SupportedSubjectRegularities = new ReadOnlyCollection<RegularityViewModel>(regularities.Select(reg => new RegularityViewModel(reg)).ToArray()); }
        }

        /// <summary>
        /// A reply with null Domains is dropped before its request kind is looked at, so even an
        /// Error reply without domains only produces the "No domains" warning.
        /// </summary>
        protected override void HandleDisplay(object sender, ValueEventArgs e)
        {
            var displayArgs = e as RoutingValueEventArgs;

            if (displayArgs.Domains == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Display: No domains.");
                return;
            }

            switch (displayArgs.Request)
            {
                case RoutingRequest.BuildResults:
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Display: Got new results.");
                    this.BuildResults(displayArgs);
                    break;

                case RoutingRequest.RefreshInResults:
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Display: Got domains to refresh in current results.");
                    this.RefreshInResults(displayArgs.Domains);
                    break;

                case RoutingRequest.RemoveFromResults:
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Display: Got domains to remove from current results.");
                    this.RemoveFromResults(displayArgs.Domains);
                    break;

                case RoutingRequest.Error:
                    Trace.TraceEvent(TraceEventType.Warning, 0, "Display: received unexpected request {0} from server.", displayArgs.Request);
                    break;

                default:
                    // Any request value not listed above throws instead of being ignored.
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region Response aggregation
        private void BuildResults(RoutingValueEventArgs args)
        {
            // All tree work runs inside the delegate handed to UpdateUI, and args is captured for
            // when that delegate runs.
            PRIRORA.UIFramework.ViewModel.UpdateUI(() =>
            {
                Trace.TraceEvent(TraceEventType.Start, 0, "BuildResults");
                try
                {
                    // Ensure that only one request is served at a time.
                    lock (this.responseProtector)
                    {
                        // Clear model without creating a null ObservableCollection<RoutingDomainViewModel> to attach an event handler to...
                        this.ClearResults();

                        Trace.TraceEvent(TraceEventType.Verbose, 0, "BuildResults generating results tree");
                        // BuildViewModels turns the reply's domains into the top-level rows.
                        // RefreshProperties then recalculates their derived state, which the trace
                        // describes as refreshing containment.
                        this.ResultsTree = new ObservableCollection<RoutingDomainViewModel>(RoutingDomainViewModelExtensions.BuildViewModels(args.Domains));
                        Trace.TraceEvent(TraceEventType.Verbose, 0, "BuildResults refreshing containment of routed domains");
                        this.ResultsTree.RefreshProperties();

                        this.Subjects = args.Subjects;
                    }

                    // Raised after the lock is released, so handlers do not run while holding
                    // responseProtector.
                    this.RaiseBuiltResults();
                }
                finally
                {
                    Trace.TraceEvent(TraceEventType.Stop, 0, "BuildResults");
                }
            });
        }

        private void RefreshInResults(RoutingDomain[] domains)
        {
            // A copy is taken before the work is deferred, so later changes the caller makes to
            // the array cannot affect what is refreshed.
            var snapshot = domains.ToArray();

            PRIRORA.UIFramework.ViewModel.UpdateUI(() =>
            {
                Trace.TraceEvent(TraceEventType.Start, 0, "RefreshInResults({0})", snapshot.PrintArray(fullDetails: false));
                try
                {
                    // Ensure that only one request is served at a time.
                    lock (this.responseProtector)
                    {
                        if (this.ResultsTree == null)
                        {
                            Trace.TraceEvent(TraceEventType.Warning, 0, "RefreshInResults: no results to refresh.");
                            // Returning inside the try still runs the finally block, so the Stop
                            // trace is written, but AdjustedResults is not raised.
                            return;
                        }

                        // Distinct uses RoutingDomain's default equality, so a domain that appears
                        // twice in a reply is processed once.
                        foreach (var domain in snapshot.Distinct())
                        {
                            // Searches the flattened tree, so one domain can match several rows.
                            // For example, a domain shown under two parents gives two rows, and
                            // both are updated.
                            RoutingDomainViewModel[] relevantRows = this.ResultsTree
                                                                        .Flatten()
                                                                        .Where(result => result.Represents(domain))
                                                                        .ToArray();

                            Trace.TraceEvent(TraceEventType.Verbose, 0, "RefreshInResults: found {0} records for \"{1}\".", relevantRows.Length, domain);

                            if (relevantRows.Length > 0)
                            {
                                foreach (var row in relevantRows)
                                { row.UpdateAllParameters(domain); }
                            }
                            else if (domain.IsHost())
                            { this.ResultsTree.Add(new RoutingDomainViewModel(domain)); }
                        }

                        this.ResultsTree.RefreshProperties();
                    }

                    // Raised after every refresh that finds a tree, even if no row matched and
                    // nothing was added.
                    this.RaiseAdjustedResults();
                }
                finally
                {
                    Trace.TraceEvent(TraceEventType.Stop, 0, "RefreshInResults({0})", snapshot.PrintArray(fullDetails: false));
                }
            });
        }

        private void RemoveFromResults(RoutingDomain[] domains)
        {
            // Unlike RefreshInResults, the caller's array is captured without taking a copy first.
            PRIRORA.UIFramework.ViewModel.UpdateUI(() =>
            {
                Trace.TraceEvent(TraceEventType.Start, 0, "RemoveFromResults({0})", domains.PrintArray(fullDetails: false));
                try
                {
                    int numRemoved = 0;

                    // Ensure that only one request is served at a time.
                    lock (this.responseProtector)
                    {
                        if (this.ResultsTree == null)
                        {
                            Trace.TraceEvent(TraceEventType.Warning, 0, "RemoveFromResults: no results to remove domains from.");
                            return;
                        }

                        foreach (var domain in domains.Distinct())
                        {
                            // Removes the rows that represent the domain, using ChildDomains to
                            // walk the tree, and returns how many were removed, which is added to
                            // the total.
                            int removedForDomain = this.ResultsTree.RemoveRecursive(domain,
                                                                                    (row, target) => row.Represents(target),
                                                                                    children => children.ChildDomains);

                            Trace.TraceEvent(TraceEventType.Verbose, 0, "RemoveFromResults: removed {0} records corresponding to \"{1}\".", removedForDomain, domain);

                            numRemoved += removedForDomain;
                        }

                        this.ResultsTree.RefreshProperties();
                    }

                    Trace.TraceEvent(TraceEventType.Verbose, 0, "RemoveFromResults: removed {0} records in total.", numRemoved);

                    // Only raised when at least one row was removed. For example, removing two
                    // domains that match 0 and 3 rows gives a total of 3 and one event.
                    if (numRemoved > 0)
                    { this.RaiseAdjustedResults(); }
                }
                finally
                {
                    Trace.TraceEvent(TraceEventType.Stop, 0, "RemoveFromResults({0})", domains.PrintArray(fullDetails: false));
                }
            });
        }
        #endregion
        #endregion

        #region Change, refresh and clear event invocation
        /// <summary>
        /// Raised once a reply has replaced ResultsTree and set Subjects.
        /// </summary>
        public event EventHandler BuiltResults;

        private void RaiseBuiltResults()
        {
            var handler = this.BuiltResults;

            if (handler != null)
            { handler(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Raised after a refresh, or after a removal that took away at least one row.
        /// </summary>
        public event EventHandler AdjustedResults;

        private void RaiseAdjustedResults()
        {
            var handler = this.AdjustedResults;

            if (handler != null)
            { handler(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Raised by ClearResults, including each time it is called as the first step of
        /// BuildResults.
        /// </summary>
        public event EventHandler ClearedResults;

        private void RaiseClearedResults()
        {
            var handler = this.ClearedResults;

            if (handler != null)
            { handler(this, EventArgs.Empty); }
        }
        #endregion
    }
}
