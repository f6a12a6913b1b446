/*
 * Wraps a DeNoiserRange enum setting as a generic function that starts at RangeIII. It is driven
 * by an assigner with the range legends, stored in snapshots under the pane's AutoSection and
 * linked for master/slave grouping. Each hardware update traces the current value and calls
 * HidePage on the stored pane.
 */
namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.AudioServer.FunctionalBlockLib;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    internal class BitmapSet : EnumGenericFunction<DeNoiserRange>
    {
        public BitmapSet(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, DockingPane activeNames)
            : base(optionsToken, null, false)
        {
            // Kept so that UpdateHardware can call HidePage on this pane.
            nextEdition = activeNames;
            this.SetFunctions(new EnumGenericAssignerFunction<DeNoiserRange>(nameToken, syncObjectLength, reasonCount, activeKeywords, StandardLegends.DynRangeLegends, this, DisplayAs.DynRangeEnum15), new SnapshotStorageGenericStorage(this, activeNames.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }
        /// <summary>
        /// Being static, it exists before the constructor passes it to the base as the starting
        /// value RangeIII.
        /// </summary>
        private static readonly EnumValueEventArgs<DeNoiserRange> optionsToken = new EnumValueEventArgs<DeNoiserRange>(DeNoiserRange.RangeIII);
        private void DeployAssistant()
        {
        }
        protected override void UpdateHardware()
        {
            DockingPane.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "DeNoiserRangeFunction: Update Hardware called with value {0}", this.CurrentEnumValue.EnumValue);
            nextEdition.HidePage();
        }
        private DockingPane nextEdition;
    }
}
