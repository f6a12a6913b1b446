using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Extensions methods for ICollection.
    /// </summary>
    public static class PaneEventArgs
    {
        /// <summary>
        /// Adds a collection of items to this collection in exactly the same manner
        /// as adding them one by one.
        /// </summary>
        /// <typeparam name="T">The type of the collection element.</typeparam>
        /// <param name="collection">The collection to which we should add
        /// the items.</param>
        /// <param name="items">The items to be added to the collection.</param>
        public static void DisposeMenu<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            // Items are added one at a time, so an exception from Add leaves the items before it
            // already in the collection.
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
