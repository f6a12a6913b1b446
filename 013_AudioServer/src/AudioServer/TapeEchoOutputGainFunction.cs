/*
 * Backs the tape echo output gain knob as a real value from -24 to 6, defaulting to 0 and
 * displayed as gain with the shared FX output gain legends. It uses snapshot storage tied to the
 * assigner's AutoSection and offset relative master/slave grouping. Each hardware update traces
 * the current value and calls DisposeMemory on the assigner, which is left to apply the change.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class TapeEchoOutputGainFunction : RealGenericFunction
    {
        private readonly BitmapOptions _assigner;
        /// <summary>
        /// The default of 0 lies inside the -24 to 6 range, and the range reaches further below 0
        /// than above it.
        /// </summary>
        private readonly static RealValueEventArgs DefaultValue = new RealValueEventArgs(0);

        public TapeEchoOutputGainFunction(string assignerName, 
            AssignerRegularity assignerReg,
            int blockId,
            int blockAssignerBlockIndexOffset,
            BitmapOptions assigner)
        : base(DefaultValue, -24, 6)
        {
            _assigner = assigner;

            const DisplayAs MapForGIC = DisplayAs.DisplayAsGain;


            // Uses the shared FxOutputGainLegends rather than a local legend list.
            SetFunctions(new KnobGenericAssignerFunction(assignerName, assignerReg, blockId, 
                    blockAssignerBlockIndexOffset,
                    MapForGIC, 
                    StandardLegends.FxOutputGainLegends, 
                    this),
                new OffsetRealSnapshotStorageGenericStorage(this, assigner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));        
        }

        #region Local Functions

        private void DeployAssistant()
        {
        }

        #endregion

        protected override void UpdateHardware()
        {
            BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoOutputGainFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);

            // Leaves applying the output gain to the assigner's DisposeMemory.
            _assigner.DisposeMemory();
        }
    }
}
