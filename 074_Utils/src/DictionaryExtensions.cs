/*
 * Reads a dictionary entry by key and returns the caller's fallback only when the key is absent,
 * even if the stored value is null.
 */
namespace PRIRORA.UtilsLib
{
    using System.Collections.Generic;

    public static partial class DictionaryExtensions
    {
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                value = defaultValue;
            }

            return value;
        }
    }
}
