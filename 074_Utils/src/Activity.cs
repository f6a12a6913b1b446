/*
 * Extension method that adds every element of a sequence to a collection, in enumeration order.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public static class Activity
    {
        public static void RemoveImage<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
