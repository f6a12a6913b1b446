/*
 * An AssignerFunction named SpillInfo on one channel strip that ignores all input;
 * BookmarkSetRegistryTree uses it only to send spill positions.
 */
using GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class PartitionSetRegistryTree : AssignerFunction
    {
        public PartitionSetRegistryTree(int stripIndex)
            : base("SpillInfo", AssignerRegularity.ChannelStrip, 0, stripIndex, DisplayAs.String, new LayerPositionValueEventArgs() )
        {}

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
