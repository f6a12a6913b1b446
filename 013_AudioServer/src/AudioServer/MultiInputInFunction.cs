/*
 * Defines the per-input on/off switch of the multi-input block, with its default supplied by the
 * caller. UpdateHardware traces the value and calls the input's ReduceForm. That call recomputes
 * the input's adder gain, so switching off writes gain 0.
 */
using System.Diagnostics;
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    class MultiInputInFunction : BoolGenericFunction
    {
        public MultiInputInFunction(
            string name,
            int regular,
            AssignerRegularity regularity,
            TextFileToken input,
            int index,
            BoolValueEventArgs defaultValue)
            : base(defaultValue, false)
        {
            var switchFunctionSelect = new SwitchGenericAssignerFunction(
                name,
                regularity,
                regular,
                index,
                StandardLegends.InLegends,
                this);
            
            // AutoSection comes from the owning block, so the functions of both inputs share that
            // block's section.
            var storageFunctionSelect = new SnapshotStorageGenericStorage(this, input.EnableDockingPane.AutoSection);
            // Bool-relative grouping, where the real-valued controls use offset-relative grouping.
            var masterSlaveFunctionSelect = new BoolRelativeMasterSlaveGenericGrouping(this);

            SetFunctions(switchFunctionSelect, storageFunctionSelect, masterSlaveFunctionSelect);
            
            this.input = input;
        }

        private readonly TextFileToken input;

        protected override void UpdateHardware()
        {
            TreeNodeSet.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MultiInputInFunction: Update Hardware called with value {0}", CurrentBoolValue);
            this.input.ReduceForm();
        }
    }
}
