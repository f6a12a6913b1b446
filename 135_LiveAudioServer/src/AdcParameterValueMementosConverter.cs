/*
 * Upgrades stored ADC parameter mementos from a legacy set (line gain, mic gain, analogue input
 * mode, pad) to a current set (gain, high sensitivity, pad), one configured index at a time.
 * ReduceOptions drives the work. It filters the mementos by index and sorts them by name into a
 * legacy set and a current set. It then hands those sets to builder.ResolveOutline. Only when the
 * builder's automation version is below UpgradeAutomationVersion does it build replacement
 * mementos in the section the builder returns and pass them to builder.OpenCondition. Every
 * memento name carries the constructor's suffix, so one instance serves one set of suffixed names.
 */
namespace LiveAudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.SettingsViewer;
    using PRIRORA.UtilsLib;
    using SnapshotGenericStorageMemento = PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage.SnapshotGenericStorageMemento;

    /// <summary>
    /// Mementos are matched by exact name, so the suffix must match the stored names character for
    /// character, including any leading space.
    /// </summary>
    internal sealed class AdcParameterValueMementosConverter : ViewTokenOutlineAttribute
    {
        private static readonly SeverityTraceSource MyTraceSource =
            new SeverityTraceSource("AdcParameterValueMementosConverter");

        /// <summary>
        /// Builders with AutomationVersion below this value get rebuilt mementos. At or above it,
        /// legacy mementos are still handed to the builder, but nothing new is built.
        /// </summary>
        public const int UpgradeAutomationVersion = 7;

        public const AnalogueInputMode LineInputMode = AnalogueInputMode.LineInput;

        /// Offset between the "operating level" setting and the "codec gain" setting used in the ADCs
        private const double CodecGainOffset = 0.4;

        /// Fixed offset to convert between "codec gain" setting used in the ADCs and "line gain" stored value
        private const double LineGainOffset = -35.4;

        /// <summary>
        /// Holds "LineGain" plus the suffix, which IsLineGainMemento compares against.
        /// </summary>
        private readonly string _analogueInputModeGainMangledName;

        private readonly string _analogueInputModeMangledName;

        private readonly string _gainMangledName;

        private readonly string _highSensitivityMangledName;

        /// Note: gain names contain a suffix for specific ADC
        private readonly string _micGainMangledName;

        private readonly string _padMangledName;

        /// <summary>
        /// Indices are processed by ReduceOptions in array order. The caller's array is stored by
        /// reference.
        /// </summary>
        private readonly int[] _indices;

        /// <summary>
        /// Section passed to builder.EditTextFile when new mementos are built. If it is never set,
        /// the enum's default value is passed.
        /// </summary>
        private AutoSection _currentSection;

        #region ctor

        /// <summary>
        /// An empty suffix leaves the names as the bare base names, such as "MicGain" and "Pad".
        /// </summary>
        public AdcParameterValueMementosConverter(params int[] indices) : this(string.Empty, indices)
        {
            // check
            PriroraAssert.Assert(indices != null, "indices != null");
        }

        /// <summary>
        /// With suffix " A" the names become "MicGain A", "LineGain A", "AnalogueInputMode A",
        /// "Gain A", "HighSensitivity A" and "Pad A".
        /// </summary>
        public AdcParameterValueMementosConverter(string functionNameSuffix, params int[] indices)
        {
            // check
            PriroraAssert.Assert(functionNameSuffix != null, "functionNameSuffix != null");
            PriroraAssert.Assert(indices != null, "indices != null");

            // initialization
            this._micGainMangledName = "MicGain" + functionNameSuffix;
            this._analogueInputModeGainMangledName = "LineGain" + functionNameSuffix;

            this._analogueInputModeMangledName = "AnalogueInputMode" + functionNameSuffix;
            this._gainMangledName = "Gain" + functionNameSuffix;
            this._highSensitivityMangledName = "HighSensitivity" + functionNameSuffix;
            this._padMangledName = "Pad" + functionNameSuffix;
            this._indices = indices;
        }

        #endregion

        #region ViewTokenOutlineAttribute members

        public AutoSection MementoAutoSection
        {
            get
            {
                return this._currentSection;
            }

            set
            {
                this._currentSection = value;
            }
        }

        /// <summary>
        /// Yields all six suffixed names this instance reads or writes. The registrar registers the
        /// upgrader once for each of them and for each vendor.
        /// </summary>
        public IEnumerable<string> DisconnectPackage
        {
            get
            {
                yield return this._micGainMangledName;
                yield return this._analogueInputModeGainMangledName;
                yield return this._analogueInputModeMangledName;
                yield return this._gainMangledName;
                yield return this._highSensitivityMangledName;
                yield return this._padMangledName;
            }
        }

        public void ReduceOptions(DatabaseSiteOutlineAttribute builder, MemoryQueueOutlineAttribute mementos)
        {
            MyTraceSource.TraceEvent(TraceEventType.Verbose, 0, "Upgrade {0}, mementos: {1}", builder, mementos);
            // Decided once for the whole call: automation version 6 gives true, 7 or higher gives
            // false.
            bool upgradeMemento = builder.AutomationVersion < UpgradeAutomationVersion;
            foreach (int index in this._indices)
            {
                // check if already upgraded
                int queryIndex = index;
                // ToArray runs the index filter once, so both name lookups below search the same
                // fixed array. queryIndex gives the lambda its own copy of the loop value.
                SnapshotGenericStorageMemento[] currentMementos =
                    mementos.Where(m => m.Index == queryIndex).ToArray();
                var currentMementosSet = this.GetCurrentMementos(currentMementos);

                if (currentMementosSet.Any())
                {
                    MyTraceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Upgrade {0} (i: {1}), already upgraded",
                        builder,
                        index);

                    // remove already-upgraded mementos
                    if (upgradeMemento)
                    {
                        // Current mementos are handed to the builder only when rebuilding. With a
                        // newer automation version they are left as they are.
                        builder.ResolveOutline(currentMementosSet);
                    }
                }

                // search legacy mementos
                var legacyMementosSet = this.GetLegacyMementos(currentMementos);

                // Legacy mementos go to ResolveOutline whatever the version. With a newer version,
                // nothing is built to replace them in this call.
                if (legacyMementosSet.Any())
                {
                    MyTraceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Upgrade {0} (i: {1}), found: {2}",
                        builder,
                        index,
                        legacyMementosSet);

                    // remove legacy mementos
                    builder.ResolveOutline(legacyMementosSet);
                }

                if (!upgradeMemento)
                {
                    continue;
                }

                // build current mementos
                DirectoryEventArgsOutlineAttribute targetSection = builder.EditTextFile(index, this.MementoAutoSection);
                // BuildCurrentMementos is an iterator. Its body, including the exception for an
                // unsupported input mode, runs only when this sequence is enumerated.
                var actualMementos = new MemoryQueueOutlineAttribute(
                    this.BuildCurrentMementos(targetSection, legacyMementosSet, currentMementosSet));

                if (actualMementos.Any())
                {
                    MyTraceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "Upgrade {0} (i: {1}), built: {2}",
                        builder,
                        index,
                        actualMementos);

                    // save current memento(s)
                    builder.OpenCondition(actualMementos);
                }
            }

            // Called once after the loop, even when no index found or built any memento.
            builder.BuildMethod();
        }

        #region helpers

        /// <summary>
        /// FirstOrDefault keeps only the first memento of each name and ignores duplicates. A
        /// missing name leaves its property null, and the gain and pad steps then fall back to
        /// defaults.
        /// </summary>
        private PackageOutlineAttribute GetLegacyMementos(IEnumerable<SnapshotGenericStorageMemento> mementos)
        {
            PriroraAssert.Assert(mementos != null, "mementos != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(mementos, m => m != null), "PriroraAssert.ForAll(mementos, m => m != null)");

            return new PackageOutlineAttribute
                       {
                           LineGainMemento = mementos.FirstOrDefault(this.IsLineGainMemento),
                           MicGainMemento = mementos.FirstOrDefault(this.IsMicGainMemento),
                           AnalogueInputModeMemento = mementos.FirstOrDefault(this.IsAnalogueInputModeMemento),
                           PadMemento = mementos.FirstOrDefault(this.IsPadMemento)
                       };
        }

        /// <summary>
        /// Only the first Gain and first HighSensitivity memento are kept. Both stay null when
        /// absent, which BuildCurrentMementos checks for high sensitivity.
        /// </summary>
        private ToolboxTableOutlineAttribute GetCurrentMementos(IEnumerable<SnapshotGenericStorageMemento> mementos)
        {
            PriroraAssert.Assert(mementos != null, "mementos != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(mementos, m => m != null), "PriroraAssert.ForAll(mementos, m => m != null)");

            return new ToolboxTableOutlineAttribute
                       {
                           GainMemento = mementos.FirstOrDefault(this.IsGainMemento),
                           HighSensitivityMemento = mementos.FirstOrDefault(this.IsHighSensitivityMemento)
                       };
        }

        private IEnumerable<SnapshotGenericStorageMemento> BuildCurrentMementos(
            DirectoryEventArgsOutlineAttribute section,
            PackageOutlineAttribute legacyMementosSet,
            ToolboxTableOutlineAttribute currentMementosSet)
        {
            PriroraAssert.Assert(legacyMementosSet != null, "legacyMementosSet != null");
            PriroraAssert.Assert(currentMementosSet != null, "currentMementosSet != null");

            // write current mementos based on legacy ones
            AnalogueInputMode analogueInputMode = legacyMementosSet.ResolveOutline();
            // Mic input gives true and line input gives false. Any other mode throws here, on the
            // first enumeration step, before anything is yielded.
            var highSensitivityMemento =
                new BoolValueEventArgs(IsHighSensitivity(analogueInputMode));

            // Only a missing high-sensitivity memento is yielded as new. An existing one is
            // updated in place and yielded again.
            if (currentMementosSet.HighSensitivityMemento == null)
            {
                yield return section.CopyBuilder(this._highSensitivityMangledName, highSensitivityMemento);
            }
            else
            {
                currentMementosSet.HighSensitivityMemento.Value = highSensitivityMemento;
                yield return currentMementosSet.HighSensitivityMemento;
            }

            // Gain is always created as a new memento from the legacy values. Any existing Gain
            // memento in currentMementosSet is not read.
            var gainMemento = this.BuildGainMemento(analogueInputMode, legacyMementosSet, section);

            if (gainMemento != null)
            {
                yield return gainMemento;
            }

            // Line input forces the pad on. A missing Pad memento is created as true, while an
            // existing one is set to true in place and is not yielded.
            if (analogueInputMode == AnalogueInputMode.LineInput)
            {
                if (legacyMementosSet.PadMemento == null)
                {
                    yield return section.CopyBuilder(this._padMangledName, BoolValueEventArgs.True);
                }
                else
                {
                    legacyMementosSet.PadMemento.Value = BoolValueEventArgs.True;
                }
            }
        }

        /// <summary>
        /// Maps the legacy input mode to the high-sensitivity flag, and rejects every other mode
        /// with ArgumentOutOfRangeException.
        /// </summary>
        private static bool IsHighSensitivity(AnalogueInputMode analogueInputMode)
        {
            switch (analogueInputMode)
            {
                case AnalogueInputMode.MicInput:
                    return true;
                case AnalogueInputMode.LineInput:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("analogueInputMode", "Mode is invalid");
            }
        }

        /// <summary>
        /// Mic input takes the stored mic gain, or the system operating level when it is absent,
        /// minus 0.4, so 10.0 becomes 9.6. Line input takes the stored line gain, or 0 when it is
        /// absent, minus -35.4, so 0 becomes 35.4 and -6 becomes 29.4.
        /// </summary>
        private static double CalculateGain(
            AnalogueInputMode analogueInputMode,
            PackageOutlineAttribute mementosSet)
        {
            switch (analogueInputMode)
            {
                case AnalogueInputMode.MicInput:
                    {
                        var micGainMemento = mementosSet.MicGainMemento;
                        double currentGain;
                        if (micGainMemento == null)
                        {
                            currentGain = SystemSettingsViewer.TheSettingsViewer.OperatingLevel.GetRealValue();
                        }
                        else
                        {
                            var micGainMementoValue = micGainMemento.Value as RealValueEventArgs;
                            // A stored mic gain must hold a RealValueEventArgs; the assertion
                            // checks this before RealValue is read.
                            PriroraAssert.Assert(micGainMementoValue != null, "micGainMementoValue != null");
                            currentGain = micGainMementoValue.RealValue;
                        }

                        return currentGain - CodecGainOffset;
                    }

                case AnalogueInputMode.LineInput:
                    {
                        var lineGainMemento = mementosSet.LineGainMemento;
                        double lineGain;
                        if (lineGainMemento == null)
                        {
                            lineGain = 0;
                        }
                        else
                        {
                            var lineGainMementoValue = lineGainMemento.Value as RealValueEventArgs;
                            // Same requirement for the stored line gain value.
                            PriroraAssert.Assert(lineGainMementoValue != null, "lineGainMementoValue != null");
                            lineGain = lineGainMementoValue.RealValue;
                        }

                        return lineGain - LineGainOffset;
                    }

                default:
                    // Not reached through BuildCurrentMementos, because IsHighSensitivity has
                    // already thrown for any mode other than mic or line input.
                    throw new NotSupportedException();
            }
        }

        private SnapshotGenericStorageMemento BuildGainMemento(
            AnalogueInputMode analogueInputMode,
            PackageOutlineAttribute mementosSet,
            DirectoryEventArgsOutlineAttribute section)
        {
            double newGain = CalculateGain(analogueInputMode, mementosSet);
            // The new gain memento is created in the given section under the suffixed Gain name.
            var memento = section.CopyBuilder(this._gainMangledName, new RealValueEventArgs(newGain));
            return memento;
        }

        /// <summary>
        /// Every predicate below uses string ==, which compares ordinally and case-sensitively
        /// against the suffixed name.
        /// </summary>
        private bool IsLineGainMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == this._analogueInputModeGainMangledName;
        }

        private bool IsMicGainMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == this._micGainMangledName;
        }

        private bool IsAnalogueInputModeMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == this._analogueInputModeMangledName;
        }

        private bool IsPadMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == this._padMangledName;
        }

        private bool IsGainMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == this._gainMangledName;
        }

        private bool IsHighSensitivityMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == this._highSensitivityMangledName;
        }

        #endregion

        #endregion
    }
}
