using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using System.Diagnostics;

namespace AudioServer
{
    /// <summary>
    /// Amp-and-cabinet drive knob, 0..100 (ActivatorQueue.FreeVector writes it /100 to the
    /// processor's Drive), written from its caller (ActivatorQueue). Its default 0 is the drive the
    /// AmpCab process starts with; its legends are the tape echo drive knob's.
    /// </summary>
    class AmpCabDriveFunction : RealGenericFunction
    {
        private static readonly string[] legends = { "Drve", "Drive" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        public AmpCabDriveFunction(string id, AssignerRegularity regularity, int regular, int resetId, ActivatorQueue ampCab)
            : base(defaultValue, 0, 100, double.NaN, double.NaN)
        {
            this.ampCab = ampCab;
            SetFunctions(
                new KnobGenericAssignerFunction(id, regularity, regular, resetId, DisplayAs.DisplayAsPercent, legends,
                    this),
                new OffsetRealSnapshotStorageGenericStorage(this, ampCab.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        readonly ActivatorQueue ampCab;

        protected override void UpdateHardware()
        {
            ActivatorQueue.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
                "AmpCabDriveFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            ampCab.FreeVector();
        }
    }
}
