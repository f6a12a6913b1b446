/*
 * Defines the pre-amp parameter of an ActivatorQueue block: a real knob from -6 to +30 with
 * default +6, displayed as gain with the legends Pre and Pre-Amp. It is stored per snapshot and
 * grouped offset-relative. On each change it traces the value and calls RegisterOutline. That
 * method divides positive values by 30 and negative ones by 6, so the default +6 reaches the
 * processor as 0.2.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using ScaleType = PRIRORA.NetworkTypes.ScaleType;
using System.Diagnostics;

namespace AudioServer
{
    class DiskQueue : RealGenericFunction
    {
        private static readonly string[] legends = { "Pre", "Pre-Amp" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(+6);

        public DiskQueue(string id, AssignerRegularity regularity, int regular, int resetId, ActivatorQueue ampCab)
            : base(defaultValue, -6, +30, double.NaN, double.NaN)
        {
            this.ampCab = ampCab;
            SetFunctions(
                // assigner function
                new KnobGenericAssignerFunction(id, regularity, regular, resetId, DisplayAs.DisplayAsGain, legends, this),
                // storage
                new OffsetRealSnapshotStorageGenericStorage(this, ampCab.AutoSection),
                // linkToMasteringSlave
                new OffsetRelativeMasterSlaveGenericGrouping(this)
                );

        }

        readonly ActivatorQueue ampCab;

        // Called whenever this function changes
        protected override void UpdateHardware()
        {
            ActivatorQueue.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                "AmpCabPreAmpFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            ampCab.RegisterOutline();
        }

    }
}
