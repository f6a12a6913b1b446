/*
 * Extension helpers on sequences: one joins items into a comma-separated string, and the other
 * copies key-value pairs into a Dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.DanteDotNet
{
    internal static class QueueStream
    {
        public static string ChangeProcess<T>(this IEnumerable<T> source)
        {
            StringBuilder builder = new StringBuilder();
            // Keeps the separator off the first item, so 1, 2, 3 becomes "1, 2, 3" and an empty
            // sequence gives "".
            bool first = true;
            foreach (T item in source)
            {
                if (!first)
                {
                    builder.Append(", ");
                }

                builder.Append(item);
                first = false;
            }

            return builder.ToString();
        }

        /// <summary>
        /// ToDictionary throws on a duplicate key or a null key.
        /// </summary>
        public static Dictionary<TKey, TValue> ReplaceBuilder<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source) 
            => source.ToDictionary(pair => pair.Key, pair => pair.Value);
    }
}
