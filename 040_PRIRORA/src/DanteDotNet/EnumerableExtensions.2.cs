using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// Provides extension methods to <see cref="IEnumerable{T}" />.
    /// </summary>
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Joins the items of a sequence into a comma separated string.
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        /// <typeparam name="T">The item type.</typeparam>
        /// <returns>The items separated by ", ".</returns>
        public static string JoinWithCommas<T>(this IEnumerable<T> sequence)
        {
            var stringBuilder = new StringBuilder();

            bool isFirst = true;
            foreach (T item in sequence)
            {
                // This adds the separator only between items, so an empty sequence gives "" and a
                // single item gets no comma.
                if (!isFirst)
                {
                    stringBuilder.Append(", ");
                }

                // Append(object) uses ToString, and a null item adds nothing, leaving an empty
                // slot between commas.
                stringBuilder.Append(item);

                isFirst = false;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Creates a dictionary from a sequence of key/value pairs.
        /// </summary>
        /// <typeparam name="TKey">The key type.</typeparam>
        /// <typeparam name="TValue">The value type.</typeparam>
        /// <param name="sequence">The key/value pairs.</param>
        /// <returns>The dictionary.</returns>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey, TValue>> sequence)
        {
            // This binds to the LINQ overload with key and value selectors, not to itself. A
            // duplicate key throws ArgumentException.
            return sequence.ToDictionary(pair => pair.Key, pair => pair.Value);
        }
    }
}
