/*
 * An abstract session that turns its subject-to-domain mapping into one query per subject, runs
 * those queries, and keeps the combined results in a QueryTree guarded by m_dataLock. The tree is
 * built lazily by Tree, rebuilt by Refresh or the UpdateResultsCaches helpers, and cleared by
 * Begin, End and Dispose. Refresh compares the old and new trees and raises RemovedResults and
 * then RefreshedResults. Name, network-status and route changes edit existing results in place and
 * announce them the same way. Subclasses supply BuildQuery and the route-driven updates; result
 * and subject events are raised only after the lock is released.
 */
using SubjectsAndQueryResultsEventArgs = global::RoutingEngine.ClientServices.SubjectsAndQueryResultsEventArgs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.ClientServices.Querying.Sessions
{
    /// <summary>
    /// Subclasses decide how a query is built for each subject and how route changes affect cached
    /// results; this class owns the tree and all event traffic.
    /// </summary>
    public abstract class QuerySession : Session
    {
        /// <summary>
        /// Null until first built, after Begin, End or Dispose, or when no subject produced a
        /// query; every read that treats it as current happens under m_dataLock or on the calling
        /// thread of a rebuild.
        /// </summary>
        private QueryTree m_queryTree;
        private ResultsCacheTree m_resultsCacheTree;
        private AddressingScope m_addressingScope;
        private GroupingMode m_groupingMode;
        private string[] m_tagFilters;
        private Signals m_signals;

        /// <summary>
        /// Shared across all sessions in the process; Interlocked.Increment lets concurrent
        /// constructions each get a distinct Id, starting at 1.
        /// </summary>
        private static int s_lastId;

        internal QuerySession(ISessionContext sessionContext, SubjectsToDomainsMapper subjectsToDomainsMapper)
            : base(sessionContext, subjectsToDomainsMapper) { }

        /// <summary>
        /// The session's id in the registries of active sessions, unique in the process.
        /// </summary>
        internal int Id { get; } = Interlocked.Increment(ref s_lastId);

        /// <summary>
        /// Returning null for a subject leaves that subject out of the tree entirely rather than
        /// giving it an empty provider.
        /// </summary>
        protected abstract Query BuildQuery(QuerySubjects querySubjects);

        private ResultsCacheTree ResultsCaches
        {
            get { return m_resultsCacheTree; }
            set { m_resultsCacheTree = value; }
        }

        internal AddressingScope AddressingScope
        {
            get { return m_addressingScope; }
            set { m_addressingScope = value; }
        }

        internal GroupingMode GroupingMode
        {
            get { return m_groupingMode; }
            set { m_groupingMode = value; }
        }

        internal string[] TagFilters
        {
            get { return m_tagFilters; }
            set { m_tagFilters = value; }
        }

        internal Signals Signals
        {
            get { return m_signals; }
            set { m_signals = value; }
        }

        /// <summary>
        /// Rebuilt on every read, mapping each subject to the QuerySubjects its query is built
        /// from. With no map, a placeholder subject gets empty QuerySubjects. With mapped subjects
        /// in Selection style, each subject is paired by index with DomainsList, so subjects [A, B]
        /// and domains [dA, dB] give {A: dA, B: dB}. Any other style merges all domains into one
        /// entry keyed by the first subject, giving {A: dA+dB}. With an empty subject list, the
        /// placeholder's own domain lookup is used.
        /// </summary>
        private Dictionary<Subject, QuerySubjects> QueryRequest
        {
            get
            {
                // Placeholder key used when there are no real mapped subjects; it takes its IO
                // style from the input subjects.
                var inputSubject = new RoutingSubject(AssignerRegularity.NotSet, 0, RoutingPoint.Invalid, InputSubjects.IOStyle);
                // can be null.
                if (SubjectDomainMap == null)
                {
                    return new Dictionary<Subject, QuerySubjects> { { inputSubject, QuerySubjects.GetEmpty(inputSubject.IOStyle) } };
                }

                if (SubjectDomainMap.SubjectsList.Count > 0)
                {
                    List<Subject> subjectList = SubjectDomainMap.SubjectsList;
                    var domainList = SubjectDomainMap.DomainsList;

                    if (InputSubjects.Style == SubjectStyle.Selection)
                    {
                        var requestSubjects = new Dictionary<Subject, QuerySubjects>();
                        for (var i = 0; i < subjectList.Count; i++)
                        {
                            var subject = subjectList[i];
                            // A null build result is replaced by an empty set so every listed
                            // subject still gets an entry and a chance at a query.
                            var querySubjects = QuerySubjects.BuildFromDomain(domainList[i], Context.RoutingContext) ??
                                                QuerySubjects.GetEmpty(InputSubjects.IOStyle);
                            requestSubjects.Add(subject, querySubjects);
                        }
                        return requestSubjects;
                    }

                    // Only the first subject becomes a key here, so results for a non-selection
                    // input are reported under that one subject.
                    var firstSubject = subjectList[0];
                    var firstQuerySubjects = QuerySubjects.BuildFromDomains(domainList, Context.RoutingContext) ??
                                             QuerySubjects.GetEmpty(InputSubjects.IOStyle);
                    return new Dictionary<Subject, QuerySubjects> { { firstSubject, firstQuerySubjects } };
                }

                QuerySubjects querySubjects2 = QuerySubjects.BuildFromDomain(SubjectDomainMap.GetDomain(inputSubject), Context.RoutingContext) ??
                                               QuerySubjects.GetEmpty(inputSubject.IOStyle);
                return new Dictionary<Subject, QuerySubjects> { { inputSubject, querySubjects2 } };
            }
        }

        /// <summary>
        /// Returns null when the session cannot serve data. It otherwise builds the tree on first
        /// access, and the result can still be null if no subject yielded a query.
        /// </summary>
        internal QueryTree Tree
        {
            get
            {
                lock (m_dataLock)
                {
                    if (!CanGetData)
                        return null;

                    if (m_queryTree == null)
                        RebuildTreeSynchronously();

                    return m_queryTree;
                }
            }
        }

        /// <summary>
        /// Discards the current tree, builds a ProviderQuerySingle for each subject whose query is
        /// non-null, and executes them. It stores a new tree only when at least one query exists,
        /// so an empty request leaves m_queryTree null. It raises the busy event with true before
        /// the work and false after it.
        /// </summary>
        private QueryTree RebuildTreeSynchronously()
        {
            NotifyRefreshedIsSessionBusy(true);
            m_queryTree = null;

            var queries = new Dictionary<Subject, ProviderQuerySingle>();
            foreach (KeyValuePair<Subject, QuerySubjects> querySubjectsPair in QueryRequest)
            {
                Query query = BuildQuery(querySubjectsPair.Value);
                if (query != null)
                    queries.Add(querySubjectsPair.Key, new ProviderQuerySingle(query));
            }

            // Queries execute concurrently, and Parallel.ForEach returns only after every one has
            // finished, so the tree is never built from partly executed queries.
            Parallel.ForEach(queries.Values, query => query.ReExecute());

            if (queries.Count > 0)
                m_queryTree = new QueryTree(queries);

            NotifyRefreshedIsSessionBusy(false);
            return m_queryTree;
        }

        /// <summary>
        /// Clearing the tree forces the next Tree read to query for the new subjects. The results
        /// cache tree is created only once and survives repeated Begin calls until End or Dispose.
        /// </summary>
        public override bool Begin(SubjectCollection subjects)
        {
            lock (m_dataLock)
            {
                if (!base.Begin(subjects))
                    return false;

                m_queryTree = null;
                if (m_resultsCacheTree == null)
                    m_resultsCacheTree = new ResultsCacheTree(this);

                return true;
            }
        }

        /// <summary>
        /// The finally block guarantees base.End runs even if disposing the cache tree throws.
        /// </summary>
        public override void End()
        {
            lock (m_dataLock)
            {
                try
                {
                    if (m_resultsCacheTree != null)
                    {
                        m_resultsCacheTree.Dispose();
                        m_resultsCacheTree = null;
                    }
                    m_queryTree = null;
                }
                finally
                {
                    base.End();
                }
            }
        }

        /// <summary>
        /// The cache tree is disposed only on the managed path, but the tree and all four event
        /// delegate fields are cleared either way, which drops every subscriber.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            lock (m_dataLock)
            {
                try
                {
                    if (canDisposeManagedResources && m_resultsCacheTree != null)
                    {
                        m_resultsCacheTree.Dispose();
                        m_resultsCacheTree = null;
                    }

                    m_queryTree = null;
                    m_refreshedResults = null;
                    m_removedResults = null;
                    m_refreshedSubjects = null;
                    m_refreshedIsSessionBusy = null;
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }

        /// <summary>
        /// The old tree is captured and the rebuild runs inside the lock so no other thread sees a
        /// half-swapped state. The comparison and event raising happen after the lock is released.
        /// Returns false only when the session cannot serve data.
        /// </summary>
        internal bool Refresh()
        {
            QueryTree oldTree, newTree;
            lock (m_dataLock)
            {
                if (!CanGetData)
                    return false;

                oldTree = m_queryTree;
                newTree = RebuildTreeSynchronously();
            }
            SendResultDelta(oldTree, newTree);
            return true;
        }

        /// <summary>
        /// Maps a subject to the Id of its provider in the current tree, so cached results can be
        /// tagged with the query that produced them. An unknown subject logs a warning and yields
        /// 0.
        /// </summary>
        protected ulong GetIdForResultsCache(Subject subject)
        {
            ProviderQuerySingle result;
            if (m_queryTree.Providers.TryGetValue(subject, out result))
                return result.Id;

            TraceSource.TraceEvent(TraceEventType.Warning, 0, "Could not find a ResultsCache for {0}", subject);
            return 0;
        }

        /// <summary>
        /// Rebuilds only when a tree already exists, so a session that never built one stays lazy.
        /// Returns each subject's current results as an array, or null when there is no tree before
        /// or after the rebuild.
        /// </summary>
        protected Dictionary<Subject, RoutingQueryResult[]> UpdateResultsCaches()
        {
            if (m_queryTree == null)
                return null;

            RebuildTreeSynchronously();
            if (m_queryTree == null)
                return null;
            return m_queryTree.ToDictionary(pair => pair.Key, pair => pair.Value.ToArray());
        }

        /// <summary>
        /// Rebuilds the tree and reports, per subject, the old results that have no match among the
        /// new ones. Results are compared by the most nested node of their linear tree. For
        /// example, old [r1, r2] and new [r2′], where r2′ nests down to r2, report [r1]. Removals
        /// are tagged with the new provider's Id. If any old subject is missing from the new tree,
        /// the whole call gives up and returns null.
        /// </summary>
        protected SubjectAndQueryResults[] UpdateResultsCachesAndGetRemoved()
        {
            QueryTree oldTree = m_queryTree;
            if (oldTree == null)
                return null;

            RebuildTreeSynchronously();
            if (m_queryTree == null)
                return null;

            Dictionary<Subject, ProviderQuerySingle> updatedLookupDictionary = m_queryTree.ToDictionary(pair => pair.Key, pair => pair.Value);
            var output = new List<SubjectAndQueryResults>();
            foreach (KeyValuePair<Subject, ProviderQuerySingle> oldProvider in oldTree)
            {
                Subject publisher = oldProvider.Key;
                PriroraAssert.Assert(publisher != null, "subject != null");
                ProviderQuerySingle currentProviderQuerySingle;
                if (!updatedLookupDictionary.TryGetValue(publisher, out currentProviderQuerySingle))
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, string.Format("There was a problem updating query results. {0} does not exist in the new results.", publisher));
                    return null;
                }

                // Null innermost nodes are dropped so they can never match an old result.
                IEnumerable<RoutingQueryResult> currentResults = currentProviderQuerySingle.Select(result => result.GetMostNestedFromLinearTree()).WhereNotNull();
                RoutingQueryResult[] removedResults = oldProvider.Value.Where(result => !currentResults.Contains(result.GetMostNestedFromLinearTree())).ToArray();
                // Subjects with nothing removed are left out of the output entirely.
                if (removedResults.Any())
                    output.Add(new SubjectAndQueryResults(oldProvider.Key, removedResults, currentProviderQuerySingle.Id));
            }
            return output.ToArray();
        }

        /// <summary>
        /// Passes the callback to the tree, which decides what changed; returns null when no tree
        /// has been built.
        /// </summary>
        protected SubjectAndQueryResults[] UpdateResultsCaches(Func<IProvidesResultsCache, IEnumerable<RoutingQueryResult>> updateCallback)
        {
            QueryTree tree = m_queryTree;
            return tree == null ? null : tree.UpdateResultsCaches(updateCallback);
        }

        /// <summary>
        /// Announces the results removed and refreshed between the old and the rebuilt QueryTree.
        /// </summary>
        /// <param name="oldTree">The old state of the QueryTree before the refresh.</param>
        /// <param name="newTree">The QueryTree rebuilt from the needs of the query.</param>
        private void SendResultDelta(QueryTree oldTree, QueryTree newTree)
        {
            // If the rebuild produced no tree, every old result is announced as removed straight
            // away. This bypasses RefreshCaches, since no tree is left to apply them to.
            if (newTree == null)
            {
                if (oldTree != null)
                {
                    SubjectAndQueryResults[] allOld = QueryTreeDelta.GetAllResults(oldTree).ToArray();
                    if (allOld.Length > 0)
                        OnRemovedResults(new SubjectsAndQueryResultsEventArgs(allOld));
                }
                return;
            }

            // Removals go out before refreshes so listeners drop stale entries before receiving
            // the new full set.
            if (oldTree != null)
                SendRemovedResults(QueryTreeDelta.GetRemovedResults(oldTree, newTree));
            SendRefreshedResults(QueryTreeDelta.GetAllResults(newTree));
        }

        /// <summary>
        /// Materialises the input once and skips everything for an empty set. Under the lock,
        /// RefreshCaches filters the results to those it actually applied to the current tree.
        /// Returns true only when an event was raised with at least one result.
        /// </summary>
        private bool SendRefreshedResults(IEnumerable<SubjectAndQueryResults> refreshedResults)
        {
            PriroraAssert.Assert(refreshedResults != null, "refreshedResults != null");
            SubjectAndQueryResults[] refreshedArray = refreshedResults.ToArray();
            if (refreshedArray.Length == 0)
                return false;

            SubjectAndQueryResults[] actualRefreshed;
            lock (m_dataLock)
            {
                if (!CanGetData)
                    return false;

                actualRefreshed = m_queryTree == null
                                  ? null
                                  : m_queryTree.RefreshCaches(refreshedArray);
                if (actualRefreshed == null || actualRefreshed.Length == 0)
                    return false;
            }
            OnRefreshedResults(new SubjectsAndQueryResultsEventArgs(actualRefreshed));
            return true;
        }

        /// <summary>
        /// Mirrors SendRefreshedResults, including passing the set through RefreshCaches, but
        /// raises RemovedResults instead.
        /// </summary>
        private bool SendRemovedResults(IEnumerable<SubjectAndQueryResults> removedResults)
        {
            PriroraAssert.Assert(removedResults != null, "removedResults != null");
            SubjectAndQueryResults[] removedArray = removedResults.ToArray();
            if (removedArray.Length == 0)
                return false;

            SubjectAndQueryResults[] actualRemoved;
            lock (m_dataLock)
            {
                if (!CanGetData)
                    return false;

                actualRemoved = m_queryTree == null
                                ? null
                                : m_queryTree.RefreshCaches(removedArray);
                if (actualRemoved == null || actualRemoved.Length == 0)
                    return false;
            }
            OnRemovedResults(new SubjectsAndQueryResultsEventArgs(actualRemoved));
            return true;
        }

        private void SendSubjectDelta(SubjectCollection newSubjects)
        {
            // A deep clone is sent so handlers cannot alter the session's own subject collection.
            OnRefreshedSubjects(new SubjectCollectionEventArgs((SubjectCollection)newSubjects.DeepClone()));
        }

        private void NotifyRefreshedIsSessionBusy(bool isBusy)
        {
            OnRefreshedIsSessionBusy(BoolValueEventArgs.GetBoolValueEventArgs(isBusy));
        }

        /// <summary>
        /// A route matters to this session only if its Layer flag is set in the context's routing
        /// layers.
        /// </summary>
        protected bool RouteIsPertinent(Route route)
        {
            return Context.RoutingLayers.HasBitFlag(route.Layer);
        }

        /// <summary>
        /// Refreshes the results of all hosted queries that intersect with any of the newly named
        /// Addresses.
        /// </summary>
        /// <param name="nameChanges">The affected Addresses and their new names.</param>
        internal void RefreshQueryResults(IEnumerable<NameChangedEventArgs<Address>> nameChanges)
        {
            var updated = new List<SubjectAndQueryResults>();
            lock (m_dataLock)
            {
                if (!CanGetData)
                    return;
                if (m_queryTree == null)
                    return;

                foreach (KeyValuePair<Subject, ProviderQuerySingle> resultsPair in m_queryTree)
                {
                    var cacheUpdates = new List<RoutingQueryResult>();
                    ProviderQuerySingle cachesTree = resultsPair.Value;
                    foreach (NameChangedEventArgs<Address> change in nameChanges)
                    {
                        RoutingQueryResult resultToUpdate = cachesTree.SelectMost(change.Id);
                        if (resultToUpdate == null)
                            continue;
                        // Mutates the cached result object itself, so the tree already shows the
                        // new name before the event fires.
                        resultToUpdate.DisplayName = change.NewName;
                        cacheUpdates.Add(resultToUpdate);
                    }
                    if (cacheUpdates.Count > 0)
                        updated.Add(new SubjectAndQueryResults(resultsPair.Key, cacheUpdates.ToArray(), cachesTree.Id));
                }
            }
            if (updated.Count > 0)
                SendRefreshedResults(updated);
        }

        /// <summary>
        /// Refreshes the online state of the results of all hosted queries that intersect with any
        /// of the Addresses whose network status changed.
        /// </summary>
        /// <param name="statusChanges">The affected Addresses and their new network status.</param>
        internal void RefreshQueryResults(IEnumerable<NetworkStatusEventArgs<Address>> statusChanges)
        {
            var updated = new List<SubjectAndQueryResults>();
            lock (m_dataLock)
            {
                if (!CanGetData)
                    return;
                if (m_queryTree == null)
                    return;

                foreach (KeyValuePair<Subject, ProviderQuerySingle> resultsPair in m_queryTree)
                {
                    var cacheUpdates = new List<RoutingQueryResult>();
                    ProviderQuerySingle cachesTree = resultsPair.Value;
                    foreach (NetworkStatusEventArgs<Address> change in statusChanges)
                    {
                        RoutingQueryResult resultToUpdate = cachesTree.SelectMost(change.Id);
                        if (resultToUpdate == null)
                            continue;
                        // Only NetworkStatus.Online counts as online; every other status marks the
                        // result offline.
                        resultToUpdate.IsOnline = change.Status == NetworkStatus.Online;
                        cacheUpdates.Add(resultToUpdate);
                    }
                    if (cacheUpdates.Count > 0)
                        updated.Add(new SubjectAndQueryResults(resultsPair.Key, cacheUpdates.ToArray(), cachesTree.Id));
                }
            }
            if (updated.Count > 0)
                SendRefreshedResults(updated);
        }

        /// <summary>
        /// Keeps only routes on this session's layers. Subclass logic then refreshes the affected
        /// results under the lock, and the refreshed results and any new subject mapping are
        /// announced after the lock is released. Subjects are re-announced only when the first
        /// input subject is an AddressedSubject and some pertinent route uses addresses routed to
        /// an input subject's domain.
        /// </summary>
        internal virtual void HandleRoutesMade(IEnumerable<Route> routes)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleRoutesMade processing {0} routes", routes.Count());

            var refreshAlias = false;
            SubjectCollection newSubjects = null;
            SubjectAndQueryResults[] refreshedResults;
            lock (m_dataLock)
            {
                if (!CanGetData)
                    return;

                // This is a deferred query, so RouteIsPertinent is re-evaluated each time
                // pertinentRoutes is enumerated below.
                IEnumerable<Route> pertinentRoutes = routes.Where(RouteIsPertinent);
                if (!pertinentRoutes.Any())
                    return;

                if (InputSubjects.Count > 0 && InputSubjects.First() is AddressedSubject &&
                    pertinentRoutes.Any(RouteIncludesSubject))
                {
                    newSubjects = MappedSubjects;
                    refreshAlias = true;
                }

                refreshedResults = RefreshResultsOnRoutesMade(pertinentRoutes);
            }

            if (refreshedResults != null && refreshedResults.Length > 0)
                SendRefreshedResults(refreshedResults);
            if (refreshAlias && newSubjects != null)
                SendSubjectDelta(newSubjects);
        }

        protected abstract SubjectAndQueryResults[] RefreshResultsOnRoutesMade(IEnumerable<Route> routes);

        /// <summary>
        /// Unlike HandleRoutesMade, the subject mapping is re-announced whenever the first input
        /// subject is an AddressedSubject, without checking whether any route touches it. The
        /// subclass result is sent as removals or as refreshes depending on
        /// ShouldAnnounceRemovedResultsOnRouteUnmade.
        /// </summary>
        internal virtual void HandleRoutesUnmade(IEnumerable<Route> routes)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleRoutesUnmade processing {0} routes", routes.Count());

            var refreshAlias = false;
            SubjectCollection newSubjects = null;
            SubjectAndQueryResults[] refreshedResults;
            lock (m_dataLock)
            {
                if (!CanGetData)
                    return;

                IEnumerable<Route> pertinentRoutes = routes.Where(RouteIsPertinent);
                if (!pertinentRoutes.Any())
                    return;

                if (InputSubjects.Any() &&
                    InputSubjects.First() is AddressedSubject)
                {
                    newSubjects = MappedSubjects;
                    refreshAlias = true;
                }

                refreshedResults = RefreshResultsOnRoutesUnmade(pertinentRoutes);
            }

            if (refreshedResults != null && refreshedResults.Length > 0)
            {
                if (ShouldAnnounceRemovedResultsOnRouteUnmade)
                    SendRemovedResults(refreshedResults);
                else
                    SendRefreshedResults(refreshedResults);
            }
            if (refreshAlias && newSubjects != null)
                SendSubjectDelta(newSubjects);
        }

        protected abstract SubjectAndQueryResults[] RefreshResultsOnRoutesUnmade(IEnumerable<Route> routes);

        /// <summary>
        /// Defaults to announcing route-unmade changes as refreshed results; subclasses override it
        /// to report them as removals.
        /// </summary>
        protected virtual bool ShouldAnnounceRemovedResultsOnRouteUnmade
        {
            get { return false; }
        }

        private bool RouteIncludesSubject(Route route)
        {
            return IncludesSubject(InputSubjects, route);
        }

        /// <summary>
        /// Returns true as soon as a route uses any address routed to a subject's domain or to one
        /// of that domain's sub-domains of any IO style. Sub-domains are checked before the domain
        /// itself. Null subjects, and subjects with no mapped domain, are skipped.
        /// </summary>
        private bool IncludesSubject(IEnumerable<Subject> subjects, Route route)
        {
            foreach (Subject subject in subjects)
            {
                if (subject == null) continue;
                Domain domain = SubjectDomainMap == null ? null : SubjectDomainMap.GetDomain(subject);
                if (domain == null)
                    continue;
                foreach (Domain subDomain in Context.RoutingContext.NetManager.Domains.GetSubDomains(domain.Address,
                                                                                                     IoStyle.Any,
                                                                                                     Signals.None))
                {
                    Address[] subDomainAddresses = Context.RoutingContext.Routes.GetRoutedAddresses(subDomain.Address);
                    if (subDomainAddresses != null && subDomainAddresses.Any(route.UsesAddress))
                        return true;
                }
                var domainAddresses = Context.RoutingContext.Routes.GetRoutedAddresses(domain.Address);
                if (domainAddresses != null && domainAddresses.Any(route.UsesAddress))
                    return true;
            }
            return false;
        }

        #region Event: RefreshedResults

