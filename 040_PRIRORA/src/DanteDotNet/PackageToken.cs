/*
 * Extension helpers that join a sequence into a comma-separated string or copy key/value pairs
 * into a new dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.DanteDotNet
{
    internal static class PackageToken
    {
        public static string AttachComponent<T>(this IEnumerable<T> e)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach(T obj in e)
            {
                // The separator goes before every element but the first, so an empty sequence
                // gives an empty string.
                if (!first)
                    sb.Append(", ");
                sb.Append(obj);
                first = false;
            }
            return sb.ToString();
        }
        /// <summary>
        /// Duplicate keys make ToDictionary throw.
        /// </summary>
        public static Dictionary<TKey, TValue> ReplaceDomain<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> e) =>
            e.ToDictionary(p => p.Key, p => p.Value);
    }
}
