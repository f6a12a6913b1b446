/*
 * Connects five knob parameters of an envelope-driven flanger to a pooled DSP process object. Each
 * parameter class holds a static default, gives its base a knob, snapshot storage and grouping,
 * and on UpdateHardware logs and calls one conversion method on the owning ActivityFactory.
 * ActivityFactory creates the five parameters, takes a FlangerEnvelopeProcess in DisposeMenu and
 * returns it in SaveFunction. Each conversion method reads the knob's current value, scales it and
 * writes it to that process. Allocation, release and every conversion share the lock on
 * cancelList, and while no process is held a conversion call has no effect.
 */
#region Using Declarations

using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.DisplayUtils;
using PRIRORA.RalneRen.Platform.SettingsViewer;

#endregion

namespace AudioServer
{
    #region ModDepth Function

    /// <summary>
    /// Mod-depth knob shown as a percentage with a default of 20; ActivityFactory.InsertAction
    /// turns its value into the process LFO depth, so the default becomes 0.1.
    /// </summary>
    internal class EditorFactory : RealGenericFunction
    {
        #region Private Data
        private readonly ActivityFactory processingBlock;
        /// <summary>
        /// Static, so one default object serves every instance of this parameter.
        /// </summary>
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(20.0);
        #endregion

        #region Constructors
        /// <summary>
        /// The snapshot storage is built on the block's AutoSection, and the grouping is given null
        /// as its second argument.
        /// </summary>
        public EditorFactory(string functionName, int regular, AssignerRegularity regularity, int index, ActivityFactory block)
            : base(DefaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            processingBlock = block;
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, regular, index,
                                                         DisplayAs.DisplayAsPercent,
                                                         StandardLegends.ModDepthLegends,
                                                         this, false), new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        #endregion
        protected override void UpdateHardware()
        {
            ((TraceSource)ActivityFactory.sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerEnvelopeModDepthFunction: Update Hardware called with value {0}", CurrentRealValue);
            // InsertAction reads CurrentRealValue back from this object instead of taking it as an
            // argument, so the block writes whatever value the knob holds when the call runs.
            processingBlock.InsertAction();
        }
    }

    #endregion

    #region Mix Function

    /// <summary>
    /// Mix knob with a default of 100; RebuildPartition writes it to the process as a fraction, so
    /// 100 becomes 1.0 and 50 becomes 0.5.
    /// </summary>
    internal class StreamStream : RealGenericFunction
    {
        #region Private Data
        private readonly ActivityFactory processingBlock;
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100.0);
        #endregion

        #region Constructors
        public StreamStream(string functionName, int regular, AssignerRegularity regularity, int index, ActivityFactory block)
            : base(DefaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            processingBlock = block;
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, regular, index,
                                                         DisplayAs.DisplayAsPercent,
                                                         StandardLegends.FxMixLegends,
                                                         this, false), new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        #endregion
        protected override void UpdateHardware()
        {
            ((TraceSource)ActivityFactory.sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerEnvelopeMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.RebuildPartition();
        }
    }

    #endregion

    #region Feedback Function

    /// <summary>
    /// Feedback knob whose base gets -90 and 90 with a default of -60, so unlike the other knobs
    /// its value can be negative; IncreaseProcess divides by 100, giving -0.6 for the default.
    /// </summary>
    internal class Emulator : RealGenericFunction
    {
        #region Private Data
        private readonly ActivityFactory processingBlock;
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(-60.0);

        #endregion

        #region Constructors
        public Emulator(string functionName, int regular, AssignerRegularity regularity, int index, ActivityFactory block)
            : base(DefaultValue, -90.0, 90.0, double.NaN, double.NaN, false)
        {
            processingBlock = block;
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, regular, index,
                                                         DisplayAs.DisplayAsPercent,
                                                         StandardLegends.FeedbackLegends,
                                                         this,
                                                         false), new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        #endregion
        protected override void UpdateHardware()
        {
            ((TraceSource)ActivityFactory.sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerEnvelopeFeedbackFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.IncreaseProcess();
        }
    }

    #endregion

    #region Threshold Function

