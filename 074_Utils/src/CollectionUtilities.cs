using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Utilities for ICollection and IList.
    /// </summary>
    public static class CollectionUtilities
    {
        /// <summary>
        /// Add new items to a collection.
        /// </summary>
        /// <typeparam name="T">The type of element the collection contains.</typeparam>
        /// <param name="collection">The collection to add items to.</param>
        /// <param name="newItems">The new items.</param>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> newItems)
        {
            // Items are added in enumeration order with no duplicate check, so any duplicate rules
            // are left to the target collection.
            PriroraAssert.Assert(collection != null, "collection != null");
            PriroraAssert.Assert(newItems != null, "newItems != null");

            foreach (T y in newItems)
            {
                collection.Add(y);
            }
        }
    }
}
