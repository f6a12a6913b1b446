/*
 * Joins sequence elements into one comma-separated string, and turns sequences of key-value pairs
 * into dictionaries by passing key and value selectors to Enumerable.ToDictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.DanteDotNet
{
    // Utilities for IEnumerable<T>.
    internal static class EnumerableExtensions
    {
        // Join the elements of 'enumerable' with commas.
        public static string JoinWithCommas<T>(this IEnumerable<T> enumerable)
        {
            var builder = new StringBuilder();
            // The flag puts the separator before every element except the first, so 1, 2, 3 yields
            // "1, 2, 3" with no trailing comma, and an empty sequence yields an empty string.
            var isFirst = true;
            foreach (var element in enumerable)
            {
                if (!isFirst)
                {
                    builder.Append(", ");
                }
                // Each element goes through Append(object), which uses its ToString; a null
                // element adds nothing, but its separator is still written.
                builder.Append(element);

                isFirst = false;
            }
            return builder.ToString();
        }

        // Like Enumerable.ToDictionary, but with pair expansion.
        public static Dictionary<TKey, TValue> ToDictionaryFromPairs<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            // A duplicate key makes ToDictionary throw ArgumentException, and a null key throws
            // ArgumentNullException.
            return pairs.ToDictionary(GetKey, GetValue);
        }

        private static TKey GetKey<TKey, TValue>(KeyValuePair<TKey, TValue> pair)
        {
            return pair.Key;
        }

        private static TValue GetValue<TKey, TValue>(KeyValuePair<TKey, TValue> pair)
        {
            return pair.Value;
        }
    }
}
