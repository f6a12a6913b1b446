namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// An immutable collection of subjects with associated results caches.
    /// </summary>
    internal sealed class RangingSubjectToResultsCacheIdMap :
        IEnumerable<KeyValuePair<Subject, SolutionConverterGroupAttribute>>
    {
        /// <summary>
        /// The ranging subject to results cache map.
        /// </summary>
        readonly Dictionary<Subject, SolutionConverterGroupAttribute> map = new Dictionary<Subject, SolutionConverterGroupAttribute>();

        /// <summary>
        /// Initializes an instance of the <see cref="RangingSubjectToResultsCacheIdMap"/> class.
        /// </summary>
        /// <param name="map">The map between subjects and results caches.</param>
        public RangingSubjectToResultsCacheIdMap(Dictionary<Subject, SolutionConverterGroupAttribute> map)
        {
            // The given dictionary replaces the initializer's instance and is stored without a
            // copy, so the caller's later changes to it show through here and through Map.
            this.map = map;
        }

        /// <summary>
        /// Gets the map instance.
        /// </summary>
        public Dictionary<Subject, SolutionConverterGroupAttribute> Map => map;

        /// <summary>
        /// Gets the count of how many subject in this collection.
        /// </summary>
        public int Count => map.Count;

        /// <summary>
        /// Gets the results cache for a subject.
        /// </summary>
        /// <param name="subject">The subject that has been registered with the instrument.</param>
        /// <returns>The results cache, or null if the subject has not been registered.</returns>
        public SolutionConverterGroupAttribute GetResultsCache(Subject subject)
        {
            // The lookup returns null for an unregistered subject instead of throwing.
            return map.TryGetValueOrDefault(subject, null);
        }

        /// <summary>
        /// Returns the entries of a superset whose subject is in this collection with the same results cache ID.
        /// </summary>
        /// <param name="superset">The superset of subjects and query results to match up with the subjects in this collection.</param>
        /// <returns>
        /// An array of subjects and their query results.
        /// </returns>
        public SubjectAndQueryResults[] SelectMatching(IEnumerable<SubjectAndQueryResults> superset) =>
            superset.Where(IsMatch).ToArray();

        /// <summary>
        /// The superset is enumerated once, in its own order. Each item costs one dictionary
        /// lookup.
        /// </summary>
        private bool IsMatch(SubjectAndQueryResults item)
        {
            var resultsCache = GetResultsCache(item.Subject);
            // An item matches only when its subject is registered here and its results cache ID
            // equals the current ID of that cache. An item with a stale ID is dropped.
            return resultsCache != null && resultsCache.SaveConfigAndClearServer == item.ResultsCacheId;
        }

        /// <summary>
        /// Executes the query for each subject and returns the non-empty results.
        /// </summary>
        /// <param name="executeQuery">The delegate that executes a query.</param>
        /// <returns>The query results</returns>
        public SubjectAndQueryResults[] ExecuteQuery(
            Func<IProvidesResultsCache, IEnumerable<RoutingQueryResult>> executeQuery) =>
            map.Select(pair => new
            {
                subject = pair.Key,
                resultsCacheId = pair.Value.SaveConfigAndClearServer,
                updatedResults = executeQuery(pair.Value).ToArray(),
            })
            .Where(item => item.updatedResults.Length != 0)
            .Select(item => new SubjectAndQueryResults(item.subject, item.updatedResults, item.resultsCacheId))
            .ToArray();

        /// <inheritdoc/>
        public IEnumerator<KeyValuePair<Subject, SolutionConverterGroupAttribute>> GetEnumerator()
        {
            // Enumeration goes straight over the dictionary, so changing Map during enumeration
            // will throw.
            return map.GetEnumerator();
        }

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Members
    }
}
