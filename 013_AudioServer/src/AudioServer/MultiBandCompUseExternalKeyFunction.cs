/*
 * Defines an on/off switch control, defaulting to false, tied to an OutlineHelper block. The
 * constructor builds a switch assigner over ExtSidechainLegends, snapshot storage in the block's
 * AutoSection and link-to master/slave grouping. It registers them, then keeps the block.
 * UpdateHardware traces the value and calls IncreasePartition on the block.
 */
using System.Diagnostics;
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    class MultiBandCompUseExternalKeyFunction : BoolGenericFunction
    {
        public MultiBandCompUseExternalKeyFunction(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            OutlineHelper block)
            : base(defaultValue, false)
        {            
            var switchFunctionSelect = new SwitchGenericAssignerFunction(
                name,
                regularity,
                regular,
                index,
                StandardLegends.ExtSidechainLegends,
                this);
            
            // Takes AutoSection from the parameter, so it does not depend on the block field,
            // which is assigned later.
            var storageFunctionSelect = new SnapshotStorageGenericStorage(this, block.AutoSection);
            var masterSlaveFunctionSelect = new LinkToMasterSlaveGenericGrouping(this);

            SetFunctions(switchFunctionSelect, storageFunctionSelect, masterSlaveFunctionSelect);

            // Set after SetFunctions; UpdateHardware is the only reader shown.
            this.block = block;
        }

        private readonly OutlineHelper block;
        
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        protected override void UpdateHardware()
        {
            OutlineHelper.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MultiBandCompUseExternalKeyFunction: Update Hardware called with value {0}", CurrentBoolValue);
            this.block.IncreasePartition();
        }
    }
}
