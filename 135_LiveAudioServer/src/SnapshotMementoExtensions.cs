/*
 * Groups snapshot mementos and applies a panning upgrade to them.
 * StreamScopeActivityQueue.ConnectEmulator registers one upgrader for each pairing of a
 * panning-filter scheme name with one of two regularities. That upgrader, a
 * BitmapConverterActivityQueue, collects every memento it is handed. When the upgrade completes,
 * it wraps them in a ConnectionOptionsActivityQueue and passes them, with an ImageSetActivityQueue
 * over the target snapshot, to each filter. The updater batches additions and removals until
 * ClosePartition applies them, and VectorCollectionActivityQueue stamps new mementos with keys
 * taken from the path metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// Holds a gain memento and a high-sensitivity memento; either may be null, and enumeration
    /// skips null ones.
    /// </summary>
    internal sealed class TeltanexCollectionActivityQueue : IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>
    {
        public const double queryHeader = 0d;

        public const bool currentKeywords = false;
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento gainMemento;
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento highSensitivityMemento;

        public TeltanexCollectionActivityQueue()
        {
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento GainMemento
        {
            get
            {
                return gainMemento;
            }
            set
            {
                gainMemento = value;
            }
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento HighSensitivityMemento
        {
            get
            {
                return highSensitivityMemento;
            }
            set
            {
                highSensitivityMemento = value;
            }
        }

        /// <summary>
        /// Returns the boolean carried by HighSensitivityMemento and sets hasValue to true only
        /// when that memento exists and its Value is a BoolValueEventArgs. In every other case both
        /// results are false, including a value of another type, so callers must check hasValue to
        /// tell "off" from "unset".
        /// </summary>
        public bool JoinCommand(out bool hasValue)
        {
            SnapshotStorageGenericStorage.SnapshotGenericStorageMemento schemeMemento = HighSensitivityMemento;
            if (schemeMemento != null)
            {
                var value = schemeMemento.Value as BoolValueEventArgs;
                if (value != null)
                {
                    hasValue = true;
                    return value.BoolValue;
                }
            }

            hasValue = false;
            return false;
        }

        /// <summary>
        /// Yields at most two items, gain first and then high sensitivity; with neither set the
        /// sequence is empty.
        /// </summary>
        public IEnumerator<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> GetEnumerator()
        {
            if (GainMemento != null)
            {
                yield return GainMemento;
            }

            if (HighSensitivityMemento != null)
            {
                yield return HighSensitivityMemento;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return this.AsString();
        }
    }

    /// <summary>
    /// Holds the mic gain, line gain, analogue input mode and pad mementos of one input; any of
    /// them may be null.
    /// </summary>
    internal sealed class IconCollectionActivityQueue : IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>
    {
        public const bool queryHeader = false;
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento micGainMemento;
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento lineGainMemento;
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento analogueInputModeMemento;
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento padMemento;

        public IconCollectionActivityQueue()
        {
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento MicGainMemento
        {
            get
            {
                return micGainMemento;
            }
            set
            {
                micGainMemento = value;
            }
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento LineGainMemento
        {
            get
            {
                return lineGainMemento;
            }
            set
            {
                lineGainMemento = value;
            }
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento AnalogueInputModeMemento
        {
            get
            {
                return analogueInputModeMemento;
            }
            set
            {
                analogueInputModeMemento = value;
            }
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento PadMemento
        {
            get
            {
                return padMemento;
            }
            set
            {
                padMemento = value;
            }
        }

        /// <summary>
        /// Returns the non-null mementos among mic gain, line gain and input mode, in that order;
        /// PadMemento is not part of this sequence.
        /// </summary>
        public IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> ChangeVector
        {
            get { return new[] { MicGainMemento, LineGainMemento, AnalogueInputModeMemento }.WhereNotNull(); }
        }

        /// <summary>
        /// Returns the stored analogue input mode. It falls back to Instrument when the memento is
        /// missing or its Value is not an EnumValueEventArgs of AnalogueInputMode.
        /// </summary>
        public AnalogueInputMode DeleteStub()
        {
            SnapshotStorageGenericStorage.SnapshotGenericStorageMemento schemeMemento = AnalogueInputModeMemento;
            if (schemeMemento != null)
            {
                var value = schemeMemento.Value as EnumValueEventArgs<AnalogueInputMode>;
                if (value != null)
                {
                    return value.EnumValue;
                }
            }

            return AnalogueInputMode.Instrument; // no value assigned to the memento = default state
        }

        /// <summary>
        /// Yields the same three mementos in the same order as ChangeVector, produced lazily on
        /// each enumeration; PadMemento is not enumerated.
        /// </summary>
        public IEnumerator<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> GetEnumerator()
        {
            if (MicGainMemento != null)
            {
                yield return MicGainMemento;
            }

            if (LineGainMemento != null)
            {
                yield return LineGainMemento;
            }

            if (AnalogueInputModeMemento != null)
            {
                yield return AnalogueInputModeMemento;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return this.AsString();
        }
    }

    /// <summary>
    /// Fixed list of mementos that is handed to filters as the output gathered during an upgrade.
    /// </summary>
    internal sealed class ConnectionOptionsActivityQueue : IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>
    {
        private readonly SnapshotStorageGenericStorage.SnapshotGenericStorageMemento[] mementos;

        public ConnectionOptionsActivityQueue(IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> mementos)
        {
            // Every element is checked before copying, so enumerating this queue never yields
            // null.
            PriroraAssert.Assert(mementos != null && PriroraAssert.ForAll(mementos, m => m != null),
                "mementos != null && PriroraAssert.ForAll(mementos, m => m != null)");
            // ToArray copies the sequence once, so later additions to the source collection, such
            // as the upgrader's growing list, do not show through this instance.
            this.mementos = mementos.ToArray();
        }

        public override string ToString()
        {
            return mementos.AsString();
        }

        public IEnumerator<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> GetEnumerator()
        {
            return ((IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>)mementos).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Value type carrying the key fields shared by a group of mementos; ConnectEmulator stamps
    /// them onto each new memento so that only the name and value differ.
    /// </summary>
    public struct VectorCollectionActivityQueue
    {
        private AssignerRegularity regularity;
        private int regular;
        private int index;
        private AutoSection autoSection;

        public AssignerRegularity Regularity
        {
            get
            {
                return regularity;
            }
            set
            {
                regularity = value;
            }
        }

        public int Regular
        {
            get
            {
                return regular;
            }
            set
            {
                regular = value;
            }
        }

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        public AutoSection AutoSection
        {
            get
            {
                return autoSection;
            }
            set
            {
                autoSection = value;
            }
        }

        /// <summary>
        /// Builds a new memento from this key's regularity, regular, index and auto section plus
        /// the given name and value. Because the key is a struct, a caller can adjust a copy
        /// without affecting mementos built from the original.
        /// </summary>
        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento ConnectEmulator(string name, ValueEventArgs value)
        {
            return new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento()
                {
                    Regularity = this.Regularity,
                    Regular = this.Regular,
                    Index = this.Index,
                    AutoSection = this.AutoSection,
                    Name = name,
                    Value = value
                };
        }
    }

    /// <summary>
    /// Collects mementos to add to and remove from one snapshot and applies them as a batch. It
    /// also carries the path metadata and automation version of the upgrade in progress.
    /// </summary>
    internal sealed class ImageSetActivityQueue
    {
        private PRIRORA.AudioServer.PathLib.PathFormatterUpgradeDowngradeMetadata metadata;
        private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> mementosToAdd;
        private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> mementosToRemove;
        private readonly ISnapshot snapshot;
        private int automationVersion;

        public ImageSetActivityQueue(ISnapshot snapshot)
        {
            PriroraAssert.Assert(snapshot != null, "snapshot != null");
            this.snapshot = snapshot;
        }

        public ISnapshot Snapshot
        {
            get { return snapshot; }
        }

        public int AutomationVersion
        {
            get { return automationVersion; }
            set { automationVersion = value; }
        }

        /// <summary>
        /// Path metadata of the upgrade; it must be set before IncreasePlugin or ToString is used,
        /// because both read its Regularity and Regular.
        /// </summary>
        public PRIRORA.AudioServer.PathLib.PathFormatterUpgradeDowngradeMetadata JoinCommand
        {
            get { return metadata; }
            set
            {
                PriroraAssert.Assert(value != null);
                metadata = value;
            }
        }

        /// <summary>
        /// Queues mementos for addition. The list is created on the first call and later calls
        /// append to it, so a memento passed twice is queued twice.
        /// </summary>
        public void ChangeVector(IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> mementos)
        {
            PriroraAssert.Assert(mementos != null && PriroraAssert.ForAll(mementos, m => m != null),
                "mementosToAdd != null && PriroraAssert.ForAll(mementosToAdd, m => m != null)");
            if (mementosToAdd == null)
            {
                mementosToAdd = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>(mementos);
                return;
            }

            mementosToAdd.AddRange(mementos);
        }

        /// <summary>
        /// Queues mementos for removal, with the same lazily created list as ChangeVector.
        /// </summary>
        public void DeleteStub(IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> mementos)
        {
            PriroraAssert.Assert(mementos != null && PriroraAssert.ForAll(mementos, m => m != null),
                "mementosToRemove != null && PriroraAssert.ForAll(mementosToRemove, m => m != null)");
            if (mementosToRemove == null)
            {
                mementosToRemove = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>(mementos);
                return;
            }

            mementosToRemove.AddRange(mementos);
        }

        /// <summary>
        /// Applies additions before removals, then drops both batches, so a second call with no new
        /// work leaves the snapshot untouched.
        /// </summary>
        public void ClosePartition()
        {
            if (mementosToAdd != null)
            {
                Snapshot.AddList(mementosToAdd);
                mementosToAdd = null;
            }

            if (mementosToRemove != null)
            {
                Snapshot.RemoveList(mementosToRemove);
                mementosToRemove = null;
            }
        }

        /// <summary>
        /// Creates a memento key for the given index and section, with regularity and regular taken
        /// from the metadata. For example, with HydraPanning metadata, index 2 and the Panning
        /// section, every memento built from the key addresses member 2 of that regularity.
        /// </summary>
        public VectorCollectionActivityQueue IncreasePlugin(int index, AutoSection autoSection)
        {
            return new VectorCollectionActivityQueue()
                {
                    Regularity = this.JoinCommand.Regularity,
                    Regular = this.JoinCommand.Regular,
                    Index = index,
                    AutoSection = autoSection
                };
        }

        public override string ToString()
        {
            return string.Format("{0}.{1} [auto version {2}]", JoinCommand.Regularity, JoinCommand.Regular, AutomationVersion);
        }
    }

    /// <summary>
    /// Base upgrader element that gathers the mementos passed during an upgrade and, when the
    /// upgrade completes, hands them to its filters along with an updater for the snapshot.
    /// </summary>
    internal abstract class BitmapConverterActivityQueue : ISnapshotStorageGenericStorageUpgraderElement
    {
        private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> previousOutput;

        protected abstract IEnumerable<AssignerRegularity> ClosePartition { get; }

        protected abstract IEnumerable<AspectListActivityQueue> IncreasePlugin { get; }

        /// <summary>
        /// Called once per memento being upgraded; the list is created on first use and keeps the
        /// mementos in arrival order.
        /// </summary>
        void ISnapshotStorageGenericStorageUpgraderElement.UpgradeMemento(int version, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento)
        {
            if (previousOutput == null)
            {
                previousOutput = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>();
            }

            previousOutput.Add(memento);
        }

        /// <summary>
        /// Runs the filters only when the metadata names a path whose regularity this upgrader
        /// handles and, for a partial snapshot, the Panning section is included; otherwise it
        /// returns without touching the snapshot.
        /// </summary>
        void ISnapshotStorageGenericStorageUpgraderElement.UpgradeComplete(int version, ISnapshot snapshot, List<UpgradeDowngradeMetadata> metadataList)
        {
            if (metadataList == null)
            {
                return;
            }

            var metadata = metadataList.Find(m => m is PRIRORA.AudioServer.PathLib.PathFormatterUpgradeDowngradeMetadata) as PRIRORA.AudioServer.PathLib.PathFormatterUpgradeDowngradeMetadata;
            // Missing path metadata, or a regularity outside ClosePartition, means this upgrade is
            // not for this element.
            if (metadata == null || !ClosePartition.Contains(metadata.Regularity))
            {
                return;
            }

            var snapshotMetadata = metadataList.Find(m => m is PRIRORA.AudioServer.Snapshots.PartialSnapshotUpgradeDowngradeMetadata) as PRIRORA.AudioServer.Snapshots.PartialSnapshotUpgradeDowngradeMetadata;
            // Without partial-snapshot metadata the upgrade proceeds as for a full snapshot; with
            // it, only snapshots whose sections include Panning are touched.
            if (snapshotMetadata != null && !snapshotMetadata.AutoSections.Contains(AutoSection.Panning))
            {
                return;
            }

            // The updater carries the upgrade version and the path metadata, so filters can build
            // keyed mementos through IncreasePlugin.
            var updater = new ImageSetActivityQueue(snapshot) { AutomationVersion = version, JoinCommand = metadata };
            foreach (var mementoFilter in this.IncreasePlugin)
            {
                // Each filter receives its own wrapper over the collected mementos; if none
                // arrived, an empty sequence is wrapped instead of null.
                mementoFilter.AllocateImage(updater, new ConnectionOptionsActivityQueue(this.previousOutput ?? Enumerable.Empty<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>()));
            }
        }
    }

    /// <summary>
    /// Wires the panning filter to the HydraPanning and HydraPanningFeedback regularities through
    /// one upgrader registration per scheme name and regularity.
    /// </summary>
    public static class StreamScopeActivityQueue
    {
        /// <summary>
        /// Enumerable.Range(1, 2) yields the member indices 1 and 2.
        /// </summary>
        private static readonly int[] memberIndices = Enumerable.Range(1, 2).ToArray();

        /// <summary>
        /// Static initializers run in textual order, so memberIndices must stay above this field or
        /// the filter would be constructed with null.
        /// </summary>
        private static readonly DriveStreamActivityQueue panningFilter = new DriveStreamActivityQueue(memberIndices) { MementoAutoSection = AutoSection.Panning };
        private static readonly AspectListActivityQueue[] filters = new AspectListActivityQueue[] { panningFilter };

        private static readonly AssignerRegularity[] regularities = new[] { AssignerRegularity.HydraPanning, AssignerRegularity.HydraPanningFeedback };

        /// <summary>
        /// Registers the same upgrader instance for every pair of scheme name and regularity; with
        /// three scheme names from the filter, six registrations would result.
        /// </summary>
        public static void ConnectEmulator()
        {
            var upgrader = new SnapshotStorageGenericStorageUpgrader<ToolboxResolverActivityQueue>();
            foreach (var schemeName in panningFilter.SelectQueue)
            {
                foreach (var regularity in regularities)
                {
                    SnapshotStorageGenericStorage.RegisterUpgrader(upgrader, schemeName, regularity);
                }
            }
        }

        /// <summary>
        /// Binds the base upgrader to this class's two regularities and its single panning filter.
        /// </summary>
        private sealed class ToolboxResolverActivityQueue : BitmapConverterActivityQueue
        {
            protected override IEnumerable<AssignerRegularity> ClosePartition
            {
                get { return regularities; }
            }

            protected override IEnumerable<AspectListActivityQueue> IncreasePlugin
            {
                get { return filters; }
            }
        }
    }
}
