/*
 * Mirrors AnalogueInputParameterId for the compensated channel. Every member is read-only except
 * Name, Level, LevelClipFlag and CompensatedSignalClipFlag, and there are no ownership, snapshot
 * or mic-mode markers. It has no reset members, no PadAmount, no uncompensated clip flag, and no
 * null offset on the mic trim.
 */
using System.ComponentModel;

using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12.Annotations;

namespace PRIRORA.SB_16_12 {
    [InitialVersionFeature]
    public enum CompensatedAnalogueInputParameterId {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,
        LevelClipFlag,

        [ParameterId(ParameterId.InputMute)]
        [Colour(LedColourType.Red)]
        [ReadOnly(true)]
        Mute,

        [ParameterId(ParameterId.AnalogueInputMode)]
        [ReadOnly(true)]
        Mode,

        [ParameterId(ParameterId.MicGain)]
        [Colour(LedColourType.Orange)]
        [MicGainRange]
        [ReadOnly(true)]
        MicGain,

        [ParameterId(ParameterId.LineGain)]
        [LineGainRange]
        [ReadOnly(true)]
        LineGain,

        [ParameterId(ParameterId.PhantomPowerState)]
        [ReadOnly(true)]
        PhantomPower,

        [ParameterId(ParameterId.PadState)]
        [ReadOnly(true)]
        Pad,

        /// <summary>
        /// Numbering diverges from this point: value 11 is Attention here but PadAmount in
        /// AnalogueInputParameterId, so a numeric cast between the two enums picks the wrong
        /// member.
        /// </summary>
        [ParameterId(ParameterId.InputAttention)]
        [Colour(LedColourType.Orange)]
        [ReadOnly(true)]
        Attention,

        [ParameterId(ParameterId.Owner)]
        [ReadOnly(true)]
        OwnerName,

        [ParameterId(ParameterId.Owner)]
        [ReadOnly(true)]
        LocalOwnership,

        /// <summary>
        /// MicGainCompensationRange still gives 2 to 46 dB with a 25 dB initial value, even though
        /// the value is read-only here.
        /// </summary>
        [MicGainCompensationRange]
        [ParameterId(ParameterId.MicCompensation)]
        [ReadOnly(true)]
        MicGainCompensationPoint,

        [GainCompensatingTrimRange]
        [ParameterId(ParameterId.MicTrim)]
        [ReadOnly(true)]
        MicGainCompensatingTrim,

        [LineGainRange]
        [ParameterId(ParameterId.LineCompensation)]
        [ReadOnly(true)]
        LineGainCompensationPoint,

        [GainCompensatingTrimRange]
        [ParameterId(ParameterId.LineTrim)]
        [ReadOnly(true)]
        LineGainCompensatingTrim,

        [ParameterId(ParameterId.CompensatedInputClip)]
        CompensatedSignalClipFlag,
    }
}
