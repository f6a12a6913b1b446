namespace PRIRORA.UtilsLib
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    #endregion

    /// <summary>
    /// A utility class to deal with IList.
    /// </summary>
    public static partial class ListExtensions
    {
        #region Public Methods and Operators

        /// <summary>
        /// Removes all specific occurrences within the items.
        /// </summary>
        /// <typeparam name="T">The list inner type</typeparam>
        /// <typeparam name="TValue">Type of the value parameter</typeparam>
        /// <param name="list">the list to remove from</param>
        /// <param name="value">The object to remove</param>
        /// <param name="comparer">The comparer used to decide when to remove</param>
        /// <returns>
        /// the amount of lines removed.
        /// </returns>
        public static int RemoveAll<T, TValue>(this IList<T> list, TValue value, Func<T, TValue, bool> comparer)
        {
            if (list == null)
            {
                return 0;
            }

            // Matches are copied to an array before removing, because removing while enumerating
            // the list would invalidate the enumeration.
            var matches = list.Where(item => comparer(item, value)).ToArray();
            int index = 0;
            foreach (T item in matches)
            {
                // Remove deletes the first equal element, which may not be the one that matched
                // when elements compare equal; every match still removes one element.
                list.Remove(item);
                index++;
            }

            return index;
        }

        /// <summary>
        /// Removes all occurrences of an item from a list and, recursively, from its inner lists.
        /// </summary>
        /// <typeparam name="T">The IList inner type</typeparam>
        /// <typeparam name="TValue">Type of the value parameter</typeparam>
        /// <param name="list">the list to remove from</param>
        /// <param name="value">The object to remove</param>
        /// <param name="comparer">The comparer used to decide when to remove</param>
        /// <param name="innerSelector">The inner list selector</param>
        /// <returns>
        /// the amount of lines removed.
        /// </returns>
        public static int RemoveAllNested<T, TValue>(this IList<T> list, TValue value, Func<T, TValue, bool> comparer, Func<T, IList<T>> innerSelector)
        {
            int removed = 0;
            if (list != null)
            {
                removed += RemoveAll(list, value, comparer);
                // Inner lists are taken after the outer removals, so children of removed items are
                // not searched. innerSelector may return null, which yields 0 for that item.
                removed += list.Select(innerSelector).Sum(inner => RemoveAllNested(inner, value, comparer, innerSelector));
            }

            return removed;
        }
        #endregion
    }
}
