/*
 * Wraps a HashSet<T> of deep-cloneable elements so that the whole set can itself be deep-cloned.
 * Every ICollection<T> member forwards directly to the inner set, keeping its duplicate and
 * equality rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.RoutingEngine
{
    [DebuggerDisplay("Count = {" + nameof(Count) + "}")]
    public class CloneableHashSet<T> : IDeepCloneable, ICollection<T>
        where T : IDeepCloneable
    {
        readonly HashSet<T> items;

        public CloneableHashSet()
        {
            this.items = new HashSet<T>();
        }

        public CloneableHashSet(IEnumerable<T> items)
        {
            this.items = new HashSet<T>(items);
            // Capacity is trimmed to the item count, which keeps sets built from sequences, clones
            // included, compact.
            this.items.TrimExcess();
        }

        public object DeepClone()
        {
            // The clone is a new set built from clones of the elements, so changing an element in
            // one set does not affect the other.
            return new CloneableHashSet<T>(items.DeepClones());
        }

        public void Add(T item)
        {
            // A duplicate item is silently ignored, because HashSet's bool result is discarded to
            // fit ICollection<T>.Add.
            this.items.Add(item);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public bool Contains(T item)
        {
            return this.items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            return this.items.Remove(item);
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return ((ICollection<T>) this.items).IsReadOnly; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
