using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using SnapshotGenericStorageMemento = PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage.SnapshotGenericStorageMemento;

namespace LiveAudioServer
{
    
    internal sealed class PageTypeSymbolSite : ConditionContextSymbolSite
    {
        #region Fields

        /// <summary>
        /// The constant value for the parent lock.
        /// </summary>
        public const int parentLock = 7;

        /// <summary>
        /// The constant analogue input mode value.
        /// </summary>
        public const AnalogueInputMode optionsCache = AnalogueInputMode.Line;

        /// <summary>
        /// The offset subtracted from a legacy mic gain.
        /// </summary>
        private const double MicGainOffset = 0.4;

        /// <summary>
        /// The offset subtracted from a legacy line gain.
        /// </summary>
        private const double LineGainOffset = -35.4;

        /// <summary>
        /// The name of the legacy mic gain memento.
        /// </summary>
        private readonly string micGainName;

        /// <summary>
        /// The name of the legacy line gain memento.
        /// </summary>
        private readonly string lineGainName;

        /// <summary>
        /// The name of the legacy analogue input mode memento.
        /// </summary>
        private readonly string analogueInputModeName;

        /// <summary>
        /// The name of the gain memento.
        /// </summary>
        private readonly string gainName;

        /// <summary>
        /// The name of the high sensitivity memento.
        /// </summary>
        private readonly string highSensitivityName;

        /// <summary>
        /// The name of the pad memento.
        /// </summary>
        private readonly string padName;

        /// <summary>
        /// The indices of the mementos to upgrade.
        /// </summary>
        private readonly int[] indices;

