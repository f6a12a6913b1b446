/*
 * A 0 to 100 mix knob shown as a whole number with the FX mix legends, starting at 100, saved in
 * snapshots as an offset and following its master relatively when grouped. Each value change is
 * logged at verbose level, and the chorus block then rebuilds through RebuildPartition, not
 * through an indexed action.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    /// <summary>
    /// Generic Function implementation for Chorus Cluster Band Split MIX   
    /// </summary>
    internal class MemoryStream : RealGenericFunction
    {
        private XmlFileStack chorusBlock;
        /// <summary>
        /// One default object shared by every instance; at 100 it sits at the top of the range.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);

        public MemoryStream(string name,
            int index,
            AssignerRegularity regularity,
            int subIndex,
            XmlFileStack block)
            : base(defaultValue, 0, 100.0, double.NaN, double.NaN, false)
        {
            chorusBlock = block;

            SetFunctions(
                new KnobGenericAssignerFunction(
                    name, regularity, index,
                    subIndex,
                    DisplayAs.DisplayAsInt,
                    StandardLegends.FxMixLegends,
                    this),
                new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(
                    this
                    )
            );
        }

        protected override void UpdateHardware()
        {
            XmlFileStack.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ChorusBandSplitMixFunction: Update Hardware called with value {0}",
                CurrentRealValue);

            // Unlike the mod depth controls, this one calls a separate rebuild method and passes
            // no index.
            chorusBlock.RebuildPartition();
        }
    }
}
