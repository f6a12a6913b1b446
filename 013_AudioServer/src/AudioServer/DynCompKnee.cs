using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The compressor knee in dB, 0 to 40, default 0 (as the multiband compressor knee of ArgNames.cs); a change rewrites the compressor knee.
    /// </summary>
    internal class DynCompKnee : RealGenericFunction
    {
        private readonly DynamicsProcessingBlock owner;

        public DynCompKnee(string name, AssignerRegularity regularity, int regular, int index, DynamicsProcessingBlock owner)
            : base(new RealValueEventArgs(0.0), 0.0, 40.0, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsGain, StandardLegends.DynKneeLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.UpdateKnee();
        }
    }
}
