/*
 * A ratio control for DeEsserBlock that starts at 1.0. Its UpdateHardware override calls the
 * block's CopyReference, which writes the reciprocal of the ratio to the engine. The knob uses a
 * linear scale with the dynamics ratio legends. Values are stored in snapshots of the owner's
 * AutoSection with offset-relative grouping.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
namespace AudioServer
{
    internal class LineConverter : RealGenericFunction
    {
        readonly DeEsserBlock block;
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1.0);

        public LineConverter(string functionName, int oscPort, AssignerRegularity regularity, int assignerId, DeEsserBlock owner)
            : base(defaultValue, 1, 1e+12, double.NaN, 30)
        {
            block = owner;
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, oscPort, assignerId, DisplayAs.DisplayAsReal,
                                                         StandardLegends.DynRatioLegends, this, false, ScaleType.Linear),
                         new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            block.CopyReference();
        }
    }
}
