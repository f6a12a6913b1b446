/*
 * Lists the parameters of one analogue input's control. Each member has a display type, and most
 * also have a mapping key that is either bare or tied to the Gain or Configuration family. Members
 * have no explicit values, so their numbers follow declaration order, and inserting a member
 * shifts every later value.
 */
namespace PRIRORA.LiveAudioServer.IO
{
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.SolraLor.GenericControl.Annotations;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.SolraLor.Parameters.Annotations;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice.AnalogueIo;

	using ClassOptions = PRIRORA.NetworkTypes.IODevice.AnalogueIo.AnalogueInputSourceOptions;

	/// <summary>
	/// Describes the complete set of parameters for a single analogue input class's control.
	/// </summary>
	internal enum InputSourceControlParameterId
	{
		/// <summary>
		/// Family is displayed as a DoorName and has no mapping key.
		/// </summary>
		[DisplayAs(DisplayAs.DoorName)]
		Family,

		/// <summary>
		/// Attention, PhantomPower and Mute use a bare ParameterMappingKey, with no family or key
		/// string.
		/// </summary>
		[DisplayAs(DisplayAs.OwnershipToggle)]
		[ParameterMappingKey]
		Attention,
		/// <summary>
		/// ClearAllAttentionLeds has a display type but no mapping key.
		/// </summary>
		[DisplayAs(DisplayAs.OwnershipToggle)]
		ClearAllAttentionLeds,

		// NetIO Gain Control Parameters
		[DisplayAs(DisplayAs.OwnershipToggle)]
		[ParameterMappingKey(Families.Configuration, "Mode")]
		NetIoAnalogueMicInputMode,
		[ParameterMappingKey]
		[DisplayAs(DisplayAs.OwnershipToggle)]
		PhantomPower,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		[ParameterMappingKey]
		Mute,
		/// <summary>
		/// Gain, GainOffset, AchievedGain, HighSensitivity, Pad and HpfIn all map into
		/// Families.Gain without a key string.
		/// </summary>
		[ParameterMappingKey(Families.Gain)]
		[DisplayAs(DisplayAs.AnalogueGain)]
		Gain,
		[ParameterMappingKey(Families.Gain)]
		[DisplayAs(DisplayAs.AnalogueGain)]
		GainOffset,
		[DisplayAs(DisplayAs.AnalogueGain)]
		[ParameterMappingKey(Families.Gain)]
		AchievedGain,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		[ParameterMappingKey(Families.Gain)]
		HighSensitivity,
		[ParameterMappingKey(Families.Gain)]
		[DisplayAs(DisplayAs.OwnershipToggle)]
		Pad,
		[ParameterMappingKey(Families.Gain)]
		[DisplayAs(DisplayAs.OwnershipToggle)]
		HpfIn,
		/// <summary>
		/// The key string can differ from the member name. For example, NetIoAutoPadEngage maps to
		/// "AutoPadEnable" and NetIoPad maps to "Pad".
		/// </summary>
		[ParameterMappingKey(Families.Configuration, "AutoPadEnable")]
		[DisplayAs(DisplayAs.OwnershipToggle)]
		NetIoAutoPadEngage,
		/// <summary>
		/// NetIoPadAmount is the only entry before the wireless block that is displayed as
		/// NeverNegativeUint.
		/// </summary>
		[ParameterMappingKey(Families.Configuration, "PadAmount")]
		[DisplayAs(DisplayAs.NeverNegativeUint)]
		NetIoPadAmount,
		[ParameterMappingKey(Families.Configuration, "Pad")]
		[DisplayAs(DisplayAs.OwnershipToggle)]
		NetIoPad,
		/// <summary>
		/// Mic and line settings form parallel sets: a gain, a compensation point, a compensating
		/// trim and a reset toggle. Each maps to its own Configuration key.
		/// </summary>
		[ParameterMappingKey(Families.Configuration, "MicGain")]
		[DisplayAs(DisplayAs.AnalogueGain)]
		NetIoMicGain,
		[ParameterMappingKey(Families.Configuration, "MicGainCompensationPoint")]
		[DisplayAs(DisplayAs.AnalogueGain)]
		NetIoMicGainCompensationPoint,
		[ParameterMappingKey(Families.Configuration, "MicGainCompensatingTrim")]
		[DisplayAs(DisplayAs.AnalogueGain)]
		NetIoMicGainCompensatingTrim,
		[ParameterMappingKey(Families.Configuration, "ResetMicGainCompensation")]
		[DisplayAs(DisplayAs.OwnershipToggle)]
		ResetNetIoMicGainCompensation,
		[ParameterMappingKey(Families.Configuration, "LineGain")]
		[DisplayAs(DisplayAs.AnalogueGain)]
		NetIoLineGain,
		[ParameterMappingKey(Families.Configuration, "LineGainCompensationPoint")]
		[DisplayAs(DisplayAs.AnalogueGain)]
		NetIoLineGainCompensationPoint,
		[ParameterMappingKey(Families.Configuration, "LineGainCompensatingTrim")]
		[DisplayAs(DisplayAs.AnalogueGain)]
		NetIoLineGainCompensatingTrim,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		[ParameterMappingKey(Families.Configuration, "ResetLineGainCompensation")]
		ResetNetIoLineGainCompensation,
		/// <summary>
		/// Both clip flags use key strings that are identical to their member names.
		/// </summary>
		[ParameterMappingKey(Families.Configuration, "UncompensatedSignalClipFlag")]
		[DisplayAs(DisplayAs.OwnershipToggle)]
		UncompensatedSignalClipFlag,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		[ParameterMappingKey(Families.Configuration, "CompensatedSignalClipFlag")]
		CompensatedSignalClipFlag,
		/// <summary>
		/// LimiterIn and LimiterActive map into Families.Configuration without a key string.
		/// </summary>
		[DisplayAs(DisplayAs.OwnershipToggle)]
		[ParameterMappingKey(Families.Configuration)]
		LimiterIn,
		[ParameterMappingKey(Families.Configuration)]
		[DisplayAs(DisplayAs.OwnershipToggle)]
		LimiterActive,
		/// <summary>
		/// GainAudition maps to the key "Audition", while MomentaryGainAudition after it has no
		/// mapping key.
		/// </summary>
		[DisplayAs(DisplayAs.OwnershipToggle)]
		[ParameterMappingKey(Families.Configuration, "Audition")]
		GainAudition,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		MomentaryGainAudition,

