/*
 * Groups the optional mementos for one analogue input (mic gain, line gain, input mode and pad)
 * and offers them as sequences that skip unset entries. ConnectNode and the enumerator both cover
 * only mic gain, line gain and mode, in that order, so the pad memento is reachable only through
 * its property. ChangeCommand derives the input mode from the mode memento's value and falls back
 * to Mic.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal sealed class TeltanexOptionsSymbolSite : IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>
    {
        public const bool activeSession = false;

        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? micGainMemento;

        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? lineGainMemento;

        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? analogueInputModeMemento;

        /// <summary>
        /// Stored like the others but left out of both sequences, so code that needs the pad value
        /// must read PadMemento directly.
        /// </summary>
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? padMemento;

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? MicGainMemento
        {
            get => micGainMemento;
            set => micGainMemento = value;
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? LineGainMemento
        {
            get => lineGainMemento;
            set => lineGainMemento = value;
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? AnalogueInputModeMemento
        {
            get => analogueInputModeMemento;
            set => analogueInputModeMemento = value;
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento? PadMemento
        {
            get => padMemento;
            set => padMemento = value;
        }

        /// <summary>
        /// Convenience to get a IEnumerable of the current AnalogueInputMemento instances.
        /// </summary>
        public IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> ConnectNode => new[] {MicGainMemento, LineGainMemento, AnalogueInputModeMemento}.WhereNotNull();

        /// <summary>
        /// Returns Mic when the mode memento is null or its value is not an EnumValueEventArgs of
        /// AnalogueInputMode. An unset mode and an explicit Mic therefore look the same to callers.
        /// </summary>
        public AnalogueInputMode ChangeCommand()
        {
            if (AnalogueInputModeMemento is SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento &&
                memento.Value is EnumValueEventArgs<AnalogueInputMode> enumVal)
                return enumVal.EnumValue;
            return AnalogueInputMode.Mic;
        }

        /// <summary>
        /// Yields lazily, so the properties are read at enumeration time rather than when the
        /// enumerator is obtained. With only line gain and mode set, it yields those two in that
        /// order.
        /// </summary>
        public IEnumerator<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> GetEnumerator()
        {
            if (MicGainMemento != null)
                yield return MicGainMemento;

            if (LineGainMemento != null)
                yield return LineGainMemento;

            if (AnalogueInputModeMemento != null)
                yield return AnalogueInputModeMemento;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region Object overrides

        public override string ToString()
        {
            return this.AsString(true);
        }

        #endregion
    }
}
