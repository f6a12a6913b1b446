/*
 * On/off switch function that starts False and shows the legends below. It stores its state in
 * snapshots of the ambisonics block's AutoSection and uses link-to master/slave grouping. On each
 * hardware update it calls the block's JoinFunction, passing no value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.Address;
using PRIRORA.GenericFunctionLib.Functions;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ProcessEditor : BoolGenericFunction
    {
        /// <summary>
        /// Supplies the AutoSection for snapshot storage and is the target of the hardware update.
        /// </summary>
        private readonly ConditionContext ambisonicsBlock;

        public ProcessEditor(string name, AssignerRegularity regularity,
            int regular, int index, ConditionContext block)
            : base(BoolValueEventArgs.False, false)
        {
            ambisonicsBlock = block;

            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular,
                    index, legends, this),
                new SnapshotStorageGenericStorage(this, ambisonicsBlock.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Legends for the switch, in order of increasing length.
        /// </summary>
        private static readonly string[] legends =
        {
            "C",
            "Centre",
            "Enable Centre",
        };

        protected override void UpdateHardware()
        {
            ambisonicsBlock.JoinFunction();
        }
    }
}
