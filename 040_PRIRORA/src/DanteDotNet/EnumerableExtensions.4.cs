/*
 * Joins elements of a sequence into one comma-and-space separated string, and turns a sequence of
 * key/value pairs into a dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet
{
    internal static class EnumerableExtensions
    {
        public static string ToCommaSeparatedString<T>(
            this IEnumerable<T> a)
        {
            var stringBuilder = new StringBuilder();
            bool isFirst = true;

            foreach (var element in a)
            {
                // Puts the separator before every element except the first, so items 1, 2, 3 give
                // "1, 2, 3" and an empty sequence gives an empty string.
                if (!isFirst)
                {
                    stringBuilder.Append(", ");
                }

                stringBuilder.Append(element);
                isFirst = false;
            }

            return stringBuilder.ToString();
        }

        public static Dictionary<TKey, TValue> ToDictionaryFromPairs<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey, TValue>> a)
        {
            // Enumerable.ToDictionary throws an ArgumentException if two pairs share a key.
            return a.ToDictionary(GetKey<TKey, TValue>, GetValue<TKey, TValue>);
        }

        private static TKey GetKey<TKey, TValue>(KeyValuePair<TKey, TValue> a)
        {
            return a.Key;
        }

        private static TValue GetValue<TKey, TValue>(KeyValuePair<TKey, TValue> a)
        {
            return a.Value;
        }
    }
}
