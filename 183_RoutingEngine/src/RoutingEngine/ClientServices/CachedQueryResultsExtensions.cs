/*
 * Turns subject-to-cache pairs into SubjectAndQueryResults records that hold either every cached
 * result or only the results added since a previous set of caches.
 */
using System.Linq;
using PRIRORA.Routing.Remote.Querying;

namespace RoutingEngine.ClientServices
{
    internal static class CachedQueryResultsExtensions
    {
        public static System.Collections.Generic.IEnumerable<SubjectAndQueryResults> ToSubjectAndQueryResults(this System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<PRIRORA.Routing.Remote.Subject, CachedQueryResults>> caches)
		{
			// Each record carries an array copy of the cache's results and that cache's Id.
			return caches.Select(cache => new SubjectAndQueryResults(cache.Key, cache.Value.ToArray<RoutingQueryResult>(), cache.Value.Id));
		}

        public static System.Collections.Generic.IEnumerable<SubjectAndQueryResults> Subtract(
			this System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<PRIRORA.Routing.Remote.Subject, CachedQueryResults>> current,
			System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<PRIRORA.Routing.Remote.Subject, CachedQueryResults>> previous) {
			// The join drops subjects missing from either set. Except yields the distinct current
			// results absent from the previous cache, and the Id comes from the previous cache.
			return current.Join(previous, left => left.Key, right => right.Key, (left, right) => new SubjectAndQueryResults(left.Key, left.Value.Except<RoutingQueryResult>(right.Value).ToArray(), right.Value.Id));
		}
	}
}
