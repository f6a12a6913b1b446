/*
 * Connects the knobs and curve switch of a classic flanger to a pooled FlangerClassicProcess. The
 * mod-depth and mod-rate parameter classes here log in UpdateHardware and call back into
 * AddinContext, whose matching method reads the knob, scales it and writes it to the process under
 * the lock on cancelList. AddinContext takes the process in DisposeMenu and returns it in
 * SaveFunction, and while none is held every update method does nothing. The mod rate is written
 * as a per-sample step, so it is recomputed when the global sample rate changes.
 */
#region Using Declarations

using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AssignerLib;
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
    /// Classic mod-depth knob with a default of 40, which InsertAction turns into an LFO depth of
    /// 0.2.
    /// </summary>
    internal class RegistryTable : RealGenericFunction
    {
        #region Private Data
        private readonly AddinContext processingBlock;
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(40.0);
        #endregion

        #region Constructors
        public RegistryTable(string functionName, int regular, AssignerRegularity regularity, int index, AddinContext block)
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
            ((TraceSource)AddinContext.sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerClassicModDepthFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.InsertAction();
        }
    }

    #endregion

    #region ModRate Function

    /// <summary>
    /// Mod-rate knob shown as a frequency on a logarithmic scale, with a default of 0.08 and base
    /// arguments 0.01 and 10. Unlike the percent knobs, it uses SnapshotStorageGenericStorage and
    /// LinkToMasterSlaveGenericGrouping instead of the Offset variants.
    /// </summary>
    internal class PageQueue : RealGenericFunction
    {
        #region Private Data
        private readonly AddinContext processingBlock;
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0.08);

        #endregion

        #region Constructors
        public PageQueue(string functionName, int regular, AssignerRegularity regularity, int index, AddinContext block)
            : base(DefaultValue, 0.01, 10.0, double.NaN, double.NaN, false)
        {
            processingBlock = block;
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, regular, index,
                                                         DisplayAs.DisplayAsFreq,
                                                         StandardLegends.ModRateLegends,
                                                         this,
                                                         false,
                                                         ScaleType.Logarithmic), new SnapshotStorageGenericStorage(this, block.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }
        #endregion
        protected override void UpdateHardware()
        {
            ((TraceSource)AddinContext.sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerClassicModRateFunction: Update Hardware called with value {0}", CurrentRealValue);
            // AttachToolbox divides this value by the sample rate, so both a rate-knob change and
            // a sample-rate change end up in that method.
            processingBlock.AttachToolbox();
        }
    } 
    #endregion

    #region DSP Block

    /// <summary>
    /// Owns the classic flanger parameters and their process; the static sessionPosition gives all
    /// instances and the parameter classes one FlangerClassicBlock trace source.
    /// </summary>
    internal class AddinContext : BitmapSettings
    {
        #region Private Data
        private readonly FlangerClassicMixFunction mixFunction;
        private readonly PageQueue modRateFunction;
        private readonly RegistryTable modDepthFunction;
        private readonly LineProvider feedbackFunction;
        private readonly FlangerClassicCurveFunction curveFunction;

        #endregion

        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("FlangerClassicBlock");

        #region Constructors
        /// <summary>
        /// Parameters are created with index 0 and a back-reference to this block. The curve
        /// switches are set up after curveFunction exists, and the sample-rate subscription keeps
        /// LfoDelta in step with the rate.
        /// </summary>
        public AddinContext(AssignerRegularity regularity, int regular, AutoSection autoSection, LedColourType ledColour = LedColourType.Red)
            : base(regularity, regular, autoSection, ledColour)
        {
            StoreFunction(mixFunction = new FlangerClassicMixFunction("FlangerClassicMix", regular, regularity, 0, this));
            StoreFunction(modRateFunction = new PageQueue("FlangerClassicModRate", regular, regularity, 0, this));
            StoreFunction(modDepthFunction = new RegistryTable("FlangerClassicModDepth", regular, regularity, 0, this));
            StoreFunction(feedbackFunction = new LineProvider("FlangerClassicFeedback", regular, regularity, 0, this));
            StoreFunction(curveFunction = new FlangerClassicCurveFunction("FlangerClassicCurve", regular, regularity, 0, this));

            InitialiseEnums(regularity, regular);
            SelectDrive("FlangerClassicIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            AddResetFunction("FlangerClassicReset");

            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += OnSampleRateChanged;
        }
        /// <summary>
        /// Typed view of the base messageList; the as cast yields null when messageList holds
        /// another type, and every update method then skips its write.
        /// </summary>
        private FlangerClassicProcess FlangerProcess
        {
            get
            {
                return messageList as FlangerClassicProcess;
            }
            set
            {
                messageList = value;
            }
        }
        #endregion

        /// <summary>
        /// Three switches share the FlangerClassicCurve name and index 0. The first two select
        /// Triangle and Sine with their short and long labels, and the third passes null for the
        /// value.
        /// </summary>
        private void InitialiseEnums(AssignerRegularity regularity, int regular)
        {
            #region Curve

            new EnumToSwitch<FlangerClassicCurve>("FlangerClassicCurve", regularity, regular, 0, "FlangerClassicCurveTriangle", new string[]{"Tri", "Triangle"}, FlangerClassicCurve.Triangle);
            new EnumToSwitch<FlangerClassicCurve>("FlangerClassicCurve", regularity, regular, 0, "FlangerClassicCurveSine", new string[]{"Sine"}, FlangerClassicCurve.Sine);
            new EnumToSwitch<FlangerClassicCurve>("FlangerClassicCurve", regularity, regular, 0, "FlangerClassicCurveCycle", new string[] { "Curv", "Curve" }, null, null);

            #endregion
        }

        #region Method Adaptions to DSP Process

        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                // Allocation from the FlangersClassic pool happens inside the same lock the update
                // methods take, so none runs while the reference changes.
                FlangerProcess = AddCommand.FlangersClassic.Allocate();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // Free is skipped when nothing is held, and the reference is cleared inside the
                // lock, so later updates skip their write rather than reaching a released process.
                if (FlangerProcess != null)
                {
                    AddCommand.FlangersClassic.Free(FlangerProcess);
                }
                FlangerProcess = null;
            }
        }


        /// <summary>
        /// LfoDelta is the only value in this block derived from the sample rate, so AttachToolbox
        /// is the only method re-run.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            AttachToolbox();
        }

        protected double GetSampleRate()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        #endregion

        #region Method According to Function

        public void RebuildPartition()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double guiValue = mixFunction.CurrentRealValue.RealValue;
                    // Percent to fraction: 100 gives 1.0, 50 gives 0.5.
                    double dspValue = guiValue/100.0;
                    FlangerProcess.Mix = dspValue;
                    ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerClassicProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values Mix={3}", Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        public void AttachToolbox()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    double guiValue = modRateFunction.CurrentRealValue.RealValue;
                    // Cycles per second divided by samples per second gives the LFO phase step per
                    // sample: the default 0.08 at 48000 Hz gives about 1.67e-6, and 10 gives about
                    // 2.08e-4. The result is narrowed to float for the process.
                    float dspValue = (float) (guiValue/GetSampleRate());
                    FlangerProcess.LfoDelta = dspValue;
                    ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerClassicProcessingBlock.UpdateModRate() called for \"{0} {1}\". GUI value {2}, written DSP values LFODelta={3}", Regularity, Regular, guiValue, dspValue);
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
                    // Halving after the percent conversion gives 0.5 for 100 and 0.2 for the
                    // default 40.
                    double dspValue = guiValue/100.0*0.5;
                    FlangerProcess.LfoDepth = dspValue;
                    ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerClassicProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, written DSP values LFODepth={3}", Regularity, Regular, guiValue, dspValue);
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
                    // Percent to fraction with the sign kept, so 50 gives 0.5 and -50 gives -0.5.
                    double dspValue = guiValue/100.0;
                    FlangerProcess.Feedback = dspValue;
                    ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerClassicProcessingBlock.UpdateFeedback() called for \"{0} {1}\". GUI value {2}, written DSP values Feedback={3}", Regularity, Regular, guiValue, dspValue);
                }
            }
        }

        public void UpdateConfig()
        {
            lock (cancelList)
            {
                if (FlangerProcess != null)
                {
                    FlangerClassicCurve curve = curveFunction.CurrentEnumValue.EnumValue;
                    // Any curve other than Sine, Triangle included, is written as 0; only Sine is
                    // written as 1.
                    int dspCurve = 0;
                    if (curve == FlangerClassicCurve.Sine)
                    {
                        dspCurve = 1;
                    }
                    FlangerProcess.Curve = dspCurve;
                    ((TraceSource)sessionPosition).TraceEvent(TraceEventType.Verbose, 0, "FlangerClassicProcessingBlock.UpdateCurve() called for \"{0} {1}\". Written DSP values Curve={2}", Regularity, Regular, dspCurve);
                }
            }
        }

        #endregion
    } 
    #endregion
}
