/*
 * Builds a delay block for one of three block types. The type picks the name prefix of every
 * function it registers and the DSP engine pool its delay process is allocated from and freed to.
 * The constructor registers a delay-length function, a mode function, increment and decrement
 * triggers wired to the length function, an input drive, a reset and three mode switch groups. It
 * then sets the length display for the current mode and pushes the current length to the process.
 * Every access to the process runs under the cancelList lock, and a units-system change re-runs
 * the display setup for the two modes that depend on it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Specialisations;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System.Collections.Generic;
using System;

namespace AudioServer
{
    internal class TeltanexCollection : BitmapSettings
    {
        /// <summary>
        /// Shared trace source for PrintAction and CloseDrive. Inside the constructor and
        /// ChangeMethod, parameters with the same name hide this field.
        /// </summary>
        public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("DelayProcessingBlock");

        /// <summary>
        /// Fixed at construction. It selects the name prefix, the allocation pool and the
        /// BuildActivator size.
        /// </summary>
        private readonly DelayProcessingBlockType currentVariable;

        /// <summary>
        /// A constant chosen by block type: Path gives 48000 * 2 * 2 = 192000,
        /// EffectsRackShortBasic gives 96000, EffectsRackLongBasic gives 960000, and any other type
        /// gives 0.
        /// </summary>
        public int BuildActivator
        {
            get
            {
                switch (currentVariable)
                {
                    case DelayProcessingBlockType.Path:
                        return 48000 * 2 * 2;
                    case DelayProcessingBlockType.EffectsRackShortBasic:
                        return 48000 * 2;
                    case DelayProcessingBlockType.EffectsRackLongBasic:
                        return 48000 * 20;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// The delay length. PrintAction writes its CurrentIntValue into DelaySamples, and its
        /// ShowMethod and TestDomain are the Inc and Dec actions.
        /// </summary>
        private readonly DelayLengthFunction rootLog;

        /// <summary>
        /// The mode function. Its current DelayMode drives CloseDrive and the filter in
        /// ChangeMethod.
        /// </summary>
        private readonly ToolbarSerializer lockID;

        /// <summary>
        /// The lists and dictionaries come in pairs (managerCount/childGenerator,
        /// queryID/parentHandler, syncObjectMap/uriCollection), one pair for each EnumToSwitch in
        /// the constructor. The list holds the modes that switch covers, and the dictionary maps
        /// each of those modes to LedValueEventArgs.On. The distance pair covers only samples,
        /// milliseconds and small distance.
        /// </summary>
        private static readonly List<DelayMode> managerCount = new List<DelayMode> {
            DelayMode.DelayInSamples,
            DelayMode.DelayInMilliseconds,
            DelayMode.DelayInDistance,
            DelayMode.DelayInSmallDistance,
            DelayMode.DelayInFrames,
            DelayMode.DelayInSeconds
        };

        private static readonly Dictionary<DelayMode, LedValueEventArgs> childGenerator = new Dictionary<DelayMode, LedValueEventArgs> {
            { DelayMode.DelayInSamples, LedValueEventArgs.On },
            { DelayMode.DelayInMilliseconds, LedValueEventArgs.On },
            { DelayMode.DelayInDistance, LedValueEventArgs.On },
            { DelayMode.DelayInSmallDistance, LedValueEventArgs.On },
            { DelayMode.DelayInFrames, LedValueEventArgs.On },
            { DelayMode.DelayInSeconds, LedValueEventArgs.On }
        };

        private static readonly List<DelayMode> queryID = new List<DelayMode> {
            DelayMode.DelayInSamples,
            DelayMode.DelayInMilliseconds,
            DelayMode.DelayInSmallDistance
        };

        private static readonly Dictionary<DelayMode, LedValueEventArgs> parentHandler = new Dictionary<DelayMode, LedValueEventArgs> {
            { DelayMode.DelayInSamples, LedValueEventArgs.On },
            { DelayMode.DelayInMilliseconds, LedValueEventArgs.On },
            { DelayMode.DelayInSmallDistance, LedValueEventArgs.On }
        };

        private static readonly List<DelayMode> syncObjectMap = new List<DelayMode> {
            DelayMode.DelayInSamples,
            DelayMode.DelayInMilliseconds,
            DelayMode.DelayInDistance,
            DelayMode.DelayInSmallDistance,
            DelayMode.DelayInFrames,
            DelayMode.DelayInSeconds
        };

        private static readonly Dictionary<DelayMode, LedValueEventArgs> uriCollection = new Dictionary<DelayMode, LedValueEventArgs> {
            { DelayMode.DelayInSamples, LedValueEventArgs.On },
            { DelayMode.DelayInMilliseconds, LedValueEventArgs.On },
            { DelayMode.DelayInDistance, LedValueEventArgs.On },
            { DelayMode.DelayInSmallDistance, LedValueEventArgs.On },
            { DelayMode.DelayInFrames, LedValueEventArgs.On },
            { DelayMode.DelayInSeconds, LedValueEventArgs.On }
        };

        /// <summary>
        /// The value CloseDrive passes to SearchPage for each mode. Each entry is a base figure
        /// divided by 10, for example 48000 / 10.0 = 4800.0 for samples and 23.976 / 10.0 = 2.3976
        /// for frames.
        /// </summary>
        private static readonly Dictionary<DelayMode, double> childCaption = new Dictionary<DelayMode, double> {
            { DelayMode.DelayInSamples, 48000 / 10.0 },
            { DelayMode.DelayInMilliseconds, 48000 / 10.0 },
            { DelayMode.DelayInDistance, 280.0 / 10.0 },
            { DelayMode.DelayInSmallDistance, 914.0 / 10.0 },
            { DelayMode.DelayInFrames, 23.976 / 10.0 },
            { DelayMode.DelayInSeconds, 48000 / 10.0 }
        };

        public TeltanexCollection(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength, bool activeKeywords, DelayProcessingBlockType activeNames, LedColourType colorEnabled = LedColourType.Orange)
            : base(nameToken, reasonCount, syncObjectLength, colorEnabled)
        {  
            // Assigned first because the prefix switch below reads it.
            currentVariable = activeNames;

            string prefix;

            // For an unknown type the assert fires and the prefix stays empty, so the functions
            // are registered under bare names such as "Mode", "Inc" and "Reset".
            switch (currentVariable)
            {
                case DelayProcessingBlockType.Path:
                    prefix = "Delay";
                    break;
                case DelayProcessingBlockType.EffectsRackShortBasic:
                    prefix = "ShortBasicDelay";
                    break;
                case DelayProcessingBlockType.EffectsRackLongBasic:
                    prefix = "LongBasicDelay";
                    break;
                default:
                    prefix = string.Empty;
                    PriroraAssert.Assert(false, "Unknown block type");
                    break;
            }

            // Assigning inside the call keeps references to both functions. The Inc and Dec
            // triggers need rootLog, and CloseDrive reads lockID, so these two must be stored
            // before those lines run.
            StoreFunction(rootLog = new DelayLengthFunction(prefix, nameToken, reasonCount, 0, this));
            StoreFunction(lockID = new ToolbarSerializer(prefix + "Mode", nameToken, reasonCount, 0, this));

            StoreFunction(new LedEventTriggerSwitchGenericFunction(prefix + "Inc", nameToken, reasonCount, 0, new[] { "+" , "Delay +" }, rootLog.ShowMethod));
            StoreFunction(new LedEventTriggerSwitchGenericFunction(prefix + "Dec", nameToken, reasonCount, 0, new[] { "-" , "Delay -" }, rootLog.TestDomain));

            // Path blocks pass null legends here, while both effects-rack types pass
            // StandardLegends.FxInLegends.
            SelectDrive(prefix + "In", activeKeywords, PathLoader.OptionsHelper.reasonCount, currentVariable == DelayProcessingBlockType.Path ? null : StandardLegends.FxInLegends);

            AddResetFunction(prefix + "Reset");

            // All three switches are bound to the same "<prefix>Mode" function. Each has its own
            // switch name (ModeTime, ModeDistance, ModeAll) and its own mode list and LED map.
            new EnumToSwitch<DelayMode>(prefix + "Mode", nameToken, reasonCount, 0, prefix + "ModeTime", new[] { "Time" }, managerCount, childGenerator, allowSwitchOnOff: true);
            new EnumToSwitch<DelayMode>(prefix + "Mode", nameToken, reasonCount, 0, prefix + "ModeDistance", new[] { "Dist", "Distance" }, queryID, parentHandler, allowSwitchOnOff: true);
            new EnumToSwitch<DelayMode>(prefix + "Mode", nameToken, reasonCount, 0, prefix + "ModeAll", new[] { "DlyM" }, syncObjectMap, uriCollection, allowSwitchOnOff: true);

            // Runs once at construction so the length display matches the initial mode;
            // PrintAction then does nothing unless a process is already set.
            CloseDrive();

            PrintAction();

            // From here on, any units-system change calls ChangeMethod.
            SystemSettingsViewer.TheSettingsViewer.CurrentUnitsSystem.ValueChanged += ChangeMethod;
        }

        /// <summary>
        /// A typed view of the inherited messageList. The getter returns null when the stored
        /// object is not a DelayProcess.
        /// </summary>
        private PRIRORA.AudioEngineLib.DelayProcess ClearDialog
        {
            get { return messageList as DelayProcess; }
            set { messageList = value; }
        }

        private void EditToolbar()
        {

        }

        protected override void DisposeMenu()
        {
            // Allocates from the pool that matches the block type: Path uses LongDelays, and the
            // two effects-rack types use their own basic pools. For any other type ClearDialog is
            // left as it was.
            lock (cancelList)
            {
                switch (currentVariable)
                {
                    case DelayProcessingBlockType.Path:
                        ClearDialog = DspEngine.AddCommand.LongDelays.Allocate();
                        break;
                    case DelayProcessingBlockType.EffectsRackShortBasic:
                        ClearDialog = DspEngine.AddCommand.ShortBasicDelays.Allocate();
                        break;
                    case DelayProcessingBlockType.EffectsRackLongBasic:
                        ClearDialog = DspEngine.AddCommand.LongBasicDelays.Allocate();
                        break;
                }
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (ClearDialog != null)
                {
                    // A process goes back only to the pool for this block type, and only if its
                    // runtime type matches that pool. ClearDialog is cleared afterwards in every
                    // case.
                    if (currentVariable == DelayProcessingBlockType.Path && ClearDialog is LongDelayProcess)
                        DspEngine.AddCommand.LongDelays.Free(ClearDialog as LongDelayProcess);
                    else if (currentVariable == DelayProcessingBlockType.EffectsRackShortBasic && ClearDialog is ShortBasicDelayProcess)
                        DspEngine.AddCommand.ShortBasicDelays.Free(ClearDialog as ShortBasicDelayProcess);
                    else if (currentVariable == DelayProcessingBlockType.EffectsRackLongBasic && ClearDialog is LongBasicDelayProcess)
                        DspEngine.AddCommand.LongBasicDelays.Free(ClearDialog as LongBasicDelayProcess);
                }

                ClearDialog = null;
            }
        }

        public void PrintAction()
        {
            lock (cancelList)
            {
                if (ClearDialog != null)
                {
                    // The int length is cast straight to uint, so the range of the length function
                    // decides what the process receives.
                    int delay = rootLog.CurrentIntValue;

                    ClearDialog.DelaySamples = (uint)delay;

                    nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Updated \"{0} {1}\" DSP Delay to {2} samples", Regularity, Regular, ClearDialog.DelaySamples);
                }
            }
        }

        public void CloseDrive()
        {
            DisplayUnits targetFormat;

            // Small distance and frames consult the current units system, which is why
            // ChangeMethod re-runs this method for those two modes only. As a trace,
            // DelayInMilliseconds gives millisecond units and gearing 4800.0.
            DelayMode currentMode = lockID.CurrentEnumValue.EnumValue;

            switch (currentMode)
            {
                case DelayMode.DelayInSamples: targetFormat = DisplayUnits.DisplayUnitsFrames; break;
                case DelayMode.DelayInMilliseconds: targetFormat = DisplayUnits.DisplayUnitsMilliseconds; break;
                case DelayMode.DelayInDistance: targetFormat = DisplayUnits.DisplayUnitsMeters; break;
                case DelayMode.DelayInSmallDistance: targetFormat = SystemSettingsViewer.TheSettingsViewer.CurrentUnitsSystem.GetValue() == UnitsSystem.Metric ? DisplayUnits.DisplayUnitsFeet : DisplayUnits.DisplayUnitsInches; break;
                case DelayMode.DelayInFrames: targetFormat = SystemSettingsViewer.TheSettingsViewer.CurrentUnitsSystem.GetValue() == UnitsSystem.Metric ? DisplayUnits.DisplayUnitsFrames : DisplayUnits.DisplayUnitsFrames; break;
                case DelayMode.DelayInSeconds: targetFormat = DisplayUnits.DisplayUnitsSeconds; break;
                // An unrecognised mode falls back to frame units and logs an error, but the method
                // still continues to apply a gearing value.
                default: targetFormat = DisplayUnits.DisplayUnitsFrames; nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DelayProcessingBlock asked to use unknown mode {0}", currentMode); break;
            }

            double rangeLimitjump;

            // Every mode in the tables above has an entry, so the 1.0 fallback and its error trace
            // only occur for modes outside them.
            if (!childCaption.TryGetValue(currentMode, out rangeLimitjump))
            {
                rangeLimitjump = 1.0;
                nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DelayProcessingBlock can't find knob gearing for mode {0}", currentMode);
            }

            rootLog.ExitMenuItem(targetFormat);
            rootLog.SearchPage(rangeLimitjump);
        }

        /// <summary>
        /// Both parameters are unused. Modes whose units do not depend on the units system are left
        /// alone.
        /// </summary>
        private void ChangeMethod(object nameToken, EventArgs reasonCount)
        {
            if (lockID.CurrentEnumValue.EnumValue == DelayMode.DelayInSmallDistance || lockID.CurrentEnumValue.EnumValue == DelayMode.DelayInFrames)
            {
                CloseDrive();
            }
        }
    }
}
