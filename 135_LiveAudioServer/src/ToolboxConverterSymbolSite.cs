/*
 * Wraps a fixed set of mementos as a read-only sequence. The constructor asserts that the input
 * and each of its items are non-null and copies them into an array, and enumeration and ToString
 * then work over that array only.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    // ReSharper disable once SuggestBaseTypeForParameter
    // ReSharper disable once InconsistentNaming
    internal sealed class ToolboxConverterSymbolSite :
        IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>
    {
        private readonly SnapshotStorageGenericStorage.SnapshotGenericStorageMemento[] mementos;

        public ToolboxConverterSymbolSite(IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> mementos)
        {
            PriroraAssert.Assert(mementos != null && PriroraAssert.ForAll(mementos, m => m != null), "mementos != null && PriroraAssert.ForAll(mementos, m => m != null)");
            // ToArray copies the items, so later changes to the source collection, such as an
            // upgrade buffer, do not appear in this sequence.
            this.mementos = mementos.ToArray();
        }

        #region Object overrides

        public override string ToString()
        {
            return mementos.AsString(true);
        }

        #endregion

        #region Implementation of IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>

        public IEnumerator<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> GetEnumerator()
        {
            // The cast selects the array's generic enumerator. Without it, the array's own
            // non-generic GetEnumerator would be chosen and the return type would not match.
            return ((IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>)mementos).GetEnumerator();
        }

        #endregion

        #region Implementation of IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
