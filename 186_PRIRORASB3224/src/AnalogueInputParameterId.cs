/*
 * Lists the parameters each analogue input channel exposes, one enum member per parameter, and
 * attaches behaviour through attributes. Among the attribute classes defined in this assembly, the
 * range attributes supply decibel limits and initial values, and the resetter attribute links a
 * reset member to a gain and a compensation point. The InitialVersionFeature tag on the enum marks
 * the whole set as added at contract 1.0.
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
        [SubjectToOwnership]
        [Snapshotted]
        [Colour(LedColourType.Red)]
        Mute,

        [Snapshotted]
        [ParameterId(ParameterId.AnalogueInputMode)]
        [SubjectToOwnership]
        [ProvidesAnalogueInputMode]
        Mode,

        /// <summary>
        /// MicGainRange gives limits of 2 to 46 dB and an initial value of 35 dB.
        /// </summary>
        [Snapshotted]
        [ParameterId(ParameterId.MicGain)]
        [MicGainRange]
        [SubjectToOwnership]
        [Colour(LedColourType.Green)]
        MicGain,

        [Snapshotted]
        [ParameterId(ParameterId.LineGain)]
        [LineGainRange]
        [SubjectToOwnership]
        LineGain,

        [Snapshotted]
        [ParameterId(ParameterId.PhantomPowerState)]
        [SubjectToOwnership]
        [MicModeOnly]
        PhantomPower,

        [Snapshotted]
        [ParameterId(ParameterId.PadState)]
        [SubjectToOwnership]
        [MicModeOnly]
        Pad,

        /// <summary>
        /// MicGainPadAmount is a one-entry integer set holding 30, the size of
        /// MicGain.PadAmountDecibels.
        /// </summary>
        [ReadOnly(true)]
        [MicModeOnly]
        [MicGainPadAmount]
        PadAmount,

        [ParameterId(ParameterId.InputAttention)]
        [Colour(LedColourType.Green)]
        Attention,

        /// <summary>
        /// OwnerName and LocalOwnership below both map to ParameterId.Owner, so one network
        /// parameter backs two members.
        /// </summary>
        [ParameterId(ParameterId.Owner)]
        OwnerName,

        [Snapshotted]
        [ParameterId(ParameterId.Owner)]
        [ProvidesLocalOwnershipState]
        LocalOwnership,

        /// <summary>
        /// MicGainCompensationRange keeps the 2 to 46 dB mic limits but starts 10 dB lower: 35 − 10
        /// gives 25.
        /// </summary>
        [Snapshotted]
        [SubjectToOwnership]
        [ParameterId(ParameterId.MicCompensation)]
        [MicGainCompensationRange]
        MicGainCompensationPoint,

        /// <summary>
        /// The 10 dB null offset here matches the 10 dB taken off the compensation point's initial
        /// value and the GainCompensationNullOffset(10f) on the mic trim.
        /// </summary>
        [SubjectToOwnership]
        [GainCompensationResetter(AnalogueInputParameterId.MicGain, AnalogueInputParameterId.MicGainCompensationPoint, 10.0f)]
        ResetMicGainCompensation,

        [ParameterId(ParameterId.MicTrim)]
        [GainCompensatingTrimRange]
        [GainCompensationNullOffset(10f)]
        [ReadOnly(true)]
        MicGainCompensatingTrim,

        /// <summary>
        /// Unlike the mic side, the line compensation point reuses the line gain range of -28 to +6
        /// dB, starting at 0 dB.
        /// </summary>
        [Snapshotted]
        [ParameterId(ParameterId.LineCompensation)]
        [LineGainRange]
        [SubjectToOwnership]
        LineGainCompensationPoint,

        [GainCompensatingTrimRange]
        [ParameterId(ParameterId.LineTrim)]
        [ReadOnly(true)]
        LineGainCompensatingTrim,

        /// <summary>
        /// No offset is passed, so this resetter's null offset defaults to 0.
        /// </summary>
        [SubjectToOwnership]
        [GainCompensationResetter(AnalogueInputParameterId.LineGain, AnalogueInputParameterId.LineGainCompensationPoint)]
        ResetLineGainCompensation,

        [ParameterId(ParameterId.AdcClip)]
        UncompensatedSignalClipFlag,

        [ParameterId(ParameterId.CompensatedInputClip)]
        CompensatedSignalClipFlag
    }
}
