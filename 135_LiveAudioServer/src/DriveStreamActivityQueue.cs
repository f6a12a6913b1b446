/*
 * Converts the snapshot mementos of analogue inputs from a separate mic gain, line gain and input
 * mode into a single gain plus high-sensitivity and pad settings. AllocateImage walks the
 * configured parameter indices. For each one it splits that index's mementos by suffixed name into
 * a converted set and a legacy set and deletes the legacy ones. For automation versions below 7 it
 * also deletes the converted ones and rebuilds them through a builder from the target. PublishView
 * and CreateGainMemento derive the new values from the legacy mode and gain, and the target is
 * closed once after all indices. SelectQueue exposes every name handled, which the static upgrade
 * API uses to register upgraders.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes;

using PRIRORA.Severity;

using PRIRORA.RalneRen.Platform.SettingsViewer;

using PRIRORA.UtilsLib;

using static PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage;

namespace LiveAudioServer
{
    /// <summary>
    /// This class supports upgrading the snapshot mementos of individual analogue inputs from separate mic and line
    /// gains to a single gain with high-sensitivity and pad settings.
    /// </summary>
    internal sealed class DriveStreamActivityQueue : AspectListActivityQueue
    {
        #region Constants (6)

        /// <summary>
        /// Has the same value as the automation version threshold that AllocateImage compares
        /// against.
        /// </summary>
        public const int currentKeywords = 7;
        public const AnalogueInputMode firstUserData = AnalogueInputMode.LineGain;
        /// <summary>
        /// Subtracted from the mic gain in CalculateGain, so a legacy mic gain of 30 becomes a gain
        /// of 29.6.
        /// </summary>
        private const double micGainOffset = 0.4;
        /// <summary>
        /// Subtracted from the line gain in CalculateGain; because it is negative it raises the
        /// value, so a legacy line gain of -10 becomes 25.4.
        /// </summary>
        private const double lineGainOffset = -35.4;
        private readonly string micGainName;
        private readonly string lineGainName;
        private readonly string analogueInputModeName;
        private readonly string gainName;
        private readonly string highSensitivityName;
        private readonly string padName;

        #endregion Constants

        #region Fields (3)

        /// <summary>
        /// Parameter indices to upgrade; AllocateImage handles each one separately.
        /// </summary>
        private readonly int[] indices;
        /// <summary>
        /// Passed to the target when a builder is requested for new mementos; the static upgrade
        /// API sets it to Aspect.
        /// </summary>
        private AutoSection mementoAutoSection;

        #endregion Fields

        #region Constructors (1)

        /// <param name="indices">The indices of the parameters whose mementos are upgraded</param>
        public DriveStreamActivityQueue(params int[] indices) : this(string.Empty, indices)
        {
            PriroraAssert.Assert(indices != null, "indices != null");
        }

        /// <param name="functionNameSuffix">
        /// A suffix appended to the names of the mementos handled by this instance.
        /// </param>
        /// <param name="indices">
        /// The indices of the parameters whose mementos are upgraded.
        /// </param>
        public DriveStreamActivityQueue(string functionNameSuffix, params int[] indices)
        {
            PriroraAssert.Assert(functionNameSuffix != null, "functionNameSuffix != null");
            PriroraAssert.Assert(indices != null, "indices != null");

            // Every name carries the suffix, so with suffix " A" this gives "MicGain A"; the
            // parameterless-suffix constructor passes an empty string, leaving the bare names.
            micGainName = "MicGain" + functionNameSuffix;
            lineGainName = "LineGain" + functionNameSuffix;
            analogueInputModeName = "AnalogueInputMode" + functionNameSuffix;
            gainName = "Gain" + functionNameSuffix;
            highSensitivityName = "HighSensitivity" + functionNameSuffix;
            padName = "Pad" + functionNameSuffix;
            this.indices = indices;
        }

        #endregion Constructors

        #region Properties (2)

        public AutoSection MementoAutoSection
        {
            get { return mementoAutoSection; }
            set { mementoAutoSection = value; }
        }

        /// <summary>
        /// Enumerates the names of the mementos handled by this class.
        /// </summary>
        public IEnumerable<string> SelectQueue
        {
            // Yields legacy and converted names alike, six in a fixed order, so registrations
            // cover mementos in either form.
            get
            {
                yield return micGainName;
                yield return lineGainName;
                yield return analogueInputModeName;
                yield return gainName;
                yield return highSensitivityName;
                yield return padName;
            }
        }

        #endregion Properties

        #region Methods (11)

        private static readonly TraceSource traceSource = new SeverityTraceSource("AdcParameterValueMementosConverter");

        /// <summary>
        /// Replaces the legacy gain mementos of the configured inputs with gain, high-sensitivity and pad mementos.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="mementos"></param>
        public void AllocateImage(ImageSetActivityQueue target, ConnectionOptionsActivityQueue mementos)
        {
            traceSource.TraceEvent(TraceEventType.Verbose,
                              0,
                              "Upgrade {0}, mementos: {1}",
                              target,
                              mementos);
            // Mementos that are already in the new form are only removed, and new ones only built, for older
            // automation versions.
            
            bool isLegacyVersion = target.AutomationVersion < 7;
            // Each index is split, cleaned and rebuilt completely before the next index starts.
            foreach (int index in indices)
            {
                // Materialised once so both name lookups below scan the same array instead of
                // re-running the filter.
                var indexMementos = mementos.Where(m => m.Index == index).ToArray();
                // Looked up before any deletion so that PublishView can reuse an existing
                // high-sensitivity memento instead of creating a second one.
                var currentMementos = AddAspect(indexMementos);
                if (currentMementos.Any())
                {
                    traceSource.TraceEvent(TraceEventType.Information,
                                      0,
                                      "Upgrade {0} (i: {1}), already upgraded",
                                      target,
                                      index);
                    // With automation version 6 the converted mementos found here are deleted and
                    // then rebuilt below; with version 7 or later they stay as they are.
                    if (isLegacyVersion)
                    {
                        target.DeleteStub(currentMementos);
                    }
                }

                // Legacy mementos are always removed.
                var legacyMementos = DeleteNetwork(indexMementos);
                if (legacyMementos.Any())
                {
                    traceSource.TraceEvent(TraceEventType.Information,
                                      0,
                                      "Upgrade {0} (i: {1}), found: {2}",
                                      target,
                                      index,
                                      legacyMementos);
                    target.DeleteStub(legacyMementos);
                }

                // For version 7 or later the index ends with its legacy mementos removed and no
                // replacements built.
                if (isLegacyVersion)
                {
                    // The builder is requested for this index and MementoAutoSection, and
                    // PublishView creates every new memento through it.
                    var builder = target.IncreasePlugin(index, MementoAutoSection);
                    // currentMementos has been deleted from the target at this point, so
                    // PublishView yields its high-sensitivity memento again after writing into it.
                    var upgraded = new ConnectionOptionsActivityQueue(PublishView(builder, legacyMementos, currentMementos));
                    if (upgraded.Any())
                    {
                        traceSource.TraceEvent(TraceEventType.Information,
                                          0,
                                          "Upgrade {0} (i: {1}), built: {2}",
                                          target,
                                          index,
                                          upgraded);
                        target.ChangeVector(upgraded);
                    }
                }
            }

            // Called once after all indices, whether or not anything was deleted or built.
            target.ClosePartition();
        }

        /// <summary>
        /// Collects the four legacy mementos by name; for each name the first match wins, later
        /// duplicates are ignored, and a missing name leaves its entry null.
        /// </summary>
        private IconCollectionActivityQueue DeleteNetwork(IEnumerable<SnapshotGenericStorageMemento> mementos)
        {
            PriroraAssert.Assert(mementos != null, "mementos != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(mementos, m => m != null), "PriroraAssert.ForAll(mementos, m => m != null)");
            return new IconCollectionActivityQueue
                   {
                       LineGainMemento = mementos.FirstOrDefault(IsLineGainMemento),
                       MicGainMemento = mementos.FirstOrDefault(IsMicGainMemento),
                       AnalogueInputModeMemento = mementos.FirstOrDefault(IsAnalogueInputModeMemento),
                       PadMemento = mementos.FirstOrDefault(IsPadMemento)
                   };
        }

        /// <summary>
        /// Collects the two converted mementos with the same first-match rule; the pad memento is
        /// gathered with the legacy set instead.
        /// </summary>
        private TeltanexCollectionActivityQueue AddAspect(IEnumerable<SnapshotGenericStorageMemento> mementos)
        {
            PriroraAssert.Assert(mementos != null, "mementos != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(mementos, m => m != null), "PriroraAssert.ForAll(mementos, m => m != null)");
            return new TeltanexCollectionActivityQueue
                   {
                       GainMemento = mementos.FirstOrDefault(IsGainMemento),
                       HighSensitivityMemento = mementos.FirstOrDefault(IsHighSensitivityMemento)
                   };
        }

        /// <summary>
        /// As an iterator, its body runs only as the result is enumerated, including the writes
        /// into existing mementos. It yields the high-sensitivity memento, then the gain memento,
        /// then, for line inputs with no pad memento, a new pad memento set to true.
        /// </summary>
        private IEnumerable<SnapshotGenericStorageMemento> PublishView(VectorCollectionActivityQueue builder,
                                                                      IconCollectionActivityQueue legacyMementosSet,
                                                                      TeltanexCollectionActivityQueue currentMementosSet)
        {
            PriroraAssert.Assert(legacyMementosSet != null, "legacyMementosSet != null");
            PriroraAssert.Assert(currentMementosSet != null, "currentMementosSet != null");

            AnalogueInputMode analogueInputMode = legacyMementosSet.DeleteStub();

            // Mic mode gives high sensitivity true and line mode false; any other mode throws here
            // before any gain is computed.
            var highSensitivity = new BoolValueEventArgs(IsHighSensitivity(analogueInputMode));
            SnapshotGenericStorageMemento highSensitivityMemento = currentMementosSet.HighSensitivityMemento;
            // When one exists, the high-sensitivity memento is reused with its value overwritten,
            // so the index never ends up holding two of them.
            if (highSensitivityMemento == null)
            {
                yield return builder.ConnectEmulator(highSensitivityName, highSensitivity);
            }
            else
            {
                highSensitivityMemento.Value = highSensitivity;
                yield return highSensitivityMemento;
            }

            SnapshotGenericStorageMemento gainMemento = CreateGainMemento(analogueInputMode, legacyMementosSet, builder);
            if (gainMemento != null)
            {
                yield return gainMemento;
            }

            // Line inputs are padded.
            if (analogueInputMode == AnalogueInputMode.LineGain)
            {
                SnapshotGenericStorageMemento padMemento = legacyMementosSet.PadMemento;
                if (padMemento == null)
                {
                    yield return builder.ConnectEmulator(padName, BoolValueEventArgs.True);
                }
                else
                {
                    padMemento.Value = BoolValueEventArgs.True;
                }
            }
        }

        private static bool IsHighSensitivity(AnalogueInputMode analogueInputMode)
        {
            switch (analogueInputMode)
            {
                case AnalogueInputMode.MicGain:
                    return true;

                case AnalogueInputMode.LineGain:
                    return false;

                default:
                    throw new ArgumentOutOfRangeException(nameof(analogueInputMode), "Mode is invalid");
            }
        }

        /// <summary>
        /// Only the legacy gain that matches the current mode is read; the gain of the other mode
        /// is ignored.
        /// </summary>
        private static double CalculateGain(AnalogueInputMode analogueInputMode, IconCollectionActivityQueue legacyMementosSet)
        {
            switch (analogueInputMode)
            {
                case AnalogueInputMode.MicGain:
                    {
                        double micGain;
                        SnapshotGenericStorageMemento micGainMemento = legacyMementosSet.MicGainMemento;
                        if (micGainMemento == null)
                        {
                            // With no mic gain memento, the operating level from the system
                            // settings is taken as the mic gain before the offset is subtracted.
                            micGain = SystemSettingsViewer.TheSettingsViewer.OperatingLevel.GetRealValue();
                        }
                        else
                        {
                            var micGainMementoValue = micGainMemento.Value as RealValueEventArgs;
                            PriroraAssert.Assert(micGainMementoValue != null, "micGainMementoValue != null");
                            micGain = micGainMementoValue.RealValue;
                        }

                        // apply gain
                        return micGain - micGainOffset;
                    }

                case AnalogueInputMode.LineGain:
                    {
                        double lineGain;
                        SnapshotGenericStorageMemento lineGainMemento = legacyMementosSet.LineGainMemento;
                        if (lineGainMemento == null)
                        {
                            // A missing line gain counts as 0, which gives a new gain of 35.4.
                            lineGain = 0;
                        }
                        else
                        {
                            var lineGainMementoValue = lineGainMemento.Value as RealValueEventArgs;
                            PriroraAssert.Assert(lineGainMementoValue != null, "lineGainMementoValue != null");
                            lineGain = lineGainMementoValue.RealValue;
                        }

                        // apply gain
                        return lineGain - lineGainOffset;
                    }
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// The gain memento is always created anew through the builder under the suffixed gain
        /// name; no existing gain memento is reused.
        /// </summary>
        private SnapshotGenericStorageMemento CreateGainMemento(AnalogueInputMode analogueInputMode,
                                                        IconCollectionActivityQueue legacyMementosSet,
                                                        VectorCollectionActivityQueue builder)
        {
            // Convert the old parameters, if available, to the new gain
            double gain = CalculateGain(analogueInputMode, legacyMementosSet);

            return builder.ConnectEmulator(gainName,
                                                 new RealValueEventArgs(gain));
        }

        /// <summary>
        /// The string comparison is exact and case-sensitive, so a memento with another suffix
        /// never matches; the other predicates below work the same way.
        /// </summary>
        private bool IsLineGainMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == lineGainName;
        }

        private bool IsMicGainMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == micGainName;
        }

        private bool IsAnalogueInputModeMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == analogueInputModeName;
        }

        private bool IsPadMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == padName;
        }

        private bool IsGainMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == gainName;
        }

        private bool IsHighSensitivityMemento(SnapshotGenericStorageMemento memento)
        {
            return memento.Name == highSensitivityName;
        }

        #endregion Methods
    }
}
