using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
namespace AudioServer
{
    /// <summary>
    /// The de-esser's external key switch (written from DeEsserBlock's call, as the other version's
    /// copy ProcessHelper in AssemblyLoader.cs does it): off by default, sidechain legends.
    /// </summary>
    internal class DeEsserUseExternalKeyFunction : BoolGenericFunction
    {
        readonly DeEsserBlock block;

        public DeEsserUseExternalKeyFunction(string functionName, AssignerRegularity regularity, int regular, int assignerId, DeEsserBlock owner)
            : base(BoolValueEventArgs.False, false)
        {
            block = owner;
            SetFunctions(new SwitchGenericAssignerFunction(functionName, regularity, regular, assignerId, StandardLegends.ExtSidechainLegends, this),
                         new SnapshotStorageGenericStorage(this, owner.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            block.IncreasePartition();
        }
    }
}
