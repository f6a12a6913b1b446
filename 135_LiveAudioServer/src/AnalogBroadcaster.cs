/*
 * Groups snapshot mementos for upgrading stored snapshots, and reports routing and settings
 * transfer failures. The upgrader base collects each memento passed to it. When the upgrade
 * completes, it checks the upgrade metadata, builds a change set bound to the snapshot and hands
 * the collected mementos to each configured element. The static registration class hooks one
 * upgrader into the snapshot storage for every name and regularity pair. A change set queues
 * additions and removals and applies them to the snapshot in one step. The conflict handler turns
 * route and settings transfer failures into status bar warnings.
 */
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using static PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LiveAudioServer
{
    #region DTOs

    /// <summary>
    /// Pairs an optional gain memento with an optional high sensitivity memento, enumerated in that
    /// order with null slots skipped.
    /// </summary>
    sealed class ToolboxTableOutlineAttribute : IEnumerable<SnapshotGenericStorageMemento>
    {
        #region Properties

        public SnapshotGenericStorageMemento GainMemento { get; set; }
        public SnapshotGenericStorageMemento HighSensitivityMemento { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Returns the stored flag and sets lockCache to true only when the sensitivity memento
        /// holds a BoolValueEventArgs. A null memento or any other value type gives false with
        /// lockCache false.
        /// </summary>
        public bool RegisterTreeNode(out bool lockCache)
        {
            var sensitivityMemento = HighSensitivityMemento;
            if (sensitivityMemento != null && sensitivityMemento.Value is BoolValueEventArgs sensitivity)
            {
                lockCache = true;
                return sensitivity.BoolValue;
            }

            lockCache = false;
            return false; // High sensitivity off by default
        }

        #endregion
        #region IEnumerable<SnapshotGenericStorageMemento> interface

        public IEnumerator<SnapshotGenericStorageMemento> GetEnumerator()
        {
            if (GainMemento != null)
                yield return GainMemento;
            if (HighSensitivityMemento != null)
                yield return HighSensitivityMemento;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        public override string ToString()
        {
            return this.AsString();
        }
    }

    /// <summary>
    /// Holds the optional mementos for one analogue input: mic gain, line gain, input mode and pad.
    /// </summary>
    sealed class PackageOutlineAttribute : IEnumerable<SnapshotGenericStorageMemento>
    {
        #region Properties

        public SnapshotGenericStorageMemento MicGainMemento { get; set; }
        public SnapshotGenericStorageMemento LineGainMemento { get; set; }
        public SnapshotGenericStorageMemento AnalogueInputModeMemento { get; set; }
        public SnapshotGenericStorageMemento PadMemento { get; set; }

        #endregion
        #region Properties

        /// <summary>
        /// Builds a new array on each read, so the sequence reflects the current property values
        /// and leaves out null entries.
        /// </summary>
        public IEnumerable<SnapshotGenericStorageMemento> OpenCondition =>
            new[] { MicGainMemento, LineGainMemento, AnalogueInputModeMemento }.WhereNotNull();

        /// <summary>
        /// Falls back to Microphone when the mode memento is absent or its value is not an
        /// AnalogueInputMode enum argument.
        /// </summary>
        public AnalogueInputMode ResolveOutline()
        {
            var inputModeMemento = AnalogueInputModeMemento;
            if (inputModeMemento != null && inputModeMemento.Value is EnumValueEventArgs<AnalogueInputMode> mode)
            {
                return mode.EnumValue;
            }

            return AnalogueInputMode.Microphone;
        }

        #endregion

        #region IEnumerable<SnapshotGenericStorageMemento> interface

        /// <summary>
        /// Yields mic gain, line gain and input mode in that order, skipping nulls.
        /// </summary>
        public IEnumerator<SnapshotGenericStorageMemento> GetEnumerator()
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

        #endregion

        public override string ToString()
        {
            return this.AsString();
        }
    }

    /// <summary>
    /// Immutable list of mementos: the constructor copies the input, so later changes to the source
    /// sequence do not show through.
    /// </summary>
    sealed class MemoryQueueOutlineAttribute : IEnumerable<SnapshotGenericStorageMemento>
    {
        private readonly SnapshotGenericStorageMemento[] _mementos;

        public MemoryQueueOutlineAttribute(IEnumerable<SnapshotGenericStorageMemento> mementos)
        {
            // The sequence is walked here and again by ToArray, so a one-shot enumerable would
            // reach ToArray already consumed.
            PriroraAssert.Assert(mementos != null && PriroraAssert.ForAll(mementos, m => m != null),
                "mementos != null && PriroraAssert.ForAll(mementos, m => m != null)");
            _mementos = mementos.ToArray();
        }

        public override string ToString()
        {
            return _mementos.AsString();
        }

        public IEnumerator<SnapshotGenericStorageMemento> GetEnumerator() => ((IEnumerable<SnapshotGenericStorageMemento>)_mementos).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Carries the addressing part of a memento (regularity, regular, index, section), so that
    /// several named values can be stamped with the same address.
    /// </summary>
    public struct DirectoryEventArgsOutlineAttribute
    {
        #region Properties

        public AssignerRegularity Regularity { get; set; }
        public int Regular { get; set; }
        public int Index { get; set; }
        public AutoSection AutoSection { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Each call returns a new memento that combines this address with the given name and
        /// value.
        /// </summary>
        public SnapshotGenericStorageMemento CopyBuilder(string name, ValueEventArgs value)
        {
            return new SnapshotGenericStorageMemento
            {
                Regularity = this.Regularity,
                Regular = this.Regular,
                Index = this.Index,
                AutoSection = this.AutoSection,
                Name = name,
                Value = value
            };
        }

        #endregion
    }

    /// <summary>
    /// Change set for one snapshot during an upgrade: callers queue mementos to add or remove, then
    /// apply them together.
    /// </summary>
    sealed class DatabaseSiteOutlineAttribute
    {
        #region Fields

        /// <summary>
        /// Set through RegisterTreeNode. EditTextFile and ToString dereference it, so it must be
        /// assigned before either is called.
        /// </summary>
        private PathFormatterUpgradeDowngradeMetadata _revisionMetadata;
        private List<SnapshotGenericStorageMemento> _mementosToAdd;
        private List<SnapshotGenericStorageMemento> _mementosToRemove;
        private readonly ISnapshot _snapshot;
        private int _automationVersion;

        #endregion

        public DatabaseSiteOutlineAttribute(ISnapshot snapshot)
        {
            PriroraAssert.Assert(snapshot != null, "snapshot != null");
            _snapshot = snapshot;
        }

        public ISnapshot Snapshot
        {
            get { return _snapshot; }
        }

        public int AutomationVersion
        {
            get { return _automationVersion; }
            set { _automationVersion = value; }
        }

        /// <summary>
        /// Rejects null through an assertion, although the getter returns null until the first
        /// assignment.
        /// </summary>
        public PathFormatterUpgradeDowngradeMetadata RegisterTreeNode
        {
            get { return _revisionMetadata; }
            set
            {
                PriroraAssert.Assert(value != null);
                _revisionMetadata = value;
            }
        }

        /// <summary>
        /// The list is created lazily, so an empty call still leaves a non-null list and
        /// BuildMethod will then pass an empty list to AddList.
        /// </summary>
        public void OpenCondition(IEnumerable<SnapshotGenericStorageMemento> mementosToAdd)
        {
            PriroraAssert.Assert(mementosToAdd != null && PriroraAssert.ForAll(mementosToAdd, m => m != null),
                "mementosToAdd != null && PriroraAssert.ForAll(mementosToAdd, m => m != null)");
            if (_mementosToAdd == null)
            {
                _mementosToAdd = new List<SnapshotGenericStorageMemento>(mementosToAdd);
                return;
            }
            _mementosToAdd.AddRange(mementosToAdd);
        }

        /// <summary>
        /// Same lazy accumulation as OpenCondition, but for mementos to delete.
        /// </summary>
        public void ResolveOutline(IEnumerable<SnapshotGenericStorageMemento> mementosToRemove)
        {
            PriroraAssert.Assert(mementosToRemove != null && PriroraAssert.ForAll(mementosToRemove, m => m != null),
                "mementosToRemove != null && PriroraAssert.ForAll(mementosToRemove, m => m != null)");
            if (_mementosToRemove == null)
            {
                _mementosToRemove = new List<SnapshotGenericStorageMemento>(mementosToRemove);
                return;
            }
            _mementosToRemove.AddRange(mementosToRemove);
        }

        /// <summary>
        /// Applies additions before removals, then clears both queues, so a second call does
        /// nothing until new mementos are queued.
        /// </summary>
        public void BuildMethod()
        {
            if (_mementosToAdd != null)
            {
                Snapshot.AddList(_mementosToAdd);
                _mementosToAdd = null;
            }
            if (_mementosToRemove != null)
            {
                Snapshot.RemoveList(_mementosToRemove);
                _mementosToRemove = null;
            }
        }

        /// <summary>
        /// Copies regularity and regular from the revision metadata and takes index and section
        /// from the caller. For example, index 2 with AutoSection.Unit gives an address under the
        /// metadata's regularity at index 2.
        /// </summary>
        public DirectoryEventArgsOutlineAttribute EditTextFile(int index, AutoSection autoSection)
        {
            return new DirectoryEventArgsOutlineAttribute()
            {
                Regularity = _revisionMetadata.Regularity,
                Regular = _revisionMetadata.Regular,
                Index = index,
                AutoSection = autoSection
            };
        }

        public override string ToString()
        {
            return string.Format("{0}.{1} [auto version {2}]", RegisterTreeNode.Regularity, RegisterTreeNode.Regular, AutomationVersion);
        }
    }

    #endregion

    /// <summary>
    /// Upgrade element that buffers every memento it is given, then runs its elements once the
    /// storage reports the upgrade complete.
    /// </summary>
    abstract class ComponentHelperOutlineAttribute : ISnapshotStorageGenericStorageUpgraderElement
    {
        private List<SnapshotGenericStorageMemento> _mementos;

        /// <summary>
        /// Only collects the memento. The automation version is not used here but is passed in
        /// again at completion.
        /// </summary>
        void ISnapshotStorageGenericStorageUpgraderElement.UpgradeMemento(int automationVersion, SnapshotGenericStorageMemento memento)
        {
            if (_mementos == null)
            {
                _mementos = new List<SnapshotGenericStorageMemento>();
            }
            _mementos.Add(memento);
        }

        /// <summary>
        /// Returns without changes when metadata is null, when no path formatter metadata is
        /// present, or when that metadata's regularity is not one handled by BuildMethod.
        /// </summary>
        void ISnapshotStorageGenericStorageUpgraderElement.UpgradeComplete(int automationVersion, ISnapshot snapshot, List<UpgradeDowngradeMetadata> metadata)
        {
            if (metadata == null)
            {
                return;
            }

            var revMetadata = metadata.Find(m => m is PathFormatterUpgradeDowngradeMetadata) as PathFormatterUpgradeDowngradeMetadata;
            if (revMetadata == null || !BuildMethod.Contains(revMetadata.Regularity))
            {
                return;
            }

            var snapMetadata = metadata.Find(m => m is PartialSnapshotUpgradeDowngradeMetadata) as PartialSnapshotUpgradeDowngradeMetadata;
            // A partial snapshot upgrade proceeds only if it covers the Unit section. Without
            // partial metadata the whole snapshot is treated as covered.
            if (snapMetadata != null && !snapMetadata.AutoSections.Contains(AutoSection.Unit))
            {
                return;
            }

            var changes = new DatabaseSiteOutlineAttribute(snapshot)
            {
                AutomationVersion = automationVersion,
                RegisterTreeNode = revMetadata
            };
            // Every element gets the same change set, each with its own copy of the buffered
            // mementos, or an empty copy when none arrived.
            foreach (var element in EditTextFile)
                element.ReduceOptions(changes, new MemoryQueueOutlineAttribute(_mementos ?? Enumerable.Empty<SnapshotGenericStorageMemento>()));
        }

        #region Protcted members

        /// <summary>
        /// Regularities this upgrader accepts. Others are ignored at completion.
        /// </summary>
        protected abstract IEnumerable<AssignerRegularity> BuildMethod { get; }

        /// <summary>
        /// Elements that turn the buffered mementos into changes, run in sequence order.
        /// </summary>
        protected abstract IEnumerable<ViewTokenOutlineAttribute> EditTextFile { get; }
        #endregion
    }

    /// <summary>
    /// Static setup for the upgrader of this server's unit section mementos.
    /// </summary>
    public static class FunctionSerializerOutlineAttribute
    {
        /// <summary>
        /// Produces the indices 1 and 2 for the processor.
        /// </summary>
        private static readonly int[] Indices = Enumerable.Range(1, 2).ToArray();
        private static readonly ConditionTreeOutlineAttribute Processor = new ConditionTreeOutlineAttribute(Indices)
        {
            MementoAutoSection = AutoSection.Unit
        };
        private static readonly ViewTokenOutlineAttribute[] Elements = new ViewTokenOutlineAttribute[]
            {
                Processor
            };
        /// <summary>
        /// Both the live and preview regularities are handled by one upgrader.
        /// </summary>
        private static readonly AssignerRegularity[] Regularities = { AssignerRegularity.LiveAudioServer, AssignerRegularity.LiveAudioServerPreview };

        /// <summary>
        /// Registers the same upgrader for every processor name under each regularity, so three
        /// names would give six registrations.
        /// </summary>
        public static void CopyBuilder()
        {
            var upgrader = new SnapshotStorageGenericStorageUpgrader<Upgrader>();
            foreach (var name in Processor.DisconnectPackage)
                foreach (var regularity in Regularities)
                    SnapshotStorageGenericStorage.RegisterUpgrader(upgrader, name, regularity);
        }

        /// <summary>
        /// Links the base upgrader to the static regularities and element array.
        /// </summary>
        sealed class Upgrader : ComponentHelperOutlineAttribute
        {
            protected override IEnumerable<AssignerRegularity> BuildMethod
            {
                get { return Regularities; }
            }

            protected override IEnumerable<ViewTokenOutlineAttribute> EditTextFile
            {
                get { return Elements; }
            }
        }
    }

    #region Functions

    /// <summary>
    /// Shared part, so one instance serves every importer of the interface.
    /// </summary>
    [Export(typeof(IHandlesAssignmentConflicts))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class AssignmentConflictHandler : IHandlesAssignmentConflicts
    {
        void IHandlesAssignmentConflicts.HandleFailureToTransferRoute(
            PRIRORA.RoutingEngine.AddressedRoutesSpecifier specifier, 
            PRIRORA.RoutingEngine.Result result,
            DanteDeviceDriver device)
        {
            // The warning text combines the route specifier, the device name and the result's
            // description.
            StatusBar.SendMessage(new WarningMsgEventArgs(
                string.Format(
                    "Failed to transfer route to {0} {1}: {2}.", 
                    specifier, device.Name,  result.ToDescription())));
        }

        void IHandlesAssignmentConflicts.HandleFailureToTransferSettings(
            DeviceSettings offlineSettings,
            DanteDeviceDriver device)
        {
            // Only the device name appears in the warning; the offline settings passed in are not
            // used.
            StatusBar.SendMessage(new WarningMsgEventArgs(
                string.Format("Failed to transfer all settings to {0}.", device.Name)));
        }
    }
    #endregion

}
