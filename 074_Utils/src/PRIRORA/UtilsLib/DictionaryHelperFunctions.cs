using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Helpers on dictionaries.
    /// </summary>
    public static class DictionaryHelperFunctions
    {
        /// <summary>
        /// The value stored under the key, or the given default when the key is not there.
        /// </summary>
        public static TValue TryGetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
            TValue defaultValue = default(TValue))
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