		// Ownership State
		[DisplayAs(DisplayAs.ControlIdHint)]
		[ParameterMappingKey(Families.Configuration)]
		OwnerName,
		/// <summary>
		/// OwnerName and LocalOwnership map into Configuration. LocalOwnershipAction has no key,
		/// and both it and OwnerName are displayed as ControlIdHint.
		/// </summary>
		[DisplayAs(DisplayAs.OwnershipToggle)]
		[ParameterMappingKey(Families.Configuration)]
		LocalOwnership,
		[DisplayAs(DisplayAs.ControlIdHint)]
		LocalOwnershipAction,

		// Composite
		[DisplayAs(DisplayAs.AnalogueGain)]
		ActiveGain,
		/// <summary>
		/// No member from ActiveGain through ActiveLivePressHoldHighGainSensitivity has a mapping
		/// key; each carries only a display type.
		/// </summary>
		[DisplayAs(DisplayAs.OwnershipToggle)]
		ActivePad,
		[DisplayAs(DisplayAs.AnalogueGain)]
		ActiveNetIoGain,
		[DisplayAs(DisplayAs.AnalogueGain)]
		ActiveNetIoGainCompensationPoint,
		[DisplayAs(DisplayAs.AnalogueGain)]
		ActiveNetIoGainCompensatingTrim,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		ActiveResetNetIoGainCompensation,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		ActiveHighGainSensitivity,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		ActiveHpfLimiterFudgeToGetItWorking,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		NudgeDecrementActiveNetIoGainCompensationPoint,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		NudgeIncrementActiveNetIoGainCompensationPoint,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		LedStatusActiveNetIoGainCompensatingTrim,
		[DisplayAs(DisplayAs.OwnershipToggle)]
		ActiveLivePressHoldHighGainSensitivity,

		// Wireless Stagebox Parameters
		[ParameterMappingKey(Families.Configuration, "RFPowerBars")]
		[DisplayAs(DisplayAs.NeverNegativeUint)]
		WirelessStageboxRFPowerBars,
		/// <summary>
		/// Both wireless entries are displayed as NeverNegativeUint. BatteryBars is last, so adding
		/// new members after it leaves every earlier numeric value unchanged.
		/// </summary>
		[DisplayAs(DisplayAs.NeverNegativeUint)]
		[ParameterMappingKey(Families.Configuration, "BatteryBars")]
		WirelessStageboxBatteryBars
	}
}
