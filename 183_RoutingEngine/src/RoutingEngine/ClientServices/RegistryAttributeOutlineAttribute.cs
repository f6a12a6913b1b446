/*
 * Runs one auto-routing query session: it takes a set of input subjects, maps them to domains,
 * builds auto-routables queries from that mapping, runs them and caches the combined results. When
 * routes are made or unmade, or domain unregistrations finish, it reruns every query and publishes
 * removed and refreshed entries through the AutoRoutesRemoved and AutoRoutesChanged events.
 * DeployMemoryAndReplacePage opens the session. Until then, and after
 * UncheckAssemblyAndReplacePage or Dispose clears InputSubjects, the getters return null and the
 * update paths return false. Most reads and writes of the session state happen under syncRoot,
 * while events are raised after the lock is released.
 */
namespace RoutingEngine.ClientServices
{
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Querying;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using PRIRORA.Severity;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.UtilsLib;

    internal sealed class RegistryAttributeOutlineAttribute :
        DisposableObject,
        IHandlesRoutingServerUpdates,
        IHandlesUpdates,
        IHandlesDomainManagerUpdates
    {
        /// <summary>
        /// Static, so every instance writes to the same trace source; the null-subject and
        /// null-mapping errors below are reported here.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("AutoRouteQuerySession");

        /// <summary>
        /// Guards InputSubjects, SubjectDomainMap, LastQueryResults and Maintainer. A C# lock is
        /// re-entrant on the same thread, so the inner lock statements inside the finally blocks
        /// take it again without blocking.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// The mapper is built once here and reused by every later DeployMemoryAndReplacePage call
        /// to map a new subject set.
        /// </summary>
        internal RegistryAttributeOutlineAttribute(ISessionContext sessionContext)
        {
            PriroraAssert.Assert(sessionContext != null, "sessionContext != null");
            Context = sessionContext;
            SubjectsMapper =
                new AutoRoutingSubjectsToDomainsMapper(
                    sessionContext);
        }

        /// <summary>
        /// Wraps one set of query subjects in an AutoRoutablesQuery bound to this session's routing
        /// context; RunQueries calls it once per entry of QuerySubjectsBySubject.
        /// </summary>
        private AutoRoutablesQuery
            CreateQuery(
            QuerySubjects querySubjects)
        {
            return new AutoRoutablesQuery(
                querySubjects, Context.RoutingContext, false);
        }

        /// <summary>
        /// The route list is not inspected: any route change reruns every query and publishes the
        /// difference from the previous results.
        /// </summary>
        public void HandleRoutesMade(List<Route> routes)
        {
            CleanDomainAndReplacePage();
        }

        public void HandleRoutesUnmade(List<Route> routes)
        {
            CleanDomainAndReplacePage();
        }

        public void HandleDomainUnregistrationsFinished()
        {
            CleanDomainAndReplacePage();
        }

        /// <summary>
        /// Set once by the constructor and nulled by Dispose, so reading it after disposal yields
        /// null.
        /// </summary>
        public ISessionContext Context
        {
            get;
            private set;
        }

        private SubjectsToDomainsMapper
            SubjectsMapper { get; set; }

        /// <summary>
        /// The subjects passed to the last successful DeployMemoryAndReplacePage; whether it is
        /// null is what decides if the session is open.
        /// </summary>
        private SubjectCollection InputSubjects { get; set; }

        /// <summary>
        /// Mapping of InputSubjects to domains produced by SubjectsMapper; when it is null,
        /// QuerySubjectsBySubject falls back to a single empty query.
        /// </summary>
        private SubjectDomainMap SubjectDomainMap
        {
            get;
            set;
        }

        /// <summary>
        /// True from a successful DeployMemoryAndReplacePage until UncheckAssemblyAndReplacePage or
        /// Dispose clears InputSubjects.
        /// </summary>
        internal bool OpenViewAndReplacePage =>
            InputSubjects != null;

        /// <summary>
        /// Builds a fresh SubjectCollection on each read from the mapped subjects, the input
        /// subjects' IO style and style, the remoting id, and a fixed TagsWithSharedIntent grouping
        /// mode.
        /// </summary>
        internal SubjectCollection
            DeletePluginAndReplacePage
        {
            get
            {
                lock (syncRoot)
                {
                    if (!OpenViewAndReplacePage)
                    {
                        return null;
                    }

                    // Mapped subjects are preferred; without a mapping, a copy of the input
                    // subjects is used instead.
                    var subjects = SubjectDomainMap != null
                        ? SubjectDomainMap.Subjects
                        : InputSubjects?.ToArray() ??
                          new[] { Subject.None };

                    // Reached when the mapping exists but its Subjects is null; the error is
                    // traced and an empty collection is returned instead of null, so callers can
                    // still tell this apart from a closed session.
                    if (subjects == null)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "get_MappedSubjects: subjects is null");
                        return SubjectCollection.Empty;
                    }
                    // Stays 0 when no domains manager is available; otherwise it is derived from
                    // the manager and the current mapping.
                    ushort remotingId = 0;
                    var domainsManager = NetManager.Instance.Domains;
                    if (domainsManager != null)
                    {
                        remotingId = WindowTableOutlineAttribute.ReplacePage(
                            domainsManager, SubjectDomainMap);
                    }
                    return new SubjectCollection(subjects,
                        InputSubjects.IOStyle,
                        InputSubjects.Style,
                        remotingId,
                        SelectionTypeOutlineAttribute.SearchActivity(SubjectDomainMap,
                            InputSubjects.IOStyle),
                        GroupingMode.TagsWithSharedIntent);
                }
            }
        }

        /// <summary>
        /// Same condition as OpenViewAndReplacePage: processing data counts as valid exactly while
        /// the session is open.
        /// </summary>
        public bool HasValidProcessingData =>
            OpenViewAndReplacePage;

        /// <summary>
        /// Cached query results; null means they must be rebuilt. It is reset by
        /// DeployMemoryAndReplacePage, UncheckAssemblyAndReplacePage and Dispose, and refilled by
        /// RunQueries.
        /// </summary>
        private ServerOutlineAttribute LastQueryResults { get; set; }

        /// <summary>
        /// Created on the first open with this instance passed twice, and disposed and nulled when
        /// the session ends or is disposed.
        /// </summary>
        private ConditionTokenOutlineAttribute
            Maintainer { get; set; }

        /// <summary>
        /// Decides how the queries are split. With no mapping there is one empty query. An
        /// ObjectSet style gives one query per mapped subject, each from its own domain. Any other
        /// style gives one query for the first subject, built from all domains. For example, three
        /// mapped subjects give three entries for ObjectSet but a single entry otherwise. It
        /// requires InputSubjects to be non-null.
        /// </summary>
        private
            Dictionary
                <Subject, QuerySubjects>
            QuerySubjectsBySubject
        {
            get
            {
                // Key used when there is no per-subject mapping; it carries the input IO style so
                // that the empty query matches it.
                var emptySubject = new Subject(InputSubjects.IOStyle);

                if (SubjectDomainMap == null)
                {
                    return
                        new Dictionary<Subject, QuerySubjects>
                        {
                            {
                                emptySubject,
                                QuerySubjects.GetEmpty(
                                    emptySubject.IOStyle)
                            }
                        };
                }

                if (SubjectDomainMap.SubjectsList.Count > 0)
                {
                    var subjectsList =
                        SubjectDomainMap.SubjectsList;
                    var domains =
                        SubjectDomainMap.DomainsList;
                    if (InputSubjects.Style ==
                        SubjectStyle.ObjectSet)
                    {
                        var result =
                            new Dictionary
                            <Subject, QuerySubjects>();
                        // Relies on SubjectsList and DomainsList being index-aligned;
                        // Dictionary.Add throws if the same subject appears twice.
                        for (int i = 0;
                             i < subjectsList.Count;
                             i++)
                        {
                            var subject = subjectsList[i];
                            // A domain that yields no query subjects still gets an entry, with an
                            // empty query, so every mapped subject keeps a key.
                            QuerySubjects query =
                                QuerySubjects
                                    .BuildFromDomain(domains[i]) ??
                                QuerySubjects
                                    .GetEmpty(
                                    subject.IOStyle);

                            result.Add(subject, query);
                        }

                        return result;
                    }

                    {
                        // All domains are merged into one query keyed by the first subject, so the
                        // other subjects get no entry of their own.
                        Subject subject = subjectsList[0];
                        QuerySubjects query =
                            QuerySubjects
                                .BuildFromDomains(domains) ??
                            QuerySubjects
                                .GetEmpty(
                                subject.IOStyle);
                        return
                            new Dictionary
                                <Subject, QuerySubjects>
                            {
                                {
                                    subject, query
                                }
                            };
                    }
                }
                {
                    // The mapping exists but lists no subjects, so the domain is looked up for the
                    // empty subject and falls back to an empty query if none is built.
                    QuerySubjects query =
                        QuerySubjects
                            .BuildFromDomain(SubjectDomainMap
                                .GetDomain(
                                emptySubject)) ??
                        QuerySubjects.GetEmpty(
                            emptySubject.IOStyle);
                    return
                        new Dictionary
                            <Subject, QuerySubjects>
                        {
                            {emptySubject, query}
                        };
                }
            }
        }

        /// <summary>
        /// Returns null while the session is closed. Otherwise it runs the queries lazily on the
        /// first read after a reset, and can still return null if no query was created.
        /// </summary>
        internal ServerOutlineAttribute RegisterTeltanexAndReplacePage
        {
            get
            {
                lock (syncRoot)
                {
                    if (!OpenViewAndReplacePage)
                    {
                        return null;
                    }

                    if (LastQueryResults == null)
                    {
                        RunQueries();
                    }

                    return LastQueryResults;
                }
            }
        }

        /// <summary>
        /// Clears the cache, wraps each query in a GroupHelperOutlineAttribute and runs
        /// RegisterTreeNode on each. The wrapped queries are stored only if there is at least one.
        /// Both callers hold syncRoot while calling it.
        /// </summary>
        private ServerOutlineAttribute
            RunQueries()
        {
            LastQueryResults = null;
            var routablesQueries =
                new Dictionary
                    <Subject,
                        GroupHelperOutlineAttribute
                    >();

            foreach (var nextQuerySubject in
                QuerySubjectsBySubject)
            {
                var query = CreateQuery(
                    nextQuerySubject.Value);
                if (query != null)
                {
                    routablesQueries.Add(
                        nextQuerySubject.Key,
                        new GroupHelperOutlineAttribute(query));
                }
            }

            // Parallel.ForEach returns only after every query has run, so the results below are
            // complete; a single query runs on the calling thread.
            if (routablesQueries.Count > 1)
            {
                System.Threading.Tasks.Parallel.ForEach(
                    routablesQueries.Values,
                    query => query.RegisterTreeNode());
            }
            else
            {
                routablesQueries.Values.FirstOrDefault()
                    .RegisterTreeNode();
            }

            // With no queries the cache stays null, so the next read of
            // RegisterTeltanexAndReplacePage tries again.
            if (routablesQueries.Count > 0)
            {
                LastQueryResults =
                    new ServerOutlineAttribute(
                        routablesQueries);
            }
            return LastQueryResults;
        }

        /// <summary>
        /// Opens or reopens the session. If any subject is null, it returns false and leaves the
        /// previous state untouched. Otherwise it replaces the input, remaps the subjects to
        /// domains and drops cached results so that the next read reruns the queries.
        /// </summary>
        public bool
            DeployMemoryAndReplacePage(
            SubjectCollection subjects)
        {
            lock (syncRoot)
            {
                if (subjects.Any(subject => subject == null))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                        "AutoRouteQuerySession.Begin: one or more provided subjects is null");
                    return false;
                }

                InputSubjects = subjects;
                SubjectDomainMap =
                    SubjectsMapper.MapSubjectsToDomains(
                        subjects);
                LastQueryResults = null;
                // Kept across reopenings; it is recreated only after UncheckAssemblyAndReplacePage
                // or Dispose has nulled it.
                if (Maintainer == null)
                {
                    Maintainer = new ConditionTokenOutlineAttribute(this,
                        this, Context);
                }
                return true;
            }
        }

        /// <summary>
        /// Closes the session; the finally block clears the input and the mapping even if
        /// Maintainer.Dispose throws, so the session still reads as closed afterwards.
        /// </summary>
        public void UncheckAssemblyAndReplacePage()
        {
            lock (syncRoot)
            {
                try
                {
                    if (Maintainer != null)
                    {
                        Maintainer.Dispose();
                        Maintainer = null;
                    }

                    LastQueryResults = null;
                }
                finally
                {
                    lock (syncRoot)
                    {
                        InputSubjects = null;
                        SubjectDomainMap = null;
                    }
                }
            }
        }

        /// <returns>
        ///     [<c>true</c>] if the update was performed, otherwise returns
        ///     [<c>false</c>].
        /// </returns>
        public bool CleanDomainAndReplacePage()
        {
            // The old results are captured and the queries rerun under the lock, but the changes
            // are published after it is released, so event handlers run without syncRoot held.
            ServerOutlineAttribute removedResults;
            ServerOutlineAttribute refreshedResults;
            lock (syncRoot)
            {
                if (!OpenViewAndReplacePage)
                {
                    return false;
                }

                removedResults = LastQueryResults;
                refreshedResults =
                    RunQueries();
            }

            PublishResultChanges(removedResults, refreshedResults);

            return true;
        }

        public bool
            HandleDomainUnregistered(
            Address deregisteredAddress)
        {
            // Closes the whole session as soon as any mapped domain has the deregistered address;
            // it returns false and leaves state alone when no mapping exists.
            if (SubjectDomainMap?.Domains.Any(
                    domain =>
                        domain.Address.Equals(
                            deregisteredAddress)) == true)
            {
                UncheckAssemblyAndReplacePage();
                return true;
            }
            return false;
        }

        /// <summary>
        /// If there are no current results, every previous entry is published as removed. If both
        /// exist, the entries DriveTableOutlineAttribute.ReplacePage derives from the pair are
        /// removed, then the current ones are published. With only current results, just the
        /// refresh is published.
        /// </summary>
        private void
            PublishResultChanges(
            ServerOutlineAttribute previousResults,
            ServerOutlineAttribute currentResults)
        {
            if (currentResults == null)
            {
                if (previousResults != null)
                {
                    PublishRemovedResults(
                        DriveTableOutlineAttribute.ShowNetwork(previousResults));
                }

                return;
            }

            if (previousResults != null)
            {
                PublishRemovedResults(DriveTableOutlineAttribute.ReplacePage(
                    previousResults,
                    currentResults));
            }
            
            PublishRefreshedResults(DriveTableOutlineAttribute.ShowNetwork(currentResults));
        }

        /// <summary>
        /// Returns true only if AutoRoutesChanged was raised; empty input, a closed session or an
        /// empty filtered result all return false without an event.
        /// </summary>
        private
            bool PublishRefreshedResults(
            IEnumerable<SubjectAndAutoRoutes>
            refreshedResults)
        {
            PriroraAssert.Assert(refreshedResults != null,
                "refreshedResults != null");
            var refreshedQueryResults =
                refreshedResults.ToArray();
            if (refreshedQueryResults.Length == 0)
            {
                return false;
            }

            SubjectAndAutoRoutes[] addedResults;
            lock (syncRoot)
            {
                // Checked again because the session may have been closed between RunQueries and
                // this point.
                if (!OpenViewAndReplacePage)
                {
                    return false;
                }

                // The refreshed entries are passed through the current cache's CopyBuilder, and
                // only what it returns is published.
                addedResults =
                    LastQueryResults?.CopyBuilder(
                        refreshedQueryResults);
                if (addedResults == null ||
                    addedResults.Length == 0)
                {
                    return false;
                }
            }

            OnAutoRoutesChanged(
                new SubjectAndAutoRoutesCollectionEventArgs(
                    addedResults));

            return true;
        }

        /// <summary>
        /// Mirrors PublishRefreshedResults for AutoRoutesRemoved: the removed entries are also
        /// filtered through the current cache's CopyBuilder, and the method returns whether the
        /// event was raised.
        /// </summary>
        private
            bool PublishRemovedResults(
            IEnumerable<SubjectAndAutoRoutes>
            removedResults)
        {
            PriroraAssert.Assert(removedResults != null,
                "removedResults != null");
            var removedQueryResults = removedResults.ToArray();
            if (removedQueryResults.Length == 0)
            {
                return false;
            }

            SubjectAndAutoRoutes[] resultsToRemove;
            lock (syncRoot)
            {
                if (!OpenViewAndReplacePage)
                {
                    return false;
                }

                resultsToRemove =
                    LastQueryResults?.CopyBuilder(
                        removedQueryResults);
                if (resultsToRemove == null ||
                    resultsToRemove.Length == 0)
                {
                    return false;
                }
            }

            OnAutoRoutesRemoved(
                new SubjectAndAutoRoutesCollectionEventArgs(
                    resultsToRemove));
            return true;
        }

        /// <summary>
        /// Domain name and status changes leave the cached results and the session state as they
        /// are.
        /// </summary>
        public void HandleDomainNamesChanged(
            List<NameChangedEventArgs<Address>> nameChangedEventArgs)
        {
        }

        public void
            HandleDomainStatusChanged(
            List<NetworkStatusEventArgs<Address>>
            networkStatusEventArgs)
        {
        }

        /// <summary>
        /// Raised outside syncRoot; Dispose drops all subscribers of this event and of
        /// AutoRoutesRemoved.
        /// </summary>
        public event EventHandler<SubjectAndAutoRoutesCollectionEventArgs> AutoRoutesChanged;

        private void
            OnAutoRoutesChanged(
            SubjectAndAutoRoutesCollectionEventArgs eventArgs)
        {
            AutoRoutesChanged?.Invoke(this, eventArgs);
        }

        public event EventHandler<SubjectAndAutoRoutesCollectionEventArgs> AutoRoutesRemoved;

        private void
            OnAutoRoutesRemoved(
            SubjectAndAutoRoutesCollectionEventArgs eventArgs)
        {
            AutoRoutesRemoved?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Maintainer is disposed only on the managed path, but the cache, event subscribers and
        /// state are cleared in both cases; the nested finally blocks make sure base.Dispose runs
        /// even if an earlier step throws.
        /// </summary>
        protected override void Dispose(
            bool canDisposeManagedResources)
        {
            lock (syncRoot)
            {
                try
                {
                    if (canDisposeManagedResources &&
                        Maintainer != null)
                    {
                        Maintainer.Dispose();
                        Maintainer = null;
                    }

                    LastQueryResults = null;
                    AutoRoutesChanged = null;
                    AutoRoutesRemoved = null;
                }
                finally
                {
                    lock (syncRoot)
                    {
                        try
                        {
                            InputSubjects = null;
                            SubjectDomainMap = null;
                            Context = null;
                            SubjectsMapper = null;
                        }
                        finally
                        {
                            base.Dispose(
                                canDisposeManagedResources);
                        }
                    }
                }
            }
        }
    }
}
