/*
 * Answers a routes query for one session and updates its stored per-subject results when routes
 * are made or unmade. Each instance registers itself under its Id in a static dictionary in
 * FormatDeploymentAndFindStore and removes itself in ExitIconAndFindStore.
 * SelectOutlineAndFindStore reads that dictionary under the same lock. ExtractFunctionAndFindStore
 * and SelectFunctionAndFindStore share GetRouteResults, which takes each subject in
 * LastQueryResults, finds the affected routes, queries the domain at their other end and adds or
 * removes the results.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>Handles a query for routes (i.e. the response to a query for routes is all routes that satisfy the given query).</summary>
    internal sealed class FunctionContextActivityQueue : StubCollectionActivityQueue
    {
        /// <summary>Initializes the instance.</summary>
        /// <param name="sessionContext"><see cref="QuerySession.QueryHeader" /></param>
        /// <param name="unificationId"><see cref="QuerySession.UificationId" /></param>
        /// <param name="subjectsMapper"><see cref="QuerySession.UifyContext" /></param>
        internal FunctionContextActivityQueue(ISessionContext sessionContext, int unificationId, SubjectsToDomainsMapper subjectsMapper) : base(sessionContext, unificationId, subjectsMapper)
        {
        }

        /// <summary>
        /// All access to instances, which every FunctionContextActivityQueue shares, goes through
        /// this lock.
        /// </summary>
        private static readonly object instancesLock = new object();
        private static readonly Dictionary<int, FunctionContextActivityQueue> instances = new Dictionary<int, FunctionContextActivityQueue>();

        /// <summary>Gets the input subjects for all instances.</summary>
        /// <value>The input subjects for all instances are mapped to their respective unification ID</value>
        internal static Dictionary<int, SubjectCollection> SelectOutlineAndFindStore
        {
            get
            {
                // A new dictionary is filled under the lock and returned, so callers can enumerate
                // it after the lock is released without racing registration changes.
                var inputSubjects = new Dictionary<int, SubjectCollection>();
                lock (instancesLock)
                {
                    foreach (var entry in instances)
                    {
                        inputSubjects[entry.Key] = entry.Value.InputSubjects;
                    }
                }
                return inputSubjects;
            }
        }

        /// <summary>See <see cref="CollectionActivityQueue{T_QUERY_HEADER}.ReduceStubAndFindStore" />.</summary>
        protected override Query ReduceStubAndFindStore(QuerySubjects subjects)
        {
            // Queries are built over the given subjects and the session's routing context.
            return new RoutesQuery(subjects, Context.RoutingContext);
        }

        /// <summary><see cref="CollectionActivityQueue{T_QUERY_HEADER}.ExtractFunctionAndFindStore(IEnumerable{Route},out List{SubjectAndQueryResults})" /></summary>
        protected override List<SubjectAndQueryResults> ExtractFunctionAndFindStore(IEnumerable<Route> routes, out List<SubjectAndQueryResults> additionalResults)
        {
            additionalResults = null;
            // true selects IncreasePlugin in GetRouteResults; additionalResults is always null
            // from this class.
            return GetRouteResults(routes, true);
        }

        /// <summary><see cref="CollectionActivityQueue{T_QUERY_HEADER}.SelectFunctionAndFindStore(IEnumerable{Route},out List{SubjectAndQueryResults})" /></summary>
        protected override List<SubjectAndQueryResults> SelectFunctionAndFindStore(IEnumerable<Route> routes, out List<SubjectAndQueryResults> additionalResults)
        {
            additionalResults = null;
            // false selects ClearView for the same per-subject results.
            return GetRouteResults(routes, false);
        }

        private List<SubjectAndQueryResults> GetRouteResults(IEnumerable<Route> routes, bool routesMade)
        {
            // Its result is enumerated again for every subject in the outer loop.
            var routeArray = ToolbarManagerActivityQueue.JoinCommand<Route>(routes);

            var lastResults = LastQueryResults;
            var subjectDomainMap = SubjectDomainMap;
            // Returns null rather than an empty list when no earlier results or no
            // subject-to-domain map exist.
            if (lastResults == null || subjectDomainMap == null)
            {
                return null;
            }

            var results = new List<SubjectAndQueryResults>();

            var redirector = NetManager.Instance.Domains.Redirector;
            foreach (var entry in lastResults)
            {
                var collected = new List<RoutingQueryResult>();

                // Collect the results of every route that involves the subject

                var subject = entry.Key;
                var queryResults = entry.Value;
                var domain = subjectDomainMap.GetDomain(subject);
                var domainSubjects = QuerySubjects.BuildFromDomain(domain);
                foreach (var route in routeArray)
                {
                    // Routes for which MenuItemCollectionActivityQueue.FindStore rejects this
                    // subject's domain are skipped.
                    if (!MenuItemCollectionActivityQueue.FindStore(route, domain))
                    {
                        continue;
                    }

                    // Takes the route end opposite the subject's domain: a source-side domain uses
                    // the route's destination, otherwise its source, and the redirector maps that
                    // address to its original domain.
                    var otherDomain = redirector.GetOriginalDomain(domain.Address.IsSource ? route.Destination.Address : route.Source.Address);
                    var routeResults = new List<RoutingQueryResult>();
                    // routeResults starts empty for every route; whatever RoutesQuery.JoinCommand
                    // adds for the other domain is applied to the stored results and collected.
                    RoutesQuery.JoinCommand(otherDomain, routeResults, domainSubjects);

                    // A made route adds these results to the subject's stored results; an unmade
                    // one passes them to ClearView.
                    if (routesMade)
                    {
                        queryResults.IncreasePlugin(routeResults);
                    }
                    else
                    {
                        queryResults.ClearView(routeResults);
                    }

                    collected.AddRange(routeResults);
                }

                // Every subject gets an entry, with an empty array when no route passed the
                // filter, tagged with the stored results' Id.
                results.Add(new SubjectAndQueryResults(subject, collected.ToArray(), queryResults.Id));
            }

            return results;
        }

        /// <summary>See <see cref="QuerySession.FormatDeploymentAndFindStore(SubjectCollection)" />.</summary>
        public override bool FormatDeploymentAndFindStore(SubjectCollection subjects)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "RoutesQuerySession.Begin");
            lock (instancesLock)
            {
                // Registration happens before the base call and overwrites any earlier instance
                // with the same Id.
                instances[Id] = this;
            }
            return base.FormatDeploymentAndFindStore(subjects);
        }

        /// <summary><see cref="QuerySession.ExitIconAndFindStore" /></summary>
        public override void ExitIconAndFindStore()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "RoutesQuerySession.End");
            lock (instancesLock)
            {
                // Removing a missing Id is a no-op for Dictionary, so ending twice does not throw
                // here.
                instances.Remove(Id);
            }
            base.ExitIconAndFindStore();
        }

        /// <summary><see cref="CollectionActivityQueue{T_QUERY_HEADER}.ExitMemoryAndFindStore" /></summary>
        protected override bool ExitMemoryAndFindStore
        {
            get { return true; }
        }
    }
}
