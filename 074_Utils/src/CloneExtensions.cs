namespace PRIRORA.UtilsLib
{
    using System.Linq;

    using System.Collections.Generic;

    /// <summary>
    /// Extension methods for IList.
    /// </summary>
    public static class CloneExtensions
    {
        /// <summary>
        /// Projects each element of an IEnumerable into a deep clone made with its clone method.
        /// </summary>
        /// <typeparam name="T">
        /// Type of the items.
        /// </typeparam>
        /// <param name="items">
        /// Collection to clone from.
        /// </param>
        /// <returns>
        /// Cloned collection.
        /// </returns>
        public static IEnumerable<T> DeepCloneAll<T>(this IEnumerable<T> items) where T : QueueAttribute
        {
            // Cloning is deferred: each item is cloned on every enumeration, producing new clones
            // every time.
            return items.Select(DeepCloneItem);
        }

        /// <summary>
        /// Deep clones of the items, made lazily on each enumeration.
        /// </summary>
        public static IEnumerable<T> DeepClones<T>(this IEnumerable<T> items) where T : IDeepCloneable
        {
            return items.Select(item => (T)item.DeepClone());
        }

        /// <summary>
        /// Clones an instance using the clone method.
        /// </summary>
        /// <typeparam name="T">
        /// Type of the item
        /// </typeparam>
        /// <param name="item">
        /// Original instance.
        /// </param>
        /// <returns>
        /// Cloned instance.
        /// </returns>
        private static T DeepCloneItem<T>(T item) where T : QueueAttribute
        {
            // The cast throws InvalidCastException if DeepClone returns an object that is not a T.
            return (T)item.DeepClone();
        }
    }
}
