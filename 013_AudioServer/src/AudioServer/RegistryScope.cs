/*
 * Boolean control, off by default, built from a switch assigner with the Legends strings, snapshot
 * storage in the owner's AutoSection and master/slave grouping; hardware updates call the owner's
 * InsertSelection.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class RegistryScope : BoolGenericFunction
    {
        private static readonly string[] Legends = { "PhCh", "Phase", "Phase Check" };
        private readonly MenuItemStream owner;

        public RegistryScope(string name,
            AssignerRegularity regularity,
            int channel, int index, MenuItemStream owner)
            : base(BoolValueEventArgs.False)
        {
            // Stored before SetFunctions, because the storage argument dereferences this.owner and
            // would fail on null.
            this.owner = owner;

            SetFunctions(new SwitchGenericAssignerFunction(name,
                    regularity, channel, index,
                    Legends, this),
                new SnapshotStorageGenericStorage(this, this.owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
            );
        }

        protected override void UpdateHardware()
        {
            owner.InsertSelection();
        }
    }
}
