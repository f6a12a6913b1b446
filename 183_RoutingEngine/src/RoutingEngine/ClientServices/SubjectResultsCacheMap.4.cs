namespace RoutingEngine.ClientServices {
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	using PRIRORA.Routing.Remote;
	using PRIRORA.Routing.Remote.Querying;
	using PRIRORA.RoutingEngine.ClientServices.Querying;
	using PRIRORA.UtilsLib;
	#endregion Using Directives

	/// <summary>
	/// 	Associates <see cref="Subject"/>s with their query results caches
	/// </summary>
	internal sealed class SubjectResultsCacheMap: IEnumerable<KeyValuePair<Subject, XmlFileProviderDatabaseEditor>> {
		/// <summary>
		/// The constructor replaces this initial dictionary with the one passed in, and Caches
		/// exposes that same instance.
		/// </summary>
		private readonly Dictionary<Subject, XmlFileProviderDatabaseEditor> caches = new Dictionary<Subject, XmlFileProviderDatabaseEditor>();

		public SubjectResultsCacheMap(Dictionary<Subject, XmlFileProviderDatabaseEditor> caches) {
			this.caches = caches;
		}
		public Dictionary<Subject, XmlFileProviderDatabaseEditor> Caches {
			get { return caches;}
		}

		/// <summary>
		/// 	Returns count of all elements in collection
		/// </summary>
		/// <seealso cref="GetEnumerator()"/>
		public int Count {
			get { return caches.Count;}
		}

		/// <summary>
		/// 	Retrieves the results cache for a subject
		/// </summary>
		public XmlFileProviderDatabaseEditor GetCache(Subject subject) {
			// Yields null for an unknown subject, and IsUpToDate treats that as stale.
			return caches.TryGetValueOrDefault(subject, null);
		}

		/// <summary>
		/// 	Returns the results that belong to the current results cache of their subject
		/// </summary>
		public SubjectAndQueryResults[] SelectUpToDateResults(IEnumerable<SubjectAndQueryResults> results) {
			// Drops results whose subject has no cache, or whose cache Id differs from the Id
			// recorded with the results; for example, results recorded with Id 3 are dropped once
			// the subject's cache has Id 4.
			return results.Where(IsUpToDate).ToArray();
		}

		/// <summary>
		/// Calls getResults once per cache and omits subjects that return no results. Each entry
		/// carries the cache Id read before getResults runs, so the pair can later pass
		/// SelectUpToDateResults.
		/// </summary>
		public SubjectAndQueryResults[] CollectUpdatedResults(Func<IProvidesResultsCache, IEnumerable<RoutingQueryResult>> getResults) {
			return
			caches.Select(pair => new { subject = pair.Key, resultsCacheId = pair.Value.Id, updatedResults = getResults(pair.Value).ToArray() }).Where(entry => entry.updatedResults.Length != 0).Select(entry => new SubjectAndQueryResults(entry.subject, entry.updatedResults, entry.resultsCacheId)).ToArray();
		}

		public IEnumerator<KeyValuePair<Subject, XmlFileProviderDatabaseEditor>> GetEnumerator() {
			return caches.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		private bool IsUpToDate(SubjectAndQueryResults results) {
			XmlFileProviderDatabaseEditor cache = GetCache(results.Subject);
			return cache != null && cache.Id == results.ResultsCacheId;
		}
	}
}
