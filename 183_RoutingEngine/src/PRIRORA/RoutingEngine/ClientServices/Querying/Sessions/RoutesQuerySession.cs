/*
 * Tracks routes query sessions in a process-wide registry and refreshes their cached query results
 * when routes are made or unmade. Begin adds the session under its Id before the base Begin runs,
 * and End removes it before the base End, so QuerySessions reports every session between those two
 * calls. When routes are made, the results cache is updated, each subject's routes are picked by
 * its domain address, and the previous results whose innermost address a picked route uses are
 * returned per subject. When routes are unmade, the removed results from the cache update are
 * returned, and the session asks for them to be announced.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace PRIRORA.RoutingEngine.ClientServices.Querying.Sessions
{
    public sealed class RoutesQuerySession : QuerySession
    {
        internal RoutesQuerySession(ISessionContext context,
                                    SubjectsToDomainsMapper subjectsMapper)
            : base(context, subjectsMapper)
        {
        }

        /// <summary>
        /// Guards the registry of the sessions that have begun, shared by all routes sessions.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>
        /// One entry per session Id; a second Begin with the same Id replaces the entry rather than
        /// adding another.
        /// </summary>
        private static readonly Dictionary<int, RoutesQuerySession> activeSessions =
            new Dictionary<int, RoutesQuerySession>();

        /// <summary>
        /// A snapshot of the subjects of every session that has begun, keyed by session id.
        /// </summary>
        internal static Dictionary<int, SubjectCollection> QuerySessions
        {
            get
            {
                // A new dictionary is filled under the lock, so callers can enumerate the result
                // without holding syncRoot.
                var subjects = new Dictionary<int, SubjectCollection>();
                lock (syncRoot)
                {
                    foreach (KeyValuePair<int, RoutesQuerySession> session in activeSessions)
                        subjects[session.Key] = session.Value.InputSubjects;
                }
                return subjects;
            }
        }

        public override bool Begin(SubjectCollection subjects)
        {
            lock (syncRoot)
            {
                // The entry is added even if base.Begin then returns false, and it stays until End
                // removes it.
                activeSessions[Id] = this;
            }
            return base.Begin(subjects);
        }

        public override void End()
        {
            lock (syncRoot)
            {
                // Removing an Id that is not registered does nothing.
                activeSessions.Remove(Id);
            }
            base.End();
        }

        protected override Query BuildQuery(QuerySubjects querySubjects)
        {
            return new RoutesQuery(querySubjects,
                                   Context.RoutingContext);
        }

        protected override SubjectAndQueryResults[] RefreshResultsOnRoutesMade(
            IEnumerable<Route> routes)
        {
            // A null map from the cache update makes this method return null, not an empty array.
            Dictionary<Subject,
                       RoutingQueryResult[]> previousSubjectsAndResults =
                UpdateResultsCaches();
            if (previousSubjectsAndResults == null)
            {
                return null;
            }
            // Materialized once because every subject scans the whole route list again in
            // GetResultsForRoutes.
            Route[] madeRoutes = routes.ToArray();
            List<SubjectAndQueryResults> resultCollection =
                new List<SubjectAndQueryResults>();
            foreach (Subject subject in
                SubjectDomainMap.Subjects)
            {
                RoutingQueryResult[] previousResults;
                // Subjects with no entry in the previous map are skipped.
                if (previousSubjectsAndResults.TryGetValue(subject,
                                                           out previousResults))
                {
                    SubjectAndQueryResults resultsAndSubject = GetResultsForRoutes(
                        madeRoutes,
                        subject,
                        previousResults);
                    if (resultsAndSubject != null)
                    {
                        resultCollection.Add(resultsAndSubject);
                    }
                }
            }
            return resultCollection.ToArray();
        }

        private SubjectAndQueryResults GetResultsForRoutes(
            IEnumerable<Route> routes,
            Subject subject,
            IEnumerable<RoutingQueryResult> previousResults)
        {
            if (previousResults == null)
            {
                return null;
            }
            RoutingQueryResult[] previousResultsArray =
                previousResults.ToArray();
            Route[] selected =
                routes.Where(
                        candidate =>
                            IsRouteForSubject(subject,
                                              candidate))
                    .ToArray();
            if (selected.Length != 0)
            {
                List<RoutingQueryResult> resultCollection =
                    new List<RoutingQueryResult>();
                foreach (Route route in selected)
                {
                    // Example: subject domain A, routes R1 using A and B and R2 using C; only R1
                    // is selected, and of previous results P1 (innermost address B) and P2
                    // (innermost address D) the first one R1 uses, P1, is kept.
                    RoutingQueryResult nestedPreviousResult =
                        previousResultsArray.FirstOrDefault(
                            previousResult =>
                                route.UsesAddress(
                                    previousResult.GetMostNestedFromLinearTree()
                                                  .GetAddress()));
                    if (nestedPreviousResult != null)
                    {
                        resultCollection.Add(
                            nestedPreviousResult);
                    }
                }
                // Returns null when no selected route matched any previous result, so the caller
                // leaves the subject out.
                if (resultCollection.Count > 0)
                {
                    return new SubjectAndQueryResults(subject,
                                                      resultCollection.ToArray(),
                                                      GetIdForResultsCache(
                                                          subject));
                }
            }
            return null;
        }

        private bool IsRouteForSubject(Subject subject,
                                       Route route)
        {
            // The domain is looked up again for every candidate route.
            Domain domain =
                SubjectDomainMap.GetDomain(subject);
            return route.UsesAddress(domain.Address);
        }

        protected override SubjectAndQueryResults[] RefreshResultsOnRoutesUnmade(
            IEnumerable<Route> routes)
        {
            // The routes argument is not used; the removed results come from the cache update
            // itself.
            return UpdateResultsCachesAndGetRemoved();
        }

        protected override bool ShouldAnnounceRemovedResultsOnRouteUnmade
        {
            get { return true; }
        }
    }
}
