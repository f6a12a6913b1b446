/*
 * Names processing blocks such as Input, EQ, Fader and Surround, and each Description repeats the
 * member's name for display. Invalid is 0, so a default value reads as Invalid. The rest count up
 * implicitly from Input at 1 to Surround at 15, so adding a member anywhere but the end renumbers
 * the later ones.
 */
using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum AutoBlock : int
    {
        [Description("Invalid")]
        Invalid = 0,

        [Description("Input")]
        Input,

        [Description("EQ")]
        EQ,

        [Description("Dynamics")]
        Dynamics,

        [Description("Delay")]
        Delay,

        [Description("Fader")]
        Fader,

        [Description("Aux")]
        Aux,

        [Description("Bus")]
        Bus,

        [Description("Pan")]
        Pan,

        [Description("Mute")]
        Mute,

        [Description("VCA")]
        VCA,

        [Description("Master")]
        Master,

        [Description("Balance")]
        Balance,

        [Description("Edge")]
        Edge,

        [Description("Divergence")]
        Divergence,

        [Description("Surround")]
        Surround
    }
}
