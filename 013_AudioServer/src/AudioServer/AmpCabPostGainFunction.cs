/*
 * Defines the output gain parameter of an ActivatorQueue block: a real knob from -36 to +12 dB
 * with default -12, displayed as gain. Instead of its own legend array it uses the shared
 * StandardLegends.FxOutputGainLegends. It is stored per snapshot and linked offset-relative. On
 * each change it traces the value and calls SaveDialog, which turns the dB value into a gain
 * through ProcessingBlockUtils.DBToGain rather than dividing it.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using ScaleType = PRIRORA.NetworkTypes.ScaleType;
using System.Diagnostics;

namespace AudioServer
{
    class AmpCabPostGainFunction : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-12);

        public AmpCabPostGainFunction(string id, AssignerRegularity regularity, int regular, int resetId, ActivatorQueue ampCab)
            : base(defaultValue, -36, +12, double.NaN, double.NaN)
        {
            this.ampCab = ampCab;
            SetFunctions(
                // assigner function
                new KnobGenericAssignerFunction(id, regularity, regular, resetId, DisplayAs.DisplayAsGain, StandardLegends.FxOutputGainLegends,
                    this),
                // storage
                new OffsetRealSnapshotStorageGenericStorage(this, ampCab.AutoSection),
                // linkToMasteringSlave
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        readonly ActivatorQueue ampCab;

        // Called whenever this function changes
        protected override void UpdateHardware()
        {
            ActivatorQueue.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                "AmpCabPostGainFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            ampCab.SaveDialog();
        }

    }
}
