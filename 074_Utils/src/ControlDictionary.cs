/*
 * Extension helpers for dictionaries: a lookup that returns a supplied default instead of throwing
 * on a missing key, and an inversion that swaps keys and values.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
	public static class ControlDictionary
	{
		public static TValue ReplaceCondition<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
		{
			if (!dictionary.TryGetValue(key, out var value))
			{
				value = defaultValue;
			}
			return value;
		}

		public static Dictionary<TValue, TKey> ChangeCondition<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
		{
			Dictionary<TValue, TKey> inverted = new Dictionary<TValue, TKey>();
			foreach (KeyValuePair<TKey, TValue> item in dictionary)
			{
				// When several keys share a value, the first key enumerated wins and later ones
				// are dropped, so Add never throws on a duplicate.
				if (!inverted.ContainsKey(item.Value))
				{
					inverted.Add(item.Value, item.Key);
				}
			}
			return inverted;
		}
	}
}
