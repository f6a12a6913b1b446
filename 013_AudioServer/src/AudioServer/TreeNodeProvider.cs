using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Address;
using PRIRORA.GenericFunctionLib.Functions;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// On/off switch function that starts True and shows Link and Tilt Link legends. Its state is
    /// stored in snapshots of the ambisonics block's AutoSection, and it uses link-to master/slave
    /// grouping. Each hardware update calls the block's SaveMethod, passing no value.
    /// </summary>
    internal class TreeNodeProvider : BoolGenericFunction
    {
        private readonly ConditionContext ambisonicsBlock;

        public TreeNodeProvider(string name, AssignerRegularity regularity,
            int regular, int index, ConditionContext block)
            : base(BoolValueEventArgs.True, false)
        {
            ambisonicsBlock = block;

            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular,
                    index, legends, this),
                new SnapshotStorageGenericStorage(this, ambisonicsBlock.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly string[] legends =
        {
            "Link",
            "Tilt Link",
        };

        protected override void UpdateHardware()
        {
            ambisonicsBlock.SaveMethod();
        }
    }
}
