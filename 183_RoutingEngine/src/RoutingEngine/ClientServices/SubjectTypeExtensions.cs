/*
 * Supplies LINQ-style helpers over IEnumerable<T>, built from plain foreach loops. Several of them
 * skip elements equal to default(T), which the System.Linq methods of the same names do not do.
 */
namespace RoutingEngine.ClientServices {
    using System.Collections.Generic;
    using System;
    internal static class SubjectTypeExtensions {
        /// <summary>
        /// Stops at the first element, so even a lazy sequence is advanced only once. An empty
        /// sequence gives false.
        /// </summary>
        public static bool Any<T>(this IEnumerable<T> self) {
            foreach (var item in self) {
                return true;
            }

            return false;
        }

        public static bool Any<T>(this IEnumerable<T> self, Predicate<T> predicate) {
            foreach (var item in self) {
                if (predicate(item)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty sequence gives true, since no element can fail the predicate.
        /// </summary>
        public static bool All<T>(this IEnumerable<T> self, Predicate<T> predicate) {
            foreach (var item in self) {
                if (!predicate(item)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Skips elements equal to default(T). For [null, a] it returns a, and for the ints [0, 5]
        /// it returns 5. It returns default only when no element differs from default.
        /// </summary>
        public static T FirstOrDefault<T>(this IEnumerable<T> self) {
            foreach (var x in self) {
                var def = default(T);
                if (!Equals(x, def))
                    return x;
            }

            return default(T);
        }

        public static T FirstOrDefault<T>(this IEnumerable<T> self, Predicate<T> predicate) {
            foreach (var x in self) {
                var def = default(T);
                if (!Equals(x, def) && predicate(x)) {
                    return x;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Unlike the other OrDefault overloads, this one keeps default elements, so [a, null]
        /// returns null. The predicate overload below skips them and never passes them to the
        /// predicate.
        /// </summary>
        public static T LastOrDefault<T>(this IEnumerable<T> self) {
            var result = default(T);
            foreach (var x in self)
                result = x;
            return result;
        }

        public static T LastOrDefault<T>(this IEnumerable<T> self, Predicate<T> predicate) {
            var result = default(T);
            foreach (var x in self) {
                var def = default(T);
                if (!Equals(x, def) && predicate(x)) {
                    result = x;
                }
            }

            return result;
        }

        /// <summary>
        /// Skips default elements the same way as FirstOrDefault. A sequence with no non-default
        /// element, including an empty one, throws InvalidOperationException.
        /// </summary>
        public static T First<T>(this IEnumerable<T> self) {
            foreach (var x in self) {
                var def = default(T);
                if (!Equals(x, def))
                    return x;
            }

            throw new InvalidOperationException("Item does not exist.");
        }

        public static T First<T>(this IEnumerable<T> self, Predicate<T> predicate) {
            foreach (var x in self) {
                var def = default(T);
                if (!Equals(x, def) && predicate(x)) {
                    return x;
                }
            }

            throw new InvalidOperationException("Item does not exist.");
        }

        /// <summary>
        /// Copies the sequence into a List&lt;T&gt;, so it is enumerated once before the array is
        /// sized.
        /// </summary>
        public static T[] ToArray<T>(this IEnumerable<T> self) {
            var result = new List<T>(self);
            var array = new T[result.Count];
            for (var i = 0; i < result.Count; i++)
                array[i] = result[i];
            return array;
        }

        public static int Count<T>(this IEnumerable<T> self) {
            var result = 0;
            foreach (var x in self)
                ++result;
            return result;
        }
    }
}
