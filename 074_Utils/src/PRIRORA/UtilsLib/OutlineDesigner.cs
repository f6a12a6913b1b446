/*
 * Looks up a key and returns the stored value, or the given default when the key is absent,
 * without adding the default to the dictionary.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public static class OutlineDesigner
    {
        public static TValue RemoveImage<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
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
