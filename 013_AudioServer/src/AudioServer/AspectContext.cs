/*
 * Wraps a boolean value as a switch control whose state is pushed to the ToolboxResolver through
 * TestPage. The constructor wires an assigner switch, snapshot storage and a grouping, then
 * applies the starting value once. After that, each UpdateHardware call from the base class
 * repeats the push, so the target receives CurrentBoolValue after every change.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioServer.Common.Settings;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AspectContext : BoolGenericFunction
    {
        private readonly ToolboxResolver target;

        public AspectContext(string name, AssignerRegularity regularity, int channel, int slot,
                 BoolValueEventArgs defaultValue, ToolboxResolver target)
            : base(defaultValue, false)
        {
            this.target = target;

            SwitchGenericAssignerFunction assignerFunction = new SwitchGenericAssignerFunction(name, regularity, channel, slot,
                StandardLegends.MuteLegends, this);
            SnapshotStorageGenericStorage storage = new SnapshotStorageGenericStorage(this,AutoSection.MicPrePad);

            GenericGrouping grouping;
            // Non-slave regularities get master/slave grouping with no link, while slave
            // regularities are linked to their master.
            if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                grouping = new NoGroupingMasterSlaveGenericGrouping(this);
            }
            else
            {
                grouping = new LinkToMasterSlaveGenericGrouping(this);
            }
            SetFunctions(assignerFunction, storage, grouping);

            // The default value is sent at once, so the target matches this switch before any
            // change arrives.
            ApplyValue();
        }

        protected override void UpdateHardware()
        {
            ApplyValue();
        }

        private void ApplyValue()
        {
            target.TestPage(CurrentBoolValue.BoolValue);
        }
    }
}
