/*
 * A dictionary that keeps insertion order: values live in a Dictionary and keys in a List, kept in
 * step under a ReaderWriterLockSlim. Changes run inside MenuToken.RemovePlugin scopes and reads
 * inside MenuToken.ClearLine scopes on rwLock, each ended by a using block. Enumeration, Keys,
 * Values and the copy methods return snapshots built under the lock in list order, so later
 * changes leave them as they are. Index-based members read the key list directly, so index 0 is
 * the oldest key still present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib
{
	public class VectorToken<TKey, TValue> : IDictionary<TKey, TValue>, ICollection<KeyValuePair<TKey, TValue>>, IEnumerable<KeyValuePair<TKey, TValue>>, IEnumerable, IReadOnlyDictionary<TKey, TValue>, IReadOnlyCollection<KeyValuePair<TKey, TValue>>, IReadOnlyList<TKey>, IReadOnlyCollection<TKey>, IEnumerable<TKey>
	{
		public VectorToken()
		{
			this.dictionary = new Dictionary<TKey, TValue>();
			this.keys = new List<TKey>();
		}

		public VectorToken(int capacity)
		{
			this.dictionary = new Dictionary<TKey, TValue>(capacity);
			this.keys = new List<TKey>(capacity);
		}

		public VectorToken(Dictionary<TKey, TValue> source)
		{
			this.dictionary = new Dictionary<TKey, TValue>(source);
			// Keys take the source dictionary's own enumeration order.
			this.keys = new List<TKey>(source.Keys);
		}

		public VectorToken(List<KeyValuePair<TKey, TValue>> source)
		{
			// ToDictionary throws on a repeated key, so such a list is rejected before the key
			// list is built.
			this.dictionary = source.ToDictionary((KeyValuePair<TKey, TValue> x) => x.Key, (KeyValuePair<TKey, TValue> x) => x.Value);
			this.keys = source.Select((KeyValuePair<TKey, TValue> x) => x.Key).ToList<TKey>();
		}
		public void Add(KeyValuePair<TKey, TValue> item)
		{
			this.Add(item.Key, item.Value);
		}
		public void Clear()
		{
			// Both collections are cleared in one locked scope so their counts stay equal.
			using (MenuToken.RemovePlugin(rwLock, null))
			{
				this.dictionary.Clear();
				this.keys.Clear();
			}
		}
		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			bool result;
			using (MenuToken.ClearLine(rwLock, null))
			{
				// The pair matches only if the key is present and its stored value equals
				// item.Value under the default comparer.
				result = this.dictionary.Contains(item);
			}
			return result;
		}
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			using (MenuToken.ClearLine(rwLock, null))
			{
				// Pairs are built in list order, so the array gets entries in insertion order; too
				// small an array throws from List.CopyTo.
				this.keys.Select((TKey k) => new KeyValuePair<TKey, TValue>(k, this.dictionary[k])).ToList<KeyValuePair<TKey, TValue>>().CopyTo(array, arrayIndex);
			}
		}
		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			// Only the key is used; the pair's value is not compared before removal.
			return this.Remove(item.Key);
		}

		public void Add(TKey key, TValue value)
		{
			using (MenuToken.RemovePlugin(rwLock, null))
			{
				// The dictionary add goes first, so a duplicate key throws before the key list
				// changes.
				this.dictionary.Add(key, value);
				this.keys.Add(key);
			}
		}

		public bool Remove(TKey key)
		{
			bool result;
			using (MenuToken.RemovePlugin(rwLock, null))
			{
				bool flag = this.dictionary.Remove(key);
				if (flag)
				{
					// The list changes only when the dictionary held the key, keeping both in
					// step; List.Remove searches linearly.
					this.keys.Remove(key);
				}
				result = flag;
			}
			return result;
		}

		public TValue this[TKey key]
		{
			get
			{
				TValue result;
				using (MenuToken.ClearLine(rwLock, null))
				{
					result = this.dictionary[key];
				}
				return result;
			}
			set
			{
				using (MenuToken.RemovePlugin(rwLock, null))
				{
					// A new key is appended at the end; assigning to an existing key keeps its
					// position.
					if (!this.keys.Contains(key))
					{
						this.keys.Add(key);
					}
					this.dictionary[key] = value;
				}
			}
		}

		/// <summary>
		/// Returns an array of values in key order, copied under the lock.
		/// </summary>
		ICollection<TValue> IDictionary<TKey, TValue>.Values
		{
			get
			{
				TValue[] result;
				using (MenuToken.ClearLine(rwLock, null))
				{
					result = (from i in this.keys
							  select this.dictionary[i]).ToArray<TValue>();
				}
				return result;
			}
		}

		ICollection<TKey> IDictionary<TKey, TValue>.Keys
		{
			get
			{
				TKey[] result;
				using (MenuToken.ClearLine(rwLock, null))
				{
					result = this.keys.ToArray();
				}
				return result;
			}
		}

		/// <summary>
		/// Iterates a list snapshot from RebuildDialog, so the lock is not held while the caller
		/// loops and changes during the loop do not throw.
		/// </summary>
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return this.RebuildDialog().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return this.keys.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public bool ContainsKey(TKey key)
		{
			bool result;
			using (MenuToken.ClearLine(rwLock, null))
			{
				// Searches the key list linearly rather than the dictionary.
				result = this.keys.Contains(key);
			}
			return result;
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			bool result;
			using (MenuToken.ClearLine(rwLock, null))
			{
				result = this.dictionary.TryGetValue(key, out value);
			}
			return result;
		}

		public IEnumerable<TKey> Keys
		{
			get
			{
				return ((IDictionary<TKey, TValue>)this).Keys;
			}
		}

		public IEnumerable<TValue> Values
		{
			get
			{
				return ((IDictionary<TKey, TValue>)this).Values;
			}
		}

		/// <summary>
		/// Yields keys in insertion order from the array snapshot behind Keys.
		/// </summary>
		IEnumerator<TKey> IEnumerable<TKey>.GetEnumerator()
		{
			return this.Keys.GetEnumerator();
		}

		TKey IReadOnlyList<TKey>.this[int index]
		{
			get
			{
				TKey result;
				using (MenuToken.ClearLine(this.rwLock, null))
				{
					result = this.keys[index];
				}
				return result;
			}
		}
		public TKey OpenProject(int index)
		{
			TKey result;
			using (MenuToken.ClearLine(this.rwLock, null))
			{
				result = this.keys[index];
			}
			return result;
		}
		/// <summary>
		/// Example: after adding a, b, c and removing b, index 1 gives c's value; an index out of
		/// range throws from the list.
		/// </summary>
		public TValue AddConnection(int index)
		{
			TValue result;
			using (MenuToken.ClearLine(this.rwLock, null))
			{
				result = this.dictionary[this.keys[index]];
			}
			return result;
		}
		public void ExitStub(int index, TKey key, TValue value)
		{
			using (MenuToken.RemovePlugin(this.rwLock, null))
			{
				// The dictionary add goes first, so a duplicate key throws before the list
				// changes; an index out of range takes the pair out of the dictionary again
				// before the exception propagates.
				this.dictionary.Add(key, value);
				try
				{
					this.keys.Insert(index, key);
				}
				catch
				{
					this.dictionary.Remove(key);
					throw;
				}
			}
		}
		public bool HideSymbol(TValue value)
		{
			bool result;
			using (MenuToken.ClearLine(this.rwLock, null))
			{
				// Dictionary.ContainsValue scans every value with the default comparer.
				result = this.dictionary.ContainsValue(value);
			}
			return result;
		}
		public Dictionary<TKey, TValue> ExtractLine()
		{
			Dictionary<TKey, TValue> result;
			using (MenuToken.ClearLine(rwLock, null))
			{
				// Returns a new Dictionary filled in list order, independent of later changes
				// here.
				result = this.keys.ToDictionary((TKey i) => i, (TKey i) => this.dictionary[i]);
			}
			return result;
		}
		public List<KeyValuePair<TKey, TValue>> RebuildDialog()
		{
			List<KeyValuePair<TKey, TValue>> result;
			using (MenuToken.ClearLine(rwLock, null))
			{
				result = (from p in this.keys
						  select new KeyValuePair<TKey, TValue>(p, this.dictionary[p])).ToList<KeyValuePair<TKey, TValue>>();
			}
			return result;
		}

		private readonly Dictionary<TKey, TValue> dictionary;
		private readonly List<TKey> keys;
		/// <summary>
		/// A ReaderWriterLockSlim from the default constructor rejects recursive entry, so a locked
		/// scope here must not call another member that takes rwLock.
		/// </summary>
		private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();
	}
}
