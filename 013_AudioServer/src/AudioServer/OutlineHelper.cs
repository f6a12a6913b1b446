/*
 * Builds a three-band dynamics processing block. The constructor creates the per-band and global
 * control functions and registers them with the block. Each function pushes its current value to
 * the block, which converts it to the units a pooled MultiBandCompProcess expects and writes it
 * under a lock. The process exists only between DisposeMenu, which allocates it from
 * AddCommand.MultiBandComps, and SaveFunction, which returns it, and every write does nothing
 * while it is absent. Frequency, attack and release values depend on the sample rate, so a change
 * of system rate recomputes them for all bands. The block also answers solo queries through
 * GroupInfo and TeltanexHelper, keeping the solo bus it was given and reporting one output slot of
 * the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.Severity;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    // Ratio is a per band processing function of the Multiband Dynamics Control
    class DirectoryProvider : RealGenericFunction
    {
        /// <summary>
        /// Starting value of 1 for every ratio knob, shared by all instances because the event args
        /// are static and readonly.
        /// </summary>
        private static readonly RealValueEventArgs initialValue = new RealValueEventArgs(1);

        /// <summary>
        /// Owning block. UpdateHardware forwards to it, so the clamping, locking and tracing for
        /// ratio stay in the block.
        /// </summary>
        private OutlineHelper processingBlock;
        /// <summary>
        /// Zero-based band index, 0 to BandCount-1, used by the block to pick this band's entry in
        /// its per-band arrays.
        /// </summary>
        private int band;

        public DirectoryProvider(string name, int regular, AssignerRegularity regularity,
            int index, int bandIndex, OutlineHelper block)
            : base(initialValue, 1, 50, double.NaN, double.NaN, false)
        {
            processingBlock = block;
            band = bandIndex;

            // Knob shown as a ratio on a logarithmic scale with Independent linking. The name,
            // regularity, regular and index identify the control.
            KnobGenericAssignerFunction assigner = new KnobGenericAssignerFunction(
                name, regularity, regular, index,
                DisplayAs.DisplayAsRatio, StandardLegends.DynRatioLegends,
                this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 1,
                DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false,
                1);
            // Snapshot storage is tied to the block's AutoSection. Passing null leaves the global
            // store override in effect, as the inline note says.
            GenericStorage storage = new OffsetRealSnapshotStorageGenericStorage(this,
                block.AutoSection, null /* use globalStoreOverride */);
            GenericGrouping grouping = new OffsetRelativeMasterSlaveGenericGrouping(this);

            // Assigner, storage and grouping must all exist before this call, which hands the
            // three to the base together.
            SetFunctions(assigner, storage, grouping);
        }

        protected override void UpdateHardware()
        {
            OutlineHelper.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompRatioFunction: UpdateHardware(m_band={0}) called with value {1}", band, CurrentRealValue);
            // CopyReference reads the value back from the block's ratioFunctions[band] rather than
            // taking it as an argument. It then clamps to 1.01..100 before writing.
            processingBlock.CopyReference(band);
        }
    }

    // Release is a per band processing function of the Multiband Dynamics Control
    class ViewSerializer : RealGenericFunction
    {
        /// <summary>
        /// Release knobs start at 100. The block treats the value as milliseconds when it converts
        /// it to a per-sample coefficient.
        /// </summary>
        private static readonly RealValueEventArgs initialValue = new RealValueEventArgs(100);

        private OutlineHelper processingBlock;
        private int band;

        public ViewSerializer(string name, int regular, AssignerRegularity regularity,
            int index, int bandIndex, OutlineHelper block)
            : base(initialValue, 1, 2000, double.NaN, double.NaN, false)
        {
            processingBlock = block;
            band = bandIndex;

            // Shown as a time on a logarithmic scale. Otherwise it is built exactly like the ratio
            // knob above.
            KnobGenericAssignerFunction assigner = new KnobGenericAssignerFunction(
                name, regularity, regular, index,
                DisplayAs.DisplayAsTime, StandardLegends.DynReleaseLegends,
                this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 1,
                DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false,
                1);
            GenericStorage storage = new OffsetRealSnapshotStorageGenericStorage(this,
                block.AutoSection, null /* use globalStoreOverride */);
            GenericGrouping grouping = new OffsetRelativeMasterSlaveGenericGrouping(this);

            SetFunctions(assigner, storage, grouping);
        }

        protected override void UpdateHardware()
        {
            OutlineHelper.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompReleaseFunction: UpdateHardware(m_band={0}) called with value {1}", band, CurrentRealValue);
            // ListPane turns this band's release time into a coefficient using the current sample
            // rate, so the written value changes whenever the rate does.
            processingBlock.ListPane(band);
        }
    }

    // The Solo Source is a system variable of the Multiband Dynamics Control
    class TeltanexConverter : EnumGenericFunction<MultiBandCompSoloSource>
    {
        /// <summary>
        /// Two legends for the solo source control, the short form first.
        /// </summary>
        private static readonly string[] g_legends = new string[] { "Src", "Solo Source" };
        /// <summary>
        /// The solo source starts at PreFilter.
        /// </summary>
        private static readonly EnumValueEventArgs<MultiBandCompSoloSource> s_initialValue = EnumValueEventArgs<MultiBandCompSoloSource>.GetEnumValueEventArgs(MultiBandCompSoloSource.PreFilter);

        private readonly OutlineHelper m_processingBlock;

        /// <summary>
        /// The null value list is cast to IEnumerable so the call resolves to that base constructor
        /// overload.
        /// </summary>
        public TeltanexConverter(string name, AssignerRegularity regularity, int regular,
            int index, OutlineHelper block)
            : base(s_initialValue, (IEnumerable<MultiBandCompSoloSource>)null, false)
        {
            m_processingBlock = block;

            EnumGenericAssignerFunction<MultiBandCompSoloSource> assigner = new EnumGenericAssignerFunction<MultiBandCompSoloSource>(
                name, regularity, regular, index,
                g_legends, this, DisplayAs.DisplayAsEnum);

            // Plain snapshot storage and link-to-master grouping are used here, unlike the offset
            // variants used by the per-band numeric knobs.
            GenericStorage storage = new SnapshotStorageGenericStorage(this, block.AutoSection);
            GenericGrouping grouping = new LinkToMasterSlaveGenericGrouping(this);

            SetFunctions(assigner, storage, grouping);
        }

        protected override void UpdateHardware()
        {
            // FormatWindow writes the selected enum straight to the process, with no conversion.
            m_processingBlock.FormatWindow();
        }
    }

    // Threshold is a per band processing function of the Multiband Dynamics Control
    class FileSet : RealGenericFunction
    {
        /// <summary>
        /// Threshold knobs start at 0, shown as gain on a linear scale.
        /// </summary>
        private static readonly RealValueEventArgs initialValue = new RealValueEventArgs(0);

        private OutlineHelper processingBlock;
        private int band;

        public FileSet(string name, int regular, AssignerRegularity regularity,
            int index, int bandIndex, OutlineHelper block)
            : base(initialValue, -48, 12, double.NaN, double.NaN, false)
        {
            processingBlock = block;
            band = bandIndex;

            KnobGenericAssignerFunction assigner = new KnobGenericAssignerFunction(
                name, regularity, regular, index,
                DisplayAs.DisplayAsGain, StandardLegends.DynThresholdLegends,
                this, false, ScaleType.Linear, double.NaN, double.NaN, 1,
                DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false,
                1);
            GenericStorage storage = new OffsetRealSnapshotStorageGenericStorage(this,
                block.AutoSection, null /* use globalStoreOverride */);
            GenericGrouping grouping = new OffsetRelativeMasterSlaveGenericGrouping(this);

            SetFunctions(assigner, storage, grouping);
        }

        protected override void UpdateHardware()
        {
            OutlineHelper.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompThresholdFunction: UpdateHardware(m_band={0}) called with value {1}", band, CurrentRealValue);
            // ViewAssistant clamps to -200..200, far wider than the -48 and 12 given to the base,
            // so a value such as -20 is written unchanged.
            processingBlock.ViewAssistant(band);
        }
    }

    // MULTI BAND COMP PROCESSING BLOCK ---------------------------------------
    class OutlineHelper : OptionsDesigner, GroupInfo, TeltanexHelper
    {
        /// <summary>
        /// Single trace source shared by every function class and update method here. Every write
        /// is traced at Verbose level with the GUI value and the value sent to the process.
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("MultiBandCompBlock");

        /// <summary>
        /// Typed view of the inherited messageList. The as-cast yields null if that field holds any
        /// other type, and every null check below then treats the process as absent.
        /// </summary>
        private MultiBandCompProcess Process
        {
            get { return messageList as MultiBandCompProcess; }
            set { messageList = value; }
        }

        /// <summary>
        /// Legend text for a band: indices 0, 1 and 2 get names and any other index gives B plus
        /// the number, for example 4 gives B4. With BandCount at 3, only the named cases are
        /// reached from the constructor.
        /// </summary>
        private static string BandName(int band)
        {
            switch (band)
            {
                case 0: return "Low";
                case 1: return "Mid";
                case 2: return "High";
                default: return "B" + Convert.ToString(band);
            }
        }

        // constants ------------------------------------------------------------
        private const int BandCount = 3;
        /// <summary>
        /// Index of the process output slot that QuoteConfig reports.
        /// </summary>
        private const int ScPathSourceIdx = 1;

        // instance variables ---------------------------------------------------
        private SoloBusToFeed soloBusToFeed;
        /// <summary>
        /// Created once in the constructor. FormatPath and AllocateBuilder both call
        /// NavigateActivator on it.
        /// </summary>
        private readonly PluginDictionary scSoloFunction;

        private readonly MultiBandCompLowFreqFunction lowFreqFunction;
        private readonly MultiBandCompHighFreqFunction highFreqFunction;
        /// <summary>
        /// Each per-band array has BandCount entries indexed by band, and the constructor loop
        /// fills every slot. The update methods index them directly, so a band outside 0..2 throws
        /// IndexOutOfRangeException.
        /// </summary>
        private readonly FileSet[] thresholdFunctions = new FileSet[BandCount];
        private readonly DirectoryProvider[] ratioFunctions = new DirectoryProvider[BandCount];
        private readonly MultiBandCompAttackFunction[] attackFunctions = new MultiBandCompAttackFunction[BandCount];
        private readonly ViewSerializer[] releaseFunctions = new ViewSerializer[BandCount];
        private readonly MultiBandCompKneeFunction[] kneeFunctions = new MultiBandCompKneeFunction[BandCount];
        private readonly MultiBandCompMaxGRFunction[] maxGrFunctions = new MultiBandCompMaxGRFunction[BandCount];
        private readonly MultiBandCompMakeUpFunction[] makeUpFunctions = new MultiBandCompMakeUpFunction[BandCount];
        private readonly MultiBandCompUseExternalKeyFunction useExternalKeyFunction;
        private readonly TeltanexConverter soloSourceFunction;

        /// <summary>
        /// The declared type is GroupAwareMeterAssignerFunction, but the entries are created as
        /// SolutionList, which must therefore derive from it.
        /// </summary>
        private readonly GroupAwareMeterAssignerFunction[] meterFunctions = new GroupAwareMeterAssignerFunction[BandCount];
        private readonly SelectiveResetGenericFunction[] resetBandFunctions =
            new SelectiveResetGenericFunction[BandCount];

        // constructor ----------------------------------------------------------
        public OutlineHelper(AssignerRegularity regularity, int regular, AutoSection autoSection,
            LedColourType ledColour = LedColourType.Green)
            : base(regularity, regular, autoSection, ledColour, true)
        {
            // create one instance of the assigner functions
            StoreFunction(lowFreqFunction = new MultiBandCompLowFreqFunction("MultiBandCompLowFreq", regular, regularity, 0, this));
            // The two frequency functions, the external key and the solo source are global, each
            // created once with index 0.
            StoreFunction(highFreqFunction = new MultiBandCompHighFreqFunction("MultiBandCompHighFreq", regular, regularity, 0, this));
            StoreFunction(useExternalKeyFunction = new MultiBandCompUseExternalKeyFunction("MultiBandCompUseExternalKey", regularity, regular, 0, this));
            StoreFunction(soloSourceFunction = new TeltanexConverter("MultiBandCompSoloSource", regularity, regular, 0, this));
            // Four EnumToSwitch objects bind switch controls to the solo source assigner by its
            // Id, one per enum value, each with its own legends. They are not kept in fields.
            new EnumToSwitch<MultiBandCompSoloSource>(soloSourceFunction.GenericAssignerFunction.Id, "MultiBandCompSoloSource.PreFilter", new string[] { "Pre", "Pre-Filter" }, MultiBandCompSoloSource.PreFilter);
            new EnumToSwitch<MultiBandCompSoloSource>(soloSourceFunction.GenericAssignerFunction.Id, "MultiBandCompSoloSource.Low", new string[] { "Low" }, MultiBandCompSoloSource.Low);
            new EnumToSwitch<MultiBandCompSoloSource>(soloSourceFunction.GenericAssignerFunction.Id, "MultiBandCompSoloSource.Mid", new string[] { "Mid" }, MultiBandCompSoloSource.Mid);
            new EnumToSwitch<MultiBandCompSoloSource>(soloSourceFunction.GenericAssignerFunction.Id, "MultiBandCompSoloSource.High", new string[] { "High" }, MultiBandCompSoloSource.High);

            // Each pass builds seven per-band knobs, a reset covering exactly those seven, and a
            // meter. p serves as both the control index and the band.
            for (int p = 0; p < BandCount; p++)
            {
                // create an instance of each function per band
                StoreFunction(thresholdFunctions[p] = new FileSet("MultiBandCompThreshold", regular, regularity, p, p, this));
                StoreFunction(ratioFunctions[p] = new DirectoryProvider("MultiBandCompRatio", regular, regularity, p, p, this));
                StoreFunction(attackFunctions[p] = new MultiBandCompAttackFunction("MultiBandCompAttack", regular, regularity, p, p, this));
                StoreFunction(releaseFunctions[p] = new ViewSerializer("MultiBandCompRelease", regular, regularity, p, p, this));
                StoreFunction(kneeFunctions[p] = new MultiBandCompKneeFunction("MultiBandCompKnee", regular, regularity, p, p, this));
                StoreFunction(maxGrFunctions[p] = new MultiBandCompMaxGRFunction("MultiBandCompMaxGR", regular, regularity, p, p, this));
                StoreFunction(makeUpFunctions[p] = new MultiBandCompMakeUpFunction("MultiBandCompMakeUp", regular, regularity, p, p, this));
                // The list given to the band reset holds only this band's seven functions, in the
                // order they were created.
                LinkedList<GenericFunction> resetList = new LinkedList<GenericFunction>();
                resetList.AddLast(thresholdFunctions[p]);
                resetList.AddLast(ratioFunctions[p]);
                resetList.AddLast(attackFunctions[p]);
                resetList.AddLast(releaseFunctions[p]);
                resetList.AddLast(kneeFunctions[p]);
                resetList.AddLast(maxGrFunctions[p]);
                resetList.AddLast(makeUpFunctions[p]);
                // The band name supplies both reset legends, for example band 1 gives Mid and Mid
                // Reset.
                String bandName = BandName(p);
                StoreFunction(resetBandFunctions[p] = new SelectiveResetGenericFunction("MultiBandCompResetBand",
                    regularity, regular, p, resetList, new[] { bandName, bandName + " Reset" }));
                // create a meter function
                StoreAssignerFunction(meterFunctions[p] = new SolutionList("MultiBandCompMeter",
                    regularity, regular, p, this, null, p,
                    DisplayAs.DisplayAsMeter)
                    );
            }

            // Stored with Cyan and Green combined as its LED colour, rather than the colour passed
            // to the base.
            StoreFunction(scSoloFunction = new PluginDictionary("MultiBandCompScSolo",
                    regularity, regular, 0, this, null, null, null, false), LedColourType.Cyan | LedColourType.Green);
            // Pairs a momentary control name with the latching scsolo function, using the
            // Regularity and Regular already set by the base.
            new LatchToMomentarySwitch("MultiBandCompScSolo", Regularity, Regular, 0, "MultiBandCompMomentaryScSolo");

            SelectDrive("MultiBandCompIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            AddResetFunction("MultiBandCompReset");

            // Subscribed only after every function exists, so the handler always finds the
            // frequency, attack and release functions populated.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
        }

        /// <summary>
        /// The block always reports two inputs.
        /// </summary>
        public override int NumInputs
        {
            get { return 2; }
        }

        /// <summary>
        /// Allocation happens under the same lock the update methods take, so a writer sees either
        /// null or the new process.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                Process = AddCommand.MultiBandComps.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the pool only if one is held, then clears it, so a second call
        /// frees nothing. Until DisposeMenu runs again, every update method is a no-op.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    AddCommand.MultiBandComps.Free(Process);
                }

                Process = null;
            }
        }

        /// <summary>
        /// After the base work, each band's meter refreshes its source info.
        /// </summary>
        public override void RemoveIcon()
        {
            base.RemoveIcon();

            for (int p = 0; p < BandCount; p++)
            {
                meterFunctions[p].UpdateMeterSourceInfo();
            }
        }

        /// <summary>
        /// Rewrites only the values that depend on the sample rate: the low and high frequencies,
        /// then attack and release for each band. Threshold, ratio, knee, max GR, make-up, key and
        /// solo source are left as they were written.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            CleanFile();
            FreeStream();

            for (int p = 0; p < BandCount; p++)
            {
                DeleteGroup(p);
                ListPane(p);
            }
        }

        /// <summary>
        /// Current system sample rate. It is the divisor in the frequency, attack and release
        /// conversions.
        /// </summary>
        protected double TestProcess()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Converts the low frequency from Hz to radians per sample, w = 2*pi*f/fs. For example,
        /// 200 Hz at a 48000 rate gives about 0.02618.
        /// </summary>
        public void CleanFile()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    double initialValueHz = lowFreqFunction.CurrentRealValue.RealValue;
                    float lowFreqWi = (float)(2 * Math.PI * initialValueHz / TestProcess());
                    Process.LowFreq = lowFreqWi;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompProcessingBlock.UpdateLowFreq() called for \"{0} {1}\". GUI value {2}, written DSP value lowFreq={3}",
                        Regularity, Regular, initialValueHz, lowFreqWi);
                }
            }
        }

        /// <summary>
        /// Same conversion for the high frequency. For example, 2000 Hz at 48000 gives about
        /// 0.2618.
        /// </summary>
        public void FreeStream()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    double initialValueHz = highFreqFunction.CurrentRealValue.RealValue;
                    float groupValueWi = (float)(2 * Math.PI * initialValueHz / TestProcess());
                    Process.HighFreq = groupValueWi;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompProcessingBlock.UpdateHighFreq() called for \"{0} {1}\". GUI value {2}, written DSP value highFreq={3}",
                        Regularity, Regular, initialValueHz, groupValueWi);
                }
            }
        }

        /// <summary>
        /// Threshold is clamped to -200..200 and written without any dB-to-linear step, unlike
        /// make-up gain.
        /// </summary>
        public void ViewAssistant(int band)
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    double initialValueHz = thresholdFunctions[band].CurrentRealValue.RealValue;
                    float groupValueWi = Math.Max((float)initialValueHz, -200f);
                    groupValueWi = Math.Min(groupValueWi, 200f);
                    Process.SetThreshold(band, groupValueWi);
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompProcessingBlock.UpdateThreshold(band={0}) called for \"{1} {2}\". GUI value {3}, written DSP value threshold={4}",
                        band, Regularity, Regular, initialValueHz, groupValueWi);
                }
            }
        }

        public void CopyReference(int band)
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    double initialValueHz = ratioFunctions[band].CurrentRealValue.RealValue;
                    // The lower clamp is 1.01, so a knob value of 1 reaches the process as 1.01.
                    // Values from 1.01 up to 100 pass unchanged.
                    float groupValueWi = Math.Max((float)initialValueHz, 1.01f); // 1 to 100
                    groupValueWi = Math.Min(groupValueWi, 100f);
                    Process.SetRatio(band, groupValueWi);
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompProcessingBlock.UpdateRatio(band={0}) called for \"{1} {2}\". GUI value {3}, written DSP value ratio={4}",
                        band, Regularity, Regular, initialValueHz, groupValueWi);
                }
            }
        }

        /// <summary>
        /// Turns milliseconds into a per-sample coefficient, 1/(t/1000*fs). For example, 10 ms at
        /// 48000 gives 1/480, about 0.00208. The 0.001 ms floor keeps a zero or negative time from
        /// dividing by zero.
        /// </summary>
        public void DeleteGroup(int band)
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    double initialValueHz = attackFunctions[band].CurrentRealValue.RealValue;
                    float groupValueWi = (float)(1.0 / (Math.Max(initialValueHz, 0.001) / 1000.0 * TestProcess()));
                    Process.SetAttack(band, groupValueWi);
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompProcessingBlock.UpdateAttack(band={0}) called for \"{1} {2}\". GUI value {3}, written DSP value attack={4}",
                        band, Regularity, Regular, initialValueHz, groupValueWi);
                }
            }
        }

        /// <summary>
        /// Same conversion as attack. For example, 100 ms at 48000 gives 1/4800, about 0.000208,
        /// and a longer release gives a smaller coefficient.
        /// </summary>
        public void ListPane(int band)
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    double initialValueHz = releaseFunctions[band].CurrentRealValue.RealValue;
                    float groupValueWi = (float)(1.0 / (Math.Max(initialValueHz, 0.001) / 1000.0 * TestProcess()));
                    Process.SetRelease(band, groupValueWi);
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompProcessingBlock.UpdateRelease(band={0}) called for \"{1} {2}\". GUI value {3}, written DSP value release={4}",
                        band, Regularity, Regular, initialValueHz, groupValueWi);
                }
            }
        }

        /// <summary>
        /// knee1 is the value clamped to 0.0001..40, and knee2 is 1.5 times knee1, capped at 40.
        /// For example, 10 gives 10 and 15, while 30 gives 30 and 40. Both are written for the same
        /// band.
        /// </summary>
        public void BatchBuildReference(int band)
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    double initialValueHz = kneeFunctions[band].CurrentRealValue.RealValue;
                    float groupValueWi = Math.Max((float)initialValueHz, 0.0001f);
                    groupValueWi = Math.Min(groupValueWi, 40f);
                    float groupValueWiBand2 = groupValueWi * 1.5f;
                    groupValueWiBand2 = Math.Min(groupValueWiBand2, 40f);
                    Process.SetKnee1(band, groupValueWi);
                    Process.SetKnee2(band, groupValueWiBand2);
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompProcessingBlock.UpdateKnee(band={0}) called for \"{1} {2}\". GUI value {3}, written DSP value knee1={4} knee2={5}",
                        band, Regularity, Regular, initialValueHz, groupValueWi, groupValueWiBand2);
                }
            }
        }

        /// <summary>
        /// Max gain reduction is clamped to 5..100, so for example 2 is written as 5 and 120 as
        /// 100.
        /// </summary>
        public void InsertSolution(int band)
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    double initialValueHz = maxGrFunctions[band].CurrentRealValue.RealValue;
                    float groupValueWi = Math.Max((float)initialValueHz, 5f);
                    groupValueWi = Math.Min(groupValueWi, 100f);
                    Process.SetMaxGR(band, groupValueWi);
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompProcessingBlock.UpdateMaxGR(band={0}) called for \"{1} {2}\". GUI value {3}, written DSP value maxGR={4}",
                        band, Regularity, Regular, initialValueHz, groupValueWi);
                }
            }
        }

        /// <summary>
        /// Clamps to -50..50 dB, then converts to linear gain with 10^(dB/20). For example, 6 dB
        /// gives about 1.995, 0 dB gives 1 and -50 dB about 0.00316.
        /// </summary>
        public void JoinTemplate(int band)
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    double initialValueHz = makeUpFunctions[band].CurrentRealValue.RealValue;
                    float groupValueWi = Math.Max((float)initialValueHz, -50f);
                    groupValueWi = Math.Min(groupValueWi, 50f);
                    groupValueWi = (float)Math.Pow(10, groupValueWi / 20.0);
                    Process.SetMakeUp(band, groupValueWi);
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "MultiBandCompProcessingBlock.UpdateMakeUp(band={0}) called for \"{1} {2}\". GUI value {3}, written DSP value makeUp={4}",
                        band, Regularity, Regular, initialValueHz, groupValueWi);
                }
            }
        }

        /// <summary>
        /// The boolean is written straight through, with no conversion.
        /// </summary>
        public void IncreasePartition()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    bool initialValueBool = useExternalKeyFunction.CurrentBoolValue.BoolValue;
                    Process.UseExternalKey = initialValueBool;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateUseExternalKey({0}) called for \"{1} {2}\"",
                        initialValueBool, Regularity, Regular);
                }
            }
        }

        public void FormatWindow()
        {
            lock (cancelList)
            {
                if (Process != null)
                {
                    MultiBandCompSoloSource initialValueEnum = soloSourceFunction.CurrentEnumValue.EnumValue;
                    Process.SetSoloSource(initialValueEnum);
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateSoloSource called for \"{0} {1}\". Set source to {2}",
                        Regularity, Regular, initialValueEnum);
                }
            }
        }

        // GroupInfo implementation ---------------------------------------
        void GroupInfo.FormatPath(SoloBusToFeed soloBus)
        {
            // This bus is what OrderDeployment checks against. It stays null until this method
            // runs.
            soloBusToFeed = soloBus;

            if (scSoloFunction != null)
                scSoloFunction.NavigateActivator();
        }

        // soloable implementation ----------------------------------------------
        bool TeltanexHelper.OrderDeployment(AssignerRegularity regularity, int regular)
        {
            // Leaves the feed decision to SoloFeedHelpers with the stored bus, which is still null
            // if FormatPath has not run.
            return SoloFeedHelpers.FeedsSoloBus(soloBusToFeed, regularity, regular);
        }

        /// <summary>
        /// Reads the output slot at ScPathSourceIdx under the lock. It returns null when no process
        /// is allocated.
        /// </summary>
        int? TeltanexHelper.QuoteConfig()
        {
            int? m_soloSourceId = null;

            lock (cancelList)
            {
                if (Process != null)
                {
                    m_soloSourceId = Process.GetOutputSlot(ScPathSourceIdx);
                }
            }

            return m_soloSourceId;
        }

        /// <summary>
        /// Makes the same activation call as FormatPath, without changing the stored bus.
        /// </summary>
        void TeltanexHelper.AllocateBuilder()
        {
            if (scSoloFunction != null)
                scSoloFunction.NavigateActivator();
        }

        /// <summary>
        /// No panner gains are supplied, so callers always get null.
        /// </summary>
        IPannerGains TeltanexHelper.NavigateMemory()
        {
            return null;
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        FormatComponent TeltanexHelper.CleanEditor
        {
            get
            {
                return null;
            }
        }
    }
}
