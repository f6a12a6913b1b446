/*
 * Receive-channel collection that turns each native channel handle into an RxChannel through
 * RxChannel.GetOrBuild and marks the indexed channel stale on a link-status update.
 */
using System;

namespace PRIRORA.DanteDotNet.Routing
{
    public sealed class DeviceRxChannels : DeviceChannels<RxChannel>
    {
        internal DeviceRxChannels(Func<IntPtr[]> channelHandleFuncOffest)
            : base(channelHandleFuncOffest)
        {
        }


        public override String Description
        {
            get { return "RX channels"; }
        }

        protected override RxChannel GetChannelByHandle(IntPtr channelHandle)
        {
            return RxChannel.GetOrBuild(channelHandle);
        }

        internal void UpdateOnLinkStatus(UInt32 channelIndex)
        {
            // The null-conditional call skips an index for which no channel is found.
            this.GetChannelByIndex(channelIndex)?.MarkChannelAsStale();
        }
    }
}
