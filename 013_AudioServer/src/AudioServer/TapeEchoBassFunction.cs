/*
 * Backs the tape echo Bass knob as a real value between -12 and 12, defaulting to 0 and displayed
 * as gain. It uses snapshot storage tied to the assigner's AutoSection and offset relative
 * grouping. Each hardware update traces the current value and then calls ClearAddin on the
 * assigner, which is left to apply the change.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class TapeEchoBassFunction : RealGenericFunction
    {
        /// <summary>
        /// Supplies both the AutoSection for storage and the ClearAddin call on hardware updates.
        /// </summary>
        private readonly BitmapOptions _assigner;
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        /// <summary>
        /// Only a single legend string is given for this knob.
        /// </summary>
        private static readonly string[] EnumNamesList = { "Bass" };

        public TapeEchoBassFunction(string assignerName, AssignerRegularity assignerReg, int blockId, int blockAssignerBlockIndexOffset, BitmapOptions assigner)
            : base(DefaultValue, -12, 12)
        {
            _assigner = assigner;

            const DisplayAs MapForGIC = DisplayAs.DisplayAsGain;


            SetFunctions(new KnobGenericAssignerFunction(assignerName, assignerReg, blockId, blockAssignerBlockIndexOffset, MapForGIC, EnumNamesList, this),
                new OffsetRealSnapshotStorageGenericStorage(this, assigner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));        
        }

        #region Local Functions
        private void DeployAssistant()
        {
        }

        #endregion

        /// <summary>
        /// Traces before calling the assigner, so the log shows each value, including repeated
        /// ones.
        /// </summary>
        protected override void UpdateHardware()
        {
            BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoBassFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);

            _assigner.ClearAddin();
        }
    }
}
