/*
 * Defines the bass parameter of an ActivatorQueue block: a real knob from -12 to +12 with default
 * 0, displayed as gain with the legend Bass. It is stored per snapshot through the owner's
 * AutoSection and linked offset-relative for master/slave grouping. On each change it traces the
 * value and calls AddConfig, which divides by 12, so +6 reaches the processor as 0.5 and -12 as
 * -1.0.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using ScaleType = PRIRORA.NetworkTypes.ScaleType;
using System.Diagnostics;

namespace AudioServer
{
    class AmpCabLowFunction : RealGenericFunction
    {
        private static readonly string[] legends = { "Bass" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        public AmpCabLowFunction(string id, AssignerRegularity regularity, int regular, int resetId, ActivatorQueue ampCab)
            : base(defaultValue, -12, +12, double.NaN, double.NaN)
        {
            this.ampCab = ampCab;
            SetFunctions(
                // assigner function
                new KnobGenericAssignerFunction(id, regularity, regular, resetId, DisplayAs.DisplayAsGain, legends, this),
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
                                      "AmpCabLowFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            ampCab.AddConfig();
        }

    }
}
