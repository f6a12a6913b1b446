/*
 * Lists the network IO parameters with explicit numeric values from 0 to 23, each marked with how
 * it is displayed: as data, a switch, a simple fader or a text box. Seventeen members also carry a
 * ParameterMappingKey attribute. Mute, PhantomPower and Attention carry it without a family, Gain
 * through HpfIn use the control family, and NetIoMicGain through LocalOwnership use the NetIo
 * settings family. Family, ClearAllAttentionLeds, LocalOwnershipAction and the four Active members
 * carry only the display attribute.
 */
using SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.Annotations;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
{
	/// <summary>
	/// Each value is written out, so adding or moving a member leaves the others' numbers
	/// unchanged, and existing values should keep their numbers.
	/// </summary>
	internal enum NetIoParameter
	{
		[ViewHelperRegistryTree(DisplayAs.Data)]
		Family
		= 0,
        
		[ParameterMappingKeyAttribute, ViewHelperRegistryTree(DisplayAs.Switch)]
		Attention
		= 1,

		[ViewHelperRegistryTree(DisplayAs.Switch)]
		ClearAllAttentionLeds
		= 2,

		[ParameterMappingKey, ViewHelperRegistryTree(DisplayAs.Switch)]
		PhantomPower
		= 3,

		[ViewHelperRegistryTree(DisplayAs.Switch)]
		[ParameterMappingKey]
		Mute
		= 4,

		[ParameterMappingKeyAttribute(Families.ControlFamily), ViewHelperRegistryTree(DisplayAs.SimpleFader)]
		Gain
		= 5,

		[ViewHelperRegistryTree(DisplayAs.SimpleFader)]
		[ParameterMappingKeyAttribute(Families.ControlFamily)]
		GainOffset
		= 6,

		[ViewHelperRegistryTree(DisplayAs.SimpleFader), ParameterMappingKeyAttribute(Families.ControlFamily)]
		AchievedGain
		= 7,

		[ParameterMappingKey(Families.ControlFamily)]
		[ViewHelperRegistryTree(DisplayAs.Switch)]
		HighSensitivity
		= 8,

		[ViewHelperRegistryTree(DisplayAs.Switch), ParameterMappingKey(Families.ControlFamily)]
		Pad
		= 9,

		[ViewHelperRegistryTree(DisplayAs.Switch), ParameterMappingKeyAttribute(Families.ControlFamily)]
		HpfIn
		= 10,

		/// <summary>
		/// Unlike LimiterIn, OwnerName and LocalOwnership, this member and the next four in the
		/// NetIo settings family pass an explicit key string that differs from the member name.
		/// </summary>
		[ParameterMappingKeyAttribute(Families.NetIoSettings, "MicGain"), ViewHelperRegistryTree(DisplayAs.SimpleFader)]
		NetIoMicGain
		= 11,

		[ViewHelperRegistryTree(DisplayAs.SimpleFader), ParameterMappingKeyAttribute(Families.NetIoSettings, "LineGain")]
		NetIoLineGain
		= 12,

		[ParameterMappingKeyAttribute(Families.NetIoSettings, "Mode"), ViewHelperRegistryTree(DisplayAs.Switch)]
		NetIoAnalogueMicInputMode
		= 13,

		[ParameterMappingKeyAttribute(Families.NetIoSettings, "Pad"), ViewHelperRegistryTree(DisplayAs.Switch)]
		NetIoPad
		= 14,

		[ViewHelperRegistryTree(DisplayAs.Switch), ParameterMappingKeyAttribute(Families.NetIoSettings)]
		LimiterIn
		= 15,

		[ParameterMappingKeyAttribute(Families.NetIoSettings, "Audition"), ViewHelperRegistryTree(DisplayAs.Switch)]
		GainAudition
		= 16,

		[ParameterMappingKeyAttribute(Families.NetIoSettings), ViewHelperRegistryTree(DisplayAs.TextBox)]
		OwnerName
		= 17,

		[ParameterMappingKeyAttribute(Families.NetIoSettings), ViewHelperRegistryTree(DisplayAs.Switch)]
		LocalOwnership
		= 18,

		/// <summary>
		/// Shown as a text box but given no mapping key, unlike the two ownership members above it.
		/// </summary>
		[ViewHelperRegistryTree(DisplayAs.TextBox)]
		LocalOwnershipAction
		= 19,


		/// <summary>
		/// The four Active members, from 20 to 23, are display-only and have no mapping key.
		/// </summary>
		[ViewHelperRegistryTree(DisplayAs.SimpleFader)]
		ActiveGain = 20,

		[ViewHelperRegistryTree(DisplayAs.Switch)]
		ActivePad = 21,

		[ViewHelperRegistryTree(DisplayAs.SimpleFader)]
		ActiveNetIoGain = 22,

		[ViewHelperRegistryTree(DisplayAs.Switch)]
		ActiveHighGainSensitivity = 23

	}
}
