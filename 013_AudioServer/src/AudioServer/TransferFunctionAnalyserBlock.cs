/*
 * Connects a transfer-function analyser DSP process to the assigner functions that control it and
 * to the meters and graphs that display its results. The constructor creates every function, the
 * enum switches and the meter and graph functions. It also hooks sample-rate and format changes so
 * the legends and leg labels follow them. Each public Update method reads one function's current
 * value and writes it to the process while holding the Session lock, and does nothing while no
 * process is allocated. The same lock guards AddDsp and RemoveDsp. Reset requests and leg-label
 * formats also go from a master block to its slave blocks, and the block works out derived display
 * values itself.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    /// <summary>
    /// One block drives one allocated TfAnalyserProcess. Every field below is readonly, so all of
    /// them are set in the constructor.
    /// </summary>
    internal class TransferFunctionAnalyserBlock : ControlInfo, PackageStack
    {
        private readonly AspectStream playFunction;
        private readonly CommandOptions refSourceFunction;
        private readonly CommandOptions measSourceFunction;
        private readonly WindowLoader refThreshFunction;
        private readonly BuilderService refDelayFunction;
        private readonly EmulatorList aveModeFunction;
        private readonly CommandFactory irFftLenFunction;
        private readonly ConditionAttribute irDisplayFunction;
        private readonly NodeCollection irZoomFunction;
        private readonly ViewConverter irMeterCentreSampleFunction;
        private readonly ViewResolver tfAveLenFunction;
        private readonly ViewResolver irAveLenFunction;
        private readonly ReadonlyRealAssignerFunction cohBlankThreshFunction;
        /// <summary>
        /// Holds one entry per TfAnalyserProcess.MeterType value, in enum order.
        /// NotifyRefreshCached walks this list.
        /// </summary>
        private readonly List<GroupAwareMeterAssignerFunction> meterValueFunctions;
        /// <summary>
        /// Holds one entry per TfAnalyserProcess.GraphType value. NotifyRefreshCached walks this
        /// list.
        /// </summary>
        private readonly List<DriveConverter> graphFunctions;
        /// <summary>
        /// Points at the MagnitudeAndPhase graph entry of graphFunctions. It stays null if that
        /// graph type is never created.
        /// </summary>
        private readonly DriveConverter magnitudeGraphFunction;
        /// <summary>
        /// Filled by CreateEnumSwitches with one switch for each FFT length in
        /// CommandFactory.childData. UpdateFftLengthLegends uses these switches when it relabels
        /// them.
        /// </summary>
        private readonly Dictionary<TfAnalyserFftLength, AssignerFunction> fftLengthSwitchFunctions;
        private readonly FormOptions legLabelsFunction;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("TfAnalyserBlock");

        /// <summary>
        /// Read from the settings viewer on every access and never cached, so callers always get
        /// the rate in force at that moment.
        /// </summary>
        private static double SampleRate
        {
            get { return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate(); }
        }
        /// <summary>
        /// The `as` cast gives null when no process is allocated and also when dspProcess holds
        /// some other type. Every null check below covers both cases.
        /// </summary>
        private TfAnalyserProcess TfAnalyserProcess
        {
            get { return dspProcess as TfAnalyserProcess; }
            set { dspProcess = value; }
        }

        public override int NumInputs
        {
            get { return 12; }
        }

        /// <summary>
        /// Tied to NumInputs, so changing the input count changes the output count too.
        /// </summary>
        public override int NumOutputs
        {
            get { return NumInputs; }
        }

        #region Sub Processes; For Groups

        /// <summary>
        /// OfType keeps only slave blocks of this same class and drops nulls. Casting each slave to
        /// reach its private fields is therefore always valid.
        /// </summary>
        private IEnumerable<TransferFunctionAnalyserBlock> SlaveBlocks
        {
            get { return GroupingAwareFunction.GetSlaveBlocks().OfType<TransferFunctionAnalyserBlock>(); }
        }

        #endregion Sub Processes; For Groups

        /// <summary>
        /// Each array lists alternative legend texts from shortest to longest. CreateEnumSwitches
        /// indexes this dictionary with every enum value, so a new enum value without an entry
        /// makes the constructor throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<TfAnalyserAveragingMode,string[]> AveragingModeLegends = new Dictionary<TfAnalyserAveragingMode, string[]>
            {
                { TfAnalyserAveragingMode.Magnitude, new[] { "Mag", "Magnitude" } },
                { TfAnalyserAveragingMode.MagnitudeAndPhase, new[] { "M&P", "Mag & Pha", "Magnitude & Phase" } }
            };

        /// <summary>
        /// Same shortest-to-longest layout as AveragingModeLegends. Each TfAnalyserIrDisplayMode
        /// value needs an entry, or CreateEnumSwitches throws.
        /// </summary>
        private static readonly Dictionary<TfAnalyserIrDisplayMode,string[]> IrDisplayModeLegends = new Dictionary<TfAnalyserIrDisplayMode, string[]>
            {
                { TfAnalyserIrDisplayMode.Linear, new[] { "Lin", "Linear" } },
                { TfAnalyserIrDisplayMode.Log, new[] { "Log" } },
                { TfAnalyserIrDisplayMode.EnergyTimeCurve, new[] { "ETC", "Energy Time Curve" } }
            };

        private static readonly string[] EnableDisableLegends = { "TF", "Reset TF" };
        private static readonly string[] PlayStopLegends = { "IR", "Reset IR" };

        /// <summary>
        /// Caches FFT-length legends. The key includes the sample rate, so a rate change adds new
        /// entries instead of returning stale ones, and no entry is ever removed.
        /// </summary>
        private static readonly Dictionary<Tuple<TfAnalyserFftLength, double>, string[]> FftLengthLegends =
            new Dictionary<Tuple<TfAnalyserFftLength, double>, string[]>();
        /// <summary>
        /// Gives two legends: the length description alone, and the description with the FFT
        /// duration. Example: if LengthInSamples returns 4096 at 48000 Hz, the duration is 0.0853
        /// s, which is under 1, so the second legend ends in "(85.3ms)". If it returns 65536, the
        /// duration is 1.365 s, shown as "(1.37s)".
        /// </summary>
        private static string[] FftLengthLegend(TfAnalyserFftLength fftLength, double sampleRate)
        {
            var key = new Tuple<TfAnalyserFftLength, double>(fftLength, sampleRate);

            if (!FftLengthLegends.ContainsKey(key))
            {
                var lengthString = fftLength.ToDescription();
                // Dividing the integer sample count by the double rate gives a fractional duration
                // in seconds.
                var fftTime = TfAnalyserEx.LengthInSamples(fftLength) / sampleRate;
                // A duration of 1 s or more is shown in seconds with two decimals. Anything
                // shorter is scaled by 1000 and shown in milliseconds with one decimal.
                var fftTimeString = fftTime >= 1 ? fftTime.ToString("F2") + "s" : (fftTime * 1000).ToString("F1") + "ms";
                FftLengthLegends.Add(key, new[] {lengthString, lengthString + " (" + fftTimeString + ")"});
            }

            return FftLengthLegends[key];
        }

        /// <summary>
        /// Creates the "TfAnalyser.MeterSlotFreqs" function.
        /// </summary>
        public static void InsertNode()
        {
            new NodeConverter("TfAnalyser.MeterSlotFreqs", AssignerRegularity.Standard, 0, 0);
        }

        public TransferFunctionAnalyserBlock(AssignerRegularity reg, int number, AutoSection section)
            : base(reg, number, section, LedColourType.Black, false, false)
        {
            // These collections must exist before the loops and CreateEnumSwitches further down
            // fill them.
            meterValueFunctions = new List<GroupAwareMeterAssignerFunction>();
            graphFunctions = new List<DriveConverter>();
            fftLengthSwitchFunctions = new Dictionary<TfAnalyserFftLength, AssignerFunction>();

            #region Input Connectors

            // The group-aware function is added before anything else. SlaveBlocks later reads the
            // slave list through GroupingAwareFunction.
            AddGroupAwareFunction();
            SleepControl("TransferFunctionAnalyserIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);
            // Allow high input levels.
            ((AssignerFunction)InsertPane.GenericAssignerFunction).SetInputValidity(InputValidity.SignalPlus20dBu, true);
            #endregion Input Connectors

            #region Assignments

            AddResetFunction("TransferFunctionAnalyserReset");

            #region Default Meter Settings

            // Stays 1 until UpdateIrFftLen or UpdateNumSamplesPerIrMeterSlot recalculates it. The
            // constructor never does that recalculation itself.
            IrNumSamplesPerMeterValue = 1;

            #endregion Default Meter Settings

            StoreFunction(playFunction = new AspectStream("TfAnalyser.Play", reg, number, 0, this));
            StoreFunction(refSourceFunction = new CommandOptions("TfAnalyser.RefSource", reg, number, 0, this, 0));
            StoreFunction(measSourceFunction = new CommandOptions("TfAnalyser.MeasSource", reg, number, 0, this, 1));
            StoreFunction(refThreshFunction = new WindowLoader("TfAnalyser.RefThresh", reg, number, 0, this));
            StoreFunction(refDelayFunction = new BuilderService("TfAnalyser.RefDelay", reg, number, 0, this));
            StoreFunction(aveModeFunction = new EmulatorList("TfAnalyser.AveMode", reg, number, 0, this));
            StoreFunction(irDisplayFunction = new ConditionAttribute("TfAnalyser.IrDisplay", reg, number, 0, this));
            StoreFunction(tfAveLenFunction = new ViewResolver("TfAnalyser.TfAveLen", reg, number, 0, this, 64));
            StoreFunction(irAveLenFunction = new ViewResolver("TfAnalyser.IrAveLen", reg, number, 0, this, 16));
            irFftLenFunction = new CommandFactory("TfAnalyser.IrFftLen", reg, number, 0, this);
            // The centre-sample function is built before the zoom function because the zoom
            // constructor takes it as an argument. Both are stored only after both exist.
            irMeterCentreSampleFunction = new ViewConverter("TfAnalyser.IrMeterCentreSample", reg, number, 0, this);
            irZoomFunction = new NodeCollection("TfAnalyser.IrZoom", reg, number, 0, this, irMeterCentreSampleFunction);
            StoreFunction(irFftLenFunction);
            StoreFunction(irZoomFunction);
            StoreFunction(irMeterCentreSampleFunction);

            // This read-only function is how UpdateCoherenceBlankingThreshold pushes its computed
            // value out to displays.
            StoreAssignerFunction(cohBlankThreshFunction = new ReadonlyRealAssignerFunction("TfAnalyser.CohBlankThresh", reg, number, 0, DisplayAs.PercentageUnsigned, 1, 0, 1));
            StoreAssignerFunction(irZoomFunction.ZoomInAssFn);
            StoreAssignerFunction(irZoomFunction.ZoomInAndScrollMeterValsAssFn);
            StoreAssignerFunction(irZoomFunction.ZoomOutAssFn);
            StoreAssignerFunction(irZoomFunction.ZoomOutAndScrollMeterValsAssFn);
            StoreAssignerFunction(irZoomFunction.ZoomResetAssFn);
            StoreAssignerFunction(irMeterCentreSampleFunction.ScrollLeftAssFn);
            StoreAssignerFunction(irMeterCentreSampleFunction.ScrollRightAssFn);
            StoreAssignerFunction(irMeterCentreSampleFunction.ScrollMeterValuesAssFn);

            new DatabaseSettings("TfAnalyser.GraphSelect.Main", reg, number, 0, this, false);
            new DatabaseSettings("TfAnalyser.GraphSelect.Alt", reg, number, 0, this, true);

            StoreAssignerFunction(new LedEventTriggerSwitchAssignerFunction("TfAnalyser.ResetTf", reg, number, 0, EnableDisableLegends, OnResetEnableTransferFunctionMessage, LedStatus.Flashing, LedStatus.On, LedColourType.Orange));
            StoreAssignerFunction(new LedEventTriggerSwitchAssignerFunction("TfAnalyser.ResetIr", reg, number, 0, PlayStopLegends, OnResetStartImpulseResponseMessage, LedStatus.Flashing, LedStatus.On, LedColourType.Orange));

            // Creates one meter function per MeterType. The meter index comes from ToMeterIndex,
            // so enum order and meter slot order need not match.
            foreach (var meterType in Enum.GetValues(typeof(TfAnalyserProcess.MeterType)).Cast<TfAnalyserProcess.MeterType>())
            {
                var assignerFunction = new GroupService("TfAnalyser.Meter." + meterType, reg, number, 0, this, null, TransferFunctionAnalyserProcessEx.ToMeterIndex(meterType), DisplayAs.SwitchRealLinear) ;
                meterValueFunctions.Add(assignerFunction);
                StoreAssignerFunction(assignerFunction);
            }

            // Creates one graph function per GraphType. The MagnitudeAndPhase entry is also kept
            // in magnitudeGraphFunction so its output validity can be changed later.
            foreach (var displayGraph in Enum.GetValues(typeof(TfAnalyserProcess.GraphType)).Cast<TfAnalyserProcess.GraphType>())
            {
                var graphAssignerFunction = new DriveConverter("TfAnalyser.Graph." + displayGraph, reg, number, 0, this, TransferFunctionAnalyserProcessEx.ToGraphIndex(displayGraph), DisplayAs.ByteSelect);
                graphFunctions.Add(graphAssignerFunction);
                StoreAssignerFunction(graphAssignerFunction);

                if (displayGraph == TfAnalyserProcess.GraphType.MagnitudeAndPhase)
                    magnitudeGraphFunction = graphAssignerFunction;
            }

            // Order matters here. CreateEnumSwitches fills fftLengthSwitchFunctions, which
            // UpdateFftLengthLegends needs. The two updates that follow read tfAveLenFunction and
            // magnitudeGraphFunction, which exist by now.
            CreateEnumSwitches();
            UpdateMagnitudeGraphValidity();
            UpdateCoherenceBlankingThreshold();
            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += OnSampleRateChanged;

            UpdateFftLengthLegends();

            // legLabelsFunction is assigned before CallWhenFormatInfoReady. This way
            // UpdateLegLabelsFormat finds it set whenever the callback runs.
            StoreAssignerFunction(legLabelsFunction = new FormOptions("TfAnalyser.LegLabels", reg, number, 0));

            #endregion Assignments

            CallWhenFormatInfoReady(OnFormatInfoReady);
        }

        /// <summary>
        /// For each of the three enum functions, builds one ".Cycle" switch with no legends or
        /// value, then one switch per selectable value.
        /// </summary>
        private void CreateEnumSwitches()
        {
            new EnumToSwitch<TfAnalyserAveragingMode>(aveModeFunction.GenericAssignerFunction.Id, aveModeFunction.GenericAssignerFunction.Id.Name + ".Cycle", null, null, null, null, null, null, true, false);
            foreach (var avgMode in Enum.GetValues(typeof(TfAnalyserAveragingMode)).Cast<TfAnalyserAveragingMode>())
            {
                new EnumToSwitch<TfAnalyserAveragingMode>(aveModeFunction.GenericAssignerFunction.Id, aveModeFunction.GenericAssignerFunction.Name + "." + avgMode, AveragingModeLegends[avgMode], avgMode, null, null, true, false);
            }

            new EnumToSwitch<TfAnalyserFftLength>(irFftLenFunction.GenericAssignerFunction.Id, irFftLenFunction.GenericAssignerFunction.Id.Name + ".Cycle", null, null, null, null, null, null, true, false);

            // FFT-length switches are made only for the lengths in CommandFactory.childData, not
            // for every enum value. Dictionary.Add throws if that list repeats a length.
            foreach (var fftLength in CommandFactory.childData)
            {
                // The legend is computed with the sample rate at construction time.
                // OnSampleRateChanged later replaces it.
                var enable = new EnumToSwitch<TfAnalyserFftLength>(irFftLenFunction.GenericAssignerFunction.Id, irFftLenFunction.GenericAssignerFunction.Name + "." + fftLength, FftLengthLegend(fftLength, SampleRate), fftLength, null, null, true, false);
                fftLengthSwitchFunctions.Add(fftLength, enable.SwitchAssignerFunction);
            }

            new EnumToSwitch<TfAnalyserIrDisplayMode>(irDisplayFunction.GenericAssignerFunction.Id, irDisplayFunction.GenericAssignerFunction.Id.Name + ".Cycle", null, null, null, null, null, null, true, false);
            foreach (var info in Enum.GetValues(typeof(TfAnalyserIrDisplayMode)).Cast<TfAnalyserIrDisplayMode>())
            {
                new EnumToSwitch<TfAnalyserIrDisplayMode>(irDisplayFunction.GenericAssignerFunction.Id, irDisplayFunction.GenericAssignerFunction.Name + "." + info, IrDisplayModeLegends[info], info, null, null, true, false);
            }
        }

        /// <summary>
        /// Subscribed in the constructor, so every sample-rate change relabels the FFT-length
        /// switches.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            UpdateFftLengthLegends();
        }

        /// <summary>
        /// Set the FFT length switch legends for the current sample rate.
        /// </summary>
        private void UpdateFftLengthLegends()
        {
            // The rate is read once, so all switches in one pass use the same value.
            var sampleRate = SampleRate;

            foreach(var fftLength in fftLengthSwitchFunctions)
            {
                fftLength.Value.ReplaceLegends(FftLengthLegend(fftLength.Key, sampleRate), true);
            }
        }

        #region FormatInfo

        /// <summary>
        /// Subscribes only when format info exists. It then updates the labels either way, because
        /// UpdateLegLabelsFormat does its own null check.
        /// </summary>
        private void OnFormatInfoReady()
        {
            if (FormatInfo != null)
            {
                FormatInfo.FormatChangedEvent += FormatInfo_OnFormatChanged;
            }

            UpdateLegLabelsFormat();
        }

        private void FormatInfo_OnFormatChanged(FormatChangeType obj)
        {
            UpdateLegLabelsFormat();
        }

        /// <summary>
        /// Applies the current format and leg count to this block's leg-label function, then to
        /// every slave block's one. Slaves therefore show the master's format.
        /// </summary>
        private void UpdateLegLabelsFormat()
        {
            var format = FormatInfo;

            if (format != null)
            {
                var formatAsFormatInfo = format.GetFormat();
                legLabelsFunction.UncheckDevice(formatAsFormatInfo, format.NumLegs);

                foreach (var slaveBlock in SlaveBlocks)
                {
                    slaveBlock.legLabelsFunction.UncheckDevice(formatAsFormatInfo, format.NumLegs);
                }
            }
        }

        #endregion FormatInfo

        #region End Points

        protected override void AddDsp()
        {
            // Uses the same Session lock as every Update method, so no value is written while the
            // process is being allocated.
            lock (Session)
            {
                TfAnalyserProcess = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.TfAnalysers.Allocate();
            }
        }

        /// <summary>
        /// Frees the process and clears the reference under the lock. Any later Update call, or a
        /// second RemoveDsp, then does nothing until AddDsp runs again.
        /// </summary>
        protected override void RemoveDsp()
        {
            lock (Session)
            {
                if (TfAnalyserProcess != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.TfAnalysers.Free(TfAnalyserProcess);
                    TfAnalyserProcess = null;
                }
            }
        }

        /// <summary>
        /// Refreshes the source info of every meter function and calls InsertPackage on every graph
        /// function. It does not take the Session lock.
        /// </summary>
        public void NotifyRefreshCached()
        {
            foreach (var meter in meterValueFunctions)
                meter.UpdateMeterSourceInfo();

            foreach (var graphFunction in graphFunctions)
                graphFunction.InsertPackage();
        }

        public void UpdatePlay()
        {
            lock (Session)
            {
                if (TfAnalyserProcess != null)
                {
                    TfAnalyserProcess.Play = playFunction.CurrentBoolValue.BoolValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdatePlay called for \"{Regularity} {Number}\"." + $"Set DSP value Play={TfAnalyserProcess.Play}");
                }
            }
        }

        /// <summary>
        /// Chooses which DSP index to set by reference identity with the stored source functions.
        /// Any other function passed in is ignored.
        /// </summary>
        public void UpdateSourceIndex(CommandOptions assignerFunction)
        {
            lock (Session)
            {
                if (TfAnalyserProcess != null)
                {
                    if (ReferenceEquals(assignerFunction, refSourceFunction))
                    {
                        // The cast to uint relies on the source index never being negative.
                        TfAnalyserProcess.ReferenceSourceIndex = (uint)refSourceFunction.CurrentIntValue;
                        Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdateSourceIndex called for \"{Regularity} {Number}\"." + $"Set DSP value ReferenceSourceIndex={TfAnalyserProcess.ReferenceSourceIndex}");
                    }
                    else if (ReferenceEquals(assignerFunction, measSourceFunction))
                    {
                        TfAnalyserProcess.MeasurementSourceIndex = (uint)measSourceFunction.CurrentIntValue;
                        Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdateSourceIndex called for \"{Regularity} {Number}\"." + $"Set DSP value MeasurementSourceIndex={TfAnalyserProcess.MeasurementSourceIndex}");
                    }
                }
            }
        }

        public void UpdateRefThreshold()
        {
            lock (Session)
            {
                if (TfAnalyserProcess != null)
                {
                    TfAnalyserProcess.RefMagThreshDb = (float)refThreshFunction.CurrentRealValue.RealValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdateRefThreshold called for \"{Regularity} {Number}\"." + $"Set DSP value RefMagThreshDb={TfAnalyserProcess.RefMagThreshDb}");
                }
            }
        }

        public void UpdateRefDelay()
        {
            lock (Session)
            {
                if (TfAnalyserProcess != null)
                {
                    TfAnalyserProcess.TfRefDelay = (uint)refDelayFunction.CurrentIntValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdateRefDelay called for \"{Regularity} {Number}\"." + $"Set DSP value TfRefDelay={TfAnalyserProcess.TfRefDelay}");
                }
            }
        }

        /// <summary>
        /// Writes the chosen averaging mode to the DSP.
        /// </summary>
        public void UpdateAveraging()
        {
            lock (Session)
            {
                if (TfAnalyserProcess != null)
                {
                    // TfUsePolarAve is true only for Magnitude averaging. MagnitudeAndPhase sets
                    // it to false.
                    TfAnalyserProcess.TfUsePolarAve = (aveModeFunction.CurrentEnumValue.EnumValue == TfAnalyserAveragingMode.Magnitude);
                    Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdateAveraging called for \"{Regularity} {Number}\"." + $"Set DSP value TfUsePolarAve={TfAnalyserProcess.TfUsePolarAve}");
                }
            }
        }

        /// <summary>
        /// Reads the selected FFT length and passes it to the zoom and centre-sample functions.
        /// </summary>
        public void UpdateIrFftLen()
        {
            var irFftLen = irFftLenFunction.CurrentEnumValue.EnumValue;

            // The zoom and centre-sample functions are formatted for the new length first.
            // UpdateIrNumSamplesPerMeterValue then reads the zoom value after that formatting.
            irZoomFunction.FormatFunction(irFftLen);
            irMeterCentreSampleFunction.FormatFunction(irFftLen);

            UpdateIrNumSamplesPerMeterValue();

            lock (Session)
            {
                if (TfAnalyserProcess != null)
                {
                    TfAnalyserProcess.IrFftLength = irFftLen;
                    Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdateIrFftLen called for \"{Regularity} {Number}\"." + $"Set DSP value IrFftLength={TfAnalyserProcess.IrFftLength}");
                }
            }
        }

        public void UpdateIrDisplayMode()
        {
            lock (Session)
            {
                if (TfAnalyserProcess != null)
                {
                    TfAnalyserProcess.IrDisplay = irDisplayFunction.CurrentEnumValue.EnumValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdateIrDisplayMode called for \"{Regularity} {Number}\"." + $"Set DSP value IrDisplay={TfAnalyserProcess.IrDisplay}");
                }
            }
        }

        /// <summary>
        /// Recomputes the sample count per IR meter value and sends it to the DSP.
        /// </summary>
        public void UpdateNumSamplesPerIrMeterSlot()
        {
            UpdateIrNumSamplesPerMeterValue();
        }

        public void UpdateIrMeterCentreSample()
        {
            lock(Session)
            {
                if (TfAnalyserProcess != null)
                {
                    TfAnalyserProcess.IrMeterCentreSample = irMeterCentreSampleFunction.CurrentIntValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdateIrMeterCentreSample called for \"{Regularity} {Number}\"." + $"Set DSP value IrMeterCentreSample={TfAnalyserProcess.IrMeterCentreSample}");
                }
            }
        }

        /// <summary>
        /// Like UpdateSourceIndex, this picks the TF or IR FIFO length by reference identity and
        /// ignores any other function.
        /// </summary>
        public void UpdateFifoAveLen(ViewResolver assignerFunction)
        {
            lock (Session)
            {
                if (TfAnalyserProcess != null)
                {
                    if (ReferenceEquals(assignerFunction, tfAveLenFunction))
                    {
                        TfAnalyserProcess.TfFifoAveLength = (uint)tfAveLenFunction.CurrentIntValue;
                        Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdateFifoAveLen called for \"{Regularity} {Number}\"." + $"Set DSP value TfFifoAveLength={TfAnalyserProcess.TfFifoAveLength}");
                    }
                    else if (ReferenceEquals(assignerFunction, irAveLenFunction))
                    {
                        TfAnalyserProcess.IrFifoAveLength = (uint)irAveLenFunction.CurrentIntValue;
                        Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdateFifoAveLen called for \"{Regularity} {Number}\"." + $"Set DSP value IrFifoAveLength={TfAnalyserProcess.IrFifoAveLength}");
                    }
                }
            }

            // A change of TF averaging length also refreshes the magnitude graph validity and the
            // coherence threshold. This happens outside the lock and even when no process is
            // allocated.
            if (ReferenceEquals(assignerFunction, tfAveLenFunction))
            {
                UpdateMagnitudeGraphValidity();
                UpdateCoherenceBlankingThreshold();
            }
        }

        /// <summary>
        /// Recalculate the number of IR samples per meter value from the FFT length and zoom, and send it to the DSP.
        /// </summary>
        private void UpdateIrNumSamplesPerMeterValue()
        {
            // Spreads the FFT length over 320 meter values, scaled by the zoom. Example: 4096
            // samples at zoom 2 gives 4096 / 640 = 6.4 samples per meter value. Doubling the zoom
            // halves the result.
            IrNumSamplesPerMeterValue = TfAnalyserEx.LengthInSamples(irFftLenFunction.CurrentEnumValue.EnumValue) / (320d * irZoomFunction.CurrentRealValue.RealValue);

            // The event fires before the DSP write and even when no process exists. Subscribers
            // read the new value through IrNumSamplesPerMeterValue.
            NotifyOnNumIrMeterSamplesPerMeterValueChange?.Invoke();

            lock (Session)
            {
                if (TfAnalyserProcess != null)
                {
                    TfAnalyserProcess.IrSamplesPerMeterValue = IrNumSamplesPerMeterValue;
                    Log.TraceEvent(TraceEventType.Verbose, 0, $"UpdateIrNumSamplesPerMeterValue called for \"{Regularity} {Number}\"."
                        + $"Set DSP value IrSamplesPerMeterValue={TfAnalyserProcess.IrSamplesPerMeterValue}");
                }
            }
        }

        public double IrNumSamplesPerMeterValue { get; private set; }

        public event Action NotifyOnNumIrMeterSamplesPerMeterValueChange;

        /// <summary>
        /// The number of IR samples covered by the given number of meter values, rounded to the nearest sample.
        /// </summary>
        public int GetIrNumSamplesPerMeterValueFirstOrderApproximation(int numMeterValues)
        {
            return (int)Math.Round(numMeterValues * IrNumSamplesPerMeterValue);
        }

        private void UpdateMagnitudeGraphValidity()
        {
            // An averaging length above 1 marks the magnitude graph output as Averaged, and a
            // length of 0 or 1 marks it Valid. The null-conditional call skips the step when no
            // MagnitudeAndPhase graph was created.
            magnitudeGraphFunction?.SetOutputValidity(tfAveLenFunction.CurrentIntValue > 1 ? OutputValidity.Averaged : OutputValidity.Valid, true);
        }

        /// <summary>
        /// Maps the TF averaging length to a piecewise-linear coherence threshold.
        /// </summary>
        private void UpdateCoherenceBlankingThreshold()
        {
            var tfAveLength = tfAveLenFunction.CurrentIntValue;
            double threshold;

            // The pieces join up: 2 or less gives 0.9, 3 gives 0.75, 4 gives 0.6, 6 gives 0.5, 8
            // gives 0.4, 12 gives 0.3, and 16 or more gives 0.2. The default length of 64
            // therefore gives 0.2.
            if (tfAveLength <= 2)
                threshold = 0.9;
            else if (tfAveLength <= 4)
                threshold = 0.9 - 0.15 * (tfAveLength - 2);
            else if (tfAveLength <= 8)
                threshold = 0.6 - 0.05 * (tfAveLength - 4);
            else if (tfAveLength <= 16)
                threshold = 0.4 - 0.025 * (tfAveLength - 8);
            else
                threshold = 0.2;

            cohBlankThreshFunction.SendToDisplays(new RealValueEventArgs(threshold));
        }

        /// <summary>
        /// Resets this block's transfer function. A master block then repeats the reset on each
        /// slave.
        /// </summary>
        private void OnResetEnableTransferFunctionMessage()
        {
            lock (Session)
            {
                // Copying the property once avoids a second `as` cast inside the lock. The
                // null-conditional call skips the reset when no process is allocated.
                var tfAnalyserProcess = TfAnalyserProcess;
                tfAnalyserProcess?.ResetTransferFunction();
            }

            // Only a master regularity forwards the reset. A slave's own call therefore resets
            // just that slave and does not recurse further.
            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                foreach (var tfSlaveBlock in SlaveBlocks)
                {
                    tfSlaveBlock.OnResetEnableTransferFunctionMessage();
                }
            }
        }

        /// <summary>
        /// Handles the impulse-response reset in the same way as the transfer-function reset: own
        /// process under the lock first, then the slaves when this block is a master.
        /// </summary>
        private void OnResetStartImpulseResponseMessage()
        {
            lock (Session)
            {
                var tfAnalyserProcess = TfAnalyserProcess;
                tfAnalyserProcess?.ResetImpulseResponse();
            }

            if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
            {
                foreach (var tfSlaveBlock in SlaveBlocks)
                {
                    tfSlaveBlock.OnResetStartImpulseResponseMessage();
                }
            }
        }

        #endregion End Points
    }
}
