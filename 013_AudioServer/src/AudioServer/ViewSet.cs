/*
 * Exposes one band's real control on a logarithmic knob, ranging from 1 up to 1e12 and starting at
 * 1. On each hardware update it asks the owning MethodTable to refresh that band through
 * AddContext.
 */
using PRIRORA.AudioServer;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    // ReSharper disable once InconsistentNaming
    internal class ViewSet : RealGenericFunction
    {
        private readonly MethodTable dynamicsBlock;
        private readonly int bandIndex;
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(1);

        public ViewSet(string functionName, AssignerRegularity regularity, int regular, int number,
            MethodTable block)
            : base(DefaultValue, 1, 1000000000000, double.NaN, 30, false)
        {
            dynamicsBlock = block;
            // Converts the 1-based assigner number to a 0-based band, so number 1 targets band 0.
            bandIndex = number - 1;
            SetFunctions(
                new KnobGenericAssignerFunction(functionName, regularity, regular, number,
                    DisplayAs.DynRatio, StandardLegends.DynRatioLegends, this, false,
                    ScaleType.Logarithmic),
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            dynamicsBlock.AddContext(bandIndex);
        }
    }
}
