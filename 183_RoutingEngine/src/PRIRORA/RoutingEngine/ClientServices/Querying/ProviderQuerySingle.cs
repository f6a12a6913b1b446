using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// The results cache of one subject's query: the results of the query's last run under an id
    /// of their own, which the client's results name. Route changes mark the cached results that
    /// a route passes through again from the route database.
    /// </summary>
    internal sealed class ProviderQuerySingle : IProvidesResultsCache
    {
        private static long idCounter;

        private readonly Query query;
        private RoutingQueryResult[] results = new RoutingQueryResult[0];

        public ProviderQuerySingle(Query query)
        {
            this.query = query;
            Id = (ulong)Interlocked.Increment(ref idCounter);
        }

        public ulong Id { get; private set; }

        /// <summary>
        /// Runs the query again and caches its results.
        /// </summary>
        public void ReExecute()
        {
            results = query.Run().ToArray();
        }

        /// <summary>
        /// The most nested cached result at the address, or null.
        /// </summary>
        public RoutingQueryResult SelectMost(Address address)
        {
            return Flatten(results).LastOrDefault(result => result.GetAddress().Equals(address));
        }

        public IEnumerable<RoutingQueryResult> UpdateRoutedDomains(Route route)
        {
            return UpdateResultsOnRoute(route);
        }

        public IEnumerable<RoutingQueryResult> UpdateUnroutedDomains(Route route)
        {
            return UpdateResultsOnRoute(route);
        }

        public IEnumerable<RoutingQueryResult> UpdateResultsForSubjectRoute(Route route, Domain subjectDomain)
        {
            return UpdateResultsOnRoute(route);
        }

        public IEnumerable<RoutingQueryResult> UpdateResultsForNonSubjectRoute(Route route, Domain subjectDomain)
        {
            return UpdateResultsOnRoute(route);
        }

        public IEnumerable<RoutingQueryResult> UpdateDomainsUnroutedFromSubject(Route route, Domain subjectDomain)
        {
            return UpdateResultsOnRoute(route);
        }

        public IEnumerable<RoutingQueryResult> UpdateDomainsUnroutedFromNonSubject(Route route, Domain subjectDomain)
        {
            return UpdateResultsOnRoute(route);
        }

        private IEnumerable<RoutingQueryResult> UpdateResultsOnRoute(Route route)
        {
            var updated = new List<RoutingQueryResult>();
            foreach (RoutingQueryResult result in Flatten(results))
            {
                Address address = result.GetAddress();
                if (address.IsFullyMasked || !route.UsesAddress(address))
                {
                    continue;
                }

                Domain domain = query.Router.NetManager.Domains.GetDomain(address);
                if (domain == null)
                {
                    continue;
                }

                QueryResultBuilder.ApplySubjectRouting(result, domain, query.Subjects);
                updated.Add(result);
            }

            return updated;
        }

        private static IEnumerable<RoutingQueryResult> Flatten(IEnumerable<RoutingQueryResult> level)
        {
            foreach (RoutingQueryResult result in level)
            {
                yield return result;
                foreach (RoutingQueryResult nested in Flatten(result.Nested))
                {
                    yield return nested;
                }
            }
        }

        public IEnumerator<RoutingQueryResult> GetEnumerator()
        {
            return ((IEnumerable<RoutingQueryResult>)results).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
