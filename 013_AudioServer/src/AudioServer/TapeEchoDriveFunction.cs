/*
 * Backs the tape echo Drive knob as a real value from 0 to 100, defaulting to 10 and displayed as
 * a percentage. It uses snapshot storage tied to the assigner's AutoSection and offset relative
 * master/slave grouping. Each hardware update traces the value and calls FreeVector on the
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
    internal class TapeEchoDriveFunction : RealGenericFunction
    {
        private readonly BitmapOptions _assigner;
        /// <summary>
        /// A default of 10 lies inside the 0 to 100 range given to the base constructor.
        /// </summary>
        private readonly static RealValueEventArgs DefaultValue = new RealValueEventArgs(10);
        /// <summary>
        /// Two legend strings of different lengths are passed for this knob, in this order.
        /// </summary>
        private static readonly string[] EnumNamesList = { "Drve", "Drive" };

        public TapeEchoDriveFunction(string assignerName, 
            AssignerRegularity assignerReg, 
            int blockId, 
            int blockAssignerBlockIndexOffset,
            BitmapOptions assigner)
        : base(DefaultValue, 0, 100)
        {
            _assigner = assigner;

            const DisplayAs MapForGIC = DisplayAs.DisplayAsPercent;


            SetFunctions(new KnobGenericAssignerFunction(assignerName, 
                    assignerReg, blockId, 
                    blockAssignerBlockIndexOffset, 
                    MapForGIC, 
                    EnumNamesList, 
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
            BitmapOptions.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "TapeEchoDriveFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);

            // Leaves applying the new value to the assigner's FreeVector.
            _assigner.FreeVector();
        }
    }
}
