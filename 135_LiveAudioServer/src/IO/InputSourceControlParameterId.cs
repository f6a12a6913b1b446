using PRIRORA.SolraLor.GenericControl.Annotations;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;

namespace LiveAudioServer.IO
{
    /// <summary>
    /// Identifiers for parameters of an input source control.
    /// </summary>
    internal enum InputSourceControlParameterId
    {
        /// <summary>
        /// Control family
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.ConfigFamilyList)]
        Family,
        /// <summary>
        /// Attention
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        [ParameterMappingKey]
        Attention,
        /// <summary>
        /// Clear all attention leds
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        ClearAllAttentionLeds,
        /// <summary>
        /// Mode
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        [ParameterMappingKey(Families.InputAnalogue, "Mode")]
        NetIoAnalogueMicInputMode,
        /// <summary>
        /// Phantom power
        /// </summary>
        [ParameterMappingKey]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        PhantomPower,
        /// <summary>
        /// Mute
        /// </summary>
        [ParameterMappingKey]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        Mute,
        /// <summary>
        /// Gain
        /// </summary>
        [ParameterMappingKey(Families.Gain)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        Gain,
        /// <summary>
        /// Gain offset
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        [ParameterMappingKey(Families.Gain)]
        GainOffset,
        /// <summary>
        /// Achieved gain
        /// </summary>
        [ParameterMappingKey(Families.Gain)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        AchievedGain,
        /// <summary>
        /// High Sensitivity
        /// </summary>
        [ParameterMappingKey(Families.Gain)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        HighSensitivity,
        /// <summary>
        /// Pad
        /// </summary>
        [ParameterMappingKey(Families.Gain)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        Pad,
        /// <summary>
        /// HPF in
        /// </summary>
        [ParameterMappingKey(Families.Gain)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        HpfIn,
        /// <summary>
        /// Auto pad engage
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        [ParameterMappingKey(Families.InputAnalogue, "AutoPadEnable")]
        NetIoAutoPadEngage,
        /// <summary>
        /// Pad amount
        /// </summary>
        [ParameterMappingKey(Families.InputAnalogue, "PadAmount")]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Slider)]
        NetIoPadAmount,
        /// <summary>
        /// Pad
        /// </summary>
        [ParameterMappingKey(Families.InputAnalogue, "Pad")]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        NetIoPad,
        /// <summary>
        /// Mic gain
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        [ParameterMappingKey(Families.InputAnalogue, "MicGain")]
        NetIoMicGain,
        /// <summary>
        /// Mic gain compensation point
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        [ParameterMappingKey(Families.InputAnalogue, "MicGainCompensationPoint")]
        NetIoMicGainCompensationPoint,
        /// <summary>
        /// Mic gain compensating trim
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        [ParameterMappingKey(Families.InputAnalogue, "MicGainCompensatingTrim")]
        NetIoMicGainCompensatingTrim,
        /// <summary>
        /// Reset mic gain compensation
        /// </summary>
        [ParameterMappingKey(Families.InputAnalogue, "ResetMicGainCompensation")]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        ResetNetIoMicGainCompensation,
        /// <summary>
        /// Line gain
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        [ParameterMappingKey(Families.InputAnalogue, "LineGain")]
        NetIoLineGain,
        /// <summary>
        /// Line gain compensation point
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        [ParameterMappingKey(Families.InputAnalogue, "LineGainCompensationPoint")]
        NetIoLineGainCompensationPoint,
        /// <summary>
        /// Line gain compensating trim
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        [ParameterMappingKey(Families.InputAnalogue, "LineGainCompensatingTrim")]
        NetIoLineGainCompensatingTrim,
        /// <summary>
        /// Reset line gain compensation
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        [ParameterMappingKey(Families.InputAnalogue, "ResetLineGainCompensation")]
        ResetNetIoLineGainCompensation,
        /// <summary>
        /// Uncompensated signal clip flag
        /// </summary>
        [ParameterMappingKey(Families.InputAnalogue, "UncompensatedSignalClipFlag")]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        UncompensatedSignalClipFlag,
        /// <summary>
        /// Compensated signal clip flag
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        [ParameterMappingKey(Families.InputAnalogue, "CompensatedSignalClipFlag")]
        CompensatedSignalClipFlag,
        /// <summary>
        /// Limiter in
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        [ParameterMappingKey(Families.InputAnalogue)]
        LimiterIn,
        /// <summary>
        /// Limiter active
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        [ParameterMappingKey(Families.InputAnalogue)]
        LimiterActive,
        /// <summary>
        /// Gain audition
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        [ParameterMappingKey(Families.InputAnalogue, "Audition")]
        GainAudition,
        /// <summary>
        /// Momentary gain audition
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        MomentaryGainAudition,
        /// <summary>
        /// Owner name
        /// </summary>
        [ParameterMappingKey(Families.InputAnalogue)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DynamicActionButton)]
        OwnerName,
        /// <summary>
        /// Local ownership
        /// </summary>
        [ParameterMappingKey(Families.InputAnalogue)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        LocalOwnership,
        /// <summary>
        /// Local ownership
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DynamicActionButton)]
        LocalOwnershipAction,
        /// <summary>
        /// Active gain
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        ActiveGain,
        /// <summary>
        /// Active pad
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        ActivePad,
        /// <summary>
        /// Active net io gain
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        ActiveNetIoGain,
        /// <summary>
        /// Active net io gain compensation point
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        ActiveNetIoGainCompensationPoint,
        /// <summary>
        /// Active net io gain compensating trim
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Knob)]
        ActiveNetIoGainCompensatingTrim,
        /// <summary>
        /// Active reset net io gain compensation
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        ActiveResetNetIoGainCompensation,
        /// <summary>
        /// Active high gain sensitivity
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        ActiveHighGainSensitivity,
        /// <summary>
        /// Active hpf limiter fudge to get it working
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        ActiveHpfLimiterFudgeToGetItWorking,
        /// <summary>
        /// Nudge decrement active net io gain compensation point
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        NudgeDecrementActiveNetIoGainCompensationPoint,
        /// <summary>
        /// Nudge increment active net io gain compensation point
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        NudgeIncrementActiveNetIoGainCompensationPoint,
        /// <summary>
        /// Led status active net io gain compensating trim
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        LedStatusActiveNetIoGainCompensatingTrim,
        /// <summary>
        /// Active live press hold high gain sensitivity
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Toggle)]
        ActiveLivePressHoldHighGainSensitivity,
        /// <summary>
        /// RF power bars
        /// </summary>
        [ParameterMappingKey(Families.InputAnalogue, "RFPowerBars")]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Slider)]
        WirelessStageboxRFPowerBars,
        /// <summary>
        /// Battery bars
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.Slider)]
        [ParameterMappingKey(Families.InputAnalogue, "BatteryBars")]
        WirelessStageboxBatteryBars
    }
}
