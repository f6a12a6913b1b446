/*
 * Holds a fixed sequence of snapshot mementos. The constructor asserts that the sequence and every
 * element are non-null, then copies them into an array. Enumeration and ToString both read from
 * that array.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal sealed class WindowService : IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>
    {
        private readonly SnapshotStorageGenericStorage.SnapshotGenericStorageMemento[] _mementos;

        public WindowService(IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> mementos)
        {
            PriroraAssert.Assert(mementos != null && PriroraAssert.ForAll(mementos, m => m != null), "mementos != null && PriroraAssert.ForAll(mementos, m => m != null)");

            // The array is a copy, so later changes to the source collection do not show here.
            _mementos = mementos.ToArray();
        }

        public override string ToString()
        {
            return _mementos.AsString(true, false, " ");
        }

        #region Implementation of IEnumerable

        public IEnumerator<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> GetEnumerator()
        {
            // The cast picks the array's generic IEnumerable implementation, so the enumerator is
            // typed.
            return ((IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>)_mementos).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
