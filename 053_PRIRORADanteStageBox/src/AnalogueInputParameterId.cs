/*
 * Lists the parameters of one analogue input channel as enum members, each tagged with attributes
 * that map it to a shared ParameterId or mark it as snapshotted, ownership-bound, read-only,
 * mic-mode-only or tied to a feature level. Members take implicit values from 0 in declaration
 * order, so inserting or moving one renumbers every member after it. For example, Mute is 5 and
 * CompensatedSignalClipFlag is 26.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.DanteStageBox
{
    [OriginalStageBoxFeature]
    public enum AnalogueInputParameterId
    {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,
        LevelClipFlag,

        [ParameterId(ParameterId.InputMute)]
        [Colour(LedColourType.Green)]
        [SubjectToOwnership]
        [Snapshotted]
        Mute,

        [ParameterId(ParameterId.AnalogueInputMode)]
        [ProvidesAnalogueInputMode]
        [Snapshotted]
        [SubjectToOwnership]
        [ReadOnlyDuringAudition]
        Mode,

        [MicGainRange]
        [ParameterId(ParameterId.MicGain)]
        [ReadOnlyDuringAudition]
        [SubjectToOwnership]
        [Snapshotted]
        [Colour(LedColourType.Red)]
        MicGain,

        [ParameterId(ParameterId.LineGain)]
        [LineGainRange]
        [Snapshotted]
        [SubjectToOwnership]
        LineGain,

        [ParameterId(ParameterId.PhantomPowerState)]
        [MicModeOnly]
        [Snapshotted]
        [SubjectToOwnership]
        PhantomPower,

        [ParameterId(ParameterId.PadState)]
        [MicModeOnly]
        [ReadOnlyWhileAutoPadEngaged]
        [ReadOnlyDuringAudition]
        [SubjectToOwnership]
        [Snapshotted]
        Pad,

        /// <summary>
        /// PadAmount sits between Pad and AutoPadEnable and has no twin in
        /// CompensatedAudioInputChannelParameterId. This is why the two enums' numbering parts from
        /// AutoPadEnable on: it is 12 here and 11 there.
        /// </summary>
        [ReadOnly(true)]
        [MicGainPadAmount]
        [MicModeOnly]
        PadAmount,

        /// <summary>
        /// AutoPadEnable carries no attributes here, while DeviceParameterId.AutoPadEnable carries
        /// the ParameterId mapping and the ownership and snapshot tags.
        /// </summary>
        AutoPadEnable,

        [ParameterId(ParameterId.LimiterEnable)]
        [VersionOneStageBoxFeature]
        [SubjectToOwnership]
        [Snapshotted]
        LimiterIn,

        [ReadOnly(true)]
        [ParameterId(ParameterId.LimiterActive)]
        [VersionOneStageBoxFeature]
        LimiterActive,

        [ParameterId(ParameterId.InputAttention)]
        [Colour(LedColourType.Red)]
        Attention,

        [ParameterId(ParameterId.AuditionState)]
        [ProvidesAuditionModeState]
        [MicModeOnly]
        [SubjectToOwnership]
        [Colour(LedColourType.Red)]
        [VersionOneStageBoxFeature]
        Audition,

        /// <summary>
        /// OwnerName and LocalOwnership both map to ParameterId.Owner, so a lookup from that id
        /// back to a member of this enum is not unique.
        /// </summary>
        [ParameterId(ParameterId.Owner)]
        [VersionOneStageBoxFeature]
        OwnerName,

        [ParameterId(ParameterId.Owner)]
        [ProvidesLocalOwnershipState]
        [ReadOnlyDuringAudition]
        [VersionOneStageBoxFeature]
        [Snapshotted]
        LocalOwnership,

        [VersionOneStageBoxFeature]
        [MicGainCompensationRange]
        [ParameterId(ParameterId.MicCompensation)]
        [SubjectToOwnership]
        [Snapshotted]
        MicGainCompensationPoint,

        /// <summary>
        /// The resetter names MicGain and MicGainCompensationPoint by their enum values and passes
        /// 10f, the same figure given to GainCompensationNullOffset on MicGainCompensatingTrim
        /// below.
        /// </summary>
        [VersionOneStageBoxFeature]
        [GainCompensationResetter(MicGain, MicGainCompensationPoint, 10f)]
        [SubjectToOwnership]
        ResetMicGainCompensation,

        [VersionOneStageBoxFeature]
        [GainCompensatingTrimRange]
        [ParameterId(ParameterId.MicTrim)]
        [ReadOnly(true)]
        [GainCompensationNullOffset(10f)]
        MicGainCompensatingTrim,

        [VersionOneStageBoxFeature]
        [LineGainRange]
        [Snapshotted]
        [SubjectToOwnership]
        [ParameterId(ParameterId.LineCompensation)]
        LineGainCompensationPoint,

        [VersionOneStageBoxFeature]
        [ReadOnly(true)]
        [ParameterId(ParameterId.LineTrim)]
        [GainCompensatingTrimRange]
        LineGainCompensatingTrim,

        /// <summary>
        /// The line-gain counterpart of the mic resetter pairs LineGain with
        /// LineGainCompensationPoint and passes 0f where the mic one passes 10f.
        /// </summary>
        [VersionOneStageBoxFeature]
        [SubjectToOwnership]
        [GainCompensationResetter(LineGain, LineGainCompensationPoint, 0f)]
        ResetLineGainCompensation,

        /// <summary>
        /// Both clip flags carry a later feature attribute than the other compensation members.
        /// Only CompensatedSignalClipFlag has a twin in CompensatedAudioInputChannelParameterId.
        /// </summary>
        [VersionOnePointOneStageBoxFeature]
        [ParameterId(ParameterId.AdcClip)]
        UncompensatedSignalClipFlag,

        [VersionOnePointOneStageBoxFeature]
        [ParameterId(ParameterId.CompensatedInputClip)]
        CompensatedSignalClipFlag
    }
}
