/*
 * Holds up to two optional snapshot mementos, one for gain and one for high sensitivity, and
 * exposes them as a sequence that skips any that are unset. DisposeFunction reads the
 * high-sensitivity memento's value as a boolean and uses an out flag to report whether such a
 * value was present. Callers set the properties first and then enumerate or query. Nothing here
 * checks what the mementos contain beyond the value type test.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    // ReSharper disable SuggestBaseTypeForParameter
    // ReSharper disable once InconsistentNaming
    internal sealed class DiskHelperSymbolSite : IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>
    {
        public const double activeSession = 0d;
        public const bool parentLock = false;
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? gainMemento;
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? highSensitivityMemento;

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? GainMemento
        {
            get => gainMemento;
            set => gainMemento = value;
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? HighSensitivityMemento
        {
            get => highSensitivityMemento;
            set => highSensitivityMemento = value;
        }

        /// <summary>
        /// Returns false with hasValue false when the memento is null or its value is not a
        /// BoolValueEventArgs. Callers must check hasValue to tell a missing flag from a stored
        /// false.
        /// </summary>
        public bool DisposeFunction(out bool hasValue)
        {
            if (HighSensitivityMemento is SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento &&
                memento.Value is BoolValueEventArgs boolVal)
            {
                hasValue = true;
                return boolVal.BoolValue;
            }
            hasValue = false;
            return false;
        }

        /// <summary>
        /// Yields gain before high sensitivity. With only high sensitivity set, the sequence has
        /// one element, and with neither set it is empty.
        /// </summary>
        public IEnumerator<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> GetEnumerator()
        {
            if (GainMemento != null)
                yield return GainMemento;

            if (HighSensitivityMemento != null)
                yield return HighSensitivityMemento;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region Object overrides

        /// <summary>
        /// Overridden. See <see cref="object.ToString"/>.
        /// </summary>
        public override string ToString()
        {
            return this.AsString(true);
        }

        #endregion
    }
}
