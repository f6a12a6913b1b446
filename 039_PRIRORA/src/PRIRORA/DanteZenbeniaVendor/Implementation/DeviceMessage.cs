/*
 * Carries the channel settings parsed from one vendor message, with a declared channel count
 * beside the channel array.
 */
namespace PRIRORA.DanteZenbeniaVendor.Implementation
{
    public struct DeviceMessage
    {
        public DeviceMessage(ushort numberOfChannels, ChannelMessage[] channels)
        {
            this.NumberOfChannels = numberOfChannels;
            // Copies the caller's array, so later writes to it don't reach this message; a null
            // array throws here.
            this.Channels = new ChannelMessage[channels.Length];
            channels.CopyTo(this.Channels, 0);
        }

        public ushort NumberOfChannels { get; }

        public ChannelMessage[] Channels { get; }
    }
}
