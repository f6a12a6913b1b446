/*
 * Returns the value stored for a key, or the given fallback when the key is absent; a stored null
 * is returned unchanged.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
  public static class DictionaryExtensions
  {
    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
    {
      TValue value;
      if (!dictionary.TryGetValue(key, out value))
        value = defaultValue;
      return value;
    }
  }
}