#pragma warning disable 420
        // ReSharper disable InconsistentNaming
        // ReSharper disable NotAccessedField.Local
        private EventHandler<SubjectsAndQueryResultsEventArgs> m_refreshedResults;
        // ReSharper restore NotAccessedField.Local
        // ReSharper restore InconsistentNaming
#pragma warning restore 420

        public event EventHandler<SubjectsAndQueryResultsEventArgs> RefreshedResults
        {
            // Lock-free subscribe: it combines against a snapshot and publishes only if the field
            // still holds that snapshot, retrying when another thread got in first.
            add
            {
                EventHandler<SubjectsAndQueryResultsEventArgs> a, b;
                do
                {
                    a = m_refreshedResults;
                    b = (EventHandler<SubjectsAndQueryResultsEventArgs>)Delegate.Combine(a, value);
                }
                while (a != Interlocked.CompareExchange(ref m_refreshedResults, b, a));
            }
            // Same compare-and-swap retry loop as add, using Delegate.Remove.
            remove
            {
                EventHandler<SubjectsAndQueryResultsEventArgs> a, b;
                do
                {
                    a = m_refreshedResults;
                    b = (EventHandler<SubjectsAndQueryResultsEventArgs>)Delegate.Remove(a, value);
                }
                while (a != Interlocked.CompareExchange(ref m_refreshedResults, b, a));
            }
        }

        private void OnRefreshedResults(SubjectsAndQueryResultsEventArgs e)
        {
            // Copying to a local means a concurrent unsubscribe between the null check and the
            // call cannot cause a null invocation.
            var handler = m_refreshedResults;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Event: RemovedResults

#pragma warning disable 420
        // ReSharper disable InconsistentNaming
        // ReSharper disable NotAccessedField.Local
        private EventHandler<SubjectsAndQueryResultsEventArgs> m_removedResults;
        // ReSharper restore NotAccessedField.Local
        // ReSharper restore InconsistentNaming
#pragma warning restore 420

        public event EventHandler<SubjectsAndQueryResultsEventArgs> RemovedResults
        {
            // Same lock-free compare-and-swap subscription as RefreshedResults.
            add
            {
                EventHandler<SubjectsAndQueryResultsEventArgs> a, b;
                do
                {
                    a = m_removedResults;
                    b = (EventHandler<SubjectsAndQueryResultsEventArgs>)Delegate.Combine(a, value);
                }
                while (a != Interlocked.CompareExchange(ref m_removedResults, b, a));
            }
            // Retries Delegate.Remove until the field is unchanged between the read and the swap.
            remove
            {
                EventHandler<SubjectsAndQueryResultsEventArgs> a, b;
                do
                {
                    a = m_removedResults;
                    b = (EventHandler<SubjectsAndQueryResultsEventArgs>)Delegate.Remove(a, value);
                }
                while (a != Interlocked.CompareExchange(ref m_removedResults, b, a));
            }
        }

        private void OnRemovedResults(SubjectsAndQueryResultsEventArgs e)
        {
            // Local copy protects the null check against concurrent unsubscription.
            var handler = m_removedResults;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Event: RefreshedSubjects

#pragma warning disable 420
        // ReSharper disable InconsistentNaming
        // ReSharper disable NotAccessedField.Local
        private EventHandler<SubjectCollectionEventArgs> m_refreshedSubjects;
        // ReSharper restore NotAccessedField.Local
        // ReSharper restore InconsistentNaming
#pragma warning restore 420

        public event EventHandler<SubjectCollectionEventArgs> RefreshedSubjects
        {
            // Same lock-free compare-and-swap subscription as RefreshedResults.
            add
            {
                EventHandler<SubjectCollectionEventArgs> a, b;
                do
                {
                    a = m_refreshedSubjects;
                    b = (EventHandler<SubjectCollectionEventArgs>)Delegate.Combine(a, value);
                }
                while (a != Interlocked.CompareExchange(ref m_refreshedSubjects, b, a));
            }
            // Retries Delegate.Remove until no other thread changed the field in between.
            remove
            {
                EventHandler<SubjectCollectionEventArgs> a, b;
                do
                {
                    a = m_refreshedSubjects;
                    b = (EventHandler<SubjectCollectionEventArgs>)Delegate.Remove(a, value);
                }
                while (a != Interlocked.CompareExchange(ref m_refreshedSubjects, b, a));
            }
        }

        private void OnRefreshedSubjects(SubjectCollectionEventArgs e)
        {
            // Local copy protects the null check against concurrent unsubscription.
            var handler = m_refreshedSubjects;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Event: RefreshedIsSessionBusy

#pragma warning disable 420
        // ReSharper disable InconsistentNaming
        // ReSharper disable NotAccessedField.Local
        private EventHandler<BoolValueEventArgs> m_refreshedIsSessionBusy;
        // ReSharper restore NotAccessedField.Local
        // ReSharper restore InconsistentNaming
#pragma warning restore 420

        public event EventHandler<BoolValueEventArgs> RefreshedIsSessionBusy
        {
            // Same lock-free compare-and-swap subscription as RefreshedResults.
            add
            {
                EventHandler<BoolValueEventArgs> a, b;
                do
                {
                    a = m_refreshedIsSessionBusy;
                    b = (EventHandler<BoolValueEventArgs>)Delegate.Combine(a, value);
                }
                while (a != Interlocked.CompareExchange(ref m_refreshedIsSessionBusy, b, a));
            }
            // Retries Delegate.Remove until the compare-and-swap succeeds.
            remove
            {
                EventHandler<BoolValueEventArgs> a, b;
                do
                {
                    a = m_refreshedIsSessionBusy;
                    b = (EventHandler<BoolValueEventArgs>)Delegate.Remove(a, value);
                }
                while (a != Interlocked.CompareExchange(ref m_refreshedIsSessionBusy, b, a));
            }
        }

        private void OnRefreshedIsSessionBusy(BoolValueEventArgs e)
        {
            // Raised from inside RebuildTreeSynchronously, which can run while m_dataLock is held,
            // so handlers may run under that lock.
            var handler = m_refreshedIsSessionBusy;
            if (handler != null)
                handler(this, e);
        }

        #endregion
    }
}
