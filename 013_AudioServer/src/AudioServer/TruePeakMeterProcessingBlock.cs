/*
 * Meters up to six channels with true-peak meters. For each channel there is one signal meter and
 * one peak-hold meter, each bound to a DSP meter index from TruePeakMeterProcess. The block's
 * format decides which channels are enabled and which component each meter shows. If the block has
 * no format of its own, it uses the first master block's format. The DSP process is allocated and
 * freed with the DSP lifetime under stateLock. A peak-hold reset on a master block first resets
 * all of its slave blocks, then resets its own DSP.
 */
namespace AudioServer
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AssignerLib.Adaptors;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.DisplayUtils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    #region Main processing block class
    /// <summary>
    /// Generic Functions user processing block aggregation class.
    /// </summary>
    class TruePeakMeterProcessingBlock : ProcessingBlock, IPathMetering
    {
        private static readonly SeverityTraceSource TRACE = new SeverityTraceSource("TruePeakMeterBlock");

        /// <summary>
        /// Number of meter channels, also reported as both NumInputs and NumOutputs.
        /// </summary>
        private const int NUM_INPUTS = 6;

        #region generic function members
        private readonly List<TruePeakMeterFunction> signalMeterFunctions;
        private readonly List<TruePeakMeterFunction> peakHoldMeterFunctions;
        #endregion

        #region DSP state members
        private TruePeakMeterProcess TruePeakMeterProcess
        {
            get { return this.processBlock as TruePeakMeterProcess; }
            set { this.processBlock = value; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <returns></returns>
        public TruePeakMeterProcessingBlock(AssignerRegularity regularity, int regular, AutoSection guiFacade)
            : base(regularity, regular, guiFacade, LedColourType.Red)
        {
            this.signalMeterFunctions = new List<TruePeakMeterFunction>();
            this.peakHoldMeterFunctions = new List<TruePeakMeterFunction>();

            // We need to create no generic functions. The 12 meter functions are created below.
            AddGroupAwareFunction();

            for (int ch = 0; ch < NUM_INPUTS; ++ch)
            {
                // Both lists are filled in the same loop, so index ch refers to the same channel
                // in each. UpdateMasterInfo relies on that.
                this.signalMeterFunctions.Add(new TruePeakMeterFunction("TruePeakMeterSignalMeter", regularity, regular, ch, this, this.GroupingAwareFunction, TruePeakMeterProcess.GetSignalMeterIndex(ch)));
                this.peakHoldMeterFunctions.Add(new TruePeakMeterFunction("TruePeakMeterPeakHoldMeter", regularity, regular, ch, this, this.GroupingAwareFunction, TruePeakMeterProcess.GetPeakHoldMeterIndex(ch)));
            }

            // Registers the six signal meters first, then the six peak-hold meters.
            foreach (var assignerFunction in this.signalMeterFunctions.Concat(this.peakHoldMeterFunctions))
            {
                this.StoreAssignerFunction(assignerFunction);
            }

            var resetPeakHoldFunction = new TruePeakMeterResetPeakHold("TruePeakMeterResetPeakHold", regularity, regular, 0, this);
            this.StoreAssignerFunction(resetPeakHoldFunction);
            new PressHoldSwitch(resetPeakHoldFunction.Id, resetPeakHoldFunction.Id.Name + ".PressHold", false, false);
            this.StoreFunction(new TruePeakMeterPeakHoldCondition("TruePeakMeterRelease", regularity, regular, 0, guiFacade));
            this.StoreFunction(new TruePeakMeterTargetFunction("TruePeakMeterTarget", regularity, regular, 0, guiFacade));

            this.AddResetFunction("TruePeakMeterReset");
            this.AddInFunction("TruePeakMeterIn", true, InSwitch.Behaviour.Passive, StandardLegends.FxInLegends);
            // Fixes the In switch's input validity, set after AddInFunction has created it.
            this.inFunction.GenericAssignerFunction.SetInputValidity(InputValidity.Fixed, true);

            // InitialiseFormat is deferred until format info is ready, because it subscribes to
            // FormatInfo and reads the format.
            this.CallWhenFormatInfoReady(this.InitialiseFormat);
        }
        #endregion

        #region private methods
        private IEnumerable<TruePeakMeterProcessingBlock> SlaveProcessingBlocks
        {
            get { return this.GroupingAwareFunction.GetSlaveBlocks().OfType<TruePeakMeterProcessingBlock>(); }
        }

        private IEnumerable<TruePeakMeterProcessingBlock> MasterProcessingBlocks
        {
            get { return this.GroupingAwareFunction.GetMasterBlocks().OfType<TruePeakMeterProcessingBlock>(); }
        }

        private Format SelectFormatComponent()
        {
            if (this.FormatInfo == null)
            {
                // Takes the first master's format, which may be null. If the first master has no
                // FormatInfo, the result is null even when a later master has one. With no masters
                // the result is also null.
                return this.MasterProcessingBlocks?.Where(p => (p != null)).Select(p => p.FormatInfo?.GetFormat()).FirstOrDefault();
            }

            return this.FormatInfo.GetFormat();
        }

        private void UpdateMasterInfo()
        {
            var format = this.SelectFormatComponent();
            FormatComponent[] components = format?.FormatComponents?.ToArray();

            for (int ch = 0; ch < NUM_INPUTS; ++ch)
            {
                FormatComponent component = null;
                var validity = OutputValidity.Disabled;
                // Channels beyond the format's component count, or all channels when there is no
                // format, are disabled and given a null component. For example, a format with two
                // components enables channels 0 and 1 and disables 2 to 5.
                if ((components != null) && (ch < components.Length))
                {
                    component = components[ch];
                    validity = OutputValidity.Enabled;
                }

                // Validity and component are set before UpdateMeterSourceInfo, so each meter
                // refreshes with its new source.
                this.signalMeterFunctions[ch].SetOutputValidity(validity, false);
                this.signalMeterFunctions[ch].FormatComponent = component;
                this.signalMeterFunctions[ch].UpdateMeterSourceInfo();

                this.peakHoldMeterFunctions[ch].SetOutputValidity(validity, false);
                this.peakHoldMeterFunctions[ch].FormatComponent = component;
                this.peakHoldMeterFunctions[ch].UpdateMeterSourceInfo();
            }
        }

        private void InitialiseFormat()
        {
            if (this.FormatInfo != null)
            {
                // Only a block with its own FormatInfo hears later format changes. A block that
                // falls back to the master's format reads it once, here.
                this.FormatInfo.FormatChangedEvent += this.OnFormatChanged;
            }

            this.UpdateMasterInfo();  // Update meter source info for master block.
        }

        private void OnFormatChanged(FormatChangeType formatChangeType)
        {
            this.UpdateMasterInfo();  // Update meter source info for master block.
        }
        #endregion

        #region DSP state update method
        protected override void OnDspCreate()
        {
            lock (this.stateLock)
            {
                this.TruePeakMeterProcess = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.TruePeakMeters.Allocate();
            }
        }

        protected override void OnDspDestroy()
        {
            lock (this.stateLock)
            {
                if (this.TruePeakMeterProcess != null)
                {
                    // Returns the meter process to the engine. The reference is then cleared so
                    // that ResetPeakHold skips the DSP.
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.TruePeakMeters.Free(this.TruePeakMeterProcess);
                    this.TruePeakMeterProcess = null;
                }
            }
        }
        #endregion

        #region IPathMetering
        public void UpdateMeterSourceInfo()
        {
            // Refreshes every signal meter and every peak-hold meter in the same order as they
            // were registered.
            foreach (var function in this.signalMeterFunctions.Concat(this.peakHoldMeterFunctions))
            {
                function.UpdateMeterSourceInfo();
            }
        }
        #endregion

        #region IHasMeterFunctions
        public override int NumInputs { get { return NUM_INPUTS; } }
        public override int NumOutputs { get { return NUM_INPUTS; } }
        #endregion

        #region Peak hold
        public void ResetPeakHold()
        {
            // First clear peak hold values of all slaves.
            if (this.Regularity.IsMasterRegularity())
            {
                foreach (var slave in this.SlaveProcessingBlocks)
                {
                    slave.ResetPeakHold();
                }
            }

            // Then clear this instance value.
            lock (this.stateLock)
            {
                if (this.TruePeakMeterProcess != null)
                {
                    // A block without an allocated process still forwards the reset to its slaves
                    // but skips its own DSP.
                    this.TruePeakMeterProcess.ResetPeakHold();
                    TRACE.TraceEvent(TraceEventType.Verbose, 0, "ResetPeakHoldInDsp called for \"{0} {1}\".", this.Regularity, this.Regular);
                }
            }
        }
        #endregion
    }
    #endregion
}
