/*
 * Keeps a cached set of per-subject routing query results for one session and keeps it current as
 * routes and domains change. Results are built by pairing each subject with its domains, asking
 * the subclass for a Query per pair, and building each result set in parallel. Route, domain-name,
 * domain-status and unregistration updates call subclass hooks or edit cached results in place,
 * and the changes go out through four events. The cache and the gate property
 * ToggleAssistantAndAddCommand are read under the syncObjectMapAndsyncObjectLength lock, and
 * events are raised after that lock is released. A successful ToggleVectorAndAddCommand creates
 * the update listener, and RebuildMenuAndAddCommand or Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;
using SubjectStyle = PRIRORA.Routing.Remote.SubjectStyle;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Subclasses supply the query-building and route-change hooks; this base owns the cache, the
    /// locking and the event plumbing, and receives updates through the three handler interfaces it
    /// implements.
    /// </summary>
    internal abstract class QueueInvokerDriveConverter : ResourceSetDriveConverter, IHandlesRoutingServerUpdates, IHandlesUpdates, IHandlesDomainManagerUpdates
    {
        /// <summary>
        /// Cached result sets keyed by subject; null means not yet computed or stale. Subject
        /// changes, rebuilds, disposal and the start of every ReRunQueryCore clear it.
        /// </summary>
        private PluginStackDriveConverter lastQueryResults;
        /// <summary>
        /// Created by the first successful ToggleVectorAndAddCommand, with this instance passed as
        /// both of its first two arguments; disposed and cleared by RebuildMenuAndAddCommand and
        /// Dispose.
        /// </summary>
        private DomainFactoryDriveConverter maintainer;
        private GroupingMode groupingMode;
        private string[] tagFilters;
        private Signals signals;
        private Layers layers;

        /// <summary>
        /// Route-made hook, called while the lock is held with the layer-filtered routes; both the
        /// returned list and the out list are sent out as refreshed results.
        /// </summary>
        protected abstract List<SubjectAndQueryResults> PrintGroupAndAddCommand(IEnumerable<Route> routes,
            out List<SubjectAndQueryResults> reapplicableResults);

        /// <summary>
        /// Route-unmade hook, called while the lock is held; HideMethodAndAddCommand decides
        /// whether its two lists go out as removed or as refreshed results.
        /// </summary>
        protected abstract List<SubjectAndQueryResults> AllocateIconAndAddCommand(
            IEnumerable<Route> routes, out List<SubjectAndQueryResults> reapplicableResults);

        /// <summary>
        /// Builds the query for one subject's QuerySubjects; returning null leaves that subject out
        /// of the result set entirely.
        /// </summary>
        protected abstract Query SplitDialogAndAddCommand(QuerySubjects querySubjects);

        /// <summary>
        /// Starts at AddressingScope.Any until a caller sets it.
        /// </summary>
        private AddressingScope addressingScope = AddressingScope.Any;

        internal QueueInvokerDriveConverter(ISessionContext context, int id, SubjectsToDomainsMapper mapper)
            : base(context, id, mapper)
        {
        }

        /// <summary>
        /// Exposes the same gate that every query and update path in this class checks before doing
        /// any work.
        /// </summary>
        public bool HasValidProcessingData => ToggleAssistantAndAddCommand;

        protected PluginStackDriveConverter LastQueryResults
        {
            get => lastQueryResults;
            private set => lastQueryResults = value;
        }

        private DomainFactoryDriveConverter Maintainer
        {
            get => maintainer;
            set => maintainer = value;
        }

        internal AddressingScope AddressingScope
        {
            get => addressingScope;
            set => addressingScope = value;
        }

        internal GroupingMode GroupingMode
        {
            get => groupingMode;
            set => groupingMode = value;
        }

        internal string[] TagFilters
        {
            get => tagFilters;
            set => tagFilters = value;
        }

        internal Signals Signals
        {
            get => signals;
            set => signals = value;
        }

        internal Layers Layers
        {
            get => layers;
            set => layers = value;
        }

        /// <summary>
        /// Builds one QuerySubjects per subject in three cases. With a null map, a single empty
        /// subject maps to empty QuerySubjects. With SrcDest style and subjects [A, B] with domains
        /// [d1, d2], the result is {A: from d1, B: from d2}. With any other style the result is {A:
        /// from d1 and d2}. Indexing domains[i] requires DomainsList to be at least as long as
        /// SubjectsList.
        /// </summary>
        private Dictionary<Subject, QuerySubjects> SubjectQueryPairs
        {
            get
            {
                // Key used when there is no map or the map lists no subjects, so the dictionary is
                // never empty.
                var emptySubject = new Subject(InputSubjects.IOStyle);

                // The property is read once into a local so that the null check and the later uses
                // see the same map.
                SubjectDomainMap tempSubject = SubjectDomainMap;
                if (tempSubject == null)
                {
                    return new Dictionary<Subject, QuerySubjects>
                    {
                        { emptySubject, QuerySubjects.GetEmpty(emptySubject.IOStyle) }
                    };
                }

                if (tempSubject.SubjectsList.Count > 0)
                {
                    // we're aggregating results

                    List<Subject> subjects = tempSubject.SubjectsList;
                    List<Domain> domains = tempSubject.DomainsList;

                    if (InputSubjects.Style == SubjectStyle.SrcDest)
                    {
                        var subjectDomainPairs = new Dictionary<Subject, QuerySubjects>();

                        // pair each domain with subject
                        for (int i = 0; i < subjects.Count; i++)
                        {
                            Subject currentSubject = subjects[i];
                            // Falling back to an empty QuerySubjects still gives the subject an
                            // entry, so SplitDialogAndAddCommand is asked about it.
                            var querySubject = QuerySubjects.BuildFromDomain(domains[i]) ??
                                               QuerySubjects.GetEmpty(currentSubject.IOStyle);
                            // Dictionary.Add throws if SubjectsList contains the same subject
                            // twice.
                            subjectDomainPairs.Add(currentSubject, querySubject);
                        }
                        return subjectDomainPairs;
                    }
                    
                    // Outside SrcDest, all domains are merged into one QuerySubjects keyed by the
                    // first subject, so any other subjects get no entry.
                    Subject mainSubject = subjects[0];
                    QuerySubjects querySubjects = QuerySubjects.BuildFromDomains(domains) ??
                                                  QuerySubjects.GetEmpty(mainSubject.IOStyle);
                    return new Dictionary<Subject, QuerySubjects> { { mainSubject, querySubjects } };
                }
                
                // no subject-domain pairing
                var temp = QuerySubjects.BuildFromDomain(tempSubject.GetDomain(emptySubject)) ??
                           QuerySubjects.GetEmpty(emptySubject.IOStyle);
                // With no subject list, the domain the map returns for the empty subject is used.
                return new Dictionary<Subject, QuerySubjects> { { emptySubject, temp } };
            }
        }

        /// <summary>
        /// Lazy accessor. It returns null when the gate is false, and otherwise computes results on
        /// first use under the lock. If every query came back null it returns null, and the next
        /// read reruns the queries again.
        /// </summary>
        internal PluginStackDriveConverter UpdateMenuAndAddCommand
        {
            get
            {
                lock (syncObjectMapAndsyncObjectLength)
                {
                    if (!ToggleAssistantAndAddCommand)
                    {
                        return null;
                    }

                    if (LastQueryResults == null)
                    {
                        ReRunQueryCore();
                    }

                    return LastQueryResults;
                }
            }
        }

        /// <summary>
        /// Recomputes everything: it raises the calculating event, clears the cache, builds one
        /// result set per non-null query, builds all the sets in parallel, then stores them only if
        /// there is at least one. It returns the new cache, which may be null.
        /// </summary>
        private PluginStackDriveConverter ReRunQueryCore()
        {
            ((TraceSource) TraceSource).TraceEvent(TraceEventType.Verbose, 0, "ReRunQueryCore called.");

            // The true notification here is paired with the false one after the cache is stored,
            // so listeners can bracket the whole recalculation.
            PropagateQueryCalculation(true);

            // clear old results
            LastQueryResults = null;

            // maps each subject to its result set
            var results = new Dictionary<Subject, TreeNodeInfoDriveConverter>();

            // do query processing for each subject-domain pair
            foreach (KeyValuePair<Subject, QuerySubjects> subjectDomainPair in SubjectQueryPairs)
            {
                Query query = SplitDialogAndAddCommand(subjectDomainPair.Value);

                // add result if it's not null
                if (query != null)
                {
                    // Each result set is tagged with this session's Id.
                    results.Add(subjectDomainPair.Key, new TreeNodeInfoDriveConverter(query, Id));
                }
            }

            // do query processing for each set of subject-domain results
            Parallel.ForEach(results.Values, resultSet => resultSet.BatchBuildEmulator());

            // Parallel.ForEach above runs BatchBuildEmulator on the sets concurrently and returns
            // only when all are done. If every query was null, the cache stays null here.
            if (results.Count > 0)
            {
                // form route query results
                LastQueryResults = new PluginStackDriveConverter(results);
            }

            // finish processing data
            PropagateQueryCalculation(false);

            // Returns the freshly stored cache, or null when no subject produced a query.
            return LastQueryResults;
        }

        /// <summary>
        /// When the base rejects the subjects, the cache and listener are left unchanged. When it
        /// accepts them, the cache is dropped so the next read recomputes, and the listener is
        /// created only if none exists, so later subject changes reuse it.
        /// </summary>
        public override bool ToggleVectorAndAddCommand(SubjectCollection subjects)
        {
            lock (syncObjectMapAndsyncObjectLength)
            {
                // change the subjects and hence the results
                if (!base.ToggleVectorAndAddCommand(subjects))
                {
                    return false;
                }

                // clear old results
                LastQueryResults = null;

                // listen for changes in route, router-domain, and domain allocation
                if (Maintainer == null)
                {
                    Maintainer = new DomainFactoryDriveConverter(this, this, Context);
                }

                return true;
            }
        }

        /// <summary>
        /// The listener is disposed and the cache dropped inside try, so
        /// base.RebuildMenuAndAddCommand in finally runs even if Dispose throws. A new listener
        /// appears only after the next successful ToggleVectorAndAddCommand.
        /// </summary>
        public override void RebuildMenuAndAddCommand()
        {
            lock (syncObjectMapAndsyncObjectLength)
            {
                try
                {
                    // stop listening for changes, results may change
                    if (Maintainer != null)
                    {
                        Maintainer.Dispose();
                        Maintainer = null;
                    }

                    // stale results, need to be rebuilt
                    LastQueryResults = null;
                }
                finally
                {
                    base.RebuildMenuAndAddCommand();
                }
            }
        }

        /// <summary>
        /// The listener is disposed only on managed disposal. The cache and all four event fields
        /// are cleared in both cases, and the base disposal in finally always runs.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            lock (syncObjectMapAndsyncObjectLength)
            {
                try
                {
                    if (canDisposeManagedResources && Maintainer != null)
                    {
                        Maintainer.Dispose();
                        Maintainer = null;
                    }

                    LastQueryResults = null;

                    // Setting the event backing fields to null drops every subscriber, so no
                    // further notifications reach them after disposal.
                    addressCacheAndsyncObjectLength = null;
                    timerListAndsyncObjectLength = null;
                    dataAvailableAndsyncObjectLength  = null;
                    addressHeaderAndsyncObjectLength = null;
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }

        }

        /// <summary>
        /// Captures the old cache and reruns the queries under the lock, then diffs and raises
        /// events after releasing it, so handlers never run while the lock is held. Returns false
        /// only when the gate is closed, and true even if the rerun produced nothing.
        /// </summary>
        public bool SelectSelectionAndAddCommand()
        {
            PluginStackDriveConverter oldResults;
            PluginStackDriveConverter newResults;
            lock (syncObjectMapAndsyncObjectLength)
            {
                if (!ToggleAssistantAndAddCommand)
                {
                    return false;
                }

                oldResults = LastQueryResults;
                newResults = ReRunQueryCore();
            }
            PropagateResultChanges(oldResults, newResults);
            return true;
        }

        /// <summary>
        /// Returns true and rebuilds only when the predicate-taking OrderResource call over the
        /// map's Domains matches the unregistered address. RebuildMenuAndAddCommand takes the lock
        /// itself.
        /// </summary>
        public bool HandleDomainUnregistered(Address deregisteredAddress)
        {
            SubjectDomainMap subjectDomainMap = SubjectDomainMap;
            if (subjectDomainMap != null &&
                subjectDomainMap.Domains.OrderResource(d => d.Address.Equals(deregisteredAddress)))
            {
                RebuildMenuAndAddCommand();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when nothing is cached or the rerun yields no sets. Otherwise it reruns the
        /// queries, replacing the cache, and maps each subject to the array its result set's
        /// DisposeGroup returns.
        /// </summary>
        protected Dictionary<Subject, RoutingQueryResult[]> EditClientAndAddCommand()
        {
            if (LastQueryResults == null)
            {
                return null;
            }
            PluginStackDriveConverter rerunResults = ReRunQueryCore();
            if (rerunResults == null)
            {
                return null;
            }

            var copiedResults = new Dictionary<Subject, RoutingQueryResult[]>();

            foreach (KeyValuePair<Subject, TreeNodeInfoDriveConverter> subjectResultPair in rerunResults)
            {
                copiedResults[subjectResultPair.Key] = subjectResultPair.Value.DisposeGroup();
            }
            return copiedResults;
        }

        /// <summary>
        /// When the new results are null, everything from the old cache is reported as removed.
        /// Otherwise the ResourceDriveConverter.AddCommand comparison of old and new is reported as
        /// removed first, and then all of the new results are reported as refreshed.
        /// </summary>
        private void PropagateResultChanges(PluginStackDriveConverter oldResults, PluginStackDriveConverter newResults)
        {
            // new is empty, old must have things to remove
            if (newResults == null)
            {
                // old could be null but not when this method is called,
                // see SelectSelection
                if (oldResults != null)
                {
                    PropagateRemovedResults(ResourceDriveConverter.OrderResource(oldResults));
                }
                return;
            }

            if (oldResults != null)
            {
                PropagateRemovedResults(ResourceDriveConverter.AddCommand(oldResults, newResults));
            }
            PropagateRefreshedResults(ResourceDriveConverter.OrderResource(newResults));
        }

        /// <summary>
        /// Materialises the input once and returns false if it is empty. Under the lock it rechecks
        /// the gate and filters through the current cache's DisposeGroup. The event is raised
        /// outside the lock, and only if something survives; true means an event was raised.
        /// </summary>
        private bool PropagateRefreshedResults(IEnumerable<SubjectAndQueryResults> refreshedResults)
        {
            // Callers in this class never pass null; the assert documents that precondition.
            PriroraAssert.Assert(refreshedResults != null, "refreshedResults != null");

            SubjectAndQueryResults[] filteredNewResults = refreshedResults.DisposeGroup();
            if (filteredNewResults.Length == 0)
            {
                return false;
            }

            SubjectAndQueryResults[] finalResults;
            lock (syncObjectMapAndsyncObjectLength)
            {
                if (!ToggleAssistantAndAddCommand)
                {
                    return false;
                }

                // If the cache was cleared between computing the change and this point, nothing is
                // reported.
                finalResults = LastQueryResults == null ? null : LastQueryResults.DisposeGroup(filteredNewResults);
                if (finalResults == null || finalResults.Length == 0)
                {
                    return false;
                }
            }

            OnResultsRefreshed(new SubjectsAndQueryResultsBySessionEventArgs(finalResults, Id));
            return true;
        }

        /// <summary>
        /// Same shape as PropagateRefreshedResults, except that the surviving entries are raised
        /// through the removed event.
        /// </summary>
        private bool PropagateRemovedResults(IEnumerable<SubjectAndQueryResults> removedResults)
        {
            PriroraAssert.Assert(removedResults != null, "removedResults != null");

            SubjectAndQueryResults[] filteredRemovedResults = removedResults.DisposeGroup();
            if (filteredRemovedResults.Length == 0)
            {
                return false;
            }

            SubjectAndQueryResults[] finalResults;
            lock (syncObjectMapAndsyncObjectLength)
            {
                if (!ToggleAssistantAndAddCommand)
                {
                    return false;
                }

                finalResults = LastQueryResults == null ? null : LastQueryResults.DisposeGroup(filteredRemovedResults);
                if (finalResults == null || finalResults.Length == 0)
                {
                    return false;
                }
            }

            OnResultsRemoved(new SubjectsAndQueryResultsBySessionEventArgs(finalResults, Id));
            return true;
        }

        private void PropagateRecalculatedSubjects(SubjectCollection subjects)
        {
            // The event carries the DeepClone result cast back to SubjectCollection rather than
            // the collection passed in.
            OnSubjectsRecalculated(new SubjectCollectionEventArgs((SubjectCollection)subjects.DeepClone()));
        }

        private void PropagateQueryCalculation(bool isCalculating)
        {
            // Raised with true at the start and false at the end of each ReRunQueryCore.
            OnQueryCalculationChanged(new BoolValueEventArgs(isCalculating));
        }

        /// <summary>
        /// Layer filter used by both route handlers: a route is processed only when HasBitFlag
        /// accepts its Layer against the Layers flags.
        /// </summary>
        protected bool JoinStoreAndAddCommand(Route route)
        {
            return Layers.HasBitFlag(route.Layer);
        }

        #region Update Handling

        /// <summary>
        /// No-op by default; subclasses may override it to react when unregistrations complete.
        /// </summary>
        public virtual void HandleDomainUnregistrationsFinished()
        {
        }

        /// <summary>
        /// Under the lock, for every cached subject, it looks up each renamed domain's Id with
        /// IncreaseProject, updates DisplayName in place and groups the matches per subject with
        /// the result set's Id. For example, two subjects and three renames with one match in the
        /// first subject give one entry holding one result. The refresh event goes out after the
        /// lock is released.
        /// </summary>
        public void HandleDomainNamesChanged(List<NameChangedEventArgs<Address>> nameChangedEventArgs)
        {
            List<SubjectAndQueryResults> updateResults;

            lock (syncObjectMapAndsyncObjectLength)
            {
                if (!ToggleAssistantAndAddCommand)
                {
                    // Nothing is cached or edited while the gate is closed.
                    return;
                }
                if (LastQueryResults == null)
                {
                    // With no cache there is nothing to rename; the next query rerun will pick up
                    // the new names.
                    return;
                }

                updateResults = new List<SubjectAndQueryResults>();

                // for each existing subject-result pair
                foreach (KeyValuePair<Subject, TreeNodeInfoDriveConverter> subjectResultPair in LastQueryResults)
                {
                    var queryResults = new List<RoutingQueryResult>();

                    // get result set
                    TreeNodeInfoDriveConverter resultSet = subjectResultPair.Value;

                    // for each changed name
                    foreach (NameChangedEventArgs<Address> nameChangedEventArg in nameChangedEventArgs)
                    {
                        // find the result corresponding to the domain
                        RoutingQueryResult result = resultSet.IncreaseProject(nameChangedEventArg.Id);
                        if (result != null)
                        {
                            // update the result
                            result.DisplayName = nameChangedEventArg.NewName;
                            queryResults.Add(result);
                        }
                    }

                    if (queryResults.Count > 0)
                    {
                        updateResults.Add(new SubjectAndQueryResults(subjectResultPair.Key, queryResults.ToArray(), resultSet.Id));
                    }
                }
            }

            // if there were changes
            if (updateResults.Count > 0)
            {
                // propagate update event
                PropagateRefreshedResults(updateResults);
            }
        }

        /// <summary>
        /// Same flow as the name handler, but it sets IsOnline: true only for NetworkStatus.Online
        /// and false for every other status.
        /// </summary>
        public void HandleDomainStatusChanged(List<NetworkStatusEventArgs<Address>> networkStatusEventArgs)
        {
            List<SubjectAndQueryResults> updateResults;

            lock (syncObjectMapAndsyncObjectLength)
            {
                if (!ToggleAssistantAndAddCommand)
                {
                    return;
                }
                // Without cached results, status changes are ignored until the next rerun.
                if (LastQueryResults == null)
                {
                    return;
                }

                updateResults = new List<SubjectAndQueryResults>();

                // for each existing subject-result pair
                foreach (KeyValuePair<Subject, TreeNodeInfoDriveConverter> subjectResultPair in LastQueryResults)
                {
                    var results = new List<RoutingQueryResult>();

                    // get result set
                    TreeNodeInfoDriveConverter resultSet = subjectResultPair.Value;

                    // for each changed status
                    foreach (NetworkStatusEventArgs<Address> networkStatusEventArg in networkStatusEventArgs)
                    {
                        // find the result corresponding to the domain
                        RoutingQueryResult result = resultSet.IncreaseProject(networkStatusEventArg.Id);
                        // A null lookup means this result set has no entry for that domain, so it
                        // is skipped.
                        if (result != null)
                        {
                            // update the result
                            result.IsOnline = (networkStatusEventArg.Status == NetworkStatus.Online);
                            results.Add(result);
                        }
                    }

                    if (results.Count > 0)
                    {
                        updateResults.Add(new SubjectAndQueryResults(subjectResultPair.Key, results.ToArray(), resultSet.Id));
                    }
                }
            }

            // if there were changes
            if (updateResults.Count > 0)
            {
                // propagate update event
                PropagateRefreshedResults(updateResults);
            }
        }

        /// <summary>
        /// Filters routes by layer and stops with no events if the no-argument OrderResource check
        /// on the filtered list fails. With input subjects whose CheckComponent style is DestOnly
        /// and a route that touches them, it captures the recalculated destinations. The hook's two
        /// lists are then refreshed after the lock, followed by the subjects event.
        /// </summary>
        public virtual void HandleRoutesMade(List<Route> routes)
        {
            // The ShouldTrace guard skips formatting the trace message when verbose tracing is
            // off.
            if (((TraceSource) TraceSource).Switch.ShouldTrace(TraceEventType.Verbose))
            {
                ((TraceSource) TraceSource).TraceEvent(TraceEventType.Verbose, 0, "HandleRoutesMade processing {0} routes", routes.Count);
            }

            var destinationDomainsChanged = false;
            SubjectCollection recalculatedDestinations = null;

            List<SubjectAndQueryResults> newResults;
            List<SubjectAndQueryResults> reapplicableResults;

            lock (syncObjectMapAndsyncObjectLength)
            {
                if (!ToggleAssistantAndAddCommand)
                {
                    return;
                }

                // ensure light routes are not used for query processing
                var newRoutes = new List<Route>(routes.Count);
                // Filtering keeps the original route order and presizes the list to the input
                // count.
                for (int i = 0; i < routes.Count; i++)
                {
                    Route route = routes[i];
                    if (JoinStoreAndAddCommand(route))
                    {
                        newRoutes.Add(route);
                    }
                }

                if (newRoutes.OrderResource())
                {
                    // The Count check guards the CheckComponent call on the subject collection.
                    if (InputSubjects.Count > 0)
                    {
                        IoStyle nonNullableStyle = InputSubjects.CheckComponent().IOStyle;
                        if (nonNullableStyle == IoStyle.DestOnly &&
                            newRoutes.OrderResource(RouteAffectsInputSubjects))
                        {
                            // The destinations are read while the lock is held, but their event is
                            // raised only after it is released.
                            recalculatedDestinations = OrderPackageAndAddCommand;
                            destinationDomainsChanged = true;
                        }
                    }

                    // The hook runs under the lock so that it works against a stable cache.
                    newResults = PrintGroupAndAddCommand(newRoutes, out reapplicableResults);
                }
                else
                {
                    return;
                }
            }

            // New results are sent out before the reapplicable ones, and subject recalculation
            // comes last.
            if (newResults != null && newResults.Count != 0)
            {
                // propagate update to clients
                PropagateRefreshedResults(newResults);
            }

            if (reapplicableResults != null && reapplicableResults.Count != 0)
            {
                PropagateRefreshedResults(reapplicableResults);
            }

            if (destinationDomainsChanged && recalculatedDestinations != null)
            {
                // copy subjects and propagate subject update to clients
                PropagateRecalculatedSubjects(recalculatedDestinations);
            }
        }

        /// <summary>
        /// Default false, so the unmade-route lists are reported as refreshed; subclasses return
        /// true to report them as removed.
        /// </summary>
        protected virtual bool HideMethodAndAddCommand
        {
            get { return false; }
        }

        /// <summary>
        /// Mirrors HandleRoutesMade, with three differences. The trace is always emitted, using
        /// QuoteActivity. The style comes from SortVector. The DestOnly case recalculates
        /// destinations without testing whether the routes touch the input subjects.
        /// </summary>
        public virtual void HandleRoutesUnmade(List<Route> routes)
        {
            ((TraceSource) TraceSource).TraceEvent(TraceEventType.Verbose, 0, "HandleRoutesUnmade processing {0} routes", routes.QuoteActivity());

            var destinationDomainsChanged = false;
            SubjectCollection recalculatedDestinations = null;
            List<SubjectAndQueryResults> removedResults;
            List<SubjectAndQueryResults> reapplicableResults;
            lock (syncObjectMapAndsyncObjectLength)
            {
                if (!ToggleAssistantAndAddCommand)
                {
                    return;
                }

                // ensure light routes are not used for query processing
                var newRoutes = new List<Route>(routes.Count);
                for (int i = 0; i < routes.Count; i++)
                {
                    Route route = routes[i];
                    if (JoinStoreAndAddCommand(route))
                    {
                        newRoutes.Add(route);
                    }
                }
                
                if (newRoutes.OrderResource())
                {
                    // The subject check uses the no-argument OrderResource here, rather than Count
                    // as in HandleRoutesMade.
                    if (InputSubjects.OrderResource())
                    {
                        IoStyle nonNullableStyle = InputSubjects.SortVector().IOStyle;
                        if (nonNullableStyle == IoStyle.DestOnly)
                        {
                            recalculatedDestinations = OrderPackageAndAddCommand;
                            destinationDomainsChanged = true;
                        }
                    }

                    removedResults = AllocateIconAndAddCommand(newRoutes, out reapplicableResults);
                }
                else
                {
                    return;
                }
            }

            bool removedResultsExist = removedResults != null && removedResults.Count != 0;
            bool reapplicableResultsExist = reapplicableResults != null && reapplicableResults.Count != 0;

            // Both lists take the same path, so a subclass cannot refresh one list and remove the
            // other.
            if (HideMethodAndAddCommand)
            {
                if (removedResultsExist)
                {
                    PropagateRemovedResults(removedResults);
                }
                if (reapplicableResultsExist)
                {
                    PropagateRemovedResults(reapplicableResults);
                }
            }
            else
            {
                if (removedResultsExist)
                {
                    PropagateRefreshedResults(removedResults);
                }
                if (reapplicableResultsExist)
                {
                    PropagateRefreshedResults(reapplicableResults);
                }

            }

            // Subject recalculation is sent out last, after the result events.
            if (destinationDomainsChanged && recalculatedDestinations != null)
            {
                // copy subjects and propagate subject update to clients
                PropagateRecalculatedSubjects(recalculatedDestinations);
            }
        }

        /// <summary>
        /// For each non-null subject that has a mapped domain, it checks the routed addresses of
        /// every sub-domain (found with IoStyle.Any and Signals.None) and then those of the domain
        /// itself. It returns true at the first address the route uses, and false when no subject
        /// qualifies, including when the map is null.
        /// </summary>
        private bool RouteAffectsSubjects(IEnumerable<Subject> subjects, Route route)
        {
            foreach (Subject subject in subjects)
            {
                if (subject != null)
                {
                    // just needs to work for actually registered domains
                    Domain subjectDomain = SubjectDomainMap?.GetDomain(subject);
                    if (subjectDomain != null)
                    {
                        // catches all the sub-domains in domain references
                        // If any of the routes from the route list is either a local route to or a common 
                        // route (local or remote route) from one of the subject domains, or a sub-domain of 
                        // a subject domain, then return true to indicate that a domain-domain path has 
                        // changed, and that we have to check for query result changes.
                        foreach (Domain subDomain in NetManager.Instance.Domains.GetSubDomains(subjectDomain.Address, IoStyle.Any, Signals.None))
                        {
                            Address[] domainRelatedAddresses =
                                RouteDatabase.Instance.GetRoutedAddresses(subDomain.Address);
                            // A null address array means nothing is routed for that sub-domain, so
                            // it is skipped.
                            if (domainRelatedAddresses != null && domainRelatedAddresses.OrderResource(route.UsesAddress))
                            {
                                return true;
                            }
                        }

                        Address[] domainRelatedAddresses2 = RouteDatabase.Instance.GetRoutedAddresses(subjectDomain.Address);
                        if (domainRelatedAddresses2 != null && domainRelatedAddresses2.OrderResource(route.UsesAddress))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Refreshed-results event, raised through OnResultsRefreshed and cleared on disposal.
        /// </summary>
        public event EventHandler<SubjectsAndQueryResultsBySessionEventArgs> addressCacheAndsyncObjectLength;

        private void OnResultsRefreshed(SubjectsAndQueryResultsBySessionEventArgs e)
        {
            // Copying the delegate to a local means an unsubscribe on another thread cannot turn
            // it null between the check and the call.
            EventHandler<SubjectsAndQueryResultsBySessionEventArgs> handleObjectReset = addressCacheAndsyncObjectLength;
            handleObjectReset?.Invoke(this, e);
        }

        /// <summary>
        /// Removed-results event, raised through OnResultsRemoved.
        /// </summary>
        public event EventHandler<SubjectsAndQueryResultsBySessionEventArgs> timerListAndsyncObjectLength;

        private void OnResultsRemoved(SubjectsAndQueryResultsBySessionEventArgs e)
        {
            EventHandler<SubjectsAndQueryResultsBySessionEventArgs> handleNewResultsAvailable = timerListAndsyncObjectLength;
            handleNewResultsAvailable?.Invoke(this, e);
        }

        /// <summary>
        /// Recalculated-subjects event, raised through OnSubjectsRecalculated.
        /// </summary>
        public event EventHandler<SubjectCollectionEventArgs> dataAvailableAndsyncObjectLength;

        private void OnSubjectsRecalculated(SubjectCollectionEventArgs e)
        {
            EventHandler<SubjectCollectionEventArgs> handleSubjectsRecalculated = dataAvailableAndsyncObjectLength;
            handleSubjectsRecalculated?.Invoke(this, e);
        }

        /// <summary>
        /// Calculation-state event, carrying true at the start and false at the end of each query
        /// rerun.
        /// </summary>
        public event EventHandler<BoolValueEventArgs> addressHeaderAndsyncObjectLength;

        private void OnQueryCalculationChanged(BoolValueEventArgs e)
        {
            EventHandler<BoolValueEventArgs> handleChangeQueryCalculation = addressHeaderAndsyncObjectLength;
            handleChangeQueryCalculation?.Invoke(this, e);
        }

        /// <summary>
        /// Predicate form of RouteAffectsSubjects bound to InputSubjects, for the per-route check
        /// in HandleRoutesMade.
        /// </summary>
        private bool RouteAffectsInputSubjects(Route route)
        {
            return RouteAffectsSubjects(InputSubjects, route);
        }
    }
}
