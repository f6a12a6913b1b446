/*
 * Answers manual-routing queries for one session. ResolveCommandAndReplaceDomain builds a
 * ManualRoutablesQuery from the session's grouping mode, scope, layers, tags, signals and optional
 * group names. The two result overrides collect routed or unrouted outcomes for the last query's
 * subjects. Collection fans out with Parallel.ForEach over the last query results, with one
 * ResultCollector shared by all workers that appends per-subject results to two lists under locks.
 * The order of entries in those lists therefore depends on thread scheduling.
 */
namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.SolraLor.Querying;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
	using PRIRORA.RoutingEngine.ClientServices.Subjects;
	using PRIRORA.UtilsLib;

	internal sealed class DomainManagerDirectoryManager : ComponentResolverDirectoryManager
    {
		/// <summary>
		/// groupNamesSpecifier may be null; only context and subjectsMapper are asserted.
		/// </summary>
		internal DomainManagerDirectoryManager(ISessionContext context, int id, SubjectsToDomainsMapper subjectsMapper, ISpecifiesGroupNames groupNamesSpecifier) : base(context, id, subjectsMapper)
        {
            PriroraAssert.Assert(context != null, "context != null");
            PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");

            this.groupNamesSpecifier = groupNamesSpecifier;
        }

        /// <summary>
        /// The routed path serves NavigateFunction and the unrouted path serves FindStream; both
        /// share CollectResults.
        /// </summary>
        protected override List<SubjectAndQueryResults> NavigateFunctionAndReplaceDomain(IEnumerable<Route> routes, out List<SubjectAndQueryResults> nonSubjectResults) => CollectResults(routes, true, out nonSubjectResults);

        protected override List<SubjectAndQueryResults> FindStreamAndReplaceDomain(IEnumerable<Route> routes, out List<SubjectAndQueryResults> nonSubjectResults) => CollectResults(routes, false, out nonSubjectResults);

        private List<SubjectAndQueryResults> CollectResults(IEnumerable<Route> routes, bool routed, out List<SubjectAndQueryResults> nonSubjectResults)
        {
            var collector = new ResultCollector();
            collector.owner = this;
            collector.routed = routed;
            collector.routes = routes;

            var lastResults = LastQueryResults.ConnectToolbox;
            // Each capacity equals the number of last-query entries, the most either list can
            // hold, since a subject adds at most one entry to each.
            collector.subjectResults = new List<SubjectAndQueryResults>(lastResults.Count);
            collector.nonSubjectResults = new List<SubjectAndQueryResults>(lastResults.Count);

            // Collect runs concurrently for each entry, so the shared lists are guarded by locks
            // inside it; both lists are complete once ForEach returns.
            Parallel.ForEach(lastResults, collector.Collect);

            // The non-subject list is copied into a new list, while the subject list is returned
            // as built.
            nonSubjectResults = new List<SubjectAndQueryResults>(collector.nonSubjectResults);
            return collector.subjectResults;
        }

        protected override Query ResolveCommandAndReplaceDomain(QuerySubjects subjects)
        {
            // Group names are copied into a new set, or an empty set is used when the specifier or
            // its name list is null.
            var query = new ManualRoutablesQuery(subjects, Context.RoutingContext)
            {
                GroupingMode = GroupingMode,
                Filters =
                {
                    GroupNames = groupNamesSpecifier?.GroupNames == null ? new HashSet<string>() : new HashSet<string>(groupNamesSpecifier.GroupNames),
                    AddressingScope = AddressingScope,
                    LayerFilter = Layers,
                    TagFilters = TagFilters
                }
            };

            // When the session's Signals is None, CarriedSignals is left at the query's initial
            // value.
            if(Signals != PRIRORA.SolraLor.Signals.None)
            {
                query.Filters.CarriedSignals = Signals;
            }

            return query;
        }

        private readonly ISpecifiesGroupNames groupNamesSpecifier;

        /// <summary>
        /// Carries the per-call inputs and the shared output lists into the Parallel.ForEach
        /// delegate; each CollectResults call creates one instance.
        /// </summary>
        private sealed class ResultCollector
        {
            public DomainManagerDirectoryManager owner;
            public bool routed;
            public IEnumerable<Route> routes;
            public List<SubjectAndQueryResults> subjectResults;
            public List<SubjectAndQueryResults> nonSubjectResults;

            internal void Collect(KeyValuePair<Subject, PageTokenDirectoryManager> entry)
            {
                var subject = entry.Key;
                var id = entry.Value.Id;

                var subjectRouteResults = new List<RoutingQueryResult>();
                var nonSubjectRouteResults = new List<RoutingQueryResult>();

                // An entry contributes nothing if its subject is null, if there is no
                // SubjectDomainMap, or if the map has no domain for the subject.
                if(null == subject)
                {
                    return;
                }

                var domain = owner.SubjectDomainMap?.GetDomain(subject);

                if(null == domain)
                {
                    return;
                }

                // For each route, results are gathered for both the subject side and the
                // non-subject side. The routed case uses the UpdateResults calls, and the unrouted
                // case uses the UpdateDomainsUnrouted calls.
                if(routed)
                {
                    foreach(var route in routes)
                    {
                        subjectRouteResults.AddRange(entry.Value.UpdateResultsForSubjectRoute(route, domain));
                        nonSubjectRouteResults.AddRange(entry.Value.UpdateResultsForNonSubjectRoute(route, domain));
                    }
                }
                else
                {
                    foreach(var route in routes)
                    {
                        subjectRouteResults.AddRange(entry.Value.UpdateDomainsUnroutedFromSubject(route, domain));
                        nonSubjectRouteResults.AddRange(entry.Value.UpdateDomainsUnroutedFromNonSubject(route, domain));
                    }
                }

                // A subject is added to a list, tagged with the entry's Id, only when it produced
                // at least one result for that side.
                if(subjectRouteResults.Count != 0)
                {
                    lock(subjectResults)
                    {
                        subjectResults.Add(new SubjectAndQueryResults(subject,subjectRouteResults.ToArray(), id));
                    }
                }

                if(nonSubjectRouteResults.Count != 0)
                {
                    lock(nonSubjectResults)
                    {
                        nonSubjectResults.Add(new SubjectAndQueryResults(subject,nonSubjectRouteResults.ToArray(), id));
                    }
                }
            }
        }
    }
}
