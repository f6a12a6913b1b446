/*
 * Extension methods that turn sequences of subject and results-cache pairs into
 * SubjectAndQueryResults, each entry carrying a subject, an array of results and a cache Id.
 */
namespace RoutingEngine.ClientServices {
	#region Using Directives

	using System.Collections.Generic;
	using System.Linq;

	using PRIRORA.SolraLor.Domains;
	using PRIRORA.Routing.Remote;
	using PRIRORA.Routing.Remote.Querying;
	using PRIRORA.RoutingEngine.ClientServices.Querying;
	using PRIRORA.RoutingEngine.ClientServices.Subjects;
	using PRIRORA.UtilsLib;
	#endregion Using Directives

	internal static class ResultsCacheExtensions {
		public static IEnumerable<SubjectAndQueryResults> ToSubjectAndQueryResults(this IEnumerable<KeyValuePair<Subject, XmlFileProviderDatabaseEditor>> caches) {
			// Deferred: each cache's results are copied into an array only when the returned
			// sequence is enumerated, not when this method is called.
			return caches.Select(pair => new SubjectAndQueryResults(pair.Key, pair.Value.ToArray(), pair.Value.Id));
		}

		/// <summary>
		/// 	Returns, for each subject present in both collections, the results of the first collection that are not in the second one
		/// </summary>
		public static IEnumerable<SubjectAndQueryResults> GetResultsChanges(this IEnumerable<KeyValuePair<Subject, XmlFileProviderDatabaseEditor>> caches, IEnumerable<KeyValuePair<Subject, XmlFileProviderDatabaseEditor>> otherCaches) {
			// Join pairs entries by subject, so a subject found in only one sequence yields
			// nothing. Except returns distinct results, so duplicates collapse. The Id stamped on
			// each entry is taken from the other cache, not the first.
			return caches.Join(otherCaches, cache => cache.Key, other => other.Key, (cache, other) => new SubjectAndQueryResults(cache.Key, cache.Value.Except(other.Value).ToArray(), other.Value.Id));
		}
	}
}
