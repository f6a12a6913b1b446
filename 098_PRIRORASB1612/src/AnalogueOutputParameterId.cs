/*
 * Lists the parameters of an analogue output channel. Only Mute maps to a ParameterId, and unlike
 * the analogue input's Mute it has no SubjectToOwnership marker.
 */
using System.ComponentModel;

using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12.Annotations;

namespace PRIRORA.SB_16_12 {
    [InitialVersionFeature]
    public enum AnalogueOutputParameterId {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,
        SignalClipFlag,

        [ParameterId(ParameterId.OutputMute)]
        [Colour(LedColourType.Red)]
        [Snapshotted]
        Mute,
    }
}
