/*
 * Boolean control, off by default, combining a switch assigner with the single legend string,
 * snapshot storage in the owner's AutoSection and master/slave grouping; hardware updates call the
 * owner's OrderStream.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class QueueQueue : BoolGenericFunction
    {
        private static readonly string[] Legends = { "5.1" };
        private readonly MenuItemStream owner;

        public QueueQueue(string name,
            AssignerRegularity regularity, int channel, int index,
            MenuItemStream owner) : base(BoolValueEventArgs.False)
        {
            // This must precede SetFunctions, whose storage argument reads this.owner.AutoSection.
            this.owner = owner;

            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, channel, index, Legends, this),
                new SnapshotStorageGenericStorage(this, this.owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this)
                );
        }

        protected override void UpdateHardware()
        {
            owner.OrderStream();
        }
    }
}
