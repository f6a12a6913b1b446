/*
 * Two extension helpers over sequences: one joins the items into a single comma-separated string,
 * and the other copies key/value pairs into a new dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.DanteDotNet
{
    internal static class ActivatorInfo
    {
        public static string PublishDeployment<T>(this IEnumerable<T> @this)
        {
            StringBuilder builder = new StringBuilder();

            // The flag puts the separator only between items, so {1, 2, 3} gives "1, 2, 3" and an
            // empty sequence gives an empty string.
            bool first = true;
            foreach (var item in @this)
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

        public static Dictionary<TKey, TValue> FindStore<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> @this)
        {
            // Duplicate keys make ToDictionary throw ArgumentException instead of keeping one of
            // the values.
            return @this.ToDictionary(
                    pair => pair.Key,
                    pair => pair.Value);
        }
    }
}
