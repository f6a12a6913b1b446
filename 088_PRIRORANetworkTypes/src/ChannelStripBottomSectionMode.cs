/*
 * Flag bits, one per member; none is 0, so a default value has no name.
 */
using ProtoBuf;
using System;

namespace PRIRORA.NetworkTypes
{
    [Flags]
    public enum ChannelStripBottomSectionMode
    {
        Blank            = 0x00000001,
        Hidden           = 0x00000002,
        FaderName        = 0x00000004,
        DetailMetering   = 0x00000008,
    }
}
