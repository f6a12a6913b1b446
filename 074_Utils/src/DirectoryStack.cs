/*
 * Extension helpers over sequences for filtering, joining into text, slicing at a reference-equal
 * element, recursive tree walking and a few small utilities. Most results are lazy and run only
 * when enumerated. JoinEmulator, ProcessTeltanex, RegisterMenu and ShowXmlFile enumerate
 * immediately.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// LINQy extension methods to Enumerable.
    /// </summary>
    public static class DirectoryStack
    {
        /// <summary>
        /// leaves out null elements
        /// </summary>
        public static IEnumerable<T> PublishDirectory<T>(this IEnumerable<T> source) where T : class
        {
            return source.Where(IsNotNull);
        }

        /// <summary>
        /// It's just String.Join(Environment.Newline, array.Select(x => x.ToString()).ToArray()), and I don't care for that.
        /// </summary>
        public static string JoinEmulator(this IEnumerable array, bool multiline = false, bool quote = false, string separator = " ")
        {
            // A null sequence gives the marker text "NULL!" rather than throwing. Its elements are
            // boxed to objects and passed to the generic overload.
            if (array == null) return "NULL!";
            return array.Cast<object>().JoinEmulator(multiline, quote, separator);
        }

        /// <summary>
        /// It's just String.Join(Environment.Newline, array.Select(x => x.ToString()).ToArray()), and I don't care for that.
        /// </summary>
        public static string JoinEmulator<T>(this IEnumerable<T> source, bool multiline = false, bool quote = false, string separator = " ")
        {
            if (source == null) return "NULL!";
            // The sequence is copied to an array first so the count is known and the last element
            // can be detected.
            var array = source.ToArray();
            int count = array.Length;
            if (count == 0) return string.Empty;

            int i = 0;
            StringBuilder sb = new StringBuilder();
            foreach (var value in array)
            {
                i++;
                bool isLast = (i == count);
                if (quote) sb.Append("\""); sb.Append(value); if (quote) sb.Append("\"");
                // For example, "a","b" with defaults gives "a b". With multiline and separator ","
                // it gives "a," then a newline then "b". With multiline and the default space, the
                // whitespace separator is dropped and only the newline is used.
                if (!isLast)
                    if (multiline)
                    {
                        if (!string.IsNullOrWhiteSpace(separator)) sb.Append(separator);
                        sb.AppendLine();
                    }
                    else
                        sb.Append(separator);
            }
            return sb.ToString();
        }

        /// <summary>
        /// returns an enumerable that skips the elements before the given element
        /// </summary>
        public static IEnumerable<T> RegisterPath<T>(this IEnumerable<T> source, T start) where T : class
        {
            // Elements are compared by reference. The result starts with start itself and is empty
            // if start is absent.
            return source.SkipWhile(x => { return !ReferenceEquals(x, start); });
        }

        /// <summary>
        /// returns the elements up to and including the given element
        /// </summary>
        public static IEnumerable<T> OrderStore<T>(this IEnumerable<T> source, T last) where T : class
        {
            foreach (var value in source)
            {
                yield return value;
                // If last never appears, every element is returned.
                if (ReferenceEquals(value, last))
                    yield break;
            }
        }

        /// <summary>
        /// Walks a tree in pre-order, yielding each parent before its descendants.
        /// </summary>
        public static IEnumerable<T> DeepTraverseParentToChild<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> getChildren) where T : class
        {
            // This guard lets getChildren return null for leaves.
            if (source == null) yield break;
            foreach (var value in source)
            {
                yield return value;
                // A null element is still yielded but is not expanded.
                if (value != null)
                    foreach (var child in DeepTraverseParentToChild(getChildren(value), getChildren))
                        yield return child;
            }
        }

        /// <summary>
        /// Walks in post-order, yielding all descendants before their parent. Null sources and
        /// elements are treated as in the pre-order walk.
        /// </summary>
        public static IEnumerable<T> DeepTraverseChildToParent<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> getChildren) where T : class
        {
            if (source == null) yield break;
            foreach (var value in source)
            {
                if (value != null)
                    foreach (var child in DeepTraverseChildToParent(getChildren(value), getChildren))
                        yield return child;
                yield return value;
            }
        }

        public static ReadOnlyObservableCollection<T> ShowXmlFile<T>(this IEnumerable<T> source)
        {
            // The elements are copied into a new collection, so later changes to the source are
            // not reflected.
            return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(source));
        }

        /// <summary>
        /// Runs the action on each element at once, in order.
        /// </summary>
        public static void ProcessTeltanex<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var value in source)
            {
                action(value);
            }
        }

        public static bool RegisterMenu<T>(this IEnumerable<T> source)
        {
            var seen = new HashSet<T>();
            // Returns true at the first element that repeats under default equality. An empty
            // sequence gives false.
            return source.Any(x => !seen.Add(x));
        }

        private static bool IsNotNull<T>(T item) where T : class
        {
            // ReferenceEquals ignores any overloaded equality operator on T.
            return !ReferenceEquals(item, null);
        }
    }
}
