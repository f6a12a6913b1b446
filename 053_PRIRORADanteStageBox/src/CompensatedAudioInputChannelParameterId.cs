/*
 * Lists an input channel's parameters in compensated form, mirroring the names and ParameterId
 * mappings of AnalogueInputParameterId. Nearly every member is marked read-only, and none carries
 * the ownership or snapshot attributes. PadAmount, Audition, UncompensatedSignalClipFlag and both
 * compensation resetters are absent. Only Name, Level, LevelClipFlag, AutoPadEnable and
 * CompensatedSignalClipFlag lack ReadOnlyAttribute.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DanteStageBox
{
    [VersionOneStageBoxFeature]
    public enum CompensatedAudioInputChannelParameterId
    {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,
        LevelClipFlag,

        [ParameterId(ParameterId.InputMute)]
        [ReadOnly(true)]
        [Colour(LedColourType.Green)]
        Mute,

        [ReadOnly(true)]
        [ParameterId(ParameterId.AnalogueInputMode)]
        Mode,

        [MicGainRange]
        [ReadOnly(true)]
        [ParameterId(ParameterId.MicGain)]
        [Colour(LedColourType.Red)]
        MicGain,

        [ParameterId(ParameterId.LineGain)]
        [ReadOnly(true)]
        [LineGainRange]
        LineGain,

        [ReadOnly(true)]
        [ParameterId(ParameterId.PhantomPowerState)]
        PhantomPower,

        [ParameterId(ParameterId.PadState)]
        [ReadOnly(true)]
        Pad,
        /// <summary>
        /// Numbering matches AnalogueInputParameterId only through Pad at 10. Because PadAmount is
        /// absent, AutoPadEnable is 11 here and 12 there, so converting between the two enums by
        /// integer value would pick the wrong member from here on.
        /// </summary>
        AutoPadEnable,

        [ParameterId(ParameterId.LimiterEnable)]
        [ReadOnly(true)]
        LimiterIn,

        [ParameterId(ParameterId.LimiterActive)]
        [ReadOnly(true)]
        LimiterActive,

        [ParameterId(ParameterId.InputAttention)]
        [Colour(LedColourType.Red)]
        [ReadOnly(true)]
        Attention,

        /// <summary>
        /// As in the input enum, OwnerName and LocalOwnership share ParameterId.Owner.
        /// </summary>
        [ParameterId(ParameterId.Owner)]
        [ReadOnly(true)]
        OwnerName,

        [ParameterId(ParameterId.Owner)]
        [ReadOnly(true)]
        LocalOwnership,

        [ReadOnly(true)]
        [MicGainCompensationRange]
        [ParameterId(ParameterId.MicCompensation)]
        MicGainCompensationPoint,

        [ParameterId(ParameterId.MicTrim)]
        [ReadOnly(true)]
        [GainCompensatingTrimRange]
        MicGainCompensatingTrim,

        [ParameterId(ParameterId.LineCompensation)]
        [LineGainRange]
        [ReadOnly(true)]
        LineGainCompensationPoint,

        [ParameterId(ParameterId.LineTrim)]
        [GainCompensatingTrimRange]
        [ReadOnly(true)]
        LineGainCompensatingTrim,

        [ParameterId(ParameterId.CompensatedInputClip)]
        [VersionOnePointOneStageBoxFeature]
        CompensatedSignalClipFlag
    }
}
