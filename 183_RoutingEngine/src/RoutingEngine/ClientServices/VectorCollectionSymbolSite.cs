using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Live query session over the routing network. One lock, mLock, guards the session state.
    /// Results are rebuilt under the lock, but listeners are raised outside it.
    /// </summary>
    internal sealed class VectorCollectionSymbolSite : PRIRORA.UtilsLib.DisposableObject, PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance.IHandlesRoutingServerUpdates, PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance.IHandlesUpdates, PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance.IHandlesDomainManagerUpdates
    {
        private ISessionContext mContext;

        private SubjectsToDomainsMapper mSubjectsMapper;

        private SubjectCollection mInputSubjects;

        private SubjectDomainMap mSubjectDomainMap;

        private ActionListSymbolSite mLastQueryResults;

        private ConnectionDictionarySymbolSite mMaintainer;

        private readonly object mLock = new object();

        #region Construction

        internal VectorCollectionSymbolSite(ISessionContext sessionContext)
        {
            PriroraAssert.Assert(sessionContext != null, "sessionContext != null");
            Context = sessionContext;
            SubjectsMapper = new AutoRoutingSubjectsToDomainsMapper(sessionContext);
        }

        #endregion

        #region Static methods and fields

        private static readonly SeverityTraceSource sTraceSource = new SeverityTraceSource("AutoRouteQuerySession");

        #endregion

        #region Methods

        private AutoRoutablesQuery BuildQuery(QuerySubjects querySubjects)
        {
            return new AutoRoutablesQuery(querySubjects, Context.RoutingContext, false);
        }

        public void HandleRoutesMade(List<Route> routes)
        {
            BuildVectorAndSaveStream();
        }

        public void HandleRoutesUnmade(List<Route> routes)
        {
            BuildVectorAndSaveStream();
        }

        public void HandleDomainUnregistrationsFinished()
        {
            BuildVectorAndSaveStream();
        }

        #endregion

        #region " PROPERTIES "

        public ISessionContext Context
        {
            get { return mContext; }
            private set { mContext = value; }
        }

        private SubjectsToDomainsMapper SubjectsMapper
        {
            get
            {
                return mSubjectsMapper;
            }
            set { mSubjectsMapper = value; }
        }

        private SubjectCollection InputSubjects
        {
            get
            {
                return mInputSubjects;
            }
            set { mInputSubjects = value; }
        }

        private SubjectDomainMap SubjectDomainMap
        {
            get { return mSubjectDomainMap; }
            set { mSubjectDomainMap = value; }
        }

        internal bool LoadServerAndSaveStream
        {
            get { return InputSubjects != null; }
        }

        internal SubjectCollection SelectSelectionAndSaveStream
        {
            get
            {
                lock (mLock)
                {
                    if (!LoadServerAndSaveStream)
                    {
                        return null;
                    }

                    Subject[] subjects;
                    if (SubjectDomainMap == null)
                    {
                        // The map is null here, so the session's own input subjects are reported
                        // as they stand. If there are none, the single Subject.None stands in for
                        // them.
                        SubjectCollection inputSubjectsCopy = InputSubjects;
                        subjects = inputSubjectsCopy?.ToArray();
                        if (subjects == null)
                        {
                            subjects = new[] { Subject.None };
                        }
                    }
                    else
                    {
                        subjects = SubjectDomainMap.Subjects;
                    }

                    // Guard for a mapper that returns a map with no subject array. A trace entry
                    // and an empty collection are given instead of throwing.
                    if (subjects == null)
                    {
                        sTraceSource.TraceEvent(TraceEventType.Error,
                                  0, "get_MappedSubjects: subjects is null");
                        return SubjectCollection.Empty;
                    }

                    DomainsManager domainsManager = NetManager.Instance.Domains;
                    // With no domains manager, the mapped count is zero and no lookup is done.
                    ushort mappedSubjectsCount = domainsManager == null
                            ? (ushort)0
                            : DockingPaneServiceSymbolSite.SaveStream(domainsManager, SubjectDomainMap);
                    // Reached only when LoadServerAndSaveStream holds, so InputSubjects is known
                    // to be non-null here.
                    bool nullSubjectsWereUsed = ImageServiceSymbolSite.TogglePlugin(SubjectDomainMap, InputSubjects.IOStyle);

                    return new SubjectCollection(subjects, InputSubjects.IOStyle, InputSubjects.Style,
                                                 mappedSubjectsCount, nullSubjectsWereUsed,
                                                 GroupingMode.ByCompatibilityStyleByAndByStyle);
                }
            }
        }

        /// <summary>
        /// Indicates whether we should use our logic for querying and results processing,
        /// or do "nothing" and respond with empty results for every query and for every results update.
        /// </summary>
        public bool HasValidProcessingData
        {
            get
            {
                return LoadServerAndSaveStream;
            }
        }

        private ActionListSymbolSite LastQueryResults
        {
            get { return mLastQueryResults; }
            set { mLastQueryResults = value; }
        }

        private ConnectionDictionarySymbolSite Maintainer
        {
            get { return mMaintainer; }
            set { mMaintainer = value; }
        }

        /// <summary>
        /// Builds one query input per subject. The mode depends on the map and the style. With no
        /// map, a single default subject gets an empty query. With ByCompatibilityStyle, every
        /// subject gets its own domain. In any other style, all domains are merged under the first
        /// subject. With an empty subject list, the default subject's domain is used. Callers must
        /// hold mLock and must have non-null InputSubjects.
        /// </summary>
        private Dictionary<Subject, QuerySubjects> QuerySubjectsBySubject
        {
            get
            {
                Subject defaultSubject = new Subject(InputSubjects.IOStyle);
                if (SubjectDomainMap == null)
                {
                    return new Dictionary<Subject, QuerySubjects>() { { defaultSubject, QuerySubjects.GetEmpty(defaultSubject.IOStyle) } };
                }
                if (SubjectDomainMap.SubjectsList.Count > 0)
                {
                    List<Subject> subjects = SubjectDomainMap.SubjectsList;
                    List<Domain> domains = SubjectDomainMap.DomainsList;
                    if (InputSubjects.Style == SubjectStyle.ByCompatibilityStyle)
                    {
                        Dictionary<Subject, QuerySubjects> subjectQueryResults = new Dictionary<Subject, QuerySubjects>();
                        for (int i = 0; i < subjects.Count; i++)
                        {
                            Subject subject = subjects[i];
                            // SubjectsList and DomainsList are paired by index, so both lists must
                            // be the same length. A domain that yields no query falls back to an
                            // empty query, so every subject still gets an entry.
                            QuerySubjects querySubjects = QuerySubjects.BuildFromDomain(domains[i])
                                    ?? QuerySubjects.GetEmpty(subject.IOStyle);
                            subjectQueryResults.Add(subject, querySubjects);
                        }
                        return subjectQueryResults;
                    }
                    else
                    {
                        Subject firstSubject = subjects[0];
                        QuerySubjects querySubjects = QuerySubjects.BuildFromDomains(domains)
                                ?? QuerySubjects.GetEmpty(firstSubject.IOStyle);

                        return new Dictionary<Subject, QuerySubjects>() { { firstSubject, querySubjects } };
                    }
                }
                else
                {
                    QuerySubjects querySubjects = QuerySubjects.BuildFromDomain(SubjectDomainMap.GetDomain(defaultSubject))
                            ?? QuerySubjects.GetEmpty(defaultSubject.IOStyle);

                    return new Dictionary<Subject, QuerySubjects>() { { defaultSubject, querySubjects } };
                }
            }
        }

        internal ActionListSymbolSite SortToolboxAndSaveStream
        {
            get
            {
                // The results are built lazily, on the first read after Begin or after a reset.
                // The lock keeps two readers from rebuilding at the same time.
                lock (mLock)
                {
                    if (!LoadServerAndSaveStream)
                    {
                        return null;
                    }

                    if (LastQueryResults == null)
                    {
                        RebuildQueryResults();
                    }

                    return LastQueryResults;
                }
            }
        }

        /// <summary>
        /// Callers must hold mLock. The previous results are cleared first, so a failed rebuild
        /// leaves null behind rather than stale data. The result is null when no query could be
        /// built.
        /// </summary>
        private ActionListSymbolSite RebuildQueryResults()
        {
            LastQueryResults = null;
            Dictionary<Subject, ActivatorProviderSymbolSite> querysDictionary = new Dictionary<Subject, ActivatorProviderSymbolSite>();

            foreach (KeyValuePair<Subject, QuerySubjects> pair in QuerySubjectsBySubject)
            {
                AutoRoutablesQuery query = BuildQuery(pair.Value);
                if (query != null)
                {
                    querysDictionary.Add(pair.Key, new ActivatorProviderSymbolSite(query));
                }
            }

            // Several subjects are run in parallel. A single one runs on the calling thread.
            if (querysDictionary.Count > 1)
            {
                Parallel.ForEach(querysDictionary.Values, queryHolder => queryHolder.DisposeFunction());
            }
            else
            {
                // When the dictionary is empty, FirstOrDefault yields null and this call throws.
                querysDictionary.Values.FirstOrDefault().DisposeFunction();
            }

            if (querysDictionary.Count > 0)
            {
                LastQueryResults = new ActionListSymbolSite(querysDictionary);
            }

            return LastQueryResults;
        }

        #endregion

        public bool OpenWindowAndSaveStream(SubjectCollection subjects)
        {
            lock (mLock)
            {
                // Any null subject rejects the whole call and leaves the current state untouched.
                if (subjects.Any(subject => subject == null))
                {
                    sTraceSource.TraceEvent(TraceEventType.Error, 0, "AutoRouteQuerySession.Begin: one or more provided subjects is null");
                    return false;
                }
                InputSubjects = subjects;
                // Mapping happens under the lock, together with the reset of the cached results. A
                // later read therefore rebuilds against the new map.
                SubjectDomainMap = SubjectsMapper.MapSubjectsToDomains(subjects);
                LastQueryResults = null;
                // The maintainer is created once per active session. Calling Begin again reuses
                // it.
                if (Maintainer == null)
                {
                    Maintainer = new ConnectionDictionarySymbolSite(this, this, Context);
                }

                return true;
            }
        }

        /// <summary>
        /// Ends the session. The maintainer is disposed, and its update callbacks stop with it. The
        /// subjects are cleared in the finally block, so the session counts as inactive even if
        /// Dispose throws. The inner lock re-enters the same monitor, which C# locks permit.
        /// </summary>
        public void IncreaseMenuAndSaveStream()
        {
            lock (mLock)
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
                    #region " finally Δ "

                    lock (mLock)
                    {
                        InputSubjects = null;
                        SubjectDomainMap = null;
                    }

                    #endregion

                }
            }
        }

        /// <summary>
        /// The old results are captured and the new ones rebuilt under the lock. Listeners are then
        /// raised outside it, so their handlers can call back into the session without holding
        /// mLock. Returns false when no session is active.
        /// </summary>
        public bool BuildVectorAndSaveStream()
        {
            ActionListSymbolSite removedResults;
            ActionListSymbolSite refreshedResults;

            lock (mLock)
            {
                if (!LoadServerAndSaveStream)
                {
                    return false;
                }
                removedResults = LastQueryResults;
                refreshedResults = RebuildQueryResults();
            }
            RaiseResultChanges(removedResults, refreshedResults);
            return true;
        }

        /// <summary>
        /// Ends the session only when the departing address belongs to one of its mapped domains.
        /// Reads SubjectDomainMap without taking mLock.
        /// </summary>
        public bool HandleDomainUnregistered(Address deregisteredAddress)
        {
            if (SubjectDomainMap?.Domains.Any(domain => domain.Address.Equals(deregisteredAddress)) == true)
            {
                IncreaseMenuAndSaveStream();
                return true;
            }

            return false;
        }

        #region helpers

        private void RaiseResultChanges(ActionListSymbolSite removedResults, ActionListSymbolSite refreshedResults)
        {
            // A null rebuild means there are no current results. Everything that was there before
            // is reported as removed, and there is nothing to report as added.
            if (refreshedResults == null) //i.e. Maintainer was disposed
            {
                if (removedResults != null)
                {
                    RaiseRemovedResults(QueueCollectionSymbolSite.ChangeMemory(removedResults));
                }
                return;
            }

            if (removedResults != null)
            {
                // Only the difference between the old and new results is reported as removed.
                // After that, the full refreshed set is reported.
                RaiseRemovedResults(QueueCollectionSymbolSite.SaveStream(removedResults, refreshedResults));
            }
            RaiseRefreshedResults(QueueCollectionSymbolSite.ChangeMemory(refreshedResults));
        }

        private bool RaiseRefreshedResults(IEnumerable<SubjectAndAutoRoutes> results)
        {
            PriroraAssert.Assert(results != null, "refreshedResults != null");

            SubjectAndAutoRoutes[] refreshedResults = results.ToArray();
            if (refreshedResults.Length == 0)
            {
                return false;
            }

            SubjectAndAutoRoutes[] filteredresults;
            
            // The session may have ended since the rebuild. The check is repeated under the lock,
            // and the results are filtered against the current LastQueryResults before listeners
            // are raised.
            lock (mLock)
            {
                if (!LoadServerAndSaveStream)
                {
                    return false; //has lost queries - can't return results.
                }

                filteredresults = LastQueryResults?.DisconnectBitmap(refreshedResults);
                if (filteredresults == null || filteredresults.Length == 0)
                {
                    return false;
                }
            }

            OnResultsRefreshed(new SubjectAndAutoRoutesCollectionEventArgs(filteredresults));
            return true;
        }

        private bool RaiseRemovedResults(IEnumerable<SubjectAndAutoRoutes> results)
        {
            PriroraAssert.Assert(results != null, "removedResults != null");

            SubjectAndAutoRoutes[] removedResults = results.ToArray();
            if (removedResults.Length == 0)
            {
                return false;
            }


            SubjectAndAutoRoutes[] filteredresults;
            
            lock (mLock)
            {
                if (!LoadServerAndSaveStream)
                {
                    return false; //has lost queries - can't return results.
                }

                filteredresults = LastQueryResults?.DisconnectBitmap(removedResults);
                if (filteredresults == null || filteredresults.Length == 0)
                {
                    return false;
                }
            }

            OnResultsRemoved(new SubjectAndAutoRoutesCollectionEventArgs(filteredresults));
            return true;
        }

        #endregion
        #region " AutoRoutingQuerySession_IHandlesDomainManagerUpdates "
        public void HandleDomainNamesChanged(List<NameChangedEventArgs<Address>> nameChangedEventArgs)
        {
            
        }

        public void HandleDomainStatusChanged(List<NetworkStatusEventArgs<Address>> networkStatusEventArgs)
        {
            
        }
        #endregion
        #region Events

        public event EventHandler<SubjectAndAutoRoutesCollectionEventArgs> propStoreLengthAndoptionsCache;

        private void OnResultsRefreshed(SubjectAndAutoRoutesCollectionEventArgs args)
        {
            propStoreLengthAndoptionsCache?.Invoke(this, args);
        }

        public event EventHandler<SubjectAndAutoRoutesCollectionEventArgs> reasonCollectionAndoptionsCache;

        private void OnResultsRemoved(SubjectAndAutoRoutesCollectionEventArgs args)
        {
            reasonCollectionAndoptionsCache?.Invoke(this, args);
        }


        #endregion

        #region " Disposable "

        protected override void Dispose(bool canDisposeManagedResources)
        {
            lock (mLock)
            {
                try
                {
                    if (canDisposeManagedResources && Maintainer != null)
                    {
                        Maintainer.Dispose();
                        Maintainer = null;
                    }
                    LastQueryResults = null;
                    // Listeners are dropped so that disposal keeps no subscribers reachable.
                    propStoreLengthAndoptionsCache = null;
                    reasonCollectionAndoptionsCache = null;
                }
                finally
                {
                    #region " finally Δ "

                    // Nested finally blocks make sure the state is cleared and base.Dispose still
                    // runs even if disposing the maintainer throws.
                    lock (mLock)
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

                    #endregion
                }
            }
        }

        #endregion
    }
}
