/*
 * Backs the tape echo Mix knob as a real value from 0 to 100, defaulting to 100 and displayed as a
 * percentage with the shared FX mix legends. It uses snapshot storage tied to the assigner's
 * AutoSection and offset relative grouping. Each hardware update traces the value and calls
 * RebuildPartition on the assigner, which is left to apply it.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class TapeEchoMixFunction : RealGenericFunction
    {
        private readonly BitmapOptions _assigner;
        /// <summary>
        /// The default sits at the top of the 0 to 100 range.
        /// </summary>
        private readonly static RealValueEventArgs DefaultValue = new RealValueEventArgs(100);

        public TapeEchoMixFunction(string assignerName, 
            AssignerRegularity assignerReg, 
            int blockId, 
            int blockAssignerBlockIndexOffset,
            BitmapOptions assigner)
            : base(DefaultValue, 0, 100)
        {
            _assigner = assigner;

            const DisplayAs MapForGIC = DisplayAs.DisplayAsPercent;


            // Uses the shared FxMixLegends rather than a local legend list.
            SetFunctions(new KnobGenericAssignerFunction(assignerName, assignerReg, blockId, 
                    blockAssignerBlockIndexOffset,
                    MapForGIC, 
                    StandardLegends.FxMixLegends, 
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
            BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoMixFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);

            // Leaves applying the mix value to the assigner's RebuildPartition.
            _assigner.RebuildPartition();
        }
    }
}
