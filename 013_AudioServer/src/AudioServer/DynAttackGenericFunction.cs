/*
 * Defines the dynamics attack setting as a generic function with default 1 and bounds 0.3 and 100
 * passed to the base. The value is shown as a time on its knob, stored through offset real
 * snapshot storage on the block's AutoSection, and linked master/slave. UpdateHardware calls the
 * block's UpdateAttack.
 */
#pragma warning disable 1591

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DynAttackGenericFunction : RealGenericFunction
    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(1d);

        private readonly DynamicsProcessingBlock block;

        /// <summary>
        /// The parameter order is name, regular, regularity, unlike the auto-BPM functions, which
        /// take regularity first, so callers must pass them in this order.
        /// </summary>
        public DynAttackGenericFunction(string name, int regular, AssignerRegularity regularity, int index, DynamicsProcessingBlock block)
            : base(DefaultValue, 0.3, 100d, double.NaN, double.NaN, false)
        {
            this.block = block;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    name, regularity, regular, index,
                    DisplayAs.DisplayAsTime,
                    PRIRORA.DisplayUtils.StandardLegends.DynAttackLegends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN, double.NaN, 1d,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Auto,
                    false, false, 1d),
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection, null),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            block.UpdateAttack();
        }
    }
}
