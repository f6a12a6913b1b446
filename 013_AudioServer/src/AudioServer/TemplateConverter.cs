/*
 * A threshold control for DeEsserBlock that starts at -24, between the -48 and 0 passed to its
 * base. Its UpdateHardware override calls the block's ViewAssistant, which converts the value with
 * DBToLn and writes it to the engine. Values are stored in snapshots of the owner's AutoSection
 * with offset-relative grouping.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class TemplateConverter : RealGenericFunction
    {
        readonly DeEsserBlock block;
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-24.0);

        public TemplateConverter(string functionName, int oscPort, AssignerRegularity regularity, int assignerId, DeEsserBlock owner)
            : base(defaultValue, -48, 0)
        {
            block = owner;
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, oscPort, assignerId, DisplayAs.DisplayAsCompThreshold,
                                                         StandardLegends.DynThresholdLegends, this, false),
                         new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            block.ViewAssistant();
        }
    }
}
