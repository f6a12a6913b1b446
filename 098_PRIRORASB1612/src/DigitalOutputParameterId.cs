/*
 * Lists the parameters of a digital output channel. Only Mute maps to a ParameterId
 * (DigitalOutputMute), and, as with the analogue outputs, there are no ownership members.
 */
using System.ComponentModel;

using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12.Annotations;

namespace PRIRORA.SB_16_12 {
    [InitialVersionFeature]
    public enum DigitalOutputParameterId {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,
        SignalClipFlag,

        [ParameterId(ParameterId.DigitalOutputMute)]
        [Colour(LedColourType.Red)]
        [Snapshotted]
        Mute,
    }
}
