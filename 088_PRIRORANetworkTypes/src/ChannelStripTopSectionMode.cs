/*
 * Four flag bits, 0x1 to 0x8; no member is 0, so a default value has no name.
 */
using ProtoBuf;
using System;

namespace PRIRORA.NetworkTypes
{
    [Flags]
    public enum ChannelStripTopSectionMode
    {
        Blank                = 0x00000001,
        Hidden               = 0x00000002,
        RoutingMeterMode     = 0x00000004,
        RoutingChannelDetailMode = 0x00000008,
    }
}
