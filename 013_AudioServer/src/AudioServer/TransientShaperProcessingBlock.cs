/*
 * Drives a transient shaper DSP process from six controls: gain, amount, speed, invert, solo and
 * output gain, plus standard In and Reset functions. Each control's UpdateHardware calls back into
 * a matching Update method here. That method takes stateLock, reads the control's current value,
 * converts it where needed and writes it to the DSP process. If no process is allocated, the
 * method does nothing. OnDspCreate allocates the process and OnDspDestroy frees it. The sample
 * rate subscription is kept to exactly one while the process exists. The IHasSoloFunction members
 * report which solo bus and DSP output slot feed solo.
 */
namespace AudioServer
{
    using System;
    using System.Diagnostics;
    using PRIRORA.AssignerLib.Adaptors;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.SettingsViewer;

    #region Main processing block class
    /// <summary>
    /// Processing block for Transient shapers.
    /// </summary>
    class TransientShaperProcessingBlock : ProcessingBlock, IHasSoloBusType, IHasSoloFunction
    {
        #region static declarations
        /// <summary>
        /// Shared with the gain function classes below, which log through it too.
        /// </summary>
        public static readonly SeverityTraceSource TRACE = new SeverityTraceSource("TransientShaperBlock");

        /// <summary>
        /// Output slot on the DSP object from where the signal must be taken.
        /// </summary>
        private static readonly int TRANSIENT_SHAPER_DSP_OUTPUT_SLOT = 1;
        #endregion

        #region generic function members
        private readonly TransientShaperGainFunction transientShaperGainFunction;
        private readonly TransientShaperAmountFunction transientShaperAmountFunction;
        private readonly TransientShaperSpeedFunction transientShaperSpeedFunction;
        private readonly TransientShaperInvertFunction transientShaperInvertFunction;
        private readonly SoloFunction transientShaperSoloFunction;
        private readonly TransientShaperOutputGainFunction transientShaperOutputGainFunction;
        #endregion

        #region DSP state members
        /// <summary>
        /// The `as` cast returns null when no process is allocated, and every Update method tests
        /// for that null before writing.
        /// </summary>
        private TransientShaperProcess TransientShaperProcess
        {
            get { return this.processBlock as TransientShaperProcess; }

            set
            {
                this.processBlock = value;
            }
        }
        #endregion

        /// <summary>
        /// Read by HandlesSoloBus. It keeps its default value until SetSoloBusType is called.
        /// </summary>
        private SoloBusToFeed soloBusType;

        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <returns></returns>
        public TransientShaperProcessingBlock(AssignerRegularity regularity, int regular, AutoSection guiFacade, LedColourType colourType = LedColourType.Orange)
            : base(regularity, regular, guiFacade, colourType)
        {
            // -----------------------
            // Generic functions
            // -----------------------
            StoreFunction(this.transientShaperGainFunction = new TransientShaperGainFunction("TransientShaperGain", regular, regularity, 0, this));
            // The gain and output gain constructors take regular before regularity, while
            // SoloFunction takes regularity first, so the argument order differs per constructor.
            StoreFunction(this.transientShaperAmountFunction = new TransientShaperAmountFunction("TransientShaperAmount", regular, regularity, 0, this));
            StoreFunction(this.transientShaperSpeedFunction = new TransientShaperSpeedFunction("TransientShaperSpeed", regular, regularity, 0, this));
            StoreFunction(this.transientShaperInvertFunction = new TransientShaperInvertFunction("TransientShaperInvert", regular, regularity, 0, this));
            StoreFunction(this.transientShaperSoloFunction = new SoloFunction("TransientShaperSolo", regularity, regular, 0, this), LedColourType.Yellow);
            StoreFunction(this.transientShaperOutputGainFunction = new TransientShaperOutputGainFunction("TransientShaperOutGain", regular, regularity, 0, this));

            AddInFunction("TransientShaperIn", true, InSwitch.Behaviour.Bypass, StandardLegends.FxInLegends);
            AddResetFunction("TransientShaperReset");

            // Perform static mappings
            new LatchToMomentarySwitch("TransientShaperSolo", Regularity, Regular, 0, "TransientShaperMomentarySolo", true);

            // The subscription is removed when the DSP block is destroyed, so the settings viewer
            // keeps this block alive only until then.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += this.OnSampleRateChanged;

        }

        #region DSP state update method
        protected override void OnDspCreate()
        {
            lock (this.stateLock)
            {
                this.TransientShaperProcess = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.TransientShapers.Allocate();
                // Removing before adding leaves exactly one subscription. The constructor has
                // already subscribed, and a destroy/create cycle would otherwise add a second
                // handler.
                SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged -= this.OnSampleRateChanged;
                SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += this.OnSampleRateChanged;
            }
        }

