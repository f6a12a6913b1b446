/*
 * A boolean generic function, false by default, shown as a switch with three legends, stored in
 * the owner's snapshot section and grouped as relative master/slave. Each hardware update is
 * forwarded to the owning ServerQueue's CopyDrive.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AspectHelper : BoolGenericFunction
    {
        private static readonly string[] legends = { "Filt", "Filt IN", "Filters IN" };
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private readonly ServerQueue owner;

        public AspectHelper(string name, AssignerRegularity regularity, int regular, int instance, ServerQueue pane) : base(defaultValue)
        {
            owner = pane;
            // pane is dereferenced here for its AutoSection, so a null pane throws before any
            // function is set.
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, instance, legends, this),
                         new SnapshotStorageGenericStorage(this, pane.AutoSection),
                         new BoolRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            owner.CopyDrive();
        }
    }
}
