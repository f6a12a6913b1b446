/*
 * Concurrent map from struct keys to values built on ConcurrentDictionary. Adding never
 * overwrites, a lookup of a missing key returns default(TValue), and the reverse lookup scans all
 * entries.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
	public class ImageLayoutPaneSite<TKey, TValue> where TKey : struct
	{
		private readonly ConcurrentDictionary<TKey, TValue> items =
			new ConcurrentDictionary<TKey, TValue>();
		public ImageLayoutPaneSite()
		{
		}
		/// <summary>
		/// Null values are rejected. An existing key also returns false and keeps its original
		/// value.
		/// </summary>
		public bool RebuildNode(TKey key, TValue value)
		{
			return ((value != null) &&
					this.items.TryAdd(key, value));
		}
		internal bool DetachMenu(TKey key)
		{
			TValue value;
			return this.items.TryRemove(key, out value);
		}
		public bool SearchServer(TKey key)
		{
			return this.items.ContainsKey(key);
		}
		/// <summary>
		/// Linear scan in dictionary enumeration order, returning the first entry whose value
		/// equals the argument. With no match it returns default(TKey).
		/// </summary>
		public TKey OrderDisk(TValue value)
		{
			ValueMatcher matcher = new ValueMatcher();
			matcher.value = value;
			return this.items.FirstOrDefault(matcher.Matches).Key;
		}
		public TValue RebuildStore(TKey key)
		{
			TValue returnValue;
			if (!this.items.TryGetValue(key, out returnValue))
			{
				return default(TValue);
			}
			return returnValue;
		}
		private sealed class ValueMatcher
		{
			public TValue value;
			public ValueMatcher()
			{
			}
			public bool Matches(System.Collections.Generic.KeyValuePair<TKey, TValue> entry)
			{
				return entry.Value.Equals(this.value);
			}
		}
	}
}
