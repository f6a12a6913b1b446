/*
 * Returns the caller's fallback when the key is absent, using a single TryGetValue call.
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
			{
				value = defaultValue;
			}

			return value;
		}
	}
}
