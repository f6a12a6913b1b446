using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// The results caches of a query session, one for each of its subjects.
    /// </summary>
    internal sealed class QueryTree : IEnumerable<KeyValuePair<Subject, ProviderQuerySingle>>
    {
        public QueryTree(Dictionary<Subject, ProviderQuerySingle> providers)
        {
            Providers = providers;
        }

        public Dictionary<Subject, ProviderQuerySingle> Providers { get; private set; }

        /// <summary>
        /// The results cache of the subject, or null.
        /// </summary>
        public ProviderQuerySingle GetResultsCache(Subject subject)
        {
            ProviderQuerySingle cache;
            return Providers.TryGetValue(subject, out cache) ? cache : null;
        }

        /// <summary>
        /// Lets each cache update its results and gives the updated results of each subject.
        /// </summary>
        public SubjectAndQueryResults[] UpdateResultsCaches(Func<IProvidesResultsCache, IEnumerable<RoutingQueryResult>> updateCallback)
        {
            return Providers
                .Select(pair => new SubjectAndQueryResults(pair.Key, updateCallback(pair.Value).ToArray(), pair.Value.Id))
                .Where(results => results.QueryResults.Length > 0)
                .ToArray();
        }

        /// <summary>
        /// Keeps the results that belong to a cache of this tree: those of its subjects under the
        /// id of the subject's cache.
        /// </summary>
        public SubjectAndQueryResults[] RefreshCaches(SubjectAndQueryResults[] results)
        {
            return results.Where(result =>
                                 {
                                     ProviderQuerySingle cache = result.Subject == null ? null : GetResultsCache(result.Subject);
                                     return cache != null && cache.Id == result.ResultsCacheId;
                                 })
                          .ToArray();
        }

        public IEnumerator<KeyValuePair<Subject, ProviderQuerySingle>> GetEnumerator()
        {
            return Providers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
