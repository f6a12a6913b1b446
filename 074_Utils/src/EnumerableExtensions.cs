namespace PRIRORA.UtilsLib
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Sequence helpers for diagnostics output and for walking trees whose nodes enumerate their
    /// own children.
    /// </summary>
    public static partial class EnumerableExtensions
    {
        /// <summary>
        /// The items as one line of text (or one per line), each optionally quoted, parted by the
        /// delimiter; prefix and suffix, when given, enclose the whole. A null sequence gives
        /// "NULL!".
        /// </summary>
        public static string AsString<T>(this IEnumerable<T> items, bool multiLine = false, bool useQuotes = false,
            string delimiter = " ", string prefix = null, string suffix = null)
        {
            return (prefix ?? "") + items.RemoveToolbox(multiLine, useQuotes, delimiter) + (suffix ?? "");
        }

        /// <summary>
        /// All the items on one line, parted by commas.
        /// </summary>
        public static string ToAllString<T>(this IEnumerable<T> items)
        {
            return items.AsString(false, false, ", ");
        }

        /// <summary>
        /// Runs the action on each item in turn.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, System.Action<T> action)
        {
            items.ReduceBuilder(action);
        }

        /// <summary>
        /// Runs the action on each item in turn, with the item's position in the sequence.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, System.Action<T, int> action)
        {
            int index = 0;
            foreach (var item in items)
                action(item, index++);
        }

        /// <summary>
        /// A hash of the items in order, matching SequenceEqual: equal sequences give equal
        /// hashes. A null sequence gives 0.
        /// </summary>
        public static int GetHashCodeOfEnumerable<T>(this IEnumerable<T> items)
        {
            if (items == null) return 0;
            unchecked
            {
                int hash = 17;
                foreach (var item in items)
                    hash = hash * 31 + (item == null ? 0 : EqualityComparer<T>.Default.GetHashCode(item));
                return hash;
            }
        }

        /// <summary>
        /// The leaves under the items, depth first: an item without children is a leaf itself.
        /// </summary>
        public static IEnumerable<T> GetMostNestedChildren<T>(this IEnumerable<T> items, System.Func<T, IEnumerable<T>> getChildren)
        {
            foreach (T item in items)
            {
                IEnumerable<T> children = getChildren(item);
                if (children == null || !children.Any())
                {
                    yield return item;
                    continue;
                }

                foreach (T leaf in children.GetMostNestedChildren(getChildren))
                {
                    yield return leaf;
                }
            }
        }

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items) where T : class
        {
            return
                from T item in items
                where item != null
                select item;
        }

        /// <summary>
        /// A null sequence yields "NULL!" and an empty one the empty string; each item is quoted
        /// and followed by a space, so a non-empty result ends in a trailing space.
        /// </summary>
        public static string ToDebugString(this IEnumerable items)
        {
            if (items == null)
            {
                return "NULL!";
            }
            int count = 0;
            StringBuilder builder = new StringBuilder();
            foreach (object item in items)
            {
                count++;
                builder.Append("\"").Append(item).Append("\"").Append(" ");
            }
            if (count <= 0)
            {
                return string.Empty;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Materialized first so the last item is known, which lets separators go between items
        /// only. With oneItemPerLine, quoting is skipped; for example, [1, 2] gives "\"1\" \"2\""
        /// by default and "1", a newline and "2" per line.
        /// </summary>
        public static string ToDebugString<T>(this IEnumerable<T> items, bool oneItemPerLine = false, bool quote = true)
        {
            if (items == null)
            {
                return "NULL!";
            }
            T[] array = items.ToArray();
            int length = array.Length;
            if (length == 0)
            {
                return "";
            }
            int index = 0;
            StringBuilder builder = new StringBuilder();
            foreach (T item in array)
            {
                index++;
                bool isLast = index == length;
                if (oneItemPerLine)
                {
                    builder.Append(item);
                    if (!isLast)
                    {
                        builder.AppendLine();
                    }
                    continue;
                }
                if (quote)
                {
                    builder.Append("\"");
                }
                builder.Append(item);
                if (quote)
                {
                    builder.Append("\"");
                }
                if (!isLast)
                {
                    builder.Append(" ");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Pre-order walk: each node is yielded before its children. Null items are still yielded
        /// but not descended into. A cycle in the tree recurses without end.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> items)
            where T : class, IEnumerable<T>
        {
            if (items == null)
            {
                yield break;
            }
            foreach (T item in items)
            {
                yield return item;
                if (item != null)
                {
                    foreach (T child in item.Flatten())
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// Post-order walk: children come before their parent. Null handling and the lack of cycle
        /// protection are the same as in Flatten.
        /// </summary>
        public static IEnumerable<T> FlattenPostOrder<T>(this IEnumerable<T> items)
            where T : class, IEnumerable<T>
        {
            if (items == null)
            {
                yield break;
            }
            foreach (T item in items)
            {
                if (item != null)
                {
                    foreach (T child in item.FlattenPostOrder())
                    {
                        yield return child;
                    }
                }
                yield return item;
            }
        }

        /// <summary>
        /// The wrapper is built over a fresh copy, so later changes to the source do not show
        /// through.
        /// </summary>
        public static ReadOnlyObservableCollection<T> ToReadOnlyObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(items));
        }

        /// <summary>
        /// A read-only snapshot of the items: later changes to the source do not show through.
        /// </summary>
        public static ReadOnlyCollection<T> BuildReadOnlyCollection<T>(this IEnumerable<T> items)
        {
            return items.ToList().AsReadOnly();
        }
    }
}
