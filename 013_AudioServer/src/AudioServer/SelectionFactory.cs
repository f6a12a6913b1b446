/*
 * Exposes an on/off switch, off by default, using the external-sidechain legends. It is stored in
 * snapshots and linked to a master when grouped. Each hardware update logs the current state
 * through BookmarkSerializer's trace source and then calls SortXmlFile on the owning block.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    // ReSharper disable once InconsistentNaming
    internal class SelectionFactory : BoolGenericFunction
    {
        private readonly BookmarkSerializer dynamicsBlock;
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public SelectionFactory(string functionName, AssignerRegularity regularity, int regular,
            int number, BookmarkSerializer block)
            : base(DefaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(functionName, regularity, regular, number,
                    StandardLegends.ExtSidechainLegends, this),
                new SnapshotStorageGenericStorage(this, block.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
            dynamicsBlock = block;
        }

        protected override void UpdateHardware()
        {
            BookmarkSerializer.activeSession
                .TraceEvent(TraceEventType.Verbose, 0,
                    "DynExternalSidechainFunction: Update Hardware called with value {0}",
                    CurrentBoolValue);
            // The block is only told that the switch changed; no state is passed.
            dynamicsBlock.SortXmlFile();
        }
    }
}
