using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Dynamic EQ release knob of one band (written from ConfigCollection, its caller). No file
    /// gives its range, so it takes that of the band's attack knob (EmulatorStack): 0.03 to 100 s, 1 s.
    /// </summary>
    internal class EmulatorDesigner : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1.0);

        private readonly int bandIndex;

        private readonly ConfigCollection owner;

        public EmulatorDesigner(string name, AssignerRegularity regularity, int regular, int number, ConfigCollection owner) : base(defaultValue, 0.03, 100, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            // The band number is one-based, while the block's band index is zero-based.
            this.bandIndex = number - 1;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, number, DisplayAs.DisplayAsTime, StandardLegends.DynReleaseLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsSeconds), new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection, null), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>Sends the new release time to the block's DSP process.</summary>
        protected override void UpdateHardware()
        {
            owner.ListPane(bandIndex);
        }
    }
}
