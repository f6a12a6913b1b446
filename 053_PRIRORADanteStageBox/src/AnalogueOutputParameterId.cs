/*
 * Lists an analogue output channel's parameters as attribute-tagged enum members, numbered from
 * Name at 0 to Mute at 6, so Mute does not share the input enum's value of 5.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DanteStageBox
{
    [OriginalStageBoxFeature]
    public enum AnalogueOutputParameterId
    {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,
        SignalClipFlag,

        [ParameterId(ParameterId.OutputAttention)]
        [Colour(LedColourType.Red)]
        Attention,

        [ParameterId(ParameterId.OutputMute)]
        [Colour(LedColourType.Green)]
        [Snapshotted]
        Mute
    }
}