    /// <summary>
    /// Threshold knob shown as gain, with a default of -40 and base arguments -90 and 0;
    /// ViewAssistant converts it from decibels to a linear level, so -40 becomes 0.01.
    /// </summary>
    internal class RegistryStack : RealGenericFunction
    {
        #region Private Data
        private readonly ActivityFactory processingBlock;
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(-40.0);
        #endregion

        #region Constructors
        public RegistryStack(string functionName, int regular, AssignerRegularity regularity, int index, ActivityFactory block)
            : base(DefaultValue, -90.0, 0.0, double.NaN, double.NaN, false)
        {
            processingBlock = block;
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, regular, index,
                                                         DisplayAs.DisplayAsGain,
                                                         StandardLegends.DynThresholdLegends,
                                                         this,
                                                         false), new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        #endregion
        protected override void UpdateHardware()
        {
            ((TraceSource)ActivityFactory.sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerEnvelopeThresholdFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.ViewAssistant();
        }
    }

    #endregion

    #region Sensitivity Function

    /// <summary>
    /// Sensitivity knob with a default of 50, which FreeMethod writes to the process as 0.5.
    /// </summary>
    internal class NetworkSettings : RealGenericFunction
    {
        #region Private Data
        private readonly ActivityFactory processingBlock;
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(50.0);

        #endregion

        #region Constructors
        public NetworkSettings(string functionName, int regular, AssignerRegularity regularity, int index, ActivityFactory block)
            : base(DefaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            processingBlock = block;
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, regular, index,
                                                         DisplayAs.DisplayAsPercent,
                                                         StandardLegends.SensitivityLegends,
                                                         this,
                                                         false), new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }
        #endregion
        protected override void UpdateHardware()
        {
            ((TraceSource)ActivityFactory.sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerEnvelopeSensitivityFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.FreeMethod();
        }
    }

    #endregion

    #region DSP Block

    /// <summary>
    /// Owns the five envelope-flanger parameters and the process they drive, and holds the
    /// conversions from knob values to process fields.
    /// </summary>
    internal class ActivityFactory : BitmapSettings
    {
        #region Private Data
        private readonly StreamStream mixFunction;
        private readonly EditorFactory modDepthFunction;
        private readonly Emulator feedbackFunction;
        private readonly RegistryStack thresholdFunction;
        private readonly NetworkSettings sensitivityFunction;
        #endregion

        #region Constructors
        /// <summary>
        /// Static, so every block and parameter class in this file logs through the one
        /// FlangerEnvelopeBlock source.
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("FlangerEnvelopeBlock");
        /// <summary>
        /// Each parameter gets the same regular and regularity, index 0 and a back-reference to
        /// this block, which its UpdateHardware uses to reach the matching conversion. Subscribing
        /// to the global sample-rate control lets the rate-dependent threshold coefficients be
        /// recomputed when the rate changes.
        /// </summary>
        public ActivityFactory(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType ledColour = LedColourType.Red)
            : base(regularity, regular, autoSection, ledColour)
        {
            StoreFunction(mixFunction = new StreamStream("FlangerEnvelopeMix", regular, regularity, 0, this));
            StoreFunction(modDepthFunction = new EditorFactory("FlangerEnvelopeModDepth", regular, regularity, 0, this));
            StoreFunction(feedbackFunction = new Emulator("FlangerEnvelopeFeedback", regular, regularity, 0, this));
            StoreFunction(thresholdFunction = new RegistryStack("FlangerEnvelopeThreshold", regular, regularity, 0, this));
            StoreFunction(sensitivityFunction = new NetworkSettings("FlangerEnvelopeSensitivity", regular, regularity, 0, this));
            SelectDrive("FlangerEnvelopeIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            AddResetFunction("FlangerEnvelopeReset");

            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += OnSampleRateChanged;
        }
        /// <summary>
        /// Typed view of the base messageList; the as cast yields null when messageList holds
        /// anything else, and every conversion then behaves as if no process were held.
        /// </summary>
        private FlangerEnvelopeProcess FlangerProcess
        {
            get
            {
                return messageList as FlangerEnvelopeProcess;
            }
            set
            {
                messageList = value;
            }
        }
        #endregion

        /// <summary>
        /// Only the threshold path depends on the sample rate, through its two detector
        /// coefficients, so it is the one method re-run here.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            ViewAssistant();
        }

