/*
 * Lists the parameters of a digital input channel. It keeps the analogue input's naming, level,
 * mute and ownership members but has no gain, mode or compensation entries. Mute maps to
 * DigitalInputMute and, like LocalOwnership, is marked Snapshotted.
 */
using System.ComponentModel;

using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.SB_16_12 {
    [InitialVersionFeature]
    public enum DigitalInputParameterId {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,
        SignalClipFlag,

        [ParameterId(ParameterId.DigitalInputMute)]
        [Colour(LedColourType.Red)]
        [SubjectToOwnership]
        [Snapshotted]
        Mute,

        [ParameterId(ParameterId.Owner)]
        OwnerName,

        [ProvidesLocalOwnershipState]
        [ParameterId(ParameterId.Owner)]
        [Snapshotted]
        LocalOwnership,
    }
}
