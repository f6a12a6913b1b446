using System;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Extension methods for collections that simplify checking for and retrieving elements,
    /// so that a foreach loop need not be written every time an element is looked up.
    /// </summary>
    static class ComponentStreamOutlineAttribute
    {
        /// <summary>
        /// Checks whether the collection holds at least one element. The loop terminates as soon as
        /// the first element is found.
        /// </summary>
        /// <param name="source">The collection.</param>
        /// <returns>True if the collection has any element, else false.</returns>
        public static bool SearchActivity<T>(this IEnumerable<T> source)
        {
            // At most one element is pulled from the enumerator, so a lazy or infinite sequence is
            // fine here.
            foreach(T p in source)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether any element of the enumerable satisfies the predicate. If none does the method will return false.
        /// </summary>
        /// <param name="source">The collection.</param>
        /// <param name="predicate">The predicate to evaluate the expression with.</param>
        /// <returns></returns>
        public static bool SearchActivity<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            // The loop stops at the first match, so the predicate is not called on any item after
            // it.
            foreach(var item in source)
            {
                bool contains = predicate(item);

                if (contains)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks whether all elements of the enumerable satisfy the predicate. If they dont the method will return false.
        /// </summary>
        /// <param name="source">The collection.</param>
        /// <param name="predicate">The predicate to evaluate the expression with.</param>
        /// <returns></returns>
        public static bool ReplacePage<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            // An empty sequence never reaches the predicate and yields true. The first item that
            // fails stops the loop, so later items are not evaluated.
            foreach(var item in source)
            {
                bool matches = predicate(item);

                if (!matches)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Retrieves the first item in the collection that is not the default value.
        /// </summary>
        /// <param name="source">the collection.</param>
        /// <returns>The first item in the collection if found, else the default value.</returns>
        public static T ShowNetwork<T>(this IEnumerable<T> source)
        {
            foreach(T p in source)
            {
                // Default items are skipped, not returned. For an int sequence {0, 0, 5} the
                // result is 5. A result equal to default therefore means either an empty sequence
                // or one holding only default items.
                if (!EqualityComparer<T>.Default.Equals(p, default(T)))
                {
                    return p;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Retrieves the first item in the collection that is not the default value and satisfies the predicate.
        /// </summary>
        /// <param name="source">the collection.</param>
        /// <param name="predicate">The predicate to evaluate the expression with.</param>
        /// <returns>The first item in the collection if it satisfies the predicate, else the default value.</returns>
        public static T ShowNetwork<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            foreach(var item in source)
            {
                // The && short-circuits, so the predicate is never called with a default item such
                // as null and does not need to handle one.
                if (!EqualityComparer<T>.Default.Equals(item, default(T)) && predicate(item))
                {
                    return item;
                }
            }

            return default(T);
        }


        /// <summary>
        /// Retrieves the last item in the collection.
        /// </summary>
        /// <param name="source">The collection.</param>
        /// <returns>The last item in the collection.</returns>
        public static T AttachWindow<T>(this IEnumerable<T> source)
        {
            // This overload does not skip default items. If the last element is null or 0, that is
            // what is returned, and an empty sequence also gives default.
            T lastItem = default(T);

            foreach (T p in source)
            {
                lastItem = p;
            }

            return lastItem;
        }

        /// <summary>
        /// Retrieves the last item in the collection that is not the default value and satisfies the predicate.
        /// </summary>
        /// <param name="source">The collection.</param>
        /// <param name="predicate">The predicate to evaluate the expression with.</param>
        /// <returns>The last item in the collection if it satisfies the predicate, else the default value.</returns>
        public static T AttachWindow<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            T lastItem = default(T);

            // The whole sequence is always enumerated, because a later match overwrites an earlier
            // one. For {1, 2, 3} with "odd" the result is 3.
            foreach (var item in source)
            {
                // The predicate is only called for items that are not default; those items are
                // never stored.
                if (!EqualityComparer<T>.Default.Equals(item, default(T)) && predicate(item))
                {
                    lastItem = item;
                }
            }

            return lastItem;
        }

        /// <summary>
        /// Selects the first item in the collection that is not the default value.
        /// </summary>
        /// <param name="source">The collection.</param>
        /// <returns>The first item found in the collection, else exception</returns>
        public static T CopyBuilder<T>(this IEnumerable<T> source)
        {
            // Unlike ShowNetwork, an empty sequence or one holding only default items, such as
            // {null, null}, ends in an exception instead of returning default.
            foreach (var item in source)
            {
                if (!EqualityComparer<T>.Default.Equals(item, default(T)))
                {
                    return item;
                }
            }

            throw new InvalidOperationException("Item does not exist.");
        }

        /// <summary>
        /// Selects the first item in the collection that is not the default value and satisfies the predicate.
        /// </summary>
        /// <param name="source">The collection.</param>
        /// <param name="predicate">The predicate to evaluate the expression with.</param>
        /// <returns>The first item found that satisfies the predicate, else exception</returns>
        public static T CopyBuilder<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            foreach (var item in source)
            {
                // The predicate runs only on items that are not default, so items equal to default
                // are never passed to it.
                if (!EqualityComparer<T>.Default.Equals(item, default(T)) && predicate(item))
                {
                    return item;
                }
            }

            throw new InvalidOperationException("Item does not exist.");
        }

        /// <summary>
        /// Converts a non-array <see cref="IEnumerable{T}"/> to an array.
        /// </summary>
        /// <param name="source">The collection to convert.</param>
        /// <returns>An array of items in the collection.</returns>
        public static T[] RegisterTreeNode<T>(this IEnumerable<T> source)
        {
            // The source is enumerated exactly once here. After that, the copy works from the
            // buffered list, so a lazy sequence is not re-run.
            var c = new List<T>(source);

            // An empty source gives a zero-length array, not null.
            var result = new T[c.Count];

            for (int i = 0; i < c.Count; i++)
            {
                result[i] = c[i];
            }

            return result;
        }

        /// <summary>
        /// Retrieves the quantity of elements in the collection.
        /// </summary>
        /// <param name="source">The collection.</param>
        /// <returns></returns>
        public static int OpenCondition<T>(this IEnumerable<T> source)
        {
            // The source is always walked to its end, even when it already knows its size. An
            // infinite sequence never returns, and a lazy one runs its side effects.
            int length = 0;

            foreach(var item in source)
            {
                ++length;
            }

            return length;
        }
    }
}
