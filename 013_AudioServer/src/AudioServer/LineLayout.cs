/*
 * Keeps a maximum BPM value as an integer knob for a ServerQueue, bounded by the minimum and
 * maximum the caller supplies and defaulting to 500. The value is saved in the owner's snapshot
 * section and linked to the master. On every hardware update the owner's DisposeNode is called
 * with no value passed.
 */
using PRIRORA.AudioServer.Common.Settings;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class LineLayout : RealGenericFunction
    {
        private readonly ServerQueue owner;

        private static readonly string[] legends = { "Max", "Max BPM" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(500);

        public LineLayout(string name, AssignerRegularity regularity, int channel, int slot, ServerQueue owner, double minimum,
                 double maximum)
            : base(defaultValue, minimum, maximum, double.NaN, double.NaN)
        {
            this.owner = owner;

            // Uses Auto link behaviour, unlike the LinkOnMultiChFunction used by the other knobs
            // here.
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, channel, slot, DisplayAs.DisplayAsInt, legends, this, false, ScaleType.Linear,
                double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Auto, false),
                new SnapshotStorageGenericStorage(this,owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.DisposeNode();
        }
    }
}
