/*
 * Provides LINQ-style query helpers over IEnumerable<T>, each written as a plain foreach loop that
 * stops once its answer is known, except the parameterless LastOrDefault, the predicate
 * LastOrDefault, ToArray and Count, which walk the whole sequence. The First and FirstOrDefault
 * overloads and the predicate form of LastOrDefault pass over any item that is null or equal to
 * default(T) before testing it.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.Routing.Remote
{

    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Returns true after pulling a single item, so the rest of the sequence is never
        /// enumerated.
        /// </summary>
        public static bool Any<T>(this IEnumerable<T> enumerable)
        {
            foreach (T item in enumerable)
            {
                return true;
            }
            return false;
        }

        public static bool Any<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            foreach (T item in enumerable)
            {
                if (predicate(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stops at the first item the predicate rejects; an empty sequence yields true.
        /// </summary>
        public static bool All<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            foreach (T item in enumerable)
            {
                if (!predicate(item))
                {
                    return false;
                }
            }
            return true;
        }
    
        public static T FirstOrDefault<T>(this IEnumerable<T> enumerable)
        {
            foreach (T item in enumerable)
            {
                // Null and default-valued items are skipped, so for ints the sequence 0, 0, 5
                // yields 5, while an all-zero sequence yields 0, the same as an empty one.
                if (item != null && !item.Equals(default(T)))
                {
                    return item;
                }
            }
            return default(T);
        }

        public static T FirstOrDefault<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            foreach (T item in enumerable)
            {
                // The predicate is never called on null or default(T) items, so it need not handle
                // them.
                if (item != null && !item.Equals(default(T)))
                {
                    if (predicate(item))
                    {
                        return item;
                    }
                }
            }
            return default(T);
        }

        public static T LastOrDefault<T>(this IEnumerable<T> enumerable)
        {
            T item1 = default(T);
            // No default filtering here, unlike the predicate overload: for 3, 0 this returns 0.
            foreach (T item2 in enumerable)
            {
                item1 = item2;
            }
            return item1;
        }

        public static T LastOrDefault<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            T result = default(T);
            foreach (T item in enumerable)
            {
                // Default items are skipped, so for 3, 0 with a predicate accepting everything the
                // result is 3.
                if (item != null && !item.Equals(default(T)))
                {
                    if (predicate(item))
                    {
                        result = item;
                    }
                }
            }
            return result;
        }

        public static T First<T>(this IEnumerable<T> enumerable)
        {
            foreach (T item in enumerable)
            {
                if (item != null && !item.Equals(default(T)))
                {
                    return item;
                }
            }
            // Reached when the sequence is empty or holds only null or default items.
            throw new InvalidOperationException("Item does not exist.");
        }

        public static T First<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            foreach (T item in enumerable)
            {
                if (item != null && !item.Equals(default(T)))
                {
                    if (predicate(item))
                    {
                        return item;
                    }
                }
            }
            throw new InvalidOperationException("Item does not exist.");
        }

        public static T[] ToArray<T>(this IEnumerable<T> enumerable)
        {
            // The List constructor enumerates the source once; the loop then copies into an array
            // sized exactly to the item count.
            var list = new List<T>(enumerable);
            var array = new T[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                array[i] = list[i];
            }
            return array;
        }

        public static int Count<T>(this IEnumerable<T> enumerable)
        {
            int count = 0;
            // Counts by full enumeration, so cost grows with length even when the source already
            // knows its size.
            foreach (T item in enumerable)
            {
                count++;
            }
            return count;
        }

    }
}
