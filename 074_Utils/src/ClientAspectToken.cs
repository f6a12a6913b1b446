/*
 * Extension helpers for sequences: dropping null items, formatting items as one quoted string, and
 * flattening trees in which each node is itself the sequence of its children, either parents first
 * or children first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.UtilsLib {
    public static class ClientAspectToken {
        #region Handler

        public static IEnumerable<T> AttachFile<T>(this IEnumerable<T> source) where T : class {
            return source.Where(IsNotNull);
        }
        /// <summary>
        /// A null sequence gives "NULL!" and an empty one gives "". Otherwise each item is quoted
        /// and followed by a space, so {1, 2} gives "1" "2" with a trailing space.
        /// </summary>
        public static string ReduceSelection(this IEnumerable items) {
            if (items == null)
                return "NULL!";
            int count = 0;
            StringBuilder builder = new StringBuilder();
            foreach (object item in items) {
                count++;
                builder.Append("\"").Append(item).Append("\"").Append(" ");
            }
            if (count <= 0)
                return string.Empty;
            return builder.ToString();
        }
        public static string ReduceSelection<T>(this IEnumerable<T> source, bool multiline = false) {
            if (source == null)
                return "NULL!";
            // Materialising to an array gives the count, so separators go only between items: {1,
            // 2} gives "1" "2", or with multiline 1 and 2 on two lines without quotes.
            T[] items = source.ToArray();
            int count = items.Length;
            if (count == 0)
                return "";
            int index = 0;
            StringBuilder builder = new StringBuilder();
            bool isLast;
            foreach (T item in items) {
                index++;
                isLast = index == count;
                if (multiline) {
                    builder.Append(item);
                    if (!isLast)
                        builder.AppendLine();
                } else {
                    builder.Append("\"");
                    builder.Append(item);
                    builder.Append("\"");
                    if (!isLast)
                        builder.Append(" ");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Depth-first walk that yields each item before its children; null items are yielded but
        /// not descended into. Because this is an iterator, the null check on source runs only at
        /// enumeration. The structure must not lead back to an item already visited, since nothing
        /// tracks visited items.
        /// </summary>
        public static IEnumerable<T> PublishClient<T>(this IEnumerable<T> source) where T : class, IEnumerable<T> {
            if (source == null)
                yield break;
            foreach (T item in source) {
                yield return item;
                if (item != null) {
                    foreach (T child in item.PublishClient())
                        yield return child;
                }
            }
        }
        /// <summary>
        /// Same walk, but children come before their parent: for a root with children x and y, the
        /// order is x's subtree, x, y's subtree, y, then root.
        /// </summary>
        public static IEnumerable<T> BatchBuildTemplate<T>(this IEnumerable<T> source) where T : class, IEnumerable<T> {
            if (source == null)
                yield break;
            foreach (T item in source) {
                if (item != null) {
                    foreach (T child in item.BatchBuildTemplate())
                        yield return child;
                }
                yield return item;
            }
        }

        private static bool IsNotNull<T>(T item) where T : class => item != null;

        #endregion
    }
}
