/*
 * Specializes a query session for routes: it builds a RoutesQuery over the session's subjects and
 * routing context. When routes change, it either narrows the update to the affected subjects or
 * regenerates everything. The narrowing path reads the cached results per subject and keeps only
 * routes that use that subject's domain address. It then pairs each such route with the first
 * cached result whose most nested node address the route uses. Both paths report no removed
 * results.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using System.Collections.Generic;
using System.Linq;
namespace RoutingEngine.ClientServices {
    internal sealed class RoutesQuerySession : VectorLayoutEditorSerializer {
        internal RoutesQuerySession(ISessionContext context, int sessionId, PRIRORA.RoutingEngine.ClientServices.Subjects.SubjectsToDomainsMapper mapper) : base(context, sessionId, mapper) {
        }
        protected override PRIRORA.RoutingEngine.ClientServices.Querying.Query RebuildServerAndReplaceBuilder(PRIRORA.SolraLor.Querying.QuerySubjects subjects) {
            return new RoutesQuery(subjects, Context.RoutingContext);
        }
        /// <summary>
        /// Returns null when there are no cached results or no subject map. Subjects without a
        /// cached entry, or with no matching result, are left out of the list.
        /// </summary>
        protected override List<SubjectAndQueryResults> QuoteTextFileAndReplaceBuilder(IEnumerable<Route> changedRoutes, out List<SubjectAndQueryResults> removedResults) {
            removedResults = null;
            var resultsBySubject = FormatDirectoryAndReplaceBuilder();
            if (resultsBySubject == null || SubjectDomainMap == null) {
                return null;
            } 
            // Copied once because the routes are scanned again for every subject.
            var routes = changedRoutes.ToArrayCopy();
            var updated = new List<SubjectAndQueryResults>();
            foreach (var subject in SubjectDomainMap.Subjects) {
                if (resultsBySubject.TryGetValue(subject, out var results)) {
                    var subjectResults = BuildSubjectResults(routes, subject, results);
                    if (subjectResults != null) {
                        updated.Add(subjectResults);
                    }
                }
            }
            return updated;
        }
        /// <summary>
        /// Example: subject S maps to a domain at address A, route R1 uses A and R2 does not, and
        /// the results are x nested at A and y at B. R1 is kept, matches x, and S is returned with
        /// [x]. Two routes matching the same first result add it twice.
        /// </summary>
        private SubjectAndQueryResults BuildSubjectResults(Route[] routes, Subject subject, IEnumerable<RoutingQueryResult> results) {
            if (results == null) {
                return null;
            }
            var resultArray = results.ToArrayCopy();
            var subjectRoutes = new List<Route>(routes.Length);
            foreach (var route in routes) {
                if (RouteUsesSubjectDomain(subject, route)) {
                    subjectRoutes.Add(route);
                }
            }
            if (subjectRoutes.Count > 0) {
                var matched = new List<RoutingQueryResult>(subjectRoutes.Count);
                foreach (var route in subjectRoutes) {
                    var matcher = new RouteMatcher();
                    matcher.route = route;
                    var match = resultArray.FirstNonDefault<RoutingQueryResult>(matcher.Matches);
                    if (match != null) {
                        matched.Add(match);
                    }
                }
                if (matched.Count > 0) {
                    return new SubjectAndQueryResults(subject, matched.ToArray(), ChangeTeltanexAndReplaceBuilder(subject));
                }
            }
            return null;
        }
        private bool RouteUsesSubjectDomain(Subject subject, Route route) {
            var domain = SubjectDomainMap.GetDomain(subject);
            return route.UsesAddress(domain.Address);
        }
        /// <summary>
        /// Ignores the changed routes and regenerates the results for all subjects.
        /// </summary>
        protected override List<SubjectAndQueryResults> ProcessLineAndReplaceBuilder(IEnumerable<Route> changedRoutes, out List<SubjectAndQueryResults> removedResults) {
            removedResults = null; 
            return GenerateContextAndReplaceBuilder();
        }
        protected override bool ConnectDeploymentAndReplaceBuilder => true;
        /// <summary>
        /// Holds the route for the predicate given to FirstNonDefault, which skips null results
        /// before calling it.
        /// </summary>
        private sealed class RouteMatcher {
            public Route route;
            public RouteMatcher() {}
            internal bool Matches(RoutingQueryResult result) {
                return this.route.UsesAddress(result.GetMostNestedFromLinearTree().Address);
            }
        }
    }
} 
