/*
 * Extension methods that answer questions about a sequence with one foreach each, stopping as soon
 * as the answer is known. The NonDefault variants treat default(T) as "no item". That is null for
 * reference types, but also 0 or false for value types, so such values are skipped. Where default
 * is returned, it can't be told apart from a found item equal to default.
 */
using System;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices
{
    internal static class EnumerableHelper
    {
        /// <summary>
        /// Pulls at most one element; an empty sequence gives false.
        /// </summary>
        public static bool HasItems<T>(this IEnumerable<T> source)
        {
            foreach (T item in source)
            {
                return true;
            }

            return false;
        }
        public static bool HasMatch<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            foreach (T item in source)
            {
                if (predicate(item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty sequence gives true, since no element fails the predicate.
        /// </summary>
        public static bool AllMatch<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            foreach (T item in source)
            {
                if (!predicate(item))
                {
                    return false;
                }
            }

            return true;
        }

        public static T FirstNonDefault<T>(this IEnumerable<T> source)
        {
            foreach (T item in source)
            {
                if (!EqualityComparer<T>.Default.Equals(item, default(T)))
                {
                    return item;
                }
            }

            return default(T);
        }


        /// <summary>
        /// The default check comes first, so the predicate is never called with null.
        /// </summary>
        public static T FirstNonDefault<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            foreach (T item in source)
            {
                if (!EqualityComparer<T>.Default.Equals(item, default(T)) && predicate(item))
                {
                    return item;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Enumerates the whole sequence, overwriting result each time; an empty sequence gives
        /// default(T).
        /// </summary>
        public static T LastItem<T>(this IEnumerable<T> source)
        {
            T result = default(T);

            foreach (T current in source)
            {
                result = current;
            }

            return result;
        }

        /// <summary>
        /// Scans to the end and keeps the last item that qualifies, e.g. 3, 0, 5, 8 with x &gt; 4
        /// gives 8, and 0 is skipped as default before the predicate runs.
        /// </summary>
        public static T LastNonDefault<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            T result = default(T);

            foreach (T current in source)
            {
                if (!EqualityComparer<T>.Default.Equals(current, default(T)) && predicate(current))
                {
                    result = current;
                }
            }

            return result;
        }



        public static T FirstNonDefaultOrThrow<T>(this IEnumerable<T> source)
        {
            foreach (T item in source)
            {
                if (!EqualityComparer<T>.Default.Equals(item, default(T)))
                {
                    return item;
                }
            }

            // Reached when the sequence is empty or holds only default values.
            throw new InvalidOperationException("Item does not exist.");
        }

        public static T FirstNonDefaultOrThrow<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            foreach (T item in source)
            {
                if (!EqualityComparer<T>.Default.Equals(item, default(T)) && predicate(item))
                {
                    return item;
                }
            }

            throw new InvalidOperationException("Item does not exist.");
        }

        /// <summary>
        /// The List buffers the source, so it is enumerated once, and the new array is sized to the
        /// final count.
        /// </summary>
        public static T[] ToArrayCopy<T>(this IEnumerable<T> source)
        {
            List<T> list = new List<T>(source);
            T[] rgt = new T[list.Count];

            for (int i = 0; i < list.Count; i++)
            {
                rgt[i] = list[i];
            }

            return rgt;
        }

        /// <summary>
        /// Walks every element even when the source is a collection that already knows its Count.
        /// </summary>
        public static int CountItems<T>(this IEnumerable<T> source)
        {
            int num = 0;

            foreach (T item in source)
            {
                num++;
            }

            return num;
        }
    }
}
