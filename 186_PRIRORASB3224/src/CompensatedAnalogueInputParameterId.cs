using System.ComponentModel;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.WelveZo;
using PRIRORA.SB_32_24.Annotations;

namespace PRIRORA.SB_32_24
{
    /// <summary>
    /// This mirrors AnalogueInputParameterId, but every control is read-only, with no snapshots or
    /// ownership gating. It has no reset macros and no uncompensated clip flag.
    /// </summary>
    [InitialVersionFeature]
    public enum CompensatedAnalogueInputParameterId
    {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,

        LevelClipFlag,

        /// <summary>
        /// These share wire ids with the main input enum, so both enums map to the same device
        /// parameters.
        /// </summary>
        [ParameterId(ParameterId.AnalogueInputMute)]
        [Colour(LedColourType.Red)]
        [ReadOnly(true)]
        Mute,

        [ParameterId(ParameterId.AnalogueInputMode)]
        [ReadOnly(true)]
        Mode,

        [ParameterId(ParameterId.MicGain)]
        [MicGainRange]
        [Colour(LedColourType.Green)]
        [ReadOnly(true)]
        MicGain,

        [ParameterId(ParameterId.LineGain)]
        [LineGainRange]
        [ReadOnly(true)]
        LineGain,

        [ParameterId(ParameterId.PhantomPower)]
        [ReadOnly(true)]
        PhantomPower,

        [ParameterId(ParameterId.Pad)]
        [ReadOnly(true)]
        Pad,

        [ParameterId(ParameterId.Attention)]
        [Colour(LedColourType.Green)]
        [ReadOnly(true)]
        Attention,

        [ParameterId(ParameterId.Ownership)]
        [ReadOnly(true)]
        OwnerName,

        [ParameterId(ParameterId.Ownership)]
        [ReadOnly(true)]
        LocalOwnership,

        /// <summary>
        /// This uses the same derived range as the main input, with an initial value of 25 dB.
        /// </summary>
        [ParameterId(ParameterId.MicGainCompensationPoint)]
        [MicGainCompensationRange]
        [ReadOnly(true)]
        MicGainCompensationPoint,

        [ParameterId(ParameterId.MicGainCompensatingTrim)]
        [GainCompensatingTrimRange]
        [ReadOnly(true)]
        MicGainCompensatingTrim,

        [ParameterId(ParameterId.LineGainCompensationPoint)]
        [LineGainRange]
        [ReadOnly(true)]
        LineGainCompensationPoint,

        [ParameterId(ParameterId.LineGainCompensatingTrim)]
        [GainCompensatingTrimRange]
        [ReadOnly(true)]
        LineGainCompensatingTrim,

        /// <summary>
        /// This is the only member carrying a ParameterId that is not read-only.
        /// </summary>
        [ParameterId(ParameterId.CompensatedSignalClip)]
        CompensatedSignalClipFlag
    }
}
