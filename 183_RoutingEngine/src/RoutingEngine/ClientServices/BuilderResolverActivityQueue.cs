/*
 * Keeps one auto-routing query session for a set of subjects. FormatDeploymentAndFindStore stores
 * the subjects, maps them to domains and creates a ControlProviderActivityQueue, and the queries
 * then run lazily on the first read of CopyBookmarkAndFindStore. Route made or unmade
 * notifications and finished domain unregistrations rerun the queries while a session is active.
 * The difference between the old and new results is raised as removed and added events after the
 * lock is released. Unregistering a mapped domain, ExitIconAndFindStore or Dispose clears the
 * session, after which the getters return null and refreshes return false.
 */
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Of the handler methods, route made or unmade and finished unregistrations refresh the
    /// results, a matching domain unregistration ends the session, and name or status changes do
    /// nothing.
    /// </summary>
    internal sealed class BuilderResolverActivityQueue : DisposableObject, IHandlesRoutingServerUpdates, IHandlesUpdates
      , IHandlesDomainManagerUpdates
    {
        /// <summary>
        /// Shared by all instances; receives the error traces from the null-subject checks in
        /// OpenProjectAndFindStore and FormatDeploymentAndFindStore.
        /// </summary>
        private static readonly SeverityTraceSource traceSource 
            = new SeverityTraceSource("AutoRouteQuerySession");

        private ISessionContext context;
        private SubjectsToDomainsMapper subjectsMapper;
        private SubjectCollection inputSubjects;
        private SubjectDomainMap subjectDomainMap;
        private ReferenceDesignerActivityQueue lastQueryResults;
        private ControlProviderActivityQueue maintainer;
        /// <summary>
        /// Guards the mutable fields below; Monitor locks are reentrant, so a method that already
        /// holds it can call one that takes it again.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Returned as-is when no domain map exists and shared across instances, so callers must
        /// not add to it.
        /// </summary>
        private static readonly Dictionary<Subject, QuerySubjects> emptyQuerySubjects = 
            new Dictionary<Subject, QuerySubjects>();

        /// <summary>
        /// Asserts that a context is given and builds an AutoRoutingSubjectsToDomainsMapper over
        /// it; no subjects are set, so the session stays inactive until
        /// FormatDeploymentAndFindStore succeeds.
        /// </summary>
        internal BuilderResolverActivityQueue(ISessionContext sessionContext)
        {
            PriroraAssert.Assert(sessionContext != null, "sessionContext != null");
            Context = sessionContext;
            SubjectsMapper = new AutoRoutingSubjectsToDomainsMapper(sessionContext);
        }

        /// <summary>
        /// Each query is built from one subject's QuerySubjects and the session's shared routing
        /// context.
        /// </summary>
        private AutoRoutablesQuery CreateQuery(QuerySubjects querySubjects)
        {
            return new AutoRoutablesQuery(querySubjects, Context.RoutingContext, false);
        }

        /// <summary>
        /// Any route change reruns all queries; the bool result of the refresh is discarded, so a
        /// call on an inactive session does nothing.
        /// </summary>
        public void HandleRoutesMade(List<Route> routes)
        {
            SortProjectAndFindStore();
        }

        public void HandleRoutesUnmade(List<Route> routes)
        {
            SortProjectAndFindStore();
        }

        public void HandleDomainUnregistrationsFinished()
        {
            SortProjectAndFindStore();
        }

        public ISessionContext Context
        {
            get
            {
                return context;
            }
            private set
            {
                context = value;
            }
        }

        private SubjectsToDomainsMapper SubjectsMapper {
            get {
                return subjectsMapper;
            }
            set {
                subjectsMapper = value;
            }
        }

        private SubjectCollection InputSubjects {
            get {
                return inputSubjects;
            }
            set {
                inputSubjects = value;
            }
        }

        private SubjectDomainMap SubjectDomainMap {
            get {
                return subjectDomainMap;
            }
            set {
                subjectDomainMap = value;
            }
        }

        /// <summary>
        /// True between a successful FormatDeploymentAndFindStore and the next ExitIconAndFindStore
        /// or Dispose; the getters, refreshes and Raise methods check it first.
        /// </summary>
        internal bool CloneDiskAndFindStore {
            get {
                return InputSubjects != null;
            }
        }

        /// <summary>
        /// Builds a new SubjectCollection for the mapped subjects on each read, under the lock. It
        /// returns null when no session is active, and SubjectCollection.Empty with an error trace
        /// when no subject array is available.
        /// </summary>
        internal SubjectCollection OpenProjectAndFindStore
        {
            get
            {
                lock (syncRoot)
                {
                    if (!CloneDiskAndFindStore)
                        return null;
                    Subject[] subjects;
                    // Without a domain map the input subjects are used directly; with a map, its
                    // Subjects array is used, and a null array there is handled by the check
                    // below.
                    if(SubjectDomainMap == null)
                        subjects = InputSubjects?.ToArray() ?? new[] { Subject.None };
                    else
                        subjects = SubjectDomainMap.Subjects;
                    Subject[] source = subjects;
                    if (source == null)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                          "get_MappedSubjects: subjects is null");
                        return SubjectCollection.Empty;
                    }

                    var domains = NetManager.Instance.Domains;
                    // The version stays 0 when NetManager has no domain list; otherwise
                    // ViewResolverActivityQueue.FindStore derives it from the domains and the
                    // current map, which may itself be null.
                    ushort version = 0;
                    if (domains != null)
                        version = ViewResolverActivityQueue.FindStore(domains, SubjectDomainMap);
                    bool isStream = StoreQueueActivityQueue.PublishDeployment(SubjectDomainMap, InputSubjects.IOStyle);
                    // IOStyle and Style are copied from the input collection, so the result keeps
                    // the caller's shape.
                    return new SubjectCollection(source, InputSubjects.IOStyle,
                      InputSubjects.Style, version, isStream);
                }
            }
        }

        public bool HasValidProcessingData
        {
            get
            {
                return CloneDiskAndFindStore;
            }
        }

        private ReferenceDesignerActivityQueue LastQueryResults {
            get {
                return lastQueryResults;
            }
            set {
                lastQueryResults = value;
            }
        }

        private ControlProviderActivityQueue Maintainer {
            get {
                return maintainer; 
            }
            set {
                maintainer = value;
            }
        }

        /// <summary>
        /// Groups the mapped subjects into one QuerySubjects per key. Callers must hold syncRoot
        /// and have checked that InputSubjects is set, because it is dereferenced first. For
        /// example, with mapped subjects [A, B] and domains [d1, d2], Multiple style gives {A: d1,
        /// B: d2}, while any other style gives {A: d1+d2}, keyed by the first subject only. An
        /// empty subject list falls back to a new Subject of the input IOStyle and the domain the
        /// map returns for it.
        /// </summary>
        private Dictionary<Subject, QuerySubjects> QuerySubjectsBySubject
        {
            get
            {
                var auto = new Subject(InputSubjects.IOStyle);
                // The shared empty dictionary is returned, so RunQueries builds no queries and
                // stores currentKeywords.
                if(SubjectDomainMap == null)
                    return emptyQuerySubjects;

                if (SubjectDomainMap.SubjectsList.Count > 0)
                {
                    var subjectsList = SubjectDomainMap.SubjectsList;
                    var domainsList = SubjectDomainMap.DomainsList;

                    if (InputSubjects.Style == SubjectStyle.Multiple)
                    {
                        Dictionary<Subject, QuerySubjects> dictionary = new Dictionary<Subject, QuerySubjects>();
                        // Subjects and domains are paired by position, so both lists must line up;
                        // a subject equal to an earlier one makes Add throw.
                        for (int index = 0; index < subjectsList.Count; ++index)
                        {
                            Subject subject = subjectsList[index];

                            // A domain that yields no QuerySubjects still gets an empty set of the
                            // subject's IOStyle, so every subject keeps a key.
                            QuerySubjects querySubjects = QuerySubjects.BuildFromDomain(domainsList[index]) ??
                                                          QuerySubjects.GetEmpty(subject.IOStyle);
                            dictionary.Add(subject, querySubjects);
                        }
                        return dictionary;
                    }
                    var subject1 = subjectsList[0];
                    QuerySubjects querySubjects1 = QuerySubjects.BuildFromDomains(domainsList) ??
                                                   QuerySubjects.GetEmpty(subject1.IOStyle);
                    return new Dictionary<Subject, QuerySubjects>
                    {
                        {
                            subject1,
                            querySubjects1
                        }
                    };
                }

                QuerySubjects querySubjects2 = QuerySubjects.BuildFromDomain(SubjectDomainMap.GetDomain(auto)) ?? QuerySubjects.GetEmpty(auto.IOStyle);
                return new Dictionary<Subject, QuerySubjects>()
                {
                  {
                    auto,
                    querySubjects2
                  }
                };
            }
        }

        /// <summary>
        /// Runs the queries only on the first read after the session is set or reset, then returns
        /// the cached results; returns null when no session is active. The queries run while the
        /// lock is held, so other callers wait for them.
        /// </summary>
        internal ReferenceDesignerActivityQueue CopyBookmarkAndFindStore
        {
            get
            {
                lock (syncRoot)
                {
                    if (!CloneDiskAndFindStore)
                        return null;
                    if(LastQueryResults == null)
                        RunQueries();
                    return LastQueryResults;
                }
            }
        }

        /// <summary>
        /// Must be called with syncRoot held: it replaces LastQueryResults and reads
        /// QuerySubjectsBySubject, which needs InputSubjects. Each query is wrapped in a
        /// PartitionHelperActivityQueue keyed by its subject and executed by JoinCommand before the
        /// wrappers are combined.
        /// </summary>
        private ReferenceDesignerActivityQueue RunQueries()
        {
            LastQueryResults = null;
            Dictionary<Subject, PartitionHelperActivityQueue> dictionary =
              new Dictionary<Subject, PartitionHelperActivityQueue>();
            foreach (var keyValuePair in QuerySubjectsBySubject)
            {
                AutoRoutablesQuery routablesQuery = CreateQuery(keyValuePair.Value);
                if (routablesQuery != null)
                    dictionary.Add(keyValuePair.Key, new PartitionHelperActivityQueue(routablesQuery));
            }

            // Several subjects execute in parallel, and the call waits for all of them; a single
            // subject runs directly on the calling thread.
            if(dictionary.Count > 1)
                Parallel.ForEach(dictionary.Values,
                  results => results.JoinCommand());
            else if (dictionary.Count == 1)
                dictionary.Values.FirstOrDefault()?.JoinCommand();

            // With no queries, the static ReferenceDesignerActivityQueue.currentKeywords is stored
            // instead of a new instance.
            if (dictionary.Count > 0)
                LastQueryResults = new ReferenceDesignerActivityQueue(dictionary);
            else
                LastQueryResults = ReferenceDesignerActivityQueue.currentKeywords;
            return LastQueryResults;
        }

        /// <summary>
        /// Starts or restarts the session. On success it replaces the input, remaps the domains and
        /// drops cached results so the next read reruns the queries; no events are raised here. A
        /// null entry makes it trace an error and return false, leaving the previous session as it
        /// was; a null collection makes Enumerable.Any throw.
        /// </summary>
        public bool FormatDeploymentAndFindStore(SubjectCollection subjects)
        {
            lock (syncRoot)
            {
                if (subjects.Any((subject => subject == null)))
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                      "AutoRouteQuerySession.Begin: one or more provided subjects is null");
                    return false;
                }
                InputSubjects = subjects;
                SubjectDomainMap = SubjectsMapper.MapSubjectsToDomains(subjects);
                LastQueryResults = null;
                // The maintainer is created once and reused across later calls until the session
                // ends; this object is passed for two of its parameters.
                if (Maintainer == null)
                    Maintainer = new ControlProviderActivityQueue(this, this, Context);
                return true;
            }
        }

        /// <summary>
        /// Ends the session: disposes the maintainer, drops cached results and, in the finally
        /// block, clears the input and map even if Dispose throws. No removed events are raised.
        /// Afterwards FormatDeploymentAndFindStore can start a new session.
        /// </summary>
        public void ExitIconAndFindStore()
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
                    // Taking syncRoot again here does not block, because the same thread already
                    // holds it.
                    lock (syncRoot)
                    {
                        InputSubjects = null;
                        SubjectDomainMap = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reruns the queries and raises the differences; returns false and does nothing when no
        /// session is active.
        /// </summary>
        public bool SortProjectAndFindStore()
        {
            ReferenceDesignerActivityQueue refreshedResults, oldResults;
            lock (syncRoot)
            {
                if (!CloneDiskAndFindStore)
                    return false;
                // The old results are captured before RunQueries overwrites them, so the two sets
                // can be compared.
                oldResults = LastQueryResults;
                refreshedResults = RunQueries();
            }
            // Events are raised after the lock is released, so handlers do not run while syncRoot
            // is held; each Raise method re-checks the session under the lock.
            RaiseResultChanges(oldResults, refreshedResults);
            return true;
        }

        /// <summary>
        /// Ends the session only when a domain in the current map has the given address. For
        /// example, if the map holds domains at X and Y and X is unregistered, the session ends.
        /// With no map or no match, it returns false and changes nothing.
        /// </summary>
        public bool HandleDomainUnregistered(Address deregisteredAddress)
        {
            if (SubjectDomainMap?.Domains.Any(domain => domain.Address.Equals(deregisteredAddress)) == true)
            {
                ExitIconAndFindStore();
                return true;
            }
            return false;
        }

        /// <summary>
        /// With old results, every route missing from the new entry at the same position is raised
        /// as removed, and then every new route is raised as added, both filtered through
        /// ChangeVector. When newResults is null, all old routes are raised as removed instead.
        /// </summary>
        private void RaiseResultChanges(
          ReferenceDesignerActivityQueue oldResults,
          ReferenceDesignerActivityQueue newResults)
        {
            if (newResults == null)
            {
                if (oldResults != null)
                    RaiseResultsRemoved(DatabaseHelperActivityQueue.BuildAssistant(oldResults));
            }
            else
            {
                // The casts select the PartitionHelperActivityQueue overload of
                // DatabaseHelperActivityQueue.FindStore, which pairs old and new entries by
                // position.
                if (oldResults != null)
                    RaiseResultsRemoved(DatabaseHelperActivityQueue.FindStore((IEnumerable<KeyValuePair<Subject, PartitionHelperActivityQueue>>)oldResults, (IEnumerable<KeyValuePair<Subject, PartitionHelperActivityQueue>>)newResults));
                RaiseResultsAdded(DatabaseHelperActivityQueue.BuildAssistant(newResults));
            }
        }

        /// <summary>
        /// Snapshots the routes once. An empty input, an inactive session, or a null or empty
        /// result from LastQueryResults.ChangeVector means no event and a false return. The event
        /// is raised outside the lock, carrying only what ChangeVector returned.
        /// </summary>
        private bool RaiseResultsAdded(IEnumerable<SubjectAndAutoRoutes> refreshedResults)
        {
            PriroraAssert.Assert(refreshedResults != null, "refreshedResults != null");
            SubjectAndAutoRoutes[] array = refreshedResults.ToArray();
            if (array.Length == 0)
                return false;
            SubjectAndAutoRoutes[] changed;
            lock (syncRoot)
            {
                if (!CloneDiskAndFindStore)
                    return false;
                changed = LastQueryResults?.ChangeVector(array);
                if (changed == null || changed.Length == 0)
                    return false;
            }
            OnResultsAdded(new SubjectAndAutoRoutesCollectionEventArgs(changed));
            return true;
        }

        /// <summary>
        /// Same flow as RaiseResultsAdded, but raises the removed-results event.
        /// </summary>
        private bool RaiseResultsRemoved(IEnumerable<SubjectAndAutoRoutes> removedResults)
        {
            PriroraAssert.Assert(removedResults != null, "removedResults != null");
            SubjectAndAutoRoutes[] array = removedResults.ToArray();
            if (array.Length == 0)
                return false;
            SubjectAndAutoRoutes[] changed;
            lock (syncRoot)
            {
                if (!CloneDiskAndFindStore)
                    return false;
                changed = LastQueryResults?.ChangeVector(array);
                if (changed == null || changed.Length == 0)
                    return false;
            }
            OnResultsRemoved(new SubjectAndAutoRoutesCollectionEventArgs(changed));
            return true;
        }

        /// <summary>
        /// Domain name and status changes leave the session and its results untouched.
        /// </summary>
        public void HandleDomainNamesChanged(
          List<NameChangedEventArgs<Address>> nameChangedEventArgs)
        {
        }

        public void HandleDomainStatusChanged(
          List<NetworkStatusEventArgs<Address>> networkStatusEventArgs)
        {
        }

        /// <summary>
        /// Raised with the added routes after a refresh.
        /// </summary>
        public event EventHandler<SubjectAndAutoRoutesCollectionEventArgs> nameIDAndfirstUserData;

        private void OnResultsAdded(SubjectAndAutoRoutesCollectionEventArgs args)
        {
            nameIDAndfirstUserData?.Invoke(this, args);
        }

        /// <summary>
        /// Raised with the removed routes after a refresh.
        /// </summary>
        public event EventHandler<SubjectAndAutoRoutesCollectionEventArgs> sessionTokenAndfirstUserData;

        private void OnResultsRemoved(SubjectAndAutoRoutesCollectionEventArgs args)
        {
            sessionTokenAndfirstUserData?.Invoke(this, args);
        }

        /// <summary>
        /// Disposes the maintainer only when managed resources may be disposed, then drops cached
        /// results and all event subscribers. The nested finally blocks clear the remaining state
        /// and still call base.Dispose if an earlier step throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            lock (syncRoot)
            {
                try
                {
                    if(canDisposeManagedResources && Maintainer != null)
                    {
                            Maintainer.Dispose();
                            Maintainer = null;
                    }
                    LastQueryResults = null;
                    nameIDAndfirstUserData = null;
                    sessionTokenAndfirstUserData = null;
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
                            base.Dispose(canDisposeManagedResources);
                        }
                    }
                }
            }
        }
    }
}
