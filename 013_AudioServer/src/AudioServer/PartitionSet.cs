using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Dynamic EQ static gain knob of one band (written from ConfigCollection, its caller). No file
    /// gives its range, so it takes that of the band's gain knob (FileStream): -20 to +20 dB, 0 dB.
    /// </summary>
    internal class PartitionSet : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);

        private readonly int bandIndex;

        private readonly ConfigCollection owner;

        public PartitionSet(string name, AssignerRegularity regularity, int regular, int number, ConfigCollection owner) : base(defaultValue, -20.0, 20.0, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            // The band number is one-based, while the block's band index is zero-based.
            this.bandIndex = number - 1;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, number, DisplayAs.DisplayAsGain, StandardLegends.GainLegends, this, false, ScaleType.Linear, double.NaN, double.NaN), new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>Sends the new static gain to the block's DSP process.</summary>
        protected override void UpdateHardware()
        {
            owner.ShowOutline(bandIndex);
        }
    }
}
