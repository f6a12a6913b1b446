/*
 * Extension method that returns the dictionary's value for a key, or the given default when the
 * key is absent.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public static class AssemblyResolverStubLoader
    {
        public static TValue ConnectWindow<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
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
