using System.Collections.Generic;

namespace PRIRORA.GUIUtils.Collections
{
    /// <summary>
    /// A SafeDictionaryIndexer is a wrapper around a Dictionary that protects a user from ever getting a KeyNotFoundException from the [] operator.
    /// This class is not a subclass of Dictionary and it does not support the full range of Dictionary operations.
    /// </summary>
    /// <typeparam name="TKey">The type of the key used to access the dictionary in safe mode (that is, without KeyNotFoundExceptions).</typeparam>
    /// <typeparam name="TValue">The type of the value returned when a lookup in safe mode doesn't throw a KeyNotFoundException; the type of object that is returned for unassigned keys.</typeparam>
    public class SafeDictionaryIndexer<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _dictionary;
        public SafeDictionaryIndexer(Dictionary<TKey, TValue> wrappedDictionary)
        {
            // The dictionary is wrapped, not copied, so later changes to it show through, and a
            // null argument fails on the first lookup.
            _dictionary = wrappedDictionary;
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;

                // A missing key returns default(TValue), which is null for reference types, so a
                // stored null looks the same as a missing key.
                if (! _dictionary.TryGetValue(key, out value))
                    value = default(TValue);

                return value;
            }
        }
    }
}
