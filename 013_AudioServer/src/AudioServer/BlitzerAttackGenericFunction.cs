using System;

using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Blitzer attack time in ms. No file gives its range: 0.3–100 with a default of 1, as the
    /// dynamics attack knob (DynAttackGenericFunction.cs).
    /// </summary>
    internal class BlitzerAttackGenericFunction : RealGenericFunction
    {
        public readonly BlitzerBlock MasterBlock;

        public BlitzerAttackGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
            : base(DefaultValue, 0.3, 100, Double.NaN, Double.NaN)
        {
            MasterBlock = masterBlock;

            SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner, DisplayAs.DisplayAsTime,
                                                         StandardLegends.DynAttackLegends, this, false, ScaleType.Linear,
                                                         Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                         new OffsetRealSnapshotStorageGenericStorage(this, MasterBlock.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(1.0);

        protected override void UpdateHardware()
        {
            MasterBlock.UpdateAttack();
        }
    }
}
