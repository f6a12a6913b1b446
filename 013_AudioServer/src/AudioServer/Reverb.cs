/*
 * Builds a reverb block. StreamManager creates and registers eight parameter functions, gives each
 * a reference to itself, adds an input switch and a reset function, and subscribes to sample-rate
 * changes. A ReverbProcess is allocated in DisposeMenu and freed in SaveFunction. In between, each
 * parameter's UpdateHardware lands in one StreamManager method that takes the cancelList lock,
 * reads the value, converts it, writes it to the processor and traces it. PageType follows the
 * same pattern for room size, and StreamType is a boolean switch that reports to a
 * ToolbarCollection instead.
 */
namespace AudioServer
{
    using System;
    using System.Diagnostics;
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.SettingsViewer;

    internal class StreamManager : OptionsDesigner
    {
        /// <summary>
        /// One static trace source for every block; each update method logs at Verbose level with
        /// Regularity and Regular, which tell the blocks apart.
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("ReverbBlock");
        /// <summary>
        /// Holds the last index given to UncheckFunction, whether or not a processor exists at the
        /// time.
        /// </summary>
        private uint pathAvailableAndreasonCount;
        /// <summary>
        /// Each parameter field is the same instance passed to StoreFunction, so the update methods
        /// read the live value of the function that called them.
        /// </summary>
        private readonly PageType rootSyncObjectAndreasonCount;
        private readonly ActivatorInfo generatorHeaderAndreasonCount;
        private readonly ActivatorHelper optionsTokenAndreasonCount;
        private readonly ContextSite nodeID;
        private readonly ToolboxQueue keywordsPositionAndreasonCount;
        private readonly AspectEditor childPropStoreAndreasonCount;
        private readonly PaneLoader childUrlAndreasonCount;
        private readonly ActivatorToken activeColorAndreasonCount;

        /// <summary>
        /// Each child receives this block's AssignerRegularity as its third argument and 0 as its
        /// fourth, so all eight share one regularity.
        /// </summary>
        public StreamManager(AssignerRegularity nameToken, int reasonCount, AutoSection syncObjectLength,
                   LedColourType activeKeywords = LedColourType.Blue)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords)
        {
            // The assignment inside the call both keeps the field and registers the function; the
            // string becomes the knob's name.
            StoreFunction(rootSyncObjectAndreasonCount = new PageType("ReverbRoomSize", reasonCount, nameToken, 0, this));
            StoreFunction(generatorHeaderAndreasonCount = new ActivatorInfo("ReverbDamp", reasonCount, nameToken, 0, this));
            StoreFunction(optionsTokenAndreasonCount = new ActivatorHelper("ReverbDryWet", reasonCount, nameToken, 0, this));
            StoreFunction(nodeID = new ContextSite("ReverbInputGain", reasonCount, nameToken, 0, this));
            StoreFunction(keywordsPositionAndreasonCount = new ToolboxQueue("ReverbOutputGain", reasonCount, nameToken, 0, this));
            StoreFunction(childPropStoreAndreasonCount = new AspectEditor("ReverbHPFFreq", reasonCount, nameToken, 0, this));
            StoreFunction(childUrlAndreasonCount = new PaneLoader("ReverbLPFFreq", reasonCount, nameToken, 0, this));
            StoreFunction(activeColorAndreasonCount = new ActivatorToken("ReverbPreDelay", reasonCount, nameToken, 0, this));
            SelectDrive("ReverbIn", true, PathLoader.OptionsHelper.reasonCount,
                  PRIRORA.DisplayUtils.StandardLegends.FxInLegends);

            AddResetFunction("ReverbReset");

            // The handler reruns only the three conversions that use the sample rate; damp,
            // dry/wet, room size and both gains do not depend on it.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += EnableFile;
        }

        /// <summary>
        /// The as cast yields null before allocation and also when messageList holds another type;
        /// every update method tests for that null.
        /// </summary>
        private ReverbProcess ToggleDomain
        {
            get { return messageList as ReverbProcess; }
            set { messageList = value; }
        }

