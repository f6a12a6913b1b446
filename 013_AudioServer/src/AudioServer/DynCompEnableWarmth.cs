using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The compressor warmth switch, default off (StandardLegends has no warmth legend: it shows its name); a change rewrites the warmth flag.
    /// </summary>
    internal class DynCompEnableWarmth : BoolGenericFunction
    {
        private readonly DynamicsProcessingBlock owner;

        public DynCompEnableWarmth(string name, AssignerRegularity regularity, int regular, int index, DynamicsProcessingBlock owner)
            : base(BoolValueEventArgs.False, false)
        {
            this.owner = owner;
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, index, new[] { "Wrm", "Warmth" }, this),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.UpdateEnableWarmth();
        }
    }
}
