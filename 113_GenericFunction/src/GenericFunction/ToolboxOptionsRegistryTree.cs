/*
 * ProcessNetwork and SelectMenu return the given value unchanged, and ProcessNetwork ignores
 * notify; QuoteDisk only hands the value to AllocateCommand.DetachSelection.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class ToolboxOptionsRegistryTree : IconQueueRegistryTree
    {
        public ToolboxOptionsRegistryTree(DeploymentTokenRegistryTree owner) : base(owner)
        {

        }

        public override ValueEventArgs ProcessNetwork(ValueEventArgs value, bool notify = true)
        {
            return value;
        }

        public override void QuoteDisk(ValueEventArgs value)
        {
            AllocateCommand.DetachSelection(value);
        }

        public override ValueEventArgs SelectMenu(ValueEventArgs value)
        {
            return value;
        }
    }
}
