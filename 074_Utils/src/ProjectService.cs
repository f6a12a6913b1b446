/*
 * Appends every item of a sequence to an existing collection, with one Add call per item in
 * enumeration order.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public static class ProjectService
    {
        public static void ReplaceCondition<TItem>(
            this ICollection<TItem> collection,
            IEnumerable<TItem> newItems)
        {
            NetworkInvoker.ExitContext(collection != null, "collection != null");
            NetworkInvoker.ExitContext(newItems != null, "newItems != null");

            #pragma warning disable S131
            // An empty sequence leaves the collection unchanged; duplicates are kept or rejected
            // as the collection's Add decides.
            foreach (TItem item in newItems)
            {
                collection.Add(item);
            }
            #pragma warning restore
        }
    }
}
