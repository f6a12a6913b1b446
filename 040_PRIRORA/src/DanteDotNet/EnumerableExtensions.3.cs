/*
 * Helper extensions for turning sequences into a comma-separated string or a dictionary.
 */
namespace PRIRORA.DanteDotNet
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Joins elements with ", " and no trailing separator, so {1, 2, 3} gives "1, 2, 3" and an
        /// empty sequence gives an empty string.
        /// </summary>
        public static string ToCommaSeparatedString<TSource>(this IEnumerable<TSource> e)
        {
            var stringBuilder = new StringBuilder();
            var first = true;

            foreach (var element in e)
            {
                // The flag skips the separator before the first element only.
                if (!first)
                {
                    stringBuilder.Append(", ");
                }

                stringBuilder.Append(element);
                first = false;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Copies key-value pairs into a new dictionary; a repeated key makes ToDictionary throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionaryOfPairs<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> e)
        {
            return e.ToDictionary(v => v.Key, v => v.Value);
        }
    }
}
