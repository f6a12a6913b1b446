/*
 * ChannelStrips is 0, so it is the default, and VuMeters is 1.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum ChannelMeterBridgeMode
    {
        ChannelStrips,
        VuMeters
    }
}
