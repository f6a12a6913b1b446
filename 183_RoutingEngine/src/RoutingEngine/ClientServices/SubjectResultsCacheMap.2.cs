/*
 * Maps each subject to its results cache and answers questions from that map. It can fetch one
 * subject's cache and keep only the result sets whose cache Id still matches the current cache. It
 * can also build the non-empty sets of updated results for every cached subject.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.UtilsLib;

    internal sealed class SubjectResultsCacheMap : IEnumerable<KeyValuePair<Subject, ProjectSettingsMethodTree>>
    {
        #region Fields

        private readonly Dictionary<Subject, ProjectSettingsMethodTree> caches = new Dictionary<Subject, ProjectSettingsMethodTree>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The dictionary passed in replaces the one created by the field initializer. It is held
        /// by reference and also exposed through Caches, so changes made by the caller show through
        /// this map.
        /// </summary>
        public SubjectResultsCacheMap(Dictionary<Subject, ProjectSettingsMethodTree> caches)
        {
            this.caches = caches;
        }

        #endregion

        #region Properties

        public Dictionary<Subject, ProjectSettingsMethodTree> Caches => caches;

        public int Count => this.caches.Count;

        #endregion

        #region Public Methods and Operators

        public ProjectSettingsMethodTree GetResultsCache(Subject subject) => this.caches.TryGetValueOrDefault(subject);

        public SubjectAndQueryResults[] SelectCurrent(IEnumerable<SubjectAndQueryResults> subjectsAndResults) => subjectsAndResults.Where(this.IsCurrent).ToArray();

        /// <summary>
        /// getUpdatedResults is called once for each cache. Caches that yield no results are left
        /// out, and each remaining set is tagged with its cache's current Id.
        /// </summary>
        public SubjectAndQueryResults[] SelectUpdatedResults(Func<PRIRORA.RoutingEngine.ClientServices.Querying.IProvidesResultsCache, IEnumerable<RoutingQueryResult>> getUpdatedResults) => this.caches.Select(e => new AspectTreeMethodTree<Subject, ulong, RoutingQueryResult[]>(e.Key, e.Value.Id, getUpdatedResults(e.Value).ToArray())).Where(o => o.updatedResults.Length != 0).Select(o => new SubjectAndQueryResults(o.subject, o.updatedResults, o.resultsCacheId)).ToArray();

        public IEnumerator<KeyValuePair<Subject, ProjectSettingsMethodTree>> GetEnumerator() => this.caches.GetEnumerator();

        #endregion

        #region Explicit Interface Methods

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Methods

        /// <summary>
        /// A result set is stale when its subject is no longer cached or its Id differs. For
        /// example, results tagged with Id 5 while the cache is now at Id 6 are dropped by
        /// SelectCurrent.
        /// </summary>
        private bool IsCurrent(SubjectAndQueryResults subjectAndResults)
        {
            var cachedResult = this.GetResultsCache(subjectAndResults.Subject);
            return cachedResult != null && cachedResult.Id == subjectAndResults.ResultsCacheId;
        }

        #endregion
    }
}
