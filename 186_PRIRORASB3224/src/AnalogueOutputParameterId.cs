/*
 * Lists the parameters of each analogue output; only Mute maps to a network parameter and carries
 * the snapshot and red LED tags, and it is not subject to ownership.
 */
using System.ComponentModel;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.WelveZo;
using PRIRORA.SB_32_24.Annotations;

namespace PRIRORA.SB_32_24
{
    [InitialVersionFeature]
    public enum AnalogueOutputParameterId
    {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,

        SignalClipFlag,

        [ParameterId(ParameterId.OutputMute)]
        [Snapshotted]
        [Colour(LedColourType.Red)]
        Mute
    }
}
