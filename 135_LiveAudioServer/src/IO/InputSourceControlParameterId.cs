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
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsEnum)]
        Family,
        /// <summary>
        /// Attention
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        [ParameterMappingKey]
        Attention,
        /// <summary>
        /// Clear all attention leds
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        ClearAllAttentionLeds,
        /// <summary>
        /// Mode
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        [ParameterMappingKey(Families.PriroraDante, "Mode")]
        NetIoAnalogueMicInputMode,
        /// <summary>
        /// Phantom power
        /// </summary>
        [ParameterMappingKey]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        PhantomPower,
        /// <summary>
        /// Mute
        /// </summary>
        [ParameterMappingKey]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        Mute,
        /// <summary>
        /// Gain
        /// </summary>
        [ParameterMappingKey(Families.Adc)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        Gain,
        /// <summary>
        /// Gain offset
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        [ParameterMappingKey(Families.Adc)]
        GainOffset,
        /// <summary>
        /// Achieved gain
        /// </summary>
        [ParameterMappingKey(Families.Adc)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        AchievedGain,
        /// <summary>
        /// High Sensitivity
        /// </summary>
        [ParameterMappingKey(Families.Adc)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        HighSensitivity,
        /// <summary>
        /// Pad
        /// </summary>
        [ParameterMappingKey(Families.Adc)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        Pad,
        /// <summary>
        /// HPF in
        /// </summary>
        [ParameterMappingKey(Families.Adc)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        HpfIn,
        /// <summary>
        /// Auto pad engage
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        [ParameterMappingKey(Families.PriroraDante, "AutoPadEnable")]
        NetIoAutoPadEngage,
        /// <summary>
        /// Pad amount
        /// </summary>
        [ParameterMappingKey(Families.PriroraDante, "PadAmount")]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        NetIoPadAmount,
        /// <summary>
        /// Pad
        /// </summary>
        [ParameterMappingKey(Families.PriroraDante, "Pad")]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        NetIoPad,
        /// <summary>
        /// Mic gain
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        [ParameterMappingKey(Families.PriroraDante, "MicGain")]
        NetIoMicGain,
        /// <summary>
        /// Mic gain compensation point
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        [ParameterMappingKey(Families.PriroraDante, "MicGainCompensationPoint")]
        NetIoMicGainCompensationPoint,
        /// <summary>
        /// Mic gain compensating trim
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        [ParameterMappingKey(Families.PriroraDante, "MicGainCompensatingTrim")]
        NetIoMicGainCompensatingTrim,
        /// <summary>
        /// Reset mic gain compensation
        /// </summary>
        [ParameterMappingKey(Families.PriroraDante, "ResetMicGainCompensation")]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        ResetNetIoMicGainCompensation,
        /// <summary>
        /// Line gain
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        [ParameterMappingKey(Families.PriroraDante, "LineGain")]
        NetIoLineGain,
        /// <summary>
        /// Line gain compensation point
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        [ParameterMappingKey(Families.PriroraDante, "LineGainCompensationPoint")]
        NetIoLineGainCompensationPoint,
        /// <summary>
        /// Line gain compensating trim
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        [ParameterMappingKey(Families.PriroraDante, "LineGainCompensatingTrim")]
        NetIoLineGainCompensatingTrim,
        /// <summary>
        /// Reset line gain compensation
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        [ParameterMappingKey(Families.PriroraDante, "ResetLineGainCompensation")]
        ResetNetIoLineGainCompensation,
        /// <summary>
        /// Uncompensated signal clip flag
        /// </summary>
        [ParameterMappingKey(Families.PriroraDante, "UncompensatedSignalClipFlag")]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        UncompensatedSignalClipFlag,
        /// <summary>
        /// Compensated signal clip flag
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        [ParameterMappingKey(Families.PriroraDante, "CompensatedSignalClipFlag")]
        CompensatedSignalClipFlag,
        /// <summary>
        /// Limiter in
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        [ParameterMappingKey(Families.PriroraDante)]
        LimiterIn,
        /// <summary>
        /// Limiter active
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        [ParameterMappingKey(Families.PriroraDante)]
        LimiterActive,
        /// <summary>
        /// Gain audition
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        [ParameterMappingKey(Families.PriroraDante, "Audition")]
        GainAudition,
        /// <summary>
        /// Momentary gain audition
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        MomentaryGainAudition,
        /// <summary>
        /// Owner name
        /// </summary>
        [ParameterMappingKey(Families.PriroraDante)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsString)]
        OwnerName,
        /// <summary>
        /// Local ownership
        /// </summary>
        [ParameterMappingKey(Families.PriroraDante)]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        LocalOwnership,
        /// <summary>
        /// Local ownership
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsString)]
        LocalOwnershipAction,
        /// <summary>
        /// Active gain
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        ActiveGain,
        /// <summary>
        /// Active pad
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        ActivePad,
        /// <summary>
        /// Active net io gain
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        ActiveNetIoGain,
        /// <summary>
        /// Active net io gain compensation point
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        ActiveNetIoGainCompensationPoint,
        /// <summary>
        /// Active net io gain compensating trim
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        ActiveNetIoGainCompensatingTrim,
        /// <summary>
        /// Active reset net io gain compensation
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        ActiveResetNetIoGainCompensation,
        /// <summary>
        /// Active high gain sensitivity
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        ActiveHighGainSensitivity,
        /// <summary>
        /// Active hpf limiter fudge to get it working
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        ActiveHpfLimiterFudgeToGetItWorking,
        /// <summary>
        /// Nudge decrement active net io gain compensation point
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        NudgeDecrementActiveNetIoGainCompensationPoint,
        /// <summary>
        /// Nudge increment active net io gain compensation point
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        NudgeIncrementActiveNetIoGainCompensationPoint,
        /// <summary>
        /// Led status active net io gain compensating trim
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        LedStatusActiveNetIoGainCompensatingTrim,
        /// <summary>
        /// Active live press hold high gain sensitivity
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsSwitch)]
        ActiveLivePressHoldHighGainSensitivity,
        /// <summary>
        /// RF power bars
        /// </summary>
        [ParameterMappingKey(Families.PriroraDante, "RFPowerBars")]
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        WirelessStageboxRFPowerBars,
        /// <summary>
        /// Battery bars
        /// </summary>
        [DisplayAs(PRIRORA.NetworkTypes.DisplayAs.DisplayAsReal)]
        [ParameterMappingKey(Families.PriroraDante, "BatteryBars")]
        WirelessStageboxBatteryBars
    }
}