        protected override void OnDspDestroy()
        {
            lock (this.stateLock)
            {
                // The null check makes a destroy without a prior create, or a second destroy, do
                // nothing.
                if (this.TransientShaperProcess != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.TransientShapers.Free(this.TransientShaperProcess);
                    // Clearing the reference makes every Update method and GetSoloDspOutputSlot
                    // skip the DSP from now on.
                    this.TransientShaperProcess = null;
                }
                // After destroy, sample rate changes no longer reach this block until OnDspCreate
                // subscribes again.
                SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged -= this.OnSampleRateChanged;
            }
        }
        #endregion

        protected double GetSampleRate()
        {
            // The rate comes from the global settings viewer, not from any state held by this
            // block.
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        #region Event handlers
        private void OnSampleRateChanged(object sender, EventArgs args)
        {
            // Runs on whatever thread raises the event. UpdateSampleRate takes stateLock itself.
            this.UpdateSampleRate();
        }
        #endregion

        public void UpdateSampleRate()
        {
            // The lock keeps this write from racing an allocation or free of the process in
            // OnDspCreate or OnDspDestroy.
            lock (this.stateLock)
            {
                if (this.TransientShaperProcess != null)
                {
                    double sr = this.GetSampleRate();
                    this.TransientShaperProcess.SampleRate = sr;

                    TRACE.TraceEvent(TraceEventType.Verbose, 0, "TransientShaperProcessingBlock.UpdateSampleRate() called for \"{0} {1}\". Written DSP value SampleRate={2}", this.Regularity, this.Regular, sr);
                }
            }
        }
        public void UpdateGain()
        {
            lock (this.stateLock)
            {
                if (this.TransientShaperProcess != null)
                {
                    // Read current value.
                    double gainDB = this.transientShaperGainFunction.CurrentRealValue.RealValue;

                    // Convert from db to gain, then pass down to the DSP block.

                    float gain = (float)ProcessingBlockUtils.DBToGain(gainDB);
                    this.TransientShaperProcess.Gain = gain;

                    TRACE.TraceEvent(TraceEventType.Verbose, 0, "TransientShaperProcessingBlock.UpdateGain() called for \"{0} {1}\". GUI value {2}, written DSP value gain={3}", this.Regularity, this.Regular, gainDB, gain);
                }
            }
        }
        public void UpdateAmount()
        {
            lock (this.stateLock)
            {
                if (this.TransientShaperProcess != null)
                {
                    // Read current value.
                    double amountDB = this.transientShaperAmountFunction.CurrentRealValue.RealValue;

                    // The cast to float applies to the control value before dividing. For example,
                    // 100 gives 100 / 100 × 1.5 × 0.9924 = 1.4886, and 50 gives 0.7443.
                    float amount = (float)amountDB / 100f * 1.5f * 0.9924f;
                    this.TransientShaperProcess.Amount = amount;

                    TRACE.TraceEvent(TraceEventType.Verbose, 0, "TransientShaperProcessingBlock.UpdateAmount() called for \"{0} {1}\". GUI value {2}, written DSP value amount={3}", this.Regularity, this.Regular, amountDB, amount);
                }
            }
        }
        public void UpdateSpeed()
        {
            lock (this.stateLock)
            {
                if (this.TransientShaperProcess != null)
                {
                    // Read current value.
                    float speed = (float)this.transientShaperSpeedFunction.CurrentRealValue.RealValue;
                    this.TransientShaperProcess.Speed = speed;

                    TRACE.TraceEvent(TraceEventType.Verbose, 0, "TransientShaperProcessingBlock.UpdateSpeed() called for \"{0} {1}\". Written DSP value speed={2}", this.Regularity, this.Regular, speed);
                }
            }
        }
        public void UpdateInvert()
        {
            lock (this.stateLock)
            {
                if (this.TransientShaperProcess != null)
                {
                    // Read current value.
                    bool invert = this.transientShaperInvertFunction.CurrentBoolValue.BoolValue;
                    this.TransientShaperProcess.Invert = invert;

                    TRACE.TraceEvent(TraceEventType.Verbose, 0, "TransientShaperProcessingBlock.UpdateInvert() called for \"{0} {1}\". Written DSP value invert={2}", this.Regularity, this.Regular, invert);
                }
            }
        }
        public void UpdateOutputGain()
        {
            lock (this.stateLock)
            {
                if (this.TransientShaperProcess != null)
                {
                    // Read current value.
                    double outGainDB = this.transientShaperOutputGainFunction.CurrentRealValue.RealValue;

                    // Convert from db to gain, then pass down to the DSP block.

                    float outGain = (float)ProcessingBlockUtils.DBToGain(outGainDB);
                    this.TransientShaperProcess.OutGain = outGain;

                    TRACE.TraceEvent(TraceEventType.Verbose, 0, "TransientShaperProcessingBlock.UpdateOutputGain() called for \"{0} {1}\". GUI value {2}, written DSP value outGain={3}", this.Regularity, this.Regular, outGainDB, outGain);
                }
            }
        }

        #region IHasSoloFunction
        void IHasSoloBusType.SetSoloBusType(SoloBusToFeed type)
        {
            // The type is stored first so that HandlesSoloBus answers with the new value while the
            // solo function refreshes.
            this.soloBusType = type;
            if (this.transientShaperSoloFunction != null)
            {
                this.transientShaperSoloFunction.UpdateSoloState();
            }
        }
        bool IHasSoloFunction.HandlesSoloBus(AssignerRegularity regularity, int regular)
        {
            // Whether this block feeds the bus of the given regularity and regular depends only on
            // the stored solo bus type.
            return SoloFeedHelpers.FeedsSoloBus(this.soloBusType, regularity, regular);
        }
        int? IHasSoloFunction.GetSoloDspOutputSlot()
        {
            // The result stays null when no DSP process is allocated, which tells the caller there
            // is no slot to tap.
            int? slot = null;
            lock (this.stateLock)
            {
                if (this.TransientShaperProcess != null)
                {
                    slot = this.TransientShaperProcess.GetOutputSlot(TRANSIENT_SHAPER_DSP_OUTPUT_SLOT);
                }
            }
            return slot;
        }
        void IHasSoloFunction.RefreshSolo()
        {
            if (this.transientShaperSoloFunction != null)
            {
                this.transientShaperSoloFunction.UpdateSoloState();
            }
        }
        IPannerGains IHasSoloFunction.GetFormatConversionGains()
        {
            // This block supplies no format conversion gains, so callers get null.
            return null;
        }

        /// <summary>
        /// Forwards the explicit interface member to the base block's FormatComponent.
        /// </summary>
        FormatComponent IHasSoloFunction.FormatComponent => this.FormatComponent;
        #endregion
    }
    #endregion

