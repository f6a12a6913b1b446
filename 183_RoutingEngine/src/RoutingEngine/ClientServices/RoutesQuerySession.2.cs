/*
 * Query session for routes: it builds RoutesQuery objects over the router and, when routes change,
 * works out which cached results each subject needs updated. NavigateFunctionAndReplaceDomain
 * keeps, for each subject, only the changed routes that use the subject's domain address. It pairs
 * each such route with the first cached result whose most nested tree node address the route also
 * uses. FindStreamAndReplaceDomain ignores the changed routes and defers to
 * TestTreeNodeAndReplaceDomain.
 */
using System.Collections.Generic;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.SolraLor.Querying;

namespace RoutingEngine.ClientServices
{
    internal sealed class RoutesQuerySession : ComponentResolverDirectoryManager
    {
        #region Constructor

        internal RoutesQuerySession(PRIRORA.RoutingEngine.ClientServices.ISessionContext context, int id, PRIRORA.RoutingEngine.ClientServices.Subjects.SubjectsToDomainsMapper mapper)
            : base(context, id, mapper)
        {
        }

        #endregion

        #region Public Members

        protected override Query ResolveCommandAndReplaceDomain(QuerySubjects subjects)
        {
            return new RoutesQuery(subjects, Context.RoutingContext);
        }

        protected override List<SubjectAndQueryResults> NavigateFunctionAndReplaceDomain(IEnumerable<PRIRORA.RoutingEngine.Route> changedRoutes, out List<SubjectAndQueryResults> additionalResults)
        {
            // additionalResults is always null from this session.
            additionalResults = null;

            Dictionary<Subject, RoutingQueryResult[]> sourceResults = JoinDriveAndReplaceDomain();

            // Null, not an empty list, is returned when the cached results or the subject map is
            // missing; an empty list means no subject matched.
            if (sourceResults == null || SubjectDomainMap == null)
            {
                return null;
            }

            //NOTE: Need to resolve the routes up front because it will be more expensive to call SubjectToDomainMapper.RouteIncludesSubjectDomain for and unknown subject every time, and the Route will always yield its Domains before having to go to the servers.
            //Additionally, we do not want to call SubjectToDomainMapper.RouteIncludesSubjectDomain if we don't have any SourceResults.
            PRIRORA.RoutingEngine.Route[] routes = changedRoutes.ToArrayCopy();
            List<SubjectAndQueryResults> executeSteps = new List<SubjectAndQueryResults>();

            foreach (Subject subject in SubjectDomainMap.Subjects)
            {
                // Subjects without cached results are skipped.
                if (sourceResults.TryGetValue(subject, out RoutingQueryResult[] results))
                {
                    SubjectAndQueryResults subjectResults = CreateSubjectResults(routes, subject, results);

                    if (subjectResults != null)
                    {
                        executeSteps.Add(subjectResults);
                    }
                }
            }

            return executeSteps;
        }

        private SubjectAndQueryResults CreateSubjectResults(PRIRORA.RoutingEngine.Route[] candidateRoutes, Subject subject, IEnumerable<RoutingQueryResult> results)
        {
            if (results == null)
            {
                return null;
            }

            // Copied once because the results are scanned again for every matching route.
            RoutingQueryResult[] sourceResults = results.ToArrayCopy();

            //NOTE: Determine which routes match the subjects
            List<PRIRORA.RoutingEngine.Route> routes = new List<PRIRORA.RoutingEngine.Route>(candidateRoutes.Length);

            foreach (PRIRORA.RoutingEngine.Route route in candidateRoutes)
            {
                if (RouteIncludesSubjectDomain(subject, route))
                {
                    routes.Add(route);
                }
            }

            // Example: changed routes R1 using address A and R2 using B, subject in domain A. Only
            // R1 survives, and the result picked for it is the first non-null one whose most
            // nested node has an address R1 uses.
            if (routes.Count > 0)
            {
                List<RoutingQueryResult> collection = new List<RoutingQueryResult>(routes.Count);

                foreach (PRIRORA.RoutingEngine.Route route in routes)
                {
                    // FirstNonDefault skips null results before calling the lambda, so
                    // GetMostNestedFromLinearTree is never called on null.
                    RoutingQueryResult result = sourceResults.FirstNonDefault(r => route.UsesAddress(r.GetMostNestedFromLinearTree().Address));

                    if (!(result is null))
                    {
                        collection.Add(result);
                    }
                }

                if (collection.Count > 0)
                {
                    return new SubjectAndQueryResults(subject, collection.ToArray(), ReplacePaneAndReplaceDomain(subject));
                }
            }

            // Reached when no changed route uses the subject's domain or none of those routes
            // matched a result, so the caller adds nothing for this subject.
            return null;
        }

        private bool RouteIncludesSubjectDomain(Subject subject, PRIRORA.RoutingEngine.Route route)
        {
            PRIRORA.SolraLor.Domains.Domain domain = SubjectDomainMap.GetDomain(subject);

            return route.UsesAddress(domain.Address);
        }

        protected override List<SubjectAndQueryResults> FindStreamAndReplaceDomain(IEnumerable<PRIRORA.RoutingEngine.Route> changedRoutes, out List<SubjectAndQueryResults> additionalResults)
        {
            additionalResults = null;

            // The changed routes are not used; the base method produces the results.
            return TestTreeNodeAndReplaceDomain();
        }

        protected override bool ListEditorAndReplaceDomain => true;

        #endregion
    }
}