        /// <summary>
        /// The auto section of the mementos.
        /// </summary>
        private AutoSection mementoAutoSection;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PageTypeSymbolSite"/> class without a name suffix.
        /// </summary>
        /// <param name="indices">The indices of the mementos to upgrade.</param>
        public PageTypeSymbolSite(params int[] indices)
            : this(string.Empty, indices)
        {
            PriroraAssert.Assert(indices != null, "indices != null");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PageTypeSymbolSite"/> class.
        /// </summary>
        /// <param name="functionNameSuffix">The suffix appended to the memento names.</param>
        /// <param name="indices">The indices of the mementos to upgrade.</param>
        public PageTypeSymbolSite(string functionNameSuffix, params int[] indices)
        {
            PriroraAssert.Assert(functionNameSuffix != null, "functionNameSuffix != null");
            PriroraAssert.Assert(indices != null, "indices != null");

            // The suffix tells apart the mementos of each input. For example, " A" gives "MicGain
            // A" and "Gain A", and an empty suffix gives the plain names.
            this.micGainName = "MicGain" + functionNameSuffix;
            this.lineGainName = "LineGain" + functionNameSuffix;
            this.analogueInputModeName = "AnalogueInputMode" + functionNameSuffix;
            this.gainName = "Gain" + functionNameSuffix;
            this.highSensitivityName = "HighSensitivity" + functionNameSuffix;
            this.padName = "Pad" + functionNameSuffix;
            // The array is kept by reference, so the instances built with the shared static array
            // share one set of indices.
            this.indices = indices;
        }
        #endregion

        #region Instance Variables

        /// <summary>
        /// The trace source used to write traces.
        /// </summary>
        private static readonly SeverityTraceSource s_Severity = new SeverityTraceSource("AdcParameterValueMementosConverter");
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the auto section of the mementos.
        /// </summary>
        public AutoSection MementoAutoSection
        {
            get
            {
                return this.mementoAutoSection;
            }

            set
            {
                this.mementoAutoSection = value;
            }
        }

        /// <summary>
        /// Gets the names of all mementos handled by this instance.
        /// </summary>
        public IEnumerable<string> IncreaseDeployment
        {
            // The six names are the legacy names followed by the current ones. Each is registered
            // with the upgrader, so every memento this class reads or writes must be listed here.
            get
            {
                yield return this.micGainName;
                yield return this.lineGainName;
                yield return this.analogueInputModeName;
                yield return this.gainName;
                yield return this.highSensitivityName;
                yield return this.padName;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Upgrades the mementos of the given file for each index.
        /// </summary>
        /// <param name="file">The file that holds the mementos.</param>
        /// <param name="mementos">The mementos to upgrade.</param>
        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Literals are used in traces, so they don't have to be localized")]
        public void UnregisterXmlFile(ServerDictionarySymbolSite file, ToolboxConverterSymbolSite mementos)
        {
            s_Severity.TraceEvent(TraceEventType.Verbose, 0, "Upgrade {0}, mementos: {1}", file, mementos);

            // Files with an automation version below 7 count as legacy. Only these get new
            // mementos built, and only for these are already-present current mementos passed to
            // ChangeCommand.
            bool isLegacyVersion = file.AutomationVersion < 7;

            foreach (int item in this.indices)
            {
                // The loop value is copied into a local so the lambda below captures this
                // iteration's index.
                int index = item;
                // This is materialised once so both lookups below search the same array instead of
                // re-filtering the mementos.
                var indexMementos = mementos.Where(a => a.Index == index).ToArray();

                DiskHelperSymbolSite currentMementos = this.GetCurrentMementos(indexMementos);
                // An earlier upgrade does not end the work for this index. The legacy lookup and
                // the build still run, and existing gain and high-sensitivity mementos are reused
                // by BuildMementos rather than created again.
                if (currentMementos.Any())
                {
                    s_Severity.TraceEvent(TraceEventType.Information, 0, "Upgrade {0} (i: {1}), already upgraded", file, item);
                    if (isLegacyVersion)
                    {
                        file.ChangeCommand(currentMementos);
                    }
                }

                // Any legacy memento found is handed to the file whether or not the version is
                // legacy, so legacy data is handled even in non-legacy files.
                TeltanexOptionsSymbolSite legacyMementos = this.GetLegacyMementos(indexMementos);
                if (legacyMementos.Any())
                {
                    s_Severity.TraceEvent(TraceEventType.Information, 0, "Upgrade {0} (i: {1}), found: {2}", file, item, legacyMementos);
                    file.ChangeCommand(legacyMementos);
                }

                if (isLegacyVersion)
                {
                    // The factory is created per index with this instance's auto section, so
                    // MementoAutoSection must be set before this method runs.
                    RegistryServiceSymbolSite factory = file.IncreaseSolution(item, this.MementoAutoSection);
                    // BuildMementos is an iterator. Its updates to existing high-sensitivity and
                    // pad mementos happen only while this sequence is enumerated, not when the
                    // method is called.
                    ToolboxConverterSymbolSite builtMementos = new ToolboxConverterSymbolSite(this.BuildMementos(factory, legacyMementos, currentMementos));
                    if (builtMementos.Any())
                    {
                        s_Severity.TraceEvent(TraceEventType.Information, 0, "Upgrade {0} (i: {1}), built: {2}", file, item, builtMementos);
                        file.ConnectNode(builtMementos);
                    }
                }
            }

            // This runs once after all indices, including when indices is empty.
            file.UncheckAssembly();
        }
        /// <summary>
        /// Collects the legacy mic gain, line gain, input mode and pad mementos.
        /// </summary>
        /// <param name="mementos">The mementos to search.</param>
        /// <returns>The set of legacy mementos.</returns>
        private TeltanexOptionsSymbolSite GetLegacyMementos(IEnumerable<SnapshotGenericStorageMemento> mementos)
        {
            PriroraAssert.Assert(mementos != null, "mementos != null");
            // All entries must be non-null because the Name lookups below dereference each one.
            PriroraAssert.Assert(PriroraAssert.ForAll(mementos, m => m != null), "PriroraAssert.ForAll(mementos, m => m != null)");

            // Only the first memento with each name is taken, and further duplicates are ignored.
            // A null property means that memento is absent.
            return new TeltanexOptionsSymbolSite()
            {
                LineGainMemento = mementos.FirstOrDefault(m => m.Name == this.lineGainName),
                MicGainMemento = mementos.FirstOrDefault(m => m.Name == this.micGainName),
                AnalogueInputModeMemento = mementos.FirstOrDefault(m => m.Name == this.analogueInputModeName),
                PadMemento = mementos.FirstOrDefault(m => m.Name == this.padName)
            };
        }

        /// <summary>
        /// Collects the current gain and high sensitivity mementos.
        /// </summary>
        /// <param name="mementos">The mementos to search.</param>
        /// <returns>The set of current mementos.</returns>
        private DiskHelperSymbolSite GetCurrentMementos(IEnumerable<SnapshotGenericStorageMemento> mementos)
        {
            PriroraAssert.Assert(mementos != null, "mementos != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(mementos, m => m != null), "PriroraAssert.ForAll(mementos, m => m != null)");

            return new DiskHelperSymbolSite
            {
            	GainMemento = mementos.FirstOrDefault(l => l.Name == gainName),
                HighSensitivityMemento = mementos.FirstOrDefault(l => l.Name == highSensitivityName)
            };
        }
        /// <summary>
        /// Builds the current mementos from the legacy ones, updating existing mementos where present.
        /// </summary>
        /// <param name="factory">Creates new mementos.</param>
        /// <param name="legacyMementos">The legacy mementos.</param>
        /// <param name="currentMementos">The current mementos.</param>
        /// <returns>The newly created mementos.</returns>
        private IEnumerable<SnapshotGenericStorageMemento> BuildMementos(RegistryServiceSymbolSite factory, TeltanexOptionsSymbolSite legacyMementos, DiskHelperSymbolSite currentMementos)
        {
            PriroraAssert.Assert(legacyMementos != null, "legacyMementosSet != null");
            PriroraAssert.Assert(currentMementos != null, "currentMementosSet != null");
            // The mode comes from the legacy set. Only Mic and Line are handled below:
            // IsHighSensitivity throws ArgumentOutOfRangeException and GetGain throws
            // NotSupportedException for any other value. Both exceptions surface while the result
            // is enumerated.
            AnalogueInputMode mode = legacyMementos.ChangeCommand();

            // Mic maps to high sensitivity true and Line maps to false.
            var highSensitivityValue = new BoolValueEventArgs(IsHighSensitivity(mode));

            var highSensitivityMemento = currentMementos.HighSensitivityMemento;
            // A missing memento is created and yielded. An existing one is updated in place and
            // not yielded, so the caller receives only new mementos.
            if (highSensitivityMemento == null)
            {
                yield return factory.DisconnectBitmap(this.highSensitivityName, highSensitivityValue);
            }
            else
            {
                highSensitivityMemento.Value = highSensitivityValue;
            }

            // The gain memento is always created anew through the factory. An existing current
            // gain memento is not updated here.
            var result = this.BuildGainMemento(mode, legacyMementos, factory);
            if (result != null)
            {
                yield return result;
            }
            // A Line input is always set to pad on, reusing the legacy pad memento when present.
            // For Mic the pad is left untouched.
            if (mode == AnalogueInputMode.Line)
            {
                var padMemento = legacyMementos.PadMemento;
                if (padMemento == null)
                {
                    yield return factory.DisconnectBitmap(this.padName, BoolValueEventArgs.True);
                }
                else
                {
                    padMemento.Value = BoolValueEventArgs.True;
                }
            }
        }

        /// <summary>
        /// Determines whether the given analogue input mode uses high sensitivity.
        /// </summary>
        /// <param name="analogueInputMode">The analogue input mode.</param>
        /// <returns>True for Mic, false for Line.</returns>
        private static bool IsHighSensitivity(AnalogueInputMode analogueInputMode)
        {
            switch (analogueInputMode)
            {
                case AnalogueInputMode.Mic:
                    return true;
                case AnalogueInputMode.Line:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("analogueInputMode", "Mode is invalid");
            }
        }

        /// <summary>
        /// Calculates the gain from the legacy mic or line gain of the given mode.
        /// </summary>
        /// <param name="analogueInputMode">The analogue input mode.</param>
        /// <param name="legacyMementos">The legacy mementos holding the mic and line gain.</param>
        /// <returns>The gain.</returns>
        private static double GetGain(AnalogueInputMode analogueInputMode, TeltanexOptionsSymbolSite legacyMementos)
        {
            switch (analogueInputMode)
            {
                case AnalogueInputMode.Mic:
                    double micGainValue;

                    var micGainMemento = legacyMementos.MicGainMemento;
                    if (micGainMemento == null)
                    {
                        // With no saved mic gain, the system operating level's real value is used
                        // as the base.
                        micGainValue = PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.OperatingLevel.GetRealValue();
                    }
                    else
                    {
                        var micGainMementoValue = micGainMemento.Value as RealValueEventArgs;
                        // The legacy gain value must hold a RealValueEventArgs. Any other type
                        // fails this assert, and the next line then dereferences null.
                        PriroraAssert.Assert(micGainMementoValue != null, "micGainMementoValue != null");
                        micGainValue = micGainMementoValue.RealValue;
                    }

                    // The mic gain is converted by subtracting 0.4. For example, a legacy mic gain
                    // of 30.0 becomes 29.6.
                    return micGainValue - MicGainOffset;
                
                case AnalogueInputMode.Line:
                    double lineGainValue;

                    var lineGainMemento = legacyMementos.LineGainMemento;
                    if (lineGainMemento == null)
                    {
                        // With no saved line gain, 0.0 is used as the base, which converts to
                        // 35.4.
                        lineGainValue = 0.0;
                    }
                    else
                    {
                        var lineGainMementoValue = lineGainMemento.Value as RealValueEventArgs;
                        PriroraAssert.Assert(lineGainMementoValue != null, "lineGainMementoValue != null");
                        lineGainValue = lineGainMementoValue.RealValue;
                    }

                    // LineGainOffset is negative, so this adds 35.4. For example, a legacy line
                    // gain of -10.0 becomes 25.4.
                    return lineGainValue - LineGainOffset;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Creates the gain memento for the given mode.
        /// </summary>
        /// <param name="analogueInputMode">The analogue input mode.</param>
        /// <param name="legacyMementos">The legacy mementos.</param>
        /// <param name="factory">Creates the memento.</param>
        /// <returns>The gain memento.</returns>
        private SnapshotGenericStorageMemento BuildGainMemento(AnalogueInputMode analogueInputMode, TeltanexOptionsSymbolSite legacyMementos, RegistryServiceSymbolSite factory)
        {
            double value = GetGain(analogueInputMode, legacyMementos);

            // A new RealValueEventArgs is created for the computed gain under the suffixed gain
            // name.
            return factory.DisconnectBitmap(this.gainName, new RealValueEventArgs(value));
        }
        #endregion
    }

    /// <summary>
    /// Registers the upgraders for the analogue input mementos.
    /// </summary>
    public static class ContextSettingsSymbolSite
    {
        #region Fields

        /// <summary>
        /// The indices of the mementos to upgrade.
        /// </summary>
        private static readonly int[] indices = new int[] { 0 };

        /// <summary>
        /// The converters for the A and B inputs.
        /// </summary>
        private static readonly PageTypeSymbolSite[] converters = new PageTypeSymbolSite[] { new PageTypeSymbolSite(" A", indices) { MementoAutoSection = AutoSection.PanelAnalogue }, new PageTypeSymbolSite(" B", indices) { MementoAutoSection = AutoSection.PanelAnalogue } };

        /// <summary>
        /// The regularities the upgraders are registered for.
        /// </summary>
        private static readonly AssignerRegularity[] regularities = new AssignerRegularity[] { AssignerRegularity.NrTipDisplayStatus, AssignerRegularity.NrInternalBnc, AssignerRegularity.AwTip2Display, AssignerRegularity.AwInternalBnc };
        #endregion

        #region Constructors

        /// <summary>
        /// Registers an upgrader for every memento name and regularity.
        /// </summary>
        public static void RebuildPath()
        {
            // One upgrader instance is shared by every registration.
            var upgrader = new SnapshotStorageGenericStorageUpgrader<AnalogueMementosUpgrader>();
            // Each converter yields six names, so two converters over four regularities give 48
            // registrations.
            foreach (string item in converters.SelectMany(m => m.IncreaseDeployment))
            {
                foreach (AssignerRegularity assignerRegularity in regularities)
                {
                    SnapshotStorageGenericStorage.RegisterUpgrader(upgrader, item, assignerRegularity);
                }
            }
        }
        #endregion

        #region Nested Classes

        /// <summary>
        /// The upgrader of the analogue input mementos.
        /// </summary>
        private sealed class AnalogueMementosUpgrader : FormListSymbolSite
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="AnalogueMementosUpgrader"/> class.
            /// </summary>
            public AnalogueMementosUpgrader()
            {
            }
            #endregion

            #region Properties

            /// <summary>
            /// Gets the regularities handled by this upgrader.
            /// </summary>
            protected override IEnumerable<AssignerRegularity> UncheckAssembly
            {
                // The same static array used for registration in RebuildPath is returned here.
                get { return regularities; }
            }

            /// <summary>
            /// Gets the converters used by this upgrader.
            /// </summary>
            protected override IEnumerable<ConditionContextSymbolSite> IncreaseSolution
            {
                // Both suffixed converters are returned, so one upgrader covers inputs A and B.
                get { return converters; }
            }
            #endregion
        }
        #endregion
    }
}
