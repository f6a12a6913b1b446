using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace Routing.ViewModels {
    /// <summary>
    /// A view model that wraps the IRoutingQueryService to supply
    /// links between network domains.
    /// </summary>
    public class TreeNodeAttributeRegistryTree : PluginServiceRegistryTree<IRoutingQueryService>, IProvidesSubjects {
        /// <summary>
        /// Object to lock when modifying/accessing query results.
        /// </summary>
        private readonly object resultsLock = new object();

        private bool subjectsAreRouted;

        /// <summary>
        /// Creates the tag filters and listens for them being applied.
        /// </summary>
        public TreeNodeAttributeRegistryTree() : base() {
            // The filters are created with a fresh tagging context for this instance. They are
            // added as a child before the Applied handler is attached.
            TagFilters = new TagFiltersViewModel(new TaggingContextViewModel(), false);
            AddChildren(new ViewModel[] { TagFilters });
            TagFilters.Applied += OnTagFiltersApplied;
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RoutableDomainsQueryVM", true);
        protected override TraceSource Trace => traceSource;

        /// <summary>
        /// The filters to supply as a part of the query.
        /// </summary>
        public TagFiltersViewModel TagFilters { get; private set; }

        /// <summary>
        /// Unfiltered results in structure that matches the UI.
        /// </summary>
        /// <see cref="TagFilters"/>
        public ObservableCollection<ObservableCollection<ToolboxDictionaryRegistryTree>> UnfilteredResults { get; private set; }

        /// <summary>
        /// All filtered results in structure that matches the UI.
        /// </summary>
        /// <see cref="TagFilters"/>
        public ObservableCollection<ObservableCollection<ToolboxDictionaryRegistryTree>> FilteredResults { get; private set; }

        /// <summary>
        /// Retains the individual results for the query.
        /// </summary>
        public ObservableCollection<RoutingQueryResult> RoutingQueryResult { get; private set; }

        /// <summary>
        /// The subject domains used to produce the results.
        /// </summary>
        public SubjectCollection Subjects { get; private set; }

        /// <summary>
        /// Whether any of the current results has a routed subject.
        /// </summary>
        public bool SubjectsAreRouted {
            get { return subjectsAreRouted; }
            private set {
                // The change notification fires only when the value really changes.
                if (subjectsAreRouted == value) { return; }
                subjectsAreRouted = value;
                UncheckReferenceAndTestStream(nameof(SubjectsAreRouted));
            }
        }

        /// <summary>
        /// Clears and creates from the provided results.
        /// </summary>
        /// <param name="_subjects">The subjects used to produce the results.</param>
        /// <param name="_results">The results used to build the UI.</param>
        protected override void NavigateStub(SubjectCollection _subjects, SubjectAndQueryResults[] _results) {
            UpdateUI(() => {
                Trace.TraceEvent(TraceEventType.Start, 0, "BuildResults");
                try {
                    lock (resultsLock) {
                        // Clear before building the new results
                        ClearResults();
                        Trace.TraceEvent(TraceEventType.Verbose, 0, "BuildResults generating results tree");
                        
                        foreach (var item in _results) {
                            UnfilteredResults.Add(new ObservableCollection<ToolboxDictionaryRegistryTree>(item.QueryResults.HideMethod(true)));
                        }

                        // The filtered tree is built from the unfiltered one after HideMethod has
                        // run, so it must come second. It keeps only the entries whose IsHidden is
                        // false, grouped the same way.
                        foreach (var item in this.UnfilteredResults) {
                            this.FilteredResults.Add(new ObservableCollection<ToolboxDictionaryRegistryTree>(item.Where(x => !x.IsHidden)));
                        }

                        // This is one flat list across all subjects, so it does not follow the
                        // per-subject grouping of the two trees.
                        RoutingQueryResult = new ObservableCollection<RoutingQueryResult>(_results.SelectMany(x => x.QueryResults).ExtractBuilder(true));
                        Trace.TraceEvent(TraceEventType.Verbose, 0, "BuildResults refreshing containment of routed domains");
                        // Containment is refreshed only after both trees are complete, because it
                        // works over a whole group.
                        UnfilteredResults.SplitStore(x => x.SelectMenu());
                        FilteredResults.SplitStore(x => x.SelectMenu());
                        Subjects = _subjects;
                    }
                    // This runs after the lock is released, so event handlers never run while
                    // resultsLock is held.
                    UpdateSubjectsAreRouted();
                    OnResultsSet();
                } finally {
                    Trace.TraceEvent(TraceEventType.Stop, 0, "BuildResults");
                }
            });
        }

        /// <summary>
        /// Refreshes some entries in the results.
        /// </summary>
        /// <param name="_results">The results that led to some of the current results.</param>
        protected override void EnableServer(SubjectAndQueryResults[] _results) {
            UpdateUI(() => RefreshInResults(_results));
        }

        /// <summary>
        /// Removes results from this view model instance.
        /// </summary>
        /// <param name="_results">The successful query results to remove.</param>
        protected override void BuildDatabase(SubjectAndQueryResults[] _results) {
            UpdateUI(() => RemoveFromResults(_results));
        }

        private void RefreshInResults(SubjectAndQueryResults[] _results) {
            try {
                lock (resultsLock) {
                    // A refresh only applies to results that already exist. With none, it returns
                    // without updating SubjectsAreRouted or raising events.
                    if (UnfilteredResults == null || !UnfilteredResults.Any()) {
                        Trace.TraceEvent(TraceEventType.Warning, 0, "RefreshInResults: no results to refresh.");
                        return;
                    }

                    // The incoming results are matched to the current groups by position. Entry i
                    // refreshes the group UnfilteredResults[i] and the group FilteredResults[i].
                    for (int index = 0; index < _results.Length; index++) {
                        RoutingQueryResult[] queryResults = _results[index].QueryResults;
                        Trace.TraceEvent(TraceEventType.Start, 0, "RefreshInResults({0})", ProcessEventArgsStubLoader.DetachBookmark(queryResults, false, true, " "));
                        // A group is refreshed only when the query is non-empty and the group
                        // holds at least as many entries as the query. For example, 3 query
                        // results against a group of 2 are skipped.
                        if (UnfilteredResults[index].Count >= queryResults.Length && queryResults.Length >= 1) {
                            foreach (RoutingQueryResult result in ProcessEventArgsStubLoader.TestStream(queryResults)) {
                                GroupFactoryRegistryTree.ProcessSolution(UnfilteredResults[index], result, true);
                                GroupFactoryRegistryTree.ProcessSolution(FilteredResults[index], result, true);
                            }
                            // Containment is recomputed once per group, after all of that group's
                            // entries are processed.
                            GroupFactoryRegistryTree.SelectMenu(UnfilteredResults[index]);
                            GroupFactoryRegistryTree.SelectMenu(FilteredResults[index]);
                        }
                    }

                    // This and the event run once after all groups, not once per group.
                    UpdateSubjectsAreRouted();
                    OnResultsChanged();
                }
            } finally {
                Trace.TraceEvent(TraceEventType.Stop, 0, "RefreshInResults({0})", ProcessEventArgsStubLoader.DetachBookmark(_results, false, true, " "));
            }
        }

        private void RemoveFromResults(SubjectAndQueryResults[] _results) {
            try {
                for (int index = 0; index < _results.Length; index++) {
                    RoutingQueryResult[] queryResults = _results[index].QueryResults;
                    Trace.TraceEvent(TraceEventType.Start, 0, "RemoveFromResults({0})", ProcessEventArgsStubLoader.DetachBookmark(_results, false, true, " "));
                    uint removed;
                    lock (resultsLock) {
                        // A null tree means results were never built. An empty but non-null tree
                        // still goes through the loop below.
                        if (UnfilteredResults == null) {
                            Trace.TraceEvent(TraceEventType.Warning, 0, "RemoveFromResults: no results to remove domains from.");
                            return;
                        }

                        removed = 0u;
                        // Every group is searched, not just the one at this index, and the removal
                        // counts are summed.
                        foreach (ObservableCollection<ToolboxDictionaryRegistryTree> results in UnfilteredResults) {
                            removed += GroupFactoryRegistryTree.CopyBookmark(results, queryResults);
                        }
                        // The filtered groups are a subset of the unfiltered ones. When nothing
                        // was removed from the unfiltered groups, there is nothing to remove from
                        // the filtered ones.
                        if (removed > 0u) {
                            foreach (ObservableCollection<ToolboxDictionaryRegistryTree> results in FilteredResults) {
                                GroupFactoryRegistryTree.CopyBookmark(results, queryResults);
                            }
                        }

                        // When there is no group at this index, there are fewer groups than query
                        // results, or the query is empty, the method returns here. In that case
                        // SubjectsAreRouted is not updated and no event is raised, but the finally
                        // block still writes the Stop trace.
                        if (UnfilteredResults.Count <= index || UnfilteredResults.Count < queryResults.Length || queryResults.Length < 1) {
                            return;
                        }
                        GroupFactoryRegistryTree.SelectMenu(UnfilteredResults[index]);
                        GroupFactoryRegistryTree.SelectMenu(FilteredResults[index]);
                    }

                    Trace.TraceEvent(TraceEventType.Verbose, 0, "RemoveFromResults: removed {0} records in total.", removed);
                    // The first entry that removes nothing ends the method without an update or
                    // event. Any later entries are not processed.
                    if (removed == 0u) {
                        return;
                    }
                }

                // This is reached only when every entry removed at least one record.
                UpdateSubjectsAreRouted();
                OnResultsChanged();
            } finally {
                Trace.TraceEvent(TraceEventType.Stop, 0, "RemoveFromResults({0})", ProcessEventArgsStubLoader.DetachBookmark(_results, false, true, " "));
            }
        }

        private void UpdateSubjectsAreRouted() {
            IEnumerable<ToolboxDictionaryRegistryTree> results = ControlCollectionRegistryTree.InsertPane(this);

            // The flag is true when any result reports a routed subject. An empty result set gives
            // false.
            SubjectsAreRouted = results.Any(IsSubjectRouted);
        }

        /// <summary>
        /// Clears the results and stops the query session.
        /// </summary>
        public void SplitSelectionAndTestStream() {
            // Results are cleared before the session is stopped. ClearResults takes no lock
            // itself, so this call runs outside resultsLock.
            ClearResults();
            FormatConfigAndTestStream(StopSession);
        }

        /// <summary>
        /// Callers that need exclusion must hold resultsLock. NavigateStub does;
        /// SplitSelectionAndTestStream does not.
        /// </summary>
        private void ClearResults() {
            Trace.TraceEvent(TraceEventType.Start, 0, "ClearResults");
            try {
                UnfilteredResults = new ObservableCollection<ObservableCollection<ToolboxDictionaryRegistryTree>>();
                FilteredResults = new ObservableCollection<ObservableCollection<ToolboxDictionaryRegistryTree>>();
                Subjects = null;
                // With both trees empty, this normally sets the flag to false.
                UpdateSubjectsAreRouted();
                OnResultsCleared();
            }
            finally {
                Trace.TraceEvent(TraceEventType.Stop, 0, "ClearResults");
            }
        }

        /// <summary>
        /// Handles the tag filters being applied.
        /// </summary>
        private void OnTagFiltersApplied(object sender, FilterEventArgs e) {

            // The filter arguments are handed on first, and the follow-up call comes after them.
            ShowViewAndTestStream(e.FilterArguments);

            CheckControlAndTestStream();

        }

        /// <summary>
        /// Fires when the results have been set.
        /// </summary>
        public event EventHandler userDataEnabledAndcancelInitialized;

        private void OnResultsSet() {
            // The delegate is copied to a local first. A handler removed between the null check
            // and the call then cannot cause a null invocation.
            EventHandler e = userDataEnabledAndcancelInitialized;
            if(e != null) { e(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Fires when the results have changed, e.g., when refreshed or removed.
        /// </summary>
        public event EventHandler logSetAndcancelInitialized;

        private void OnResultsChanged() {
            EventHandler e = logSetAndcancelInitialized;
            if(e != null) { e(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Fires when the results have been cleared.
        /// </summary>
        public event EventHandler nodeHeaderAndcancelInitialized;

        private void OnResultsCleared() {
            EventHandler e = nodeHeaderAndcancelInitialized;
            if(e != null) { e(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Cleans up this instance.
        /// </summary>
        /// <param name="disposing">Indicate if running deterministic
        /// finalization.</param>
        protected override void Dispose(Boolean disposing) {
            try {
                if (disposing) {
                    // Detaching from TagFilters stops the filters from calling back into a
                    // disposed instance. Nulling the events drops the references held to
                    // subscribers.
                    TagFilters.Applied -= OnTagFiltersApplied;
                    userDataEnabledAndcancelInitialized = null;
                    logSetAndcancelInitialized = null;
                    nodeHeaderAndcancelInitialized = null;
                }
            } finally {
                // The base class is always disposed, even if the unhooking above throws.
                base.Dispose(disposing);
            }
        }

        private static Boolean IsSubjectRouted(ToolboxDictionaryRegistryTree _result) {
            return _result.SubjectIsRouted;
        }

        private static void StopSession(IRoutingQueryService _service) {
            _service.StopSession();
        }
    }
}
