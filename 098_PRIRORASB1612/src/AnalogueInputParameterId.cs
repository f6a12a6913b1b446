/*
 * Lists the parameters of one analogue input channel and attaches metadata to each by attribute:
 * the ParameterId it maps to, LED colour, value range, read-only status, and markers such as
 * SubjectToOwnership, Snapshotted and MicModeOnly. Attributes are metadata only, so they change
 * nothing unless something reads them through reflection. Members take implicit values from 0 in
 * declaration order, so inserting a member renumbers every member after it.
 */
using System.ComponentModel;

using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.SB_16_12 {
    [InitialVersionFeature]
    public enum AnalogueInputParameterId {
        /// <summary>
        /// Name, Level and LevelClipFlag carry no attributes here.
        /// </summary>
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        Level,
        LevelClipFlag,

        [ParameterId(ParameterId.InputMute)]
        [Colour(LedColourType.Red)]
        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        [Snapshotted]
        Mute,

        [ParameterId(ParameterId.AnalogueInputMode)]
        [ProvidesAnalogueInputMode]
        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        [Snapshotted]
        Mode,

        /// <summary>
        /// MicGainRange gives a range of 2 to 46 dB and an initial value of 35 dB, taken from the
        /// MicGain constants.
        /// </summary>
        [ParameterId(ParameterId.MicGain)]
        [Colour(LedColourType.Orange)]
        [MicGainRange]
        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        [Snapshotted]
        MicGain,

        /// <summary>
        /// LineGainRange gives a range of -28 to 6 dB and an initial value of 0 dB.
        /// </summary>
        [ParameterId(ParameterId.LineGain)]
        [LineGainRange]
        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        [Snapshotted]
        LineGain,

        /// <summary>
        /// PhantomPower, Pad and PadAmount are the members marked MicModeOnly.
        /// </summary>
        [ParameterId(ParameterId.PhantomPowerState)]
        [TempestDante.JalveVik.Annotations.MicModeOnly]
        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        [Snapshotted]
        PhantomPower,

        [ParameterId(ParameterId.PadState)]
        [TempestDante.JalveVik.Annotations.MicModeOnly]
        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        [Snapshotted]
        Pad,

        /// <summary>
        /// The only allowed value is 30, the absolute value of MicGain.PadAmountDecibels (-30).
        /// </summary>
        [TempestDante.JalveVik.Annotations.MicModeOnly]
        [MicGainPadAmount]
        [ReadOnly(true)]
        PadAmount,

        [ParameterId(ParameterId.InputAttention)]
        [Colour(LedColourType.Orange)]
        Attention,

        /// <summary>
        /// OwnerName and LocalOwnership share ParameterId.Owner, but only LocalOwnership provides
        /// the local ownership state and is snapshotted.
        /// </summary>
        [ParameterId(ParameterId.Owner)]
        OwnerName,

        [TempestDante.JalveVik.Annotations.ProvidesLocalOwnershipState]
        [ParameterId(ParameterId.Owner)]
        [Snapshotted]
        LocalOwnership,

        /// <summary>
        /// Has the same 2 to 46 dB limits as MicGain, but the initial value is 35 - 10 = 25 dB.
        /// </summary>
        [MicGainCompensationRange]
        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        [Snapshotted]
        [ParameterId(ParameterId.MicCompensation)]
        MicGainCompensationPoint,

        /// <summary>
        /// A defaultNullOffset of 10 agrees with GainCompensationNullOffset(10) on
        /// MicGainCompensatingTrim, and the line pair uses 0.
        /// </summary>
        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        [GainCompensationResetter(compensatedGainParameterId: AnalogueInputParameterId.MicGain, compensationPointParameterId: AnalogueInputParameterId.MicGainCompensationPoint, defaultNullOffset: 10)]
        ResetMicGainCompensation,

        /// <summary>
        /// GainCompensatingTrimRange allows -100 to 100 dB.
        /// </summary>
        [GainCompensatingTrimRange]
        [GainCompensationNullOffset(10)]
        [ParameterId(ParameterId.MicTrim)]
        [ReadOnly(true)]
        MicGainCompensatingTrim,

        [LineGainRange]
        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        [Snapshotted]
        [ParameterId(ParameterId.LineCompensation)]
        LineGainCompensationPoint,

        [GainCompensatingTrimRange]
        [ParameterId(ParameterId.LineTrim)]
        [ReadOnly(true)]
        LineGainCompensatingTrim,

        [TempestDante.JalveVik.Annotations.SubjectToOwnership]
        [GainCompensationResetter(compensatedGainParameterId: AnalogueInputParameterId.LineGain, compensationPointParameterId: AnalogueInputParameterId.LineGainCompensationPoint, defaultNullOffset: 0)]
        ResetLineGainCompensation,

        [ParameterId(ParameterId.AdcClip)]
        UncompensatedSignalClipFlag,

        [ParameterId(ParameterId.CompensatedInputClip)]
        CompensatedSignalClipFlag,
    }
}
