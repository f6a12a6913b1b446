/*
 * Two sidechain modes, ClassicStereo at 0 and Sum at 1, whose label text reads Sum Sidechain.
 */
using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum BusCompressorSidechainMode
    {
        [MenuItemHeader("Classic Stereo")]
        [Description("Classic Stereo")]
        ClassicStereo,
        [MenuItemHeader("Sum Sidechain")]
        [Description("Sum Sidechain")]
        Sum
    }
}
