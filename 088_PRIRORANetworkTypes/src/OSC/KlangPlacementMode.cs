/*
 * Placement modes 0 to 4, each with a Description label; Off is the default, and the two 3D modes
 * come last.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes.OSC
{
    public enum KlangPlacementMode
    {
        [Description("Off")]
        Off,

        [Description("Mono")]
        Mono,

        [Description("Stereo")]
        Stereo,

        [Description("3D")]
        ThreeDimensional,

        [Description("i3D")]
        InteractiveThreeDimensional,
    }
}
