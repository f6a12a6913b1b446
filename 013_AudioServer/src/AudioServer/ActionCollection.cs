/*
 * Wraps a DeNoiserRelease enum setting as a generic function that starts at Medium. It is driven
 * by an assigner with the release legends, stored in snapshots under the pane's AutoSection and
 * linked for master/slave grouping. Each hardware update traces the current value and calls
 * ListPane on the stored pane.
 */
namespace AudioServer
{
    using System.Diagnostics;
    using PRIRORA.AudioServer.FunctionalBlockLib;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    internal class ActionCollection : EnumGenericFunction<DeNoiserRelease>
    {
        public ActionCollection(string nameToken, int reasonCount, AssignerRegularity syncObjectLength, int activeKeywords, DockingPane activeNames)
            : base(optionsToken, null, false)
        {
            // Kept so that UpdateHardware can call ListPane on this pane.
            nextEdition = activeNames;
            this.SetFunctions(new EnumGenericAssignerFunction<DeNoiserRelease>(nameToken, syncObjectLength, reasonCount, activeKeywords, StandardLegends.DynReleaseLegends, this, DisplayAs.DynReleaseEnum15), new SnapshotStorageGenericStorage(this, activeNames.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }
        /// <summary>
        /// Being static, it is initialized before the constructor hands it to the base as the
        /// starting value Medium.
        /// </summary>
        private static readonly EnumValueEventArgs<DeNoiserRelease> optionsToken = new EnumValueEventArgs<DeNoiserRelease>(DeNoiserRelease.Medium);
        private void DeployAssistant()
        {
        }
        protected override void UpdateHardware()
        {
            DockingPane.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "DeNoiserReleaseFunction: Update Hardware called with value {0}", this.CurrentEnumValue.EnumValue);
            nextEdition.ListPane();
        }
        private DockingPane nextEdition;
    }
}