        /// <summary>
        /// Takes a process from the FlangersEnvelope pool inside the same lock the conversions use,
        /// so no conversion runs while the reference is being replaced.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                FlangerProcess = AddCommand.FlangersEnvelope.Allocate();
            }
        }

        /// <summary>
        /// Free is skipped when nothing is held, and the reference is cleared inside the same
        /// locked section, so later conversions see null and skip the write instead of reaching a
        /// released process.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    AddCommand.FlangersEnvelope.Free(FlangerProcess);
                }
                FlangerProcess = null;
            }
        }

        /// <summary>
        /// Read from the global settings viewer on every call, so the current rate is used rather
        /// than one captured at construction.
        /// </summary>
        protected double GetSampleRate()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        public void RebuildPartition()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double guiValue = mixFunction.CurrentRealValue.RealValue;
                    // Percent to fraction: 100 gives 1.0, 25 gives 0.25.
                    double dspValue = guiValue/100.0;
                    FlangerProcess.Mix = dspValue;
                    ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerEnvelopeProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values Mix={3}", Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        public void InsertAction()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double guiValue = modDepthFunction.CurrentRealValue.RealValue;
                    // Halving after the percent conversion puts the depth between 0 and 0.5 for
                    // knob values 0 to 100: 100 gives 0.5, the default 20 gives 0.1.
                    double dspValue = guiValue/100.0*0.5;
                    FlangerProcess.LfoDepth = dspValue;
                    ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerEnvelopeProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, written DSP values LFODepth={3}", Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        public void IncreaseProcess()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double guiValue = feedbackFunction.CurrentRealValue.RealValue;
                    // The sign is kept: the default -60 gives -0.6, and 90 gives 0.9.
                    double dspValue = guiValue/100.0;
                    FlangerProcess.Feedback = dspValue;
                    ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerEnvelopeProcessingBlock.UpdateFeedback() called for \"{0} {1}\". GUI value {2}, written DSP values Feedback={3}", Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        public void ViewAssistant()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double guiValue = thresholdFunction.CurrentRealValue.RealValue;
                    double sampleRate = GetSampleRate();
                    // Decibels to linear amplitude, 10^(dB/20): -40 gives 0.01, -20 gives 0.1, 0
                    // gives 1, and -90 gives about 3.2e-5.
                    double threshold = Math.Pow(10.0, guiValue/20.0);
                    // One-pole coefficient 1 - exp(-2*pi*2/sampleRate); at 48000 Hz the exponent
                    // is about 2.6e-4 and so is the coefficient. Because it depends on the rate,
                    // OnSampleRateChanged re-runs this method.
                    float volDetectCoeff = (float) (1.0 - Math.Exp(-Math.PI*2.0*(2.0/sampleRate)));
                    // Same formula with 800 in place of 2: at 48000 Hz, 2*pi*800/48000 is about
                    // 0.1047 and the coefficient about 0.099; a higher sample rate gives a smaller
                    // coefficient.
                    float volDetectHpCoeff = (float) (1.0 - Math.Exp(-Math.PI*2.0*(800.0/sampleRate)));
                    // All three values are written inside one lock, so no other conversion or
                    // release can run between them.
                    FlangerProcess.Threshold = threshold;
                    FlangerProcess.VolDetectCoeff = volDetectCoeff;
                    FlangerProcess.VolDetectHpCoeff = volDetectHpCoeff;
                    ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerEnvelopeProcessingBlock.UpdateThreshold() called for \"{0} {1}\". GUI value {2}, written DSP values Threshold={3}, VolDetectCoeff={4}, VolDetectHPCoeff={5}", Regularity, Regular, guiValue, threshold, volDetectCoeff, volDetectHpCoeff);
                }
            }
        }

        public void FreeMethod()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double guiValue = sensitivityFunction.CurrentRealValue.RealValue;
                    // Percent to fraction: the default 50 gives 0.5, and 100 gives 1.0.
                    double dspValue = guiValue/100.0;
                    FlangerProcess.Sensitivity = dspValue;
                    ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerEnvelopeProcessingBlock.UpdateSensitivity() called for \"{0} {1}\". GUI value {2}, written DSP values Sensitivity={3}", Regularity, Regular, guiValue, dspValue);
                }
            }
        }
    }

    #endregion
}
