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

        /// <summary>
        /// The dictionary turned round, value to key. A value that stands under two keys throws,
        /// unless ignoreDuplicates is set, when the first key met keeps it.
        /// </summary>
        public static Dictionary<TValue, TKey> MakeReverseLookup<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
            bool ignoreDuplicates = false)
        {
            var reverse = new Dictionary<TValue, TKey>();
            foreach (var pair in dictionary)
            {
                if (ignoreDuplicates && reverse.ContainsKey(pair.Value))
                    continue;
                reverse.Add(pair.Value, pair.Key);
            }
            return reverse;
        }
    }
}
