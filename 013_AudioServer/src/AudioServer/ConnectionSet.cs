/*
 * A real-valued generic function defaulting to 30 with a caller-given range, shown as an integer
 * knob, stored in the owner's snapshot section and linked master/slave. Each hardware update calls
 * LoadOutline on the owning ServerQueue.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ConnectionSet : RealGenericFunction
    {
        private static readonly string[] legends = new[] { "Min", "Min BPM" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(30.0);
        private readonly ServerQueue owner;

        public ConnectionSet(string name, AssignerRegularity regularity, int regular, int instance, ServerQueue pane, double minValue, double maxValue)
            : base(defaultValue, minValue, maxValue, double.NaN, double.NaN)
        {
            owner = pane;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, instance, DisplayAs.DisplayAsInt, legends, this),
                         new SnapshotStorageGenericStorage(this, pane.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant() { }

        protected override void UpdateHardware()
        {
            owner.LoadOutline();
        }
    }
}
