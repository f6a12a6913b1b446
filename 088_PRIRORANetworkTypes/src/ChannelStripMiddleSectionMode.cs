/*
 * Ten flag bits from Blank at 0x1 to Dynamics at 0x200. None is 0, so a default value names
 * nothing, and Eq | Aux gives 0x30.
 */
using ProtoBuf;
using System;

namespace PRIRORA.NetworkTypes
{
    [Flags]
    public enum ChannelStripMiddleSectionMode
    {
        Blank            = 0x00000001,
        Hidden           = 0x00000002,
        BarGraph         = 0x00000004,
        Input            = 0x00000008,
        Eq               = 0x00000010,
        Aux              = 0x00000020,
        LargeFader       = 0x00000040,
        SmallFader       = 0x00000080,
        Routing          = 0x00000100,
        Dynamics         = 0x00000200,
    }
}
