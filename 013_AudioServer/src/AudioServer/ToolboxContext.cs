/*
 * Abstract base for a real-valued knob with the bandwidth legends, shown as Q on a linear scale,
 * default 1.0 within 0.5 to 10.0. The constructor wires the knob, offset snapshot storage in the
 * parent block's AutoSection and offset grouping. Subclasses reach the block through ParentBlock
 * in their own UpdateHardware, as FileAttribute does.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    internal abstract class ToolboxContext : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1.0);

        private AssistantStream parentBlock;

        protected ToolboxContext(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames)
            : base(defaultValue, 0.5, 10.0, double.NaN, double.NaN, false)
        {
            // Assigned before SetFunctions because the storage reads ParentBlock.AutoSection.
            ParentBlock = activeNames;

            base.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsQ, StandardLegends.BandwidthLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Offset, false, false, 1.0), new OffsetRealSnapshotStorageGenericStorage(this, ParentBlock.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected AssistantStream ParentBlock
        {
            get
            {
                return parentBlock;
            }
            // Private setter, so only this class can replace the block; the constructor is where
            // it is set.
            private set
            {
                parentBlock = value;
            }
        }
    }
}
