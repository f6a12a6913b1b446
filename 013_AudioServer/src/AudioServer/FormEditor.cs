/*
 * Exposes a real control from -10 to 10, starting at 0, as a knob with the dynamic-range display
 * and output-gain legends. On each hardware update it logs the raw value through TextFileStream's
 * trace source and asks the owning MenuItemService to publish through PublishNode.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    // ReSharper disable once InconsistentNaming
    internal class FormEditor : RealGenericFunction
    {
        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
        private MenuItemService graphicEqBlock;

        public FormEditor(string functionName, AssignerRegularity regularity, int regular,
            int number, MenuItemService block)
            : base(DefaultValue, -10, 10, double.NaN, double.NaN, false)
        {
            // Needed by UpdateHardware; the block's AutoSection also feeds the snapshot storage
            // built below.
            graphicEqBlock = block;

            SetFunctions(
                new KnobGenericAssignerFunction(functionName, regularity, regular, number,
                    DisplayAs.DynRange, StandardLegends.FxOutputGainLegends, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            TextFileStream.activeSession
                .TraceEvent(TraceEventType.Verbose, 0,
                    "GraphicEQOutputGainFunction: Update Hardware called with value {0}",
                    CurrentRealValue.RealValue);
            graphicEqBlock.PublishNode();
        }
    }
}
