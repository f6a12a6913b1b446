/*
 * Boolean control, off by default, built from a switch assigner with the Legends strings, snapshot
 * storage in the owner's AutoSection and master/slave grouping; hardware updates call the owner's
 * UncheckConfig.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class PackageSerializer : BoolGenericFunction
    {
        private static readonly string[] Legends = { "Ster", "Stereo" };
        private readonly MenuItemStream owner;

        public PackageSerializer(string name,
            AssignerRegularity regularity, int channel, int index, MenuItemStream owner) : base(BoolValueEventArgs.False)
        {
            // Set before SetFunctions, since the storage argument dereferences this.owner.
            this.owner = owner;

            SetFunctions(new SwitchGenericAssignerFunction(name,
                    regularity, channel, index, Legends, this),
                new SnapshotStorageGenericStorage(this, this.owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
            );
        }

        protected override void UpdateHardware()
        {
            owner.UncheckConfig();
        }
    }
}
