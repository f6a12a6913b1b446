/*
 * Collection over a HashSet<T> that implements ICollection<T> and itself derives from
 * RegistrySetStubLoader. Membership follows T's equality, so a duplicate Add leaves the set
 * unchanged. Every member forwards to the set. DeepClone builds a new instance from the result of
 * ConnectWindow on the set. Enumeration follows HashSet order, not insertion order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	[DebuggerDisplay("Count = {Count}")]
	public class StreamInvokerRegistryTree<T> : RegistrySetStubLoader, ICollection<T> where T : RegistrySetStubLoader
	{
		private readonly HashSet<T> items;

		public StreamInvokerRegistryTree()
		{
			items = new HashSet<T>();
		}

		/// <summary>
		/// Duplicates in the source sequence collapse to one entry each.
		/// </summary>
		public StreamInvokerRegistryTree(IEnumerable<T> l)
		{
			items = new HashSet<T>(l);
			// Shrinks capacity to the final count, because this constructor is not expected to see
			// more additions.
			items.TrimExcess();
		}

		public object DeepClone()
		{
			return new StreamInvokerRegistryTree<T>(items.ConnectWindow());
		}

		public void Add(T item)
		{
			// The HashSet's bool result is discarded, so callers cannot tell whether the item was
			// new.
			items.Add(item);
		}

		public void Clear()
		{
			items.Clear();
		}

		public bool Contains(T item)
		{
			return items.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public bool Remove(T item)
		{
			return items.Remove(item);
		}

		public int Count { get { return items.Count; } }

		/// <summary>
		/// Implemented explicitly and forwarded to the set, which reports false.
		/// </summary>
		bool ICollection<T>.IsReadOnly { get { return ((ICollection<T>)items).IsReadOnly; } }


		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

	}
}
