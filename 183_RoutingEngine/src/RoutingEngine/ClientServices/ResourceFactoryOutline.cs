/*
 * Extends the base query session with manual routables queries, a static registry of open sessions
 * by Id, and per-route result collection. A session adds itself to sessionsById in
 * DeployMemoryAndReplacePage and removes itself in UncheckAssemblyAndReplacePage, and
 * SplitDriveAndReplacePage snapshots the input subjects of every registered session. When routes
 * are made or unmade, CollectQueryResults walks the cached queries in parallel and asks each one
 * for results per route. It returns these split into subject results and domain results.
 */
namespace RoutingEngine.ClientServices
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Querying;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PRIRORA.UtilsLib;

    internal sealed class
        ResourceFactoryOutlineAttribute
        : BitmapStreamOutlineAttribute
    {
        /// <summary>
        /// May be null; FreePageAndReplacePage then filters with an empty set of group names.
        /// </summary>
        private readonly ISpecifiesGroupNames
            groupNamesSource;

        /// <summary>
        /// Only context and subjectsMapper are asserted; groupNames may be null.
        /// </summary>
        internal
            ResourceFactoryOutlineAttribute(
            ISessionContext context,
            int id,
            SubjectsToDomainsMapper subjectsMapper,
            ISpecifiesGroupNames groupNames) : base(
            context, id,
            subjectsMapper)
        {
            PriroraAssert.Assert(context != null,
                "context != null");
            PriroraAssert.Assert(subjectsMapper != null,
                "subjectsMapper != null");
            groupNamesSource = groupNames;
        }

        /// <summary>
        /// Static lock shared by all instances; it guards sessionsById only, not any session's own
        /// state.
        /// </summary>
        private static readonly object sessionsLock =
            new object();
        /// <summary>
        /// Registry of open sessions keyed by Id; registering twice with the same Id keeps only the
        /// later session, and removal by Id drops whichever session is registered under it.
        /// </summary>
        private static readonly
            Dictionary
                <int, ResourceFactoryOutlineAttribute>
            sessionsById =
                new Dictionary
                    <int,
                        ResourceFactoryOutlineAttribute
                    >();
        /// <summary>
        /// Copies the registry under sessionsLock into a new dictionary, so callers can enumerate
        /// it while sessions open and close; for example, open sessions 1 and 2 give two entries
        /// with their current input subjects.
        /// </summary>
        internal static Dictionary
            <int, SubjectCollection>
            SplitDriveAndReplacePage
        {
            get
            {
                var subjectsByQueryId =
                    new Dictionary
                        <int, SubjectCollection>();
                lock (sessionsLock)
                {
                    foreach (var keyValuePair in
                        sessionsById)
                    {
                        subjectsByQueryId[keyValuePair.Key] =
                            keyValuePair.Value
                                .InputSubjects;
                    }
                }
                return subjectsByQueryId;
            }
        }

        /// <summary>
        /// Route-made path: passes true so each query is asked through BuildSelection and
        /// UpdateToolbar, or CopyControl when the subject has no domain.
        /// </summary>
        protected override List
            <SubjectAndQueryResults>
            BuildAndReplacePage(
            IEnumerable<Route> routes,
            out
                List
                    <SubjectAndQueryResults> additionalResults)
        {
            return CollectQueryResults(routes, true,
                out additionalResults);
        }

        /// <summary>
        /// Route-unmade path: passes false so each query is asked through ChangeVector and
        /// FormatOutline, or RemovePlugin when the subject has no domain.
        /// </summary>
        protected override List
            <SubjectAndQueryResults>
            RebuildDeploymentAndReplacePage(
            IEnumerable<Route> routes,
            out
                List
                    <SubjectAndQueryResults> additionalResults)
        {
            return CollectQueryResults(routes, false,
                out additionalResults);
        }

        /// <summary>
        /// Requires LastQueryResults to be non-null. Each query entry produces at most one entry in
        /// each list. For example, two made routes and a subject with a domain call BuildSelection
        /// and UpdateToolbar twice each, and each result set is concatenated into a single
        /// SubjectAndQueryResults tagged with the query's id.
        /// </summary>
        private List
            <SubjectAndQueryResults>
            CollectQueryResults(
            IEnumerable<Route> routes,
            bool routesMade,
            out List<SubjectAndQueryResults>
                additionalResults)
        {
            var results =
                new List<SubjectAndQueryResults>(
                    LastQueryResults.ShowNetwork.Count);
            var domainResults =
                new List<SubjectAndQueryResults>(
                    LastQueryResults.ShowNetwork.Count);
            Parallel.ForEach(
                LastQueryResults.ShowNetwork,
                nextQuery =>
                {
                    var subject = nextQuery.Key;
                    ulong queryId =
                        nextQuery.Value.Id;
                    var subjectResults =
                        new List<RoutingQueryResult>();
                    var subjectDomainResults =
                        new List<RoutingQueryResult>();
                    // Entries with a null subject add nothing to either list.
                    if (subject == null)
                    {
                        return;
                    }

                    Domain domain =
                        SubjectDomainMap?.GetDomain(
                            subject);
                    if (routesMade)
                    {
                        if (domain != null)
                        {
                            foreach (var route in routes)
                            {
                                subjectResults.AddRange(
                                    nextQuery.Value.BuildSelection(
                                        route, domain));
                                subjectDomainResults.AddRange(
                                    nextQuery.Value.UpdateToolbar(
                                        route, domain));
                            }
                        }
                        else
                        {
                            foreach (var route in routes)
                            {
                                subjectResults.AddRange(
                                    nextQuery.Value.CopyControl(route));
                            }
                        }
                    }
                    else
                    {
                        if (domain != null)
                        {
                            foreach (var route in routes)
                            {
                                subjectResults.AddRange(
                                    nextQuery.Value.ChangeVector(route,
                                        domain));
                                subjectDomainResults.AddRange(
                                    nextQuery.Value.FormatOutline(route,
                                        domain));
                            }
                        }
                        else
                        {
                            foreach (var route in routes)
                            {
                                subjectResults.AddRange(
                                    nextQuery.Value.RemovePlugin(route));
                            }
                        }
                    }

                    // The lists are shared by the parallel workers, so each Add is locked; the
                    // order of entries across subjects is therefore not fixed.
                    if (subjectResults.Count > 0)
                    {
                        lock (results)
                        {
                            results.Add(
                                new SubjectAndQueryResults(
                                    subject,
                                    subjectResults.ToArray(),
                                    queryId));
                        }
                    }
                    if (subjectDomainResults.Count > 0)
                    {
                        lock (domainResults)
                        {
                            domainResults.Add(
                                new SubjectAndQueryResults(
                                    subject,
                                    subjectDomainResults.ToArray(),
                                    queryId));
                        }
                    }
                });
            // Domain results go out through the out parameter as a copy, separate from the subject
            // results that are returned.
            additionalResults = new List<SubjectAndQueryResults>(
                domainResults);
            return results;
        }

        /// <summary>
        /// Copies the session's grouping mode, addressing scope, layers and tag filters into a new
        /// manual query. Group names are copied into a new HashSet, so later changes to the source
        /// do not affect this query.
        /// </summary>
        protected override Query FreePageAndReplacePage(
            QuerySubjects querySubjects)
        {
            var query = new ManualRoutablesQuery(querySubjects,
                Context.RoutingContext)
            {
                GroupingMode = GroupingMode,
                Filters =
                {
                    GroupNames =
                        groupNamesSource?.
                        GroupNames ==
                        null
                            ? new HashSet<string>()
                            : new HashSet<string>(
                                groupNamesSource.
                                GroupNames),
                            AddressingScope = AddressingScope,
                    LayerFilter = Layers,
                    TagFilters = TagFilters
                }
            };
            // CarriedSignals is left at the query's default unless the session has signals set.
            if (Signals != PRIRORA.SolraLor.Signals.NoSignals)
            {
                query.Filters.CarriedSignals = Signals;
            }
            return query;
        }

        /// <summary>
        /// Registers before calling the base class, so the session is listed under its Id even if
        /// the base returns false.
        /// </summary>
        public
            override bool DeployMemoryAndReplacePage(
            SubjectCollection subjects)
        {
            TraceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose, 0,
                "ManualRoutingQuerySession.Begin");
            lock (sessionsLock)
            {
                sessionsById[Id] =
                    this;
            }
            return base.DeployMemoryAndReplacePage(subjects);
        }

        /// <summary>
        /// Unregisters before the base cleanup, so SplitDriveAndReplacePage no longer lists this
        /// session while its state is being cleared.
        /// </summary>
        public override void UncheckAssemblyAndReplacePage()
        {
            TraceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose, 0,
                "ManualRoutingQuerySession.End");
            lock (sessionsLock)
            {
                sessionsById.Remove(Id);
            }
            base.UncheckAssemblyAndReplacePage();
        }
    }
}
