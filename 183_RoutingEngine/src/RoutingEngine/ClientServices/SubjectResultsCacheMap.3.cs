/*
 * Holds a dictionary that maps each subject to its PluginScopeConditionSet results cache, supplied
 * by the constructor. It gathers results from every cache through a caller-supplied function and
 * tags each batch with that cache's id. It also filters result batches down to those whose
 * recorded id still matches the subject's current cache, which discards results tied to a replaced
 * or removed cache.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;


namespace RoutingEngine.ClientServices
{
    internal sealed class SubjectResultsCacheMap : IEnumerable<KeyValuePair<Subject, PluginScopeConditionSet>>
    {
        public Dictionary<Subject, PluginScopeConditionSet> Caches => caches;

        public int Count => caches.Count;

        public PluginScopeConditionSet GetCache(Subject subject) {
            // Returns null when the subject has no cache.
            return caches.TryGetValueOrDefault(subject, null);
        }

        private bool IsCurrent(SubjectAndQueryResults subjectAndQueryResults)
        {
            var cache = GetCache(subjectAndQueryResults.Subject);
            // A batch is current only while its subject still has a cache whose id equals the id
            // stored with the batch; a cache with a different id makes the batch stale.
            return cache != null && cache.Id == subjectAndQueryResults.ResultsCacheId;
        }

        public SubjectAndQueryResults[] FilterCurrent(IEnumerable<SubjectAndQueryResults> subjectAndQueryResults)
        {
            return subjectAndQueryResults.Where(IsCurrent).ToArray();
        }

        public SubjectAndQueryResults[] CollectResults(System.Func<IProvidesResultsCache, IEnumerable<RoutingQueryResult>> getResults)
        {
            // getResults is called once per cache and its output is materialised. Subjects that
            // yield no results are left out, and each batch keeps the id its cache had at
            // collection time.
            return caches
                .Select(arg => new { subject = arg.Key, resultsCacheId = arg.Value.Id, updatedResults = getResults(arg.Value).ToArray() })
                .Where(arg => arg.updatedResults.Length > 0)
                .Select(arg => new SubjectAndQueryResults(arg.subject, arg.updatedResults, arg.resultsCacheId))
                .ToArray();
        }

        private readonly Dictionary<Subject, PluginScopeConditionSet> caches = new Dictionary<Subject, PluginScopeConditionSet>();

        public SubjectResultsCacheMap(Dictionary<Subject, PluginScopeConditionSet> caches)
        {
            // The caller's dictionary reference is stored, so later changes to it show up here and
            // in Caches.
            this.caches = caches;
        }

        public IEnumerator<KeyValuePair<Subject, PluginScopeConditionSet>> GetEnumerator()
        {
            return caches.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
