/*
 * Defines a real-valued control tied to a BitmapType block, with a default of 100 and 0 and 100
 * given to the base constructor. The constructor builds a knob assigner over the fixed
 * FxMixLegends, offset snapshot storage in the block's AutoSection and offset-relative
 * master/slave grouping, then registers all three through SetFunctions. UpdateHardware traces the
 * current value and calls RebuildPartition on the block with no tap index, unlike the per-tap
 * controls in the other files.
 */
using System.Diagnostics;
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    class AddinProvider : RealGenericFunction
    {
        public AddinProvider(
            string name,
            int regular,
            AssignerRegularity regularity,
            int index,
            BitmapType block)
            : base(defaultValue, 0, 100, double.NaN, double.NaN, false)
        {
            // Kept for UpdateHardware; the storage below reads AutoSection from the parameter, not
            // from this field.
            this.block = block;

            var functionSelect = new KnobGenericAssignerFunction(
                name,
                regularity,
                regular,
                index,
                DisplayAs.Scaled32,
                StandardLegends.FxMixLegends,
                this,
                false,
                ScaleType.Linear,
                double.NaN,
                double.NaN,
                1,
                DisplayUnits.Absolute,
                KnobGenericAssignerFunction.LinkBehaviour.BehaveLikeControl,
                false,
                false);
            

            var storageFunctionSelect = new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection);

            var masterSlaveFunctionSelect = new OffsetRelativeMasterSlaveGenericGrouping(this);

            this.SetFunctions(functionSelect, storageFunctionSelect, masterSlaveFunctionSelect);
        }

        private BitmapType block;

        /// <summary>
        /// Static, so it is initialised before any instance is constructed and can be passed to the
        /// base constructor call above.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);

        protected override void UpdateHardware()
        {
            BitmapType.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MultiTapDelayMixFunction: Update Hardware called with value {0}",  CurrentRealValue);
            this.block.RebuildPartition();
        }
    }
}