        private void EditToolbar()
        {
        }

        /// <summary>
        /// Recomputes LPF, HPF and pre-delay for the new rate; each writes its own property, so
        /// their order does not matter.
        /// </summary>
        private void EnableFile(object nameToken, EventArgs reasonCount)
        {
            DeployNetwork();
            FormatControl();
            EnableProcess();
        }

        protected override void DisposeMenu()
        {
            // The cancelList lock keeps allocation from overlapping SaveFunction or any update
            // method, all of which take the same lock.
            lock (cancelList)
            {
                ToggleDomain = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Reverbs.Allocate();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // The null test makes a repeat call, or a call before allocation, skip Free;
                // clearing the reference turns later updates into no-ops.
                if (ToggleDomain != null)
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Reverbs.Free(ToggleDomain);
                ToggleDomain = null;
            }
        }

        public void UnregisterPartition()
        {
            lock (cancelList)
            {
                if (ToggleDomain != null)
                {
                    // Damp is written raw, so the DSP sees the knob's 0 to 100 range.
                    double o = generatorHeaderAndreasonCount.CurrentRealValue.RealValue;
                    ToggleDomain.DampLevel = o;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateDamp() called for \"{0} {1}\". Written value {2}",
                            Regularity, Regular, o);
                }
            }
        }
        public void UnregisterPage()
        {
            lock (cancelList)
            {
                if (ToggleDomain != null)
                {
                    // Percent to fraction: 100 gives 1.0 and 50 gives 0.5.
                    double o = optionsTokenAndreasonCount.CurrentRealValue.RealValue * 0.01;
                    ToggleDomain.DryWet = o;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateDryWet() called for \"{0} {1}\". Written value {2}",
                            Regularity, Regular, o);
                }
            }
        }
        public void ShowResource()
        {
            lock (cancelList)
            {
                if (ToggleDomain != null)
                {
                    // Room size is also written raw from PageType's 0 to 100 range.
                    double o = rootSyncObjectAndreasonCount.CurrentRealValue.RealValue;
                    ToggleDomain.RoomSize = o;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateRoomSize() called for \"{0} {1}\". Written value {2}",
                            Regularity, Regular, o);
                }
            }
        }
        public void ReduceFunction()
        {
            lock (cancelList)
            {
                if (ToggleDomain != null)
                {
                    // The knob holds dB, and only the DBToGain result reaches the processor and
                    // the trace.
                    double o = PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockUtils.DBToGain(nodeID.CurrentRealValue.RealValue);
                    ToggleDomain.InputGain = o;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateInputGain() called for \"{0} {1}\". Written value {2}",
                             Regularity, Regular, o);
                }
            }
        }
        public void DisposeMemory()
        {
            lock (cancelList)
            {
                if (ToggleDomain != null)
                {
                    // Same dB conversion as the input gain, applied to the output-gain knob.
                    double o = PRIRORA.AudioServer.Common.ProcessingBlockLib.ProcessingBlockUtils.DBToGain(keywordsPositionAndreasonCount.CurrentRealValue.RealValue);
                    ToggleDomain.OutputGain = o;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateOutputGain() called for \"{0} {1}\". Written value {2}",
                             Regularity, Regular, o);
                }
            }
        }

        public void FormatControl()
        {
            lock (cancelList)
            {
                if (ToggleDomain != null)
                {
                    double o = childPropStoreAndreasonCount.CurrentRealValue.RealValue;
                    // Frequency per sample in radians: 2π·f/rate, so 500 Hz at 48000 gives about
                    // 0.0654.
                    double q = 2.0 * Math.PI * o / TestProcess();
                    ToggleDomain.HPFFreqW0 = q;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateHPFFreq() called for \"{0} {1}\". GUI value {2}, written DSP value {3}",
                            Regularity, Regular, o, q);
                }
            }
        }
        public void DeployNetwork()
        {
            lock (cancelList)
            {
                if (ToggleDomain != null)
                {
                    double o = childUrlAndreasonCount.CurrentRealValue.RealValue;
                    // Same formula as the HPF, so 1000 Hz at 44100 gives about 0.1425.
                    double q = 2.0 * Math.PI * o / TestProcess();
                    ToggleDomain.LPFFreqW0 = q;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateLPFFreq() called for \"{0} {1}\". GUI value {2}, written DSP value {3}",
                            Regularity, Regular, o, q);
                }
            }
        }

        /// <summary>
        /// The rate is read on each call, not cached, so every conversion uses the rate current at
        /// that moment.
        /// </summary>
        protected double TestProcess() => SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();

        public void EnableProcess()
        {
            lock (cancelList)
            {
                if (ToggleDomain != null)
                {
                    // The value is treated as milliseconds and turned into a truncated sample
                    // count: 160 at 48000 gives 7680, and 1 at 44100 gives 44.1, written as 44.
                    int o = (int)(activeColorAndreasonCount.CurrentRealValue.RealValue / 1000 * TestProcess());
                    ToggleDomain.PreDelay = o;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdatePreDelay() called for \"{0} {1}\". Written value {2}",
                        Regularity, Regular, o);
                }
            }
        }

        public override void UncheckFunction(uint nameToken)
        {
            // Stored before the lock and the null test, so the index is recorded even when no
            // processor is allocated.
            pathAvailableAndreasonCount = nameToken;

            lock (cancelList)
            {
                if (ToggleDomain != null)
                {
                    ToggleDomain.FormatIndex = pathAvailableAndreasonCount;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "SetFormatIndex() called for \"{0} {1}\". Written DSP value FormatIndex={2}",
                            Regularity, Regular, pathAvailableAndreasonCount);
                }
            }
        }
    }
    /// <summary>
    /// Room-size percent knob from 0 to 100, default 50; UpdateHardware calls ShowResource, which
    /// writes RoomSize unscaled.
    /// </summary>
    internal class PageType : RealGenericFunction
    {
        static readonly RealValueEventArgs optionsToken =
            new RealValueEventArgs(50.0);

        private StreamManager activeColor;

        public PageType(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, StreamManager activeNames)
            : base(optionsToken, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            activeColor = activeNames;

            SetFunctions(
            new KnobGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, DisplayAs.DisplayAsPercent,
                              PRIRORA.DisplayUtils.StandardLegends.ReverbSizeLegends, this,
                              false, ScaleType.Linear),
                              new OffsetRealSnapshotStorageGenericStorage(this, activeNames.AutoSection),
                              new OffsetRelativeMasterSlaveGenericGrouping(this)
            );
        }
        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Update the hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            activeColor.ShowResource();
        }
    }

    /// <summary>
    /// Boolean switch defaulting to false with the single label "Pk", backed by plain snapshot
    /// storage and link-to-master grouping; changes reach the ToolbarCollection owner.
    /// </summary>
    internal class StreamType : BoolGenericFunction
    {
        private readonly ToolbarCollection valuesToken;
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

        public StreamType(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords,
            ToolbarCollection activeNames)
            : base(windowCount, false)
        {
            // nextUri is declared below but is static, so it is initialized before any constructor
            // runs and is not null here.
            SetFunctions(
                new SwitchGenericAssignerFunction(nameToken, syncObjectLength, reasonCount, activeKeywords, nextUri, this),
                new SnapshotStorageGenericStorage(this, activeNames.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
                );

            // Unlike the real-valued functions, which store their owner before SetFunctions, this
            // class stores it afterwards.
            this.valuesToken = activeNames;
        }

        private static readonly string[] nextUri = { "Pk"};

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Update the hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            // Logs CurrentBoolValue through ToolbarCollection's static trace source, then calls
            // the owner's PublishIcon without passing the value.
            ToolbarCollection.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "RtaPeakModeFunction: Update Hardware called with value {0}", CurrentBoolValue);
            valuesToken.PublishIcon();
        }
    }
}
