/*
 * Maps each subject to its results cache and holds the dictionary it is given without copying it,
 * exposing no way to change it. FilterCurrent keeps only the items whose ResultsCacheId still
 * matches the Id of the cache now mapped for their subject, which drops results built from caches
 * that have since been replaced.
 */
using System.Collections;
using System.Collections.Generic;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal sealed class SubjectResultsCacheMap : IEnumerable<KeyValuePair<Subject, RegistryStreamDriveConverter>>, IEnumerable
    {
        /// <summary>
        /// A single shared instance with no entries.
        /// </summary>
        public static readonly SubjectResultsCacheMap Empty = new SubjectResultsCacheMap(new Dictionary<Subject, RegistryStreamDriveConverter>());

        private readonly Dictionary<Subject, RegistryStreamDriveConverter> caches;

        public int Count => caches.Count;

        public SubjectResultsCacheMap(Dictionary<Subject, RegistryStreamDriveConverter> caches)
        {
            PriroraAssert.Assert(caches != null);
            this.caches = caches;
        }

        public RegistryStreamDriveConverter GetCache(Subject subject)
        {
            PriroraAssert.Assert(subject != null);
            return caches.TryGetValueOrDefault(subject);
        }

        public SubjectAndAutoRoutes[] FilterCurrent(IEnumerable<SubjectAndAutoRoutes> items)
        {
            PriroraAssert.Assert(items != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(items, (SubjectAndAutoRoutes c) => c != null));

            var list = new List<SubjectAndAutoRoutes>();
            foreach (SubjectAndAutoRoutes item in items)
            {
                RegistryStreamDriveConverter cache = GetCache(item.Subject);
                // An item is dropped when its subject has no cache or the ids differ; for example,
                // an item carrying id 4 is dropped when the subject's cache has Id 5.
                if (cache != null && cache.Id == item.ResultsCacheId)
                {
                    list.Add(item);
                }
            }
            // Copies the kept items into an array of exactly the kept count, in input order.
            var array = new SubjectAndAutoRoutes[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                array[i] = list[i];
            }
            return array;
        }

        public IEnumerator<KeyValuePair<Subject, RegistryStreamDriveConverter>> GetEnumerator() => caches.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
