/*
 * Exposes a near field compensation on/off switch for a MenuItemContext owner, starting as true.
 * The constructor registers a switch assigner with both labels, a snapshot storage on the owner's
 * AutoSection, and a master/slave link. UpdateHardware calls the owner's UncheckMenuItem.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class DockingPaneSerializer : BoolGenericFunction
    {
        private static readonly string[] names = { "NFC", "Near field compensation" };

        private readonly MenuItemContext parent;

        public DockingPaneSerializer(string nameToken, AssignerRegularity reasonCount,
            int syncObjectLength, int activeKeywords, MenuItemContext activeNames)
            : base(BoolValueEventArgs.True)
        {
            // This is assigned before SetFunctions, which reads parent.AutoSection.
            parent = activeNames;

            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount,
                syncObjectLength, activeKeywords, names,
                this), new SnapshotStorageGenericStorage(this, parent.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parent.UncheckMenuItem();
        }
    }
}
