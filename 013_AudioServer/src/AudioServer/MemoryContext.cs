/*
 * Exposes one band's real control from -20 to 20, starting at 0, as a knob, and on each hardware
 * update asks the owning MethodTable to rebuild only that band.
 */
using PRIRORA.AudioServer;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    // ReSharper disable once InconsistentNaming
    internal class MemoryContext : RealGenericFunction
    {
        private readonly MethodTable dynamicsBlock;
        private readonly int bandIndex;
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);

        public MemoryContext(string functionName, AssignerRegularity regularity, int regular,
            int number, MethodTable block)
            : base(DefaultValue, -20, 20, double.NaN, double.NaN, false)
        {
            dynamicsBlock = block;
            // The 1-based number used for the assigner becomes a 0-based band index, so number 3
            // rebuilds band 2.
            bandIndex = number - 1;
            SetFunctions(
                new KnobGenericAssignerFunction(functionName, regularity, regular, number,
                    DisplayAs.DynRange, StandardLegends.DynRangeLegends, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            dynamicsBlock.RebuildMenuItem(bandIndex);
        }
    }
}
