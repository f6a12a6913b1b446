using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DanteStageBox
{
    /// <summary>
    /// Same members as the input channel list, but almost all are read-only and none are
    /// snapshotted or subject to ownership.
    /// </summary>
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

        [ParameterId(ParameterId.Mute)]
        [ReadOnly(true)]
        [Colour(LedColourType.Green)]
        Mute,

        [ReadOnly(true)]
        [ParameterId(ParameterId.MicGainPad)]
        Mode,

        [MicGainRange]
        [ReadOnly(true)]
        [ParameterId(ParameterId.MicGain)]
        [Colour(LedColourType.Red)]
        MicGain,

        [ParameterId(ParameterId.AnalogLineGain)]
        [ReadOnly(true)]
        [LineGainRange]
        LineGain,

        [ReadOnly(true)]
        [ParameterId(ParameterId.AnalogPhantomEnable)]
        PhantomPower,

        [ParameterId(ParameterId.AnalogPadEnable)]
        [ReadOnly(true)]
        Pad,
        /// <summary>
        /// Left writable with no ParameterId, unlike its neighbours.
        /// </summary>
        AutoPadEnable,

        [ParameterId(ParameterId.AnalogMicLimiterOut)]
        [ReadOnly(true)]
        LimiterIn,

        [ParameterId(ParameterId.AnalogMicLimiterActive)]
        [ReadOnly(true)]
        LimiterActive,

        /// <summary>
        /// Attention is read-only here, where the uncompensated input allows writing it.
        /// </summary>
        [ParameterId(ParameterId.Attention)]
        [Colour(LedColourType.Red)]
        [ReadOnly(true)]
        Attention,

        [ParameterId(ParameterId.OwnerName)]
        [ReadOnly(true)]
        OwnerName,

        [ParameterId(ParameterId.OwnerName)]
        [ReadOnly(true)]
        LocalOwnership,

        [ReadOnly(true)]
        [MicGainCompensationRange]
        [ParameterId(ParameterId.AnalogueSoftwareCompensationMicGainByChannel)]
        MicGainCompensationPoint,

        [ParameterId(ParameterId.AnalogueGainCompensationMicGainTrim)]
        [ReadOnly(true)]
        [GainCompensatingTrimRange]
        MicGainCompensatingTrim,

        [ParameterId(ParameterId.AnalogueSoftwareCompensationLineGainByChannel)]
        [LineGainRange]
        [ReadOnly(true)]
        LineGainCompensationPoint,

        [ParameterId(ParameterId.AnalogueGainCompensationLineGainTrim)]
        [GainCompensatingTrimRange]
        [ReadOnly(true)]
        LineGainCompensatingTrim,

        /// <summary>
        /// Needs the 1.1 feature level although the enum as a whole is 1.0.
        /// </summary>
        [ParameterId(ParameterId.AnalogueSoftwareCompensationSignalClipFlag)]
        [VersionOnePointOneStageBoxFeature]
        CompensatedSignalClipFlag
    }
}
