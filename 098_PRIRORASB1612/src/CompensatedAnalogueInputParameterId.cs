using System.ComponentModel;

using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12.Annotations;

namespace PRIRORA.SB_16_12 {
    /// <summary>
    /// Mirrors AnalogueInputParameterId with the same ParameterIds, but every mapped setting is
    /// read only and nothing is snapshotted or subject to ownership.
    /// </summary>
    [InitialVersionFeature]
    public enum CompensatedAnalogueInputParameterId {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,
        LevelClipFlag,

        /// <summary>
        /// Mute and Attention keep the LED colours of the editable list so the display matches.
        /// </summary>
        [ParameterId(ParameterId.AnalogueAudioChannelInputMuteSetting)]
        [Colour(LedColourType.Red)]
        [ReadOnly(true)]
        Mute,

        [ParameterId(ParameterId.AnalogueAudioChannelInputModeSetting)]
        [ReadOnly(true)]
        Mode,

        [ParameterId(ParameterId.AnalogueAudioChannelInputLevelSetting)]
        [Colour(LedColourType.Amber)]
        [MicGainRange]
        [ReadOnly(true)]
        MicGain,

        [ParameterId(ParameterId.AnalogueAudioChannelInputPreAmpLevelSetting)]
        [LineGainRange]
        [ReadOnly(true)]
        LineGain,

        [ParameterId(ParameterId.AnalogueAudioChannelInputPhantomSetting)]
        [ReadOnly(true)]
        PhantomPower,

        [ParameterId(ParameterId.AnalogueAudioChannelInputPadSetting)]
        [ReadOnly(true)]
        Pad,

        [ParameterId(ParameterId.AnalogueAudioChannelInputAttention)]
        [Colour(LedColourType.Amber)]
        [ReadOnly(true)]
        Attention,

        [ParameterId(ParameterId.AnalogueAudioChannelInputOwner)]
        [ReadOnly(true)]
        OwnerName,

        [ParameterId(ParameterId.AnalogueAudioChannelInputOwner)]
        [ReadOnly(true)]
        LocalOwnership,

        /// <summary>
        /// Ranges are kept on read-only members so values are shown on the same scale as the
        /// editable ones.
        /// </summary>
        [MicGainCompensationRange]
        [ParameterId(ParameterId.AnalogueAudioChannelInputMicCompensationPoint)]
        [ReadOnly(true)]
        MicGainCompensationPoint,

        [GainCompensatingTrimRange]
        [ParameterId(ParameterId.AnalogueAudioChannelInputMicCompensatingTrim)]
        [ReadOnly(true)]
        MicGainCompensatingTrim,

        [LineGainRange]
        [ParameterId(ParameterId.AnalogueAudioChannelInputLineCompensationPoint)]
        [ReadOnly(true)]
        LineGainCompensationPoint,

        [GainCompensatingTrimRange]
        [ParameterId(ParameterId.AnalogueAudioChannelInputLineCompensatingTrim)]
        [ReadOnly(true)]
        LineGainCompensatingTrim,

        /// <summary>
        /// Only the compensated clip flag is mapped; there is no uncompensated clip flag or reset
        /// macro here.
        /// </summary>
        [ParameterId(ParameterId.AnalogueAudioChannelInputCompensatedLevelClipFlag)]
        CompensatedSignalClipFlag,
    }
}
