using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.DanteDotNet
{
    internal static class ToolboxHelper
    {
        /// <summary>
        /// Returns a string representation of a sequence of items.
        /// </summary>
        /// <typeparam name="T">The type of the items in the sequence.</typeparam>
        /// <param name="source">The sequence of items.</param>
        /// <returns>a string representation of the sequence of items.</returns>
        public static string ProcessIcon<T>(this IEnumerable<T> source)
        {
            // Builds "a, b, c" for three items; an empty sequence gives an empty string, and a
            // null item adds nothing but still gets its separator.
            var sb = new StringBuilder();
            bool isFirst = true;
            foreach (var item in source)
            {
                // The separator goes before every item but the first, so no trailing ", " has to
                // be trimmed.
                if (!isFirst)
                {
                    sb.Append(", ");
                }
                sb.Append(item);
                isFirst = false;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns a dictionary with this sequence's keys mapped to its values.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys in the sequence.</typeparam>
        /// <typeparam name="TValue">The type of the values in the sequence.</typeparam>
        /// <param name="source">The sequence of keys and values.</param>
        /// <returns>a dictionary with the sequence's keys mapped to its values.</returns>
        public static Dictionary<TKey, TValue> JoinDirectory<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            // A duplicate key throws ArgumentException, as does a null key, instead of keeping
            // either value.
            return source.ToDictionary(i => i.Key, i => i.Value);
        }
    }
}
