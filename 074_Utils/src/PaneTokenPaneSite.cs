/*
 * Sequence helpers: null filtering, quoted or line-based text rendering of items, and depth-first
 * flattening of structures whose items are themselves sequences of the same type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.UtilsLib
{
    public static class PaneTokenPaneSite
    {
        /// <summary>
        ///  Filters out nulls from the enumerable
        /// </summary>
        public static IEnumerable<T> RebuildNode<T>(this IEnumerable<T> b)
            where T : class =>
            b.Where(IsNotNull);

        /// <summary>
        /// Each item is wrapped in double quotes and followed by a space, trailing one included; a
        /// null sequence gives "NULL!" and an empty one an empty string.
        /// </summary>
        public static string DetachMenu(this IEnumerable? childHandler)
        {
            if (childHandler == null)
            {
                return "NULL!";
            }

            var count = 0;
            var builder = new StringBuilder();
            foreach (var item in childHandler)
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

        public static string DetachMenu<T>(this IEnumerable<T>? b, bool sessionPosition = false)
        {
            if (b == null)
            {
                return "NULL!";
            }

            // Materializing the items gives the count needed to spot the last one, so no separator
            // trails; for a and b this returns "a" "b" by default, or a and b on two lines when
            // sessionPosition is set.
            var items = b.ToArray();
            var count = items.Length;
            if (count == 0)
            {
                return "";
            }

            var position = 0;
            var result = new StringBuilder();
            foreach (var item in items)
            {
                position++;
                var isLast = position == count;
                if (sessionPosition)
                {
                    result.Append(item);
                    if (!isLast)
                    {
                        result.AppendLine();
                    }
                }
                else
                {
                    result.Append("\"");
                    result.Append(item);
                    result.Append("\"");
                    if (!isLast)
                    {
                        result.Append(" ");
                    }
                }
            }

            return result.ToString();
        }

        #region Flattening
        /// <summary>
        /// Pre-order walk: each item is yielded before the items it contains, so A holding B and C
        /// yields A, B, C; null items are yielded but not descended into, and the root sequence
        /// itself is never yielded.
        /// </summary>
        public static IEnumerable<T> SearchServer<T>(this IEnumerable<T> b)
            where T : class?, IEnumerable<T>
        {
            if (b == null)
            {
                yield break;
            }

            foreach (var item in b)
            {
                yield return item;
                if (item != null)
                {
                    foreach (var child in SearchServer(item))
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// Post-order counterpart of SearchServer: the same A holding B and C yields B, C, A.
        /// </summary>
        public static IEnumerable<T> OrderDisk<T>(this IEnumerable<T> b)
            where T : class?, IEnumerable<T>
        {
            if (b == null)
            {
                yield break;
            }

            foreach (var item in b)
            {
                if (item != null)
                {
                    foreach (var child in OrderDisk(item))
                    {
                        yield return child;
                    }
                }

                yield return item;
            }
        }
        #endregion

        static bool IsNotNull<T>(T? b) where T : class => b is not null;

        private sealed class ChunkReader
        {
            public object[]? Items;
            public int ChunkSize;

            public IEnumerator<object> GetChunk(int index) =>
                Items!.Skip(index * ChunkSize).GetEnumerator();
        }

        static bool MoveNext(IEnumerator<object> enumerator) => enumerator.MoveNext();
    }
}
