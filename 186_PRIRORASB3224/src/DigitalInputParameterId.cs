/*
 * Lists the parameters of a digital input. Its mute maps to the digital input mute parameter and,
 * like the analogue input mute, is snapshotted and subject to ownership; owner name and local
 * ownership share ParameterId.Owner.
 */
using System.ComponentModel;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.WelveZo;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.SB_32_24.Annotations;

namespace PRIRORA.SB_32_24
{
    [InitialVersionFeature]
    public enum DigitalInputParameterId
    {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,

        SignalClipFlag,

        [ParameterId(ParameterId.DigitalInputMute)]
        [Snapshotted]
        [SubjectToOwnership]
        [Colour(LedColourType.Red)]
        Mute,

        [ParameterId(ParameterId.Owner)]
        OwnerName,

        [Snapshotted]
        [ParameterId(ParameterId.Owner)]
        [ProvidesLocalOwnershipState]
        LocalOwnership
    }
}
