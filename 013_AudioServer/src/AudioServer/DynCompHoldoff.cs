using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The compressor hold-off time in ms, 0 to 1000 in steps of 1, default 0 (as the built hold function of AssemblyLoader.cs); a change rewrites the compressor hold.
    /// </summary>
    internal class DynCompHoldoff : RealGenericFunction
    {
        private readonly DynamicsProcessingBlock owner;

        public DynCompHoldoff(string name, AssignerRegularity regularity, int regular, int index, DynamicsProcessingBlock owner)
            : base(new RealValueEventArgs(0), 0, 1000, 1, double.NaN, false)
        {
            this.owner = owner;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsTime, StandardLegends.DynHoldLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.UpdateHoldoff();
        }
    }
}
