/*
 * Defines the per-input trim control of the multi-input block, with -60 and 60 given to the base
 * constructor and the default supplied by the caller. It uses a gain knob with LinkBehaviour.Auto,
 * offset snapshot storage in the owning block's AutoSection and offset-relative grouping.
 * UpdateHardware traces the value and calls the input's ReduceForm, which reads the value as
 * decibels.
 */
using System.Diagnostics;
namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    class MultiInputTrimFunction : RealGenericFunction
    {
        public MultiInputTrimFunction(
            string name,
            int regular,
            AssignerRegularity regularity,
            int index,
            TextFileToken input,
            RealValueEventArgs defaultValue)
            : base(defaultValue, -60, 60, double.NaN, double.NaN, false)
        {
            // Linking is Auto here, while the tap controls use BehaveLikeControl.
            var functionSelect = new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsGain, IconInfo.versionHandleAndreasonCount, this, false, ScaleType.Linear, double.NaN, double.NaN, 0.2, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Auto, false, false);
            var storageFunctionSelect = new OffsetRealSnapshotStorageGenericStorage(this, input.EnableDockingPane.AutoSection);
            var masterSlaveFunctionSelect = new OffsetRelativeMasterSlaveGenericGrouping(this);
            SetFunctions(functionSelect, storageFunctionSelect, masterSlaveFunctionSelect);
            this.input = input;
        }

        private readonly TextFileToken input;

        protected override void UpdateHardware()
        {
            TreeNodeSet.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MultiInputTrimFunction: Update Hardware called with value {0}", CurrentRealValue);
            this.input.ReduceForm();
        }
    }
}
