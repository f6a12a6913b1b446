/*
 * Answers questions about a sequence with plain foreach loops, stopping early where the answer is
 * already known. The First helpers treat an item equal to default(T) as absent, so they never
 * return null references as found, nor zero for numeric types. A null source fails as soon as the
 * foreach starts.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using System.Collections.Generic;
namespace RoutingEngine.ClientServices {
    internal static class EnumerableExtensions {
        public static bool HasAny<T>(this IEnumerable<T> source) {
            foreach (var item in source) {
                return true;
            } return false;
        }
        public static bool HasAny<T>(this IEnumerable<T> source, System.Predicate<T> predicate) {
            foreach (var item in source) {
                if (predicate(item)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// An empty sequence gives true, since no item fails the predicate.
        /// </summary>
        public static bool AllMatch<T>(this IEnumerable<T> source, System.Predicate<T> predicate) {
            foreach (var item in source) {
                if (!predicate(item)) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Uses static object.Equals, so value types are boxed; for ints, [0, 5] yields 5, and [0,
        /// 0] yields 0, the same as an empty sequence.
        /// </summary>
        public static T FirstNonDefault<T>(this IEnumerable<T> source) {
            foreach (var item in source) {
                var result = default(T);
                if (!Equals(item, result)) {
                    result = item;
                    return result;
                }
            }
            return default(T);
        }
        /// <summary>
        /// The default check runs before the predicate, so the predicate is never called with null.
        /// </summary>
        public static T FirstNonDefault<T>(this IEnumerable<T> source, System.Predicate<T> predicate) {
            foreach (var item in source) {
                var result = default(T);
                if (!Equals(item, result) && predicate(item)) {
                    result = item;
                    return result;
                }
            }
            return default(T);
        }
        /// <summary>
        /// Unlike the predicate overload, default items count here, so [a, null] returns null.
        /// </summary>
        public static T LastItem<T>(this IEnumerable<T> source) {
            var last = default(T);
            foreach (var item in source) {
                last = item;
            }
            return last;
        }
        public static T LastItem<T>(this IEnumerable<T> source, System.Predicate<T> predicate) {
            var last = default(T);
            foreach (var item in source) {
                var empty = default(T);
                if (!Equals(item, empty) && predicate(item)) {
                    last = item;
                }
            }
            return last;
        }
        /// <summary>
        /// Throws InvalidOperationException when the sequence is empty or holds only default items,
        /// instead of returning default(T).
        /// </summary>
        public static T FirstNonDefaultOrThrow<T>(this IEnumerable<T> source) {
            foreach (var item in source) {
                var result = default(T);
                if (!Equals(item, result)) {
                    result = item;
                    return result;
                }
            }
            throw new System.InvalidOperationException("Item does not exist.");
        }
        public static T FirstNonDefaultOrThrow<T>(this IEnumerable<T> source, System.Predicate<T> predicate) {
            foreach (var item in source) {
                var result = default(T);
                if (!Equals(item, result) && predicate(item)) {
                    result = item;
                    return result;
                }
            }
            throw new System.InvalidOperationException("Item does not exist.");
        }
        /// <summary>
        /// Enumerates the source exactly once into a list, then copies it into a new array of that
        /// size; an empty source gives a zero-length array.
        /// </summary>
        public static T[] ToArrayCopy<T>(this IEnumerable<T> source) {
            var list = new List<T>(source);
            var array = new T[list.Count];
            for (int i = 0; i < list.Count; i++) {
                array[i] = list[i];
            }
            return array;
        }
        /// <summary>
        /// Walks the whole sequence even when it is a collection with a known count.
        /// </summary>
        public static int CountItems<T>(this IEnumerable<T> source) {
            int count = 0;
            foreach (var item in source) {
                count++;
            }
            return count;
        }
    }
} 
