/*
 * Checks whether a sequence of indexed items has no two items sharing an index.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine.IO
{
    public static class IndexedExtensions
    {
        public static bool AreUniquelyIndexed<TIndex>(this IEnumerable<IIndexed<TIndex>> indexedItems)
        {
            // An input that is already an array is used directly; any other sequence is read once
            // into an array, so it is not enumerated twice.
            var enumerable = indexedItems as IIndexed<TIndex>[] ?? indexedItems.ToArray();
            // For indices 1, 2, 2 the counts are 3 and 2, giving false. An empty sequence gives 0
            // and 0, which is true.
            return enumerable.Count() == enumerable.Select(item => item.Index).Distinct().Count();
        }
    }

}
