/*
 * Event arguments for a unit change message: the parsed body is added to the header, source
 * device, channel type and direction kept by the base class. Direction defaults to RX.
 */
using SolteRen;
using SolteRen.ConMon;

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    public class UnitChangeMessageEventArgs : MessageEventArgs
    {
        public UnitChangeMessageEventArgs(MessageHeader header, UnitChangeMessage body, DeviceId deviceId, ChannelType channelType, ChannelDirection direction = ChannelDirection.RX) : base(header, deviceId, channelType, direction)
        {
            this.body = body;
        }

        public UnitChangeMessage Body => body;

        private readonly UnitChangeMessage body;
    }
}
