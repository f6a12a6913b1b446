/*
 * Read-only collection over a snapshot array of distinct items. The mutating ICollection members
 * are implemented explicitly and throw NotSupportedException, so they are reachable only through
 * the interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	public sealed class ProjectEditor<T0> : ICollection<T0>
	{
		private readonly T0[] _items;

		public ProjectEditor(IEnumerable<T0> items)
		{
			// ToArray makes a new array, so later changes to the source sequence are not seen; a
			// null source throws.
			this._items = items.ToArray();

			// Distinctness uses the default equality comparer; for example {1, 2, 2} has 2
			// distinct values against a length of 3, so it throws.
			if (this._items.Distinct().Count() != this._items.Length)
				throw new ArgumentException("Values must be distinct.");
		}

		public IEnumerator<T0> GetEnumerator()
		{
			return ((IEnumerable<T0>)_items).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool Contains(T0 item)
		{
			return ((ICollection<T0>)_items).Contains(item);
		}

		public void CopyTo(T0[] array, int arrayIndex)
		{
			((ICollection<T0>)_items).CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return _items.Length; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		void ICollection<T0>.Add(T0 item)
		{
			throw new NotSupportedException();
		}

		void ICollection<T0>.Clear()
		{
			throw new System.NotSupportedException();
		}

		bool ICollection<T0>.Remove(T0 item)
		{
			throw new System.NotSupportedException();
		}
	}
}
