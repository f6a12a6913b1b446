/*
 * A boolean generic function, false by default, shown as a switch with three legends, stored in
 * the owner's snapshot section and linked master/slave. Each hardware update calls AllocateVector
 * on the owning ServerQueue.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AspectType : BoolGenericFunction
    {
        private static readonly string[] legends = { "Ps", "Pause", "Pause Tempo Link" };
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private readonly ServerQueue owner;

        public AspectType(string name, AssignerRegularity regularity, int regular, int instance, ServerQueue pane) : base(defaultValue)
        {
            owner = pane;
            // This instance is passed to the assigner, the storage and the grouping alike, so all
            // three act on the same value.
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, instance, legends, this),
                         new SnapshotStorageGenericStorage(this, pane.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {
        }

        protected override void UpdateHardware()
        {
            owner.AllocateVector();
        }
    }
}