    #region Generic function classes
    /// <summary>
    /// Input gain control in decibels, -20 to +20 with a default of 0. It uses offset snapshot
    /// storage and offset-relative grouping, so linked instances shift relative to each other
    /// rather than copy values.
    /// </summary>
    internal class TransientShaperGainFunction : RealGenericFunction
    {
        #region private members
        private TransientShaperProcessingBlock parentProcessingBlock;

        private static RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
        #endregion

        #region constructor
        public TransientShaperGainFunction(string id, int regular, AssignerRegularity regularity, int userData, TransientShaperProcessingBlock parentProcessingBlock)
            : base(defaultValue, -20.0, +20.0)
        {
            this.parentProcessingBlock = parentProcessingBlock;

            SetFunctions(
                new KnobGenericAssignerFunction(id, regularity, regular, userData,
                    DisplayAs.DecibelsOneDecimal,
                    StandardLegends.FxInputGainLegends,
                    this),
                new OffsetRealSnapshotStorageGenericStorage(this, parentProcessingBlock.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        #endregion

        #region private methods
        #endregion

        #region public interface
        #endregion

        protected override void UpdateHardware()
        {
            // Forward control value to DSP chain.
            TransientShaperProcessingBlock.TRACE.TraceEvent(TraceEventType.Verbose, 0, "TransientShaperGainFunction: Update Hardware called with value {0}", this.CurrentRealValue);
            // The parent reads CurrentRealValue again under its own lock and converts it from
            // decibels.
            this.parentProcessingBlock.UpdateGain();
        }
    }

    /// <summary>
    /// Output gain control. Its range, storage and grouping match the input gain function, and its
    /// value is applied through UpdateOutputGain.
    /// </summary>
    internal class TransientShaperOutputGainFunction : RealGenericFunction
    {
        #region private members
        private TransientShaperProcessingBlock parentProcessingBlock;

        private static RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
        #endregion

        #region constructor
        public TransientShaperOutputGainFunction(string id, int regular, AssignerRegularity regularity, int userData, TransientShaperProcessingBlock parentProcessingBlock)
            : base(defaultValue, -20.0, 20.0)
        {
            this.parentProcessingBlock = parentProcessingBlock;

            SetFunctions(
                new KnobGenericAssignerFunction(id, regularity, regular, userData,
                    DisplayAs.DecibelsOneDecimal,
                    StandardLegends.FxOutputGainLegends,
                    this),
                new OffsetRealSnapshotStorageGenericStorage(this, parentProcessingBlock.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }
        #endregion

        #region private methods
        #endregion

        #region public interface
        #endregion

        protected override void UpdateHardware()
        {
            TransientShaperProcessingBlock.TRACE.TraceEvent(TraceEventType.Verbose, 0, "TransientShaperOutputGainFunction: Update Hardware called with value {0}", this.CurrentRealValue);
            this.parentProcessingBlock.UpdateOutputGain();
        }
    }

    #endregion

}
