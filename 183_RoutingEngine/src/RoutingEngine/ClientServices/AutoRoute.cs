using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Severity;

#pragma warning disable S1144 // Unused private types or members should be removed

namespace RoutingEngine.ClientServices
{
    /// <summary>
    ///     Cached results of an <see cref="AutoRoutablesQuery"/>.
    /// </summary>
    internal sealed class ResultsCache : IEnumerable<AutoRoute>
    {
        // AutoRoute Instance Count & Id


        private static ulong nextId;
        /// <summary>
        /// Stays null until RunQuery has run; enumerating before then throws.
        /// </summary>
        private AutoRoute[] routes;


        // Per Instance Data
        private readonly ulong id;
        private readonly AutoRoutablesQuery query;


        // Constructors

        public ResultsCache(AutoRoutablesQuery query)
        {
            PriroraAssert.Assert(query != null, "query != null");
            // Ids rise from zero by one per cache, so a newer cache for a subject can be told from
            // an older one by id. The counter is updated without a lock.
            var newId = ResultsCache.nextId;
            ResultsCache.nextId = newId + 1;
            id = newId;
            this.query = query;
        }


        // Public Methods

        public void RunQuery()
        { routes = Query.Run().ToArray(); }

        // Public Properties

        public ulong Id
        { get { return id; } }


        // Private Properties

        private AutoRoutablesQuery Query
        { get { return query; } }


        // IEnumerable<AutoRoute> Implementation

        public IEnumerator<AutoRoute> GetEnumerator()
        {
            // The array is read once, so an enumeration in progress keeps the routes it started
            // with even if RunQuery replaces them.
            var currentRoutes = routes;
            foreach (var item in currentRoutes)
            { yield return (item); }
        }

        // IEnumerable Implementation

        IEnumerator IEnumerable.GetEnumerator()
        { return GetEnumerator(); }
    }


    /// <summary>
    /// Maps each subject to its cached auto-route results; the given dictionary is kept as it is,
    /// not copied.
    /// </summary>
    internal sealed class ResultsCachesBySubject : IEnumerable<KeyValuePair<Subject, ResultsCache>>
    {
        private readonly Dictionary<Subject, ResultsCache> resultsCaches;


        // Constructors

        public ResultsCachesBySubject(Dictionary<Subject, ResultsCache> resultsCaches)
        {
            PriroraAssert.Assert(resultsCaches != null);
            this.resultsCaches = resultsCaches;
        }


        // Public Properties

        public int Count
        { get { return resultsCaches.Count; } }


        // Public Methods

        //  Find results set for specified subject...
        public ResultsCache Find(Subject subject)
        {
            PriroraAssert.Assert(subject != null);
            //  ReSharper disable once InconsistentlySynchronizedField
            return (this.resultsCaches.TryGetValueOrDefault(subject, null));
        }

        /// <summary>
        ///     Copy cached <see cref="SubjectAndAutoRoutes"/> instances which match specified
        ///     instances
        /// </summary>
        /// <remarks>
        ///     This is intended to be used to convert private internal reoute cache format to
        ///     arrays of public remote classes. The cache format is high performance for rapid
        ///     iteration, but is not compatible with remting as it is not serializable.
        /// </remarks>
        public SubjectAndAutoRoutes[] CopyMatching(IEnumerable<SubjectAndAutoRoutes> subjectAndAutoRoutes)
        {
            PriroraAssert.Assert(subjectAndAutoRoutes != null);
            PriroraAssert.Assert(
                PriroraAssert.ForAll<SubjectAndAutoRoutes>
                (
                        subjectAndAutoRoutes,
                        selection => selection != null
                )
            );
            var results = new List<SubjectAndAutoRoutes>();
            foreach (var selection in subjectAndAutoRoutes)
            {
                var resultsCache = Find(selection.Subject);
                // A result is kept only while the cache it came from is still the current one for
                // its subject; results from a replaced or removed cache are dropped.
                if ((resultsCache != null) && (resultsCache.Id == selection.ResultsCacheId))
                    results.Add(selection);
            }

            // The copy keeps the input order of the matching entries; with no matches it is an
            // empty array, never null.
            var copy = new SubjectAndAutoRoutes[results.Count];
            for (var i = 0; i < results.Count; ++i)
                copy[i] = results[i];
            return (copy);
        }
        // Ienumerable<KeyValuePair<Subject,ResultsCache>> Implementation

        public IEnumerator<KeyValuePair<Subject, ResultsCache>> GetEnumerator()
        { return resultsCaches.GetEnumerator(); }

        // IEnumerable Implementation

        IEnumerator IEnumerable.GetEnumerator()
        { return GetEnumerator(); }
    }


    /// <summary>
    /// Same matching rules as ResultsCachesBySubject, over query result caches.
    /// </summary>
    internal sealed class QueryResultsCachesBySubject : IEnumerable<KeyValuePair<Subject, MethodAttributeOutlineAttribute>>
    {
        private readonly Dictionary<Subject, MethodAttributeOutlineAttribute> resultsCaches;

        // Public Constructors

        public QueryResultsCachesBySubject(Dictionary<Subject, MethodAttributeOutlineAttribute> resultsCaches)
        {
            PriroraAssert.Assert(resultsCaches != null);
            this.resultsCaches = resultsCaches;
        }


        // Public Properties

        public Dictionary<Subject, MethodAttributeOutlineAttribute> Items
        { get { return (resultsCaches); } }

        public int Count
        { get { return (resultsCaches.Count); } }


        // Public Methods

        //  Find results set for specified subject...
        public MethodAttributeOutlineAttribute Find(Subject subject)
        {
            PriroraAssert.Assert(subject != null);
            return (this.resultsCaches.TryGetValueOrDefault(subject, null));
        }

        /// <summary>
        ///     Copy cached <see cref="SubjectAndQueryResults"/> instances which match specified
        ///     instances
        /// </summary>
        /// <remarks>
        ///     This is intended to be used to convert private internal reoute cache format to
        ///     arrays of public remote classes. The cache format is high performance for rapid
        ///     iteration, but is not compatible with remting as it is not serializable.
        /// </remarks>
        public SubjectAndQueryResults[] CopyMatching(IEnumerable<SubjectAndQueryResults> subjectAndQueryResults)
        {
            PriroraAssert.Assert(subjectAndQueryResults != null);
            PriroraAssert.Assert(
                PriroraAssert.ForAll<SubjectAndQueryResults>
                (
                        subjectAndQueryResults,
                        selection => selection != null
                )
            );
            var results = new List<SubjectAndQueryResults>();
            foreach (var selection in subjectAndQueryResults)
            {
                var resultsCache = Find(selection.Subject);
                // Stale results, whose cache id no longer matches the current cache for the
                // subject, are dropped here.
                if ((resultsCache != null) && (resultsCache.Id == selection.ResultsCacheId))
                    results.Add(selection);
            }

            var copy = new SubjectAndQueryResults[results.Count];
            for (var i = 0; i < results.Count; ++i)
                copy[i] = results[i];
            return (copy);
        }
        // IEnumerable<KeyValuePair<Subject,MethodAttributeOutlineAttribute>> Implementation

        public IEnumerator<KeyValuePair<Subject, MethodAttributeOutlineAttribute>> GetEnumerator()
        { return (resultsCaches.GetEnumerator()); }

        // IEnumerable Implementation

        IEnumerator IEnumerable.GetEnumerator()
        { return (GetEnumerator()); }
    }

#pragma warning restore S1144 // Unused private types or members should be removed
}
