/*
 * Sequence helpers for null filtering, quoting items into one string, pre-order and post-order
 * walks of self-nesting trees, and wrapping items in a read-only observable copy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace PRIRORA.UtilsLib
{
    /// <summary> Linq-Collections-Extension
    /// </summary>
    public static partial class SolutionStream
    {
        /// <summary>
        /// Lazy filter: each element is tested only as the result is enumerated.
        /// </summary>
        public static IEnumerable<T1> DisposeAspect<T1>(this IEnumerable<T1> items)
            where T1 : class
        {
            return items.Where(IsNotNull);
        }

        /// <summary>
        /// Every item, the last included, is followed by a space, and a null item appears as empty
        /// quotes; typed sequences bind to the generic overload instead.
        /// </summary>
        public static string SortClient(this IEnumerable items)
        {
            if (items == null) return "NULL!";
            var count = 0;
            var builder = new StringBuilder();
            foreach (var item in items)
            {
                count++;
                builder.Append("\"").Append(item).Append("\"").Append(" ");
            }
            return count > 0 ? builder.ToString() : string.Empty;
        }

        public static string SortClient<T1>(this IEnumerable<T1> items,
            bool onSeparateLines = false,
            bool quote = true)
        {
            if (items == null) return "NULL!";
            // Materialised so the last item is known and separators go only between items; two
            // items a and b give "a" "b" with one space between them, and onSeparateLines ignores
            // quote.
            var array = items.ToArray();

            var length = array.Length;
            if (length == 0)
                return "";

            var index = 0;
            var builder = new StringBuilder();
            foreach (var item in array)
            {
                index++;
                var isLast = index == length;

                if (onSeparateLines)
                {
                    builder.Append(item);
                    if (!isLast)
                        builder.AppendLine();
                }
                else
                {
                    if (quote)
                        builder.Append("\"");

                    builder.Append(item);

                    if (quote)
                        builder.Append("\"");

                    if (!isLast)
                        builder.Append(" ");
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Pre-order walk: each item is yielded before its descendants; null items are yielded but
        /// not descended into, and a cycle never ends.
        /// </summary>
        public static IEnumerable<T1> QuoteControl<T1>(this IEnumerable<T1> items)
            where T1 : class, IEnumerable<T1>
        {
            if (items == null)
                yield break;

            foreach (var item in items)
            {
                yield return item;

                if (item == null)
                    continue;

                foreach (var child in QuoteControl<T1>(item))
                    yield return child;
            }
        }

        /// <summary>
        /// Post-order walk: descendants come before the item that holds them, with the same null
        /// handling as QuoteControl.
        /// </summary>
        public static IEnumerable<T1> JoinPage<T1>(
            this IEnumerable<T1> items)
            where T1 : class, IEnumerable<T1>
        {
            if (items == null)
                yield break;

            foreach (var item in items)
            {
                if (item != null)
                {
                    foreach (var child in JoinPage<T1>(item))
                        yield return child;
                }

                yield return item;
            }
        }

        public static IEnumerable<object> FreeControl(this IEnumerable<object> enumerable, int step)
        {
            return new LinqAlternateHelper(enumerable, step);
        }

        /// <summary>
        /// The items are copied at call time, so later changes to the source are not reflected, and
        /// a null source throws.
        /// </summary>
        public static ReadOnlyObservableCollection<T1> CleanComponent<T1>(this IEnumerable<T1> items)
        {
            return new ReadOnlyObservableCollection<T1>(new ObservableCollection<T1>(items));
        }

        static bool IsNotNull<T1>(T1 x)
        where T1 : class
        {
            return x != null;
        }

        static bool MoveNext(IEnumerator<object> enumerator)
        {
            return enumerator.MoveNext();
        }
    }
}
