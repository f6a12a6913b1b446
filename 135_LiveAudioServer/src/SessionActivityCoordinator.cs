using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// Object representing the gain related information of an input.
    /// </summary>
    internal sealed class DialogContextDriveConverter : IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>
    {
        public const bool reasonCount = false;

        public const double nameToken = 0.0;

        /// <summary>
        /// Gain memento.
        /// </summary>
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento syncObjectLength;

        /// <summary>
        /// High Sensitivity memento.
        /// </summary>
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento activeKeywords;

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento GainMemento
        {
            get { return syncObjectLength; }
            set { syncObjectLength = value; }
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento HighSensitivityMemento
        {
            get { return activeKeywords; }
            set { activeKeywords = value; }
        }

        /// <summary>
        /// Returns the stored high sensitivity flag. The out flag is true only when that memento
        /// exists and holds a bool value. When the out flag is false, the return value of false
        /// means nothing was stored, not that the setting was off.
        /// </summary>
        public bool DisposeGroup(out bool nameToken)
        {
            SnapshotStorageGenericStorage.SnapshotGenericStorageMemento s = HighSensitivityMemento;

            if (s != null)
            {
                BoolValueEventArgs t = s.Value as BoolValueEventArgs;

                if (t != null)
                {
                    nameToken = true;
                    return t.BoolValue;
                }
            }

            nameToken = false;
            return false;
        }

        /// <summary>
        /// Yields gain before high sensitivity, and skips either one when it is missing.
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

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            // The string is built from the non-null mementos only.
            return this.AsString(true, false, " ");
        }
    }

    /// <summary>
    /// Object representing the analogue input related information of an input.
    /// </summary>
    internal sealed class VectorDriveConverter : IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>
    {
        public const bool nameToken = false;

        /// <summary>
        /// Mic Gain memento.
        /// </summary>
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento reasonCount;

        /// <summary>
        /// Line Gain memento.
        /// </summary>
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento syncObjectLength;

        /// <summary>
        /// Analogue Input Mode memento.
        /// </summary>
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento activeKeywords;

        /// <summary>
        /// Pad memento.
        /// </summary>
        private SnapshotStorageGenericStorage.SnapshotGenericStorageMemento activeNames;

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento MicGainMemento
        {
            get { return reasonCount; }
            set { reasonCount = value; }
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento LineGainMemento
        {
            get { return syncObjectLength; }
            set { syncObjectLength = value; }
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento AnalogueInputModeMemento
        {
            get { return activeKeywords; }
            set { activeKeywords = value; }
        }

        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento PadMemento
        {
            get { return activeNames; }
            set { activeNames = value; }
        }

        public IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> QuoteActivity
        {
            get
            {
                // The pad memento is left out of this sequence, and null members are dropped.
                return new[] { MicGainMemento, LineGainMemento, AnalogueInputModeMemento }.WhereNotNull();
            }
        }

        /// <summary>
        /// Reads the stored analogue input mode.
        /// </summary>
        public AnalogueInputMode DisposeStream()
        {
            SnapshotStorageGenericStorage.SnapshotGenericStorageMemento s = AnalogueInputModeMemento;

            if (s != null)
            {
                EnumValueEventArgs<AnalogueInputMode> t = s.Value as EnumValueEventArgs<AnalogueInputMode>;

                if (t != null)
                {
                    return t.EnumValue;
                }
            }

            // Line is used when the mode memento is absent or its value is not an
            // AnalogueInputMode enum value.
            return AnalogueInputMode.Line;
        }

        /// <summary>
        /// The pad memento is never yielded, so it is also missing from the string form.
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

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return this.AsString(true, false, " ");
        }
    }

    /// <summary>
    /// Decorator that implements IEnumerable&lt;SnapshotGenericStorageMemento&gt; and forwards calls to a
    /// collection of mementos.
    /// </summary>
    internal sealed class AspectOptionsDriveConverter : IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>
    {
        /// <summary>
        /// The forwarding target.
        /// </summary>
        private readonly SnapshotStorageGenericStorage.SnapshotGenericStorageMemento[] nameToken;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nameToken">The forwarding target.</param>
        public AspectOptionsDriveConverter(IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> nameToken)
        {
            // The assertion walks the sequence and ToArray walks it again. A lazily produced
            // sequence must yield the same items both times.
            PriroraAssert.Assert(nameToken != null && PriroraAssert.ForAll(nameToken, m => m != null), "mementos != null && PriroraAssert.ForAll(mementos, m => m != null)");

            // The items are fixed into an array, so the enumerations of this wrapper all see the
            // same mementos.
            this.nameToken = nameToken.ToArray();
        }

        /// <summary>
        /// Gets a string representation of the memento collection.
        /// </summary>
        /// <returns>A string representation.</returns>
        public override string ToString()
        {
            return nameToken.AsString(true, false, " ");
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> GetEnumerator()
        {
            return ((IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>)nameToken).GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Proto-memento holding the aspects of a memento.
    /// </summary>
    public struct SymbolStackDriveConverter
    {
        /// <summary>
        /// Regularity component.
        /// </summary>
        private AssignerRegularity nameToken;

        /// <summary>
        /// Regular component.
        /// </summary>
        private int reasonCount;

        /// <summary>
        /// Index component.
        /// </summary>
        private int syncObjectLength;

        /// <summary>
        /// Auto Section component.
        /// </summary>
        private AutoSection activeKeywords;

        /// <summary>
        /// Gets or sets the Regularity.
        /// </summary>
        public AssignerRegularity Regularity
        {
            get { return nameToken; }
            set { nameToken = value; }
        }

        /// <summary>
        /// Gets or sets the Regular.
        /// </summary>
        public int Regular
        {
            get { return reasonCount; }
            set { reasonCount = value; }
        }

        /// <summary>
        /// Gets or sets the Index.
        /// </summary>
        public int Index
        {
            get { return syncObjectLength; }
            set { syncObjectLength = value; }
        }

        /// <summary>
        /// Gets or sets the Auto Section.
        /// </summary>
        public AutoSection AutoSection
        {
            get { return activeKeywords; }
            set { activeKeywords = value; }
        }

        /// <summary>
        /// Creates a memento based on this object's components plus extra components.
        /// </summary>
        /// <param name="nameToken">The memento's Name.</param>
        /// <param name="reasonCount">The memento's Value.</param>
        /// <returns>The created memento.</returns>
        public SnapshotStorageGenericStorage.SnapshotGenericStorageMemento SortVector(string nameToken, ValueEventArgs reasonCount)
        {
            // Name and value are combined with the four stored aspects. Because this is a struct,
            // each call works from a copy of those aspects.
            return new SnapshotStorageGenericStorage.SnapshotGenericStorageMemento
            {
                Regularity = Regularity,
                Regular = Regular,
                Index = Index,
                AutoSection = AutoSection,
                Name = nameToken,
                Value = reasonCount
            };
        }
    }

    /// <summary>
    /// Class encapsulating path data structures.
    /// </summary>
    internal sealed class MenuDriveConverter
    {
        /// <summary>
        /// Defines paths of interest.
        /// </summary>
        private PathFormatterUpgradeDowngradeMetadata nameToken;

        /// <summary>
        /// Mementos to add.
        /// </summary>
        private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> reasonCount;

        /// <summary>
        /// Mementos to remove.
        /// </summary>
        private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> syncObjectLength;

        /// <summary>
        /// The snapshot across which changes are performed.
        /// </summary>
        private readonly ISnapshot activeKeywords;

        /// <summary>
        /// Auto version under consideration.
        /// </summary>
        private int activeNames;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nameToken">The snapshot across which changes are performed.</param>
        public MenuDriveConverter(ISnapshot nameToken)
        {
            // The snapshot is fixed for the life of this converter and is the target of every
            // later add and remove.
            PriroraAssert.Assert(nameToken != null, "snapshot != null");

            activeKeywords = nameToken;
        }

        #region Public properties

        /// <summary>
        /// Gets a reference to the snapshot this object modifies.
        /// </summary>
        public ISnapshot Snapshot
        {
            get { return activeKeywords; }
        }

        /// <summary>
        /// Gets or sets the current auto version of the snapshot.
        /// </summary>
        public int AutomationVersion
        {
            get { return activeNames; }
            set { activeNames = value; }
        }

        public PathFormatterUpgradeDowngradeMetadata DisposeGroup
        {
            get { return nameToken; }
            set
            {
                // Null is rejected because DeployCommand and ToString dereference this value.
                PriroraAssert.Assert(value != null);
                nameToken = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds mementos to this object.
        /// </summary>
        /// <param name="nameToken">A collection of mementos that must not be null and members of which must not be null.</param>
        public void QuoteActivity(IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> nameToken)
        {
            PriroraAssert.Assert(nameToken != null && PriroraAssert.ForAll(nameToken, m => m != null), "mementosToAdd != null && PriroraAssert.ForAll(mementosToAdd, m => m != null)");

            // If the add collection has not yet been defined, create it.
            if (reasonCount == null)
            {
                // The list constructor copies the items, so later changes to the caller's sequence
                // do not affect the queued additions.
                reasonCount = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>(nameToken);
            }

            // Otherwise, append the mementos to the current add collection.
            else
            {
                reasonCount.AddRange(nameToken);
            }
        }

        /// <summary>
        /// Removes mementos from this object.
        /// </summary>
        /// <param name="nameToken">A collection of mementos that must not be null and members of which must not be null.</param>
        public void DisposeStream(IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> nameToken)
        {
            PriroraAssert.Assert(nameToken != null && PriroraAssert.ForAll(nameToken, m => m != null), "mementosToRemove != null && PriroraAssert.ForAll(mementosToRemove, m => m != null)");

            // If the remove collection has not yet been defined, create it.
            if (syncObjectLength == null)
            {
                // The list constructor copies the items, so later changes to the caller's sequence
                // do not affect the queued removals.
                syncObjectLength = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>(nameToken);
            }

            // Otherwise, append the mementos to the current remove collection.
            else
            {
                syncObjectLength.AddRange(nameToken);
            }
        }

        /// <summary>
        /// Applies the collected changes to the snapshot.
        /// </summary>
        public void BatchBuildEmulator()
        {
            // Add the mementos to the snapshot.
            if (reasonCount != null)
            {
                Snapshot.AddList(reasonCount);
                reasonCount = null;
            }

            // Remove the mementos from the snapshot.
            if (syncObjectLength != null)
            {
                Snapshot.RemoveList(syncObjectLength);
                syncObjectLength = null;
            }
        }

        /// <summary>
        /// Creates a proto-memento that represents a memento that is associated with aspects of this object, and can be "filled
        /// in" with a memento name and value to make a real memento.
        /// </summary>
        /// <param name="nameToken">The index of the items in the path.</param>
        /// <param name="reasonCount">The auto section of the items in the path.</param>
        /// <returns>A proto-memento representing a concrete memento.</returns>
        public SymbolStackDriveConverter DeployCommand(int nameToken, AutoSection reasonCount)
        {
            // Regularity and Regular come from the path metadata. Index and auto section come from
            // the caller, so one path can produce protos for many items.
            return new SymbolStackDriveConverter
            {
                Regularity = DisposeGroup.Regularity,
                Regular = DisposeGroup.Regular,
                Index = nameToken,
                AutoSection = reasonCount
            };
        }

        #endregion

        #region Overriden object methods

        /// <summary>
        /// Creates a string representation of this object.
        /// </summary>
        /// <returns>A string representation of this object.</returns>
        public override string ToString()
        {
            // For example, this produces "L16.3 [auto version 5]".
            return string.Format("{0}.{1} [auto version {2}]", DisposeGroup.Regularity, DisposeGroup.Regular, AutomationVersion);
        }

        #endregion
    }

    /// <summary>
    /// This upgrader element provides path-based upgrade-downgrade capabilities.
    /// </summary>
    internal abstract class PathEventArgsDriveConverter : ISnapshotStorageGenericStorageUpgraderElement
    {
        /// <summary>
        /// Mementos with no aspects.
        /// </summary>
        private List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento> keywords;

        #region Abstract members

        /// <summary>
        /// Gets a list of the auto regularities supported by this element group.
        /// </summary>
        protected abstract IEnumerable<AssignerRegularity> BatchBuildEmulator { get; }

        /// <summary>
        /// Gets the path services that use this path.
        /// </summary>
        protected abstract IEnumerable<PathServiceDriveConverter> DeployCommand { get; }

        #endregion

        #region ISnapshotUpgrader members

        void ISnapshotStorageGenericStorageUpgraderElement.UpgradeMemento(int nameToken, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento reasonCount)
        {
            // The list is created on the first memento only, so an element that never receives one
            // leaves it null.
            if (keywords == null)
            {
                keywords = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>();
            }

            // Mementos are collected across calls and used later in UpgradeComplete. The list is
            // never cleared here, so every call on this instance adds to the same list.
            keywords.Add(reasonCount);
        }

        void ISnapshotStorageGenericStorageUpgraderElement.UpgradeComplete(int nameToken, ISnapshot reasonCount, List<UpgradeDowngradeMetadata> syncObjectLength)
        {
            // This sort of situation *should* never happen, but just to be save, let's check for a null list.
            if (syncObjectLength == null)
            {
                // With no metadata there is no path to match, so the upgrade does nothing.
                return;
            }

            // First find the path. If we dont find the path, we cant make any upgrades.
            PathFormatterUpgradeDowngradeMetadata s = syncObjectLength.Find(m => m is PathFormatterUpgradeDowngradeMetadata) as PathFormatterUpgradeDowngradeMetadata;

            // Stop unless path metadata is present and its regularity is one this element
            // supports. For example, a path with a regularity other than L16 or L64 is left as
            // stored.
            if (s == null || !BatchBuildEmulator.Contains(s.Regularity))
            {
                return;
            }

            // Then try to find a partial snapshot. If the list does not contain the configured partial aspects, we
            // cant make any upgrades.
            PartialSnapshotUpgradeDowngradeMetadata t = syncObjectLength.Find(m => m is PartialSnapshotUpgradeDowngradeMetadata) as PartialSnapshotUpgradeDowngradeMetadata;

            // If there is no partial-snapshot metadata, the whole snapshot is treated as in scope
            // and the upgrade goes ahead. If partial metadata is present, the upgrade goes ahead
            // only when it includes the Configuration auto section.
            if (t != null && !t.AutoSections.Contains(AutoSection.AudioConfiguration))
            {
                return;
            }

            // We have met all the conditions, so actually go through the list of path services.
            MenuDriveConverter u = new MenuDriveConverter(reasonCount)
            {
                AutomationVersion = nameToken,
                DisposeGroup = s
            };

            foreach (PathServiceDriveConverter ac in DeployCommand)
            {
                // If no mementos reached this element, keywords is still null, so an empty
                // sequence is passed instead. Each path service gets its own wrapper, but all of
                // them share the same collected mementos.
                ac.CopyCondition(u, new AspectOptionsDriveConverter(keywords ?? Enumerable.Empty<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>()));
            }
        }
        #endregion
    }

    public static class SymbolSerializerDriveConverter
    {
        private sealed class EditorScopeDriveConverter : PathEventArgsDriveConverter
        {
            protected override IEnumerable<AssignerRegularity> BatchBuildEmulator
            {
                get { return activeKeywords; }
            }

            protected override IEnumerable<PathServiceDriveConverter> DeployCommand
            {
                get { return syncObjectLength; }
            }
        }
        #region Private fields

        /// <summary>
        /// Useful constant.
        /// </summary>
        private static readonly int[] nameToken = Enumerable.Range(1, 2).ToArray();

        /// <summary>
        /// The path service for configuration mementos.
        /// </summary>
        private static readonly ViewTreeDriveConverter reasonCount = new ViewTreeDriveConverter(nameToken)
        {
            MementoAutoSection = AutoSection.AudioConfiguration
        };

        /// <summary>
        /// The set of path services affected by configuration changes.
        /// </summary>
        private static readonly PathServiceDriveConverter[] syncObjectLength = new PathServiceDriveConverter[] { reasonCount };

        /// <summary>
        /// Contains the auto regularities that this class operates on.
        /// </summary>
        private static readonly AssignerRegularity[] activeKeywords = new[] { AssignerRegularity.PerChan, AssignerRegularity.PerChan };

        #endregion

        #region Public methods

        /// <summary>
        /// Register the upgraders.
        /// </summary>
        public static void SortVector()
        {
            // A single element instance handles every registration below.
            SnapshotStorageGenericStorageUpgrader<EditorScopeDriveConverter> s = new SnapshotStorageGenericStorageUpgrader<EditorScopeDriveConverter>();

            // One upgrader instance is registered for every name and regularity pair. For example,
            // two names and two regularities give four registrations that all share that one
            // instance.
            foreach (string u in reasonCount.IncreaseProject)
            {
                foreach (AssignerRegularity x in activeKeywords)
                {
                    SnapshotStorageGenericStorage.RegisterUpgrader(s, u, x);
                }
            }
        }

        #endregion
    }
}
