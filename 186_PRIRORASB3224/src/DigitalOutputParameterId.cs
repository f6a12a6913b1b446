/*
 * Lists the parameters of a digital output; as with analogue outputs, only Mute maps to a network
 * parameter, and it is not subject to ownership.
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
    public enum DigitalOutputParameterId
    {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,

        SignalClipFlag,

        [Snapshotted]
        [ParameterId(ParameterId.DigitalOutputMute)]
        [Colour(LedColourType.Red)]
        Mute
    }
}
