/*
 * Builds the control side of a bass amp effect block and turns knob values into parameters on a
 * DSP process. MethodType owns seven knob functions: drive, presence, blend, bass, mid, treble and
 * post gain. When a knob changes, its UpdateHardware override calls one owner method, which reads
 * the knob's current value, scales it and writes it to the process. The process is taken from the
 * engine's BassAmps pool in DisposeMenu and returned in SaveFunction. Every read or write of it
 * happens under the cancelList lock, and a write is skipped while no process is allocated. A
 * change of sample rate is pushed to the process through HideIcon.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    /// <summary>
    /// Post-gain knob. It shows its value as a gain using the effect output gain legends, stores
    /// snapshots with offset storage in the owning block's AutoSection, and groups as
    /// offset-relative master/slave.
    /// </summary>
    class TemplateDictionary : RealGenericFunction
    {
        public TemplateDictionary(string name, AssignerRegularity regularity, int regular, int index, MethodType bassAmp)
            : base(DefaultValue, -36, 12, double.NaN, double.NaN, false)
        {
            // The owning block is kept so that UpdateHardware can push the new value into the
            // process that block shares with its other functions.
            owner = bassAmp;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                                                                         DisplayAs.DisplayAsGain, StandardLegends.FxOutputGainLegends, this,
                                                                         false, ScaleType.Linear),
                                   new OffsetRealSnapshotStorageGenericStorage(this, bassAmp.AutoSection),
                                   new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        

        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        readonly MethodType owner;

        /// <summary>
        /// Every post-gain change ends here. After tracing, SaveDialog converts the dB value and
        /// writes PostGain, but only if a process is allocated.
        /// </summary>
        protected override void UpdateHardware()
        {
            MethodType.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                                  "BassAmpPostGainFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);

            owner.SaveDialog();

        }
    }
    /// <summary>
    /// Presence knob with a default of 50. Its value is shown as an integer and it is scaled by 100
    /// before it reaches the DSP.
    /// </summary>
    class StreamInfo : RealGenericFunction
    {
        public StreamInfo(string name, AssignerRegularity regularity, int regular, int index, MethodType bassAmp)
            : base(DefaultValue, 0, 100, double.NaN, double.NaN, false)
        {
            owner = bassAmp;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                                                                        DisplayAs.DisplayAsIntReal, Legends, this,
                                                                         false, ScaleType.Linear),
                                   new OffsetRealSnapshotStorageGenericStorage(this, bassAmp.AutoSection),
                                   new OffsetRelativeMasterSlaveGenericGrouping(this)
                    );
        }

        /// <summary>
        /// The same label at three lengths, from shortest to longest.
        /// </summary>
        private static readonly string[] Legends = { "Pres", "Presnce", "Presence" };
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(50);
        readonly MethodType owner;

        /// <summary>
        /// NavigatePath divides the value by 100, so the default of 50 is written as Presence 0.5.
        /// </summary>
        protected override void UpdateHardware()
        {
            MethodType.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                                  "BassAmpPresenceFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);

            owner.NavigatePath();

        }
    }
    /// <summary>
    /// Block that owns the process (reached through ViewConfig, which wraps messageList) and the
    /// typed knob functions whose values feed it. All access to the process is serialised on
    /// cancelList, so allocation, freeing and parameter writes never overlap.
    /// </summary>
    class MethodType : BitmapSettings
    {
        public MethodType(AssignerRegularity regularity, int regular, AutoSection autoSection,
                                         LedColourType ledColour = LedColourType.NotSet | LedColourType.Yellow)
            : base(regularity, regular, autoSection, ledColour,false)
        {
            // Each function gets index 0 and this block as its owner. The readonly fields keep
            // typed references so the Update methods below can read each knob's current value.
            StoreFunction(driveFunction = new BassAmpDriveFunction("BassAmpDrive", regularity, regular, 0, this));
            StoreFunction(presenceFunction = new StreamInfo("BassAmpPresence", regularity, regular, 0, this));
            StoreFunction(blendFunction = new SelectionTree("BassAmpBlend", regularity, regular, 0, this));
            StoreFunction(bassFunction = new BassAmpBassFunction("BassAmpBass", regularity, regular, 0, this));
            StoreFunction(midFunction = new MenuFactory("BassAmpMid", regularity, regular, 0, this));
            StoreFunction(trebleFunction = new NetworkList("BassAmpTreble", regularity, regular, 0, this));
            StoreFunction(postGainFunction = new TemplateDictionary("BassAmpPostGain", regularity, regular, 0, this));

            SelectDrive("BassAmpIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            AddResetFunction("BassAmpReset");

            // The subscription is made at construction, before any process exists. HideIcon
            // ignores events while ViewConfig is null.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
        }


        /// <summary>
        /// Shared trace source. The knob classes log through it as MethodType.sessionPosition.
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("BassAmp");

        /// <summary>
        /// Only takes a process from the pool under the lock. Nothing in this method writes the
        /// current knob values to the new process.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                ViewConfig = DspEngine.AddCommand.BassAmps.Allocate();
            }
        }

        /// <summary>
        /// The null check lets this run when nothing was allocated. Setting the field to null
        /// afterwards makes every later Update method skip its write.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (ViewConfig != null)
                    DspEngine.AddCommand.BassAmps.Free(ViewConfig);
                ViewConfig = null;
            }
        }

        /// <summary>
        /// The `as` cast gives null when messageList is null or holds another type. Every writer
        /// treats that the same as "no process allocated".
        /// </summary>
        public BassAmpProcess ViewConfig
        {
            get { return messageList as BassAmpProcess; }
            set { messageList = value; }
        }

        protected double TestProcess()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        readonly BassAmpDriveFunction driveFunction;
        readonly StreamInfo presenceFunction;
        readonly SelectionTree blendFunction;
        readonly BassAmpBassFunction bassFunction;
        readonly MenuFactory midFunction;
        readonly NetworkList trebleFunction;
        readonly TemplateDictionary postGainFunction;

        void OnSampleRateChanged(object sender, EventArgs e)
        {
            HideIcon();
        }

        /// <summary>
        /// Writes the current sample rate through the ISampleRateAwareProcess interface. The cast
        /// is explicit, so a process that does not implement the interface throws
        /// InvalidCastException.
        /// </summary>
        public void HideIcon()
        {
            lock (cancelList)
            {

                if (ViewConfig != null && ViewConfig != null)
                {
                    double sampleRate = TestProcess();

                    ((ISampleRateAwareProcess)ViewConfig).SampleRate = sampleRate;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                                           "BassAmpProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}",
                                                           Regularity, Regular,
                                                           sampleRate);
                }
            }
        }

        /// <summary>
        /// Drive is written as the knob value divided by 100. For example, 75 becomes Drive 0.75.
        /// </summary>
        public void FreeVector()
        {
            lock (cancelList)
            {
                if (ViewConfig != null)
                {
                    double percent = driveFunction.CurrentRealValue.RealValue;
                    float drive = (float)(percent / 100);
                    ViewConfig.Drive = drive;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                                           "BassAmpProcessingBlock.UpdateDrive() called for \"{0} {1}\". GUI val {2}, written DSP value Drive={3}",
                                                           Regularity, Regular,
                                                           percent, drive);
                }
            }
        }

        public void NavigatePath()
        {
            lock (cancelList)
            {
                if (ViewConfig != null)
                {
                    double percent = presenceFunction.CurrentRealValue.RealValue;
                    float presence = (float)(percent / 100);
                    ViewConfig.Presence = presence;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                                           "BassAmpProcessingBlock.UpdatePresence() called for \"{0} {1}\". GUI val {2}, written DSP value Presence={3}",
                                                           Regularity, Regular,
                                                           percent, presence);
                }
            }
        }

        /// <summary>
        /// Maps the blend knob onto a piecewise-linear curve with three segments. The segments meet
        /// at 0.18 (knob 25) and 0.95 (knob 75), so the written value rises smoothly from 0 to 1.
        /// </summary>
        public void DeleteEditor()
        {
            lock (cancelList)
            {
                if (ViewConfig != null)
                {

                    double percent = blendFunction.CurrentRealValue.RealValue;
                    // A knob value outside 0..100 skips the mapping and writes Blend 0.
                    float blend = 0;
                    if (percent >= 0 && percent <= 100)
                    {
                        // Worked values: 10 gives 0.18*10/25 = 0.072; 50 gives 0.18 + 0.77*(25/50)
                        // = 0.565; 90 gives 0.95 + 0.05*(15/25) = 0.98; 100 gives 1.0.
                        if (percent < 25)
                            blend = (float)(0.18 * percent / 25);
                        else if (percent < 75)
                            blend = (float)(0.18 + 0.77 * ((percent - 25) / 50));
                        else
                            blend = (float)(0.95 + 0.05 * ((percent - 75) / 25));
                    }

                    ViewConfig.Blend = blend;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                                           "BassAmpProcessingBlock.UpdateBlend() called for \"{0} {1}\". GUI val {2}, written DSP value Blend={3}",
                                                           Regularity, Regular,
                                                           percent, blend);
                }
            }
        }

        /// <summary>
        /// The bass value is divided by 12, despite the local being called percent. For example, 6
        /// becomes Bass 0.5 and -12 becomes -1.
        /// </summary>
        public void ClearAddin()
        {
            lock (cancelList)
            {
                if (ViewConfig != null)
                {
                    double percent = bassFunction.CurrentRealValue.RealValue;
                    float bass = (float)(percent / 12);
                    ViewConfig.Bass = bass;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                                           "BassAmpProcessingBlock.UpdateBass() called for \"{0} {1}\". GUI val {2}, written DSP value Bass={3}",
                                                           Regularity, Regular,
                                                           percent, bass);
                }
            }
        }

        /// <summary>
        /// Same scaling as bass: the mid value divided by 12, so -3 becomes Mid -0.25.
        /// </summary>
        public void ClearNetwork()
        {
            lock (cancelList)
            {
                if (ViewConfig != null)
                {
                    double percent = midFunction.CurrentRealValue.RealValue;
                    float mid = (float)(percent / 12);
                    ViewConfig.Mid = mid;

                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                                           "BassAmpProcessingBlock.UpdateMid() called for \"{0} {1}\". GUI val {2}, written DSP value Mid={3}",
                                                           Regularity, Regular,
                                                           percent, mid);
                }
            }
        }

        /// <summary>
        /// The treble value divided by 12 is written as Treble, so 12 becomes 1.0.
        /// </summary>
        public void DetachTemplate()
        {
            lock (cancelList)
            {
                if (ViewConfig != null)
                {

                    double percent = trebleFunction.CurrentRealValue.RealValue;
                    float treble = (float)(percent / 12);
                    ViewConfig.Treble = treble;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                                           "BassAmpProcessingBlock.UpdateTreble() called for \"{0} {1}\". GUI val {2}, written DSP value Treble={3}",
                                                           Regularity, Regular,
                                                           percent, treble);
                }
            }
        }

        /// <summary>
        /// Post gain is held in dB on the knob. ProcessingBlockUtils.DBToGain converts it before it
        /// is written as PostGain.
        /// </summary>
        public void SaveDialog()
        {
            lock (cancelList)
            {
                if (ViewConfig != null)
                {
                    double db = postGainFunction.CurrentRealValue.RealValue;
                    float gain = (float)ProcessingBlockUtils.DBToGain(db);
                    ViewConfig.PostGain = gain;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                                           "BassAmpProcessingBlock.UpdatePostGain() called for \"{0} {1}\". GUI val {2}, written DSP value PostGain={3}",
                                                           Regularity, Regular,
                                                           db, gain);
                }
            }
        }
    }
    /// <summary>
    /// Treble knob with a default of 0, shown as a gain with its own two-length legend.
    /// UpdateHardware forwards to DetachTemplate.
    /// </summary>
    class NetworkList : RealGenericFunction
    {
        public NetworkList(string name, AssignerRegularity regularity, int regular, int index, MethodType bassAmp)
            : base(DefaultValue, -12, 12, double.NaN, double.NaN, false)
        {
            owner = bassAmp;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index,
                                                                        DisplayAs.DisplayAsGain, Legends, this,
                                                                         false, ScaleType.Linear),
                                   new OffsetRealSnapshotStorageGenericStorage(this, bassAmp.AutoSection),
                                   new OffsetRelativeMasterSlaveGenericGrouping(this)
                    );
        }


        private static readonly string[] Legends = { "Treb", "Treble" };
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        readonly MethodType owner;

        protected override void UpdateHardware()
        {
            MethodType.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                                                  "BassAmpTrebleFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);

            owner.DetachTemplate();

        }
    }
}
