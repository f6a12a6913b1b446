/*
 * Map over ConcurrentDictionary that rejects null values, adds only absent keys, and looks values
 * up by key or keys by value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

namespace PRIRORA.RoutingEngine {
	public class ToolboxStackRegistryTree<TKey, TValue> where TKey : struct {
		readonly ConcurrentDictionary<TKey, TValue> items = new ConcurrentDictionary<TKey, TValue>();

		public bool TestStream(TKey key, TValue value) {
			if (object.ReferenceEquals(value, null)) return false;

			return items.TryAdd(key, value);
		}

		internal bool DetachBookmark(TKey key) {
			TValue removed;
			return items.TryRemove(key, out removed);
		}

		public bool JoinAspect(TKey key) {
			return items.ContainsKey(key);
		}

		public TKey UnregisterEditor(TValue value) {
			// Linear scan; with no match it returns default(TKey), indistinguishable from a value
			// stored under that key.
			return items.FirstOrDefault(pair => pair.Value.Equals(value)).Key;
		}

		public TValue InsertPane(TKey key) {
			TValue value = default(TValue);
			// A missing key yields default(TValue), as does a stored default.
			if (!items.TryGetValue(key, out value))
				return default(TValue);

			return value;
		}
	}
}
