using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The dynamics block's side-chain high pass filter frequency, 20 Hz to 20 kHz (default 20 Hz, as the
    /// built high pass frequency function EditorProvider has it); a change rewrites the block's HPF.
    /// </summary>
    internal class SymbolConverter : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(20);

        private readonly SelectionType owner;

        public SymbolConverter(string name, AssignerRegularity regularity, int regular, int index, SelectionType owner)
            : base(defaultValue, 20.0, 20000.0)
        {
            this.owner = owner;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsFreq, StandardLegends.HpfFreqLegends, this, false, ScaleType.Logarithmic),
                new FactorRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.ShowView();
        }
    }
}
