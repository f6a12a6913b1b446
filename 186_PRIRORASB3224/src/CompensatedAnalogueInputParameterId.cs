/*
 * Lists the parameters of an analogue input on the B variant. Most members are read-only, and none
 * are snapshotted, subject to ownership or limited to mic mode. Compared with
 * AnalogueInputParameterId it drops the pad amount, both reset members and the uncompensated clip
 * flag, and its mic trim has no null offset attribute.
 */
using System.ComponentModel;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.NetworkTypes;
using PRIRORA.WelveZo;
using PRIRORA.SB_32_24.Annotations;

namespace PRIRORA.SB_32_24
{
    [InitialVersionFeature]
    public enum CompensatedAnalogueInputParameterId
    {
        Name,

        [ReadOnly(true)]
        Label,

        [ReadOnly(true)]
        ResetLabel,

        /// <summary>
        /// Name, Level, LevelClipFlag and CompensatedSignalClipFlag are the only members not marked
        /// read-only.
        /// </summary>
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
        [MicGainRange]
        [Colour(LedColourType.Green)]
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
        /// PadAmount is absent, so from here on the ordinal values are one lower than in
        /// AnalogueInputParameterId; Attention is 11 here but 12 there, and casting between the two
        /// enums pairs the wrong members.
        /// </summary>
        [ParameterId(ParameterId.InputAttention)]
        [Colour(LedColourType.Green)]
        [ReadOnly(true)]
        Attention,

        [ParameterId(ParameterId.Owner)]
        [ReadOnly(true)]
        OwnerName,

        /// <summary>
        /// Unlike the device-level enum, this LocalOwnership carries no ProvidesLocalOwnershipState
        /// tag.
        /// </summary>
        [ParameterId(ParameterId.Owner)]
        [ReadOnly(true)]
        LocalOwnership,

        [ParameterId(ParameterId.MicCompensation)]
        [MicGainCompensationRange]
        [ReadOnly(true)]
        MicGainCompensationPoint,

        [ParameterId(ParameterId.MicTrim)]
        [GainCompensatingTrimRange]
        [ReadOnly(true)]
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
        CompensatedSignalClipFlag
    }
}
