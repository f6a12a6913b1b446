/*
 * A real-valued generic function over -50 to 50, starting at 0 in the middle, shown as a gain knob
 * on a linear scale with offset-based storage and grouping. Each hardware update traces the new
 * value at verbose level through ActivatorQueue's shared trace source, then calls AttachDrive on
 * the owner.
 */
using System.Diagnostics;
using PRIRORA.AudioServer.Common;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class QueueList : RealGenericFunction
    {
        private static readonly string[] legends = new[] { "Prsn", "Presence" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
        private readonly ActivatorQueue owner;

        /// <summary>
        /// The range is symmetric around the default of 0, so the knob starts centred.
        /// </summary>
        public QueueList(string name, AssignerRegularity regularity, int regular, int instance, ActivatorQueue activatorQueue) : base(defaultValue, -50.0, 50.0, double.NaN, double.NaN)
        {
            owner = activatorQueue;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, instance, DisplayAs.DisplayAsGain, legends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown),
                         new OffsetRealSnapshotStorageGenericStorage(this, activatorQueue.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant() { }

        protected override void UpdateHardware()
        {
            // Tracing comes before AttachDrive, so the value is logged even if the owner call
            // throws.
            ActivatorQueue.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "AmpCabPunchFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            owner.AttachDrive();
        }
    }
}
