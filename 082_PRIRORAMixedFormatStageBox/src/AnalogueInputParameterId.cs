/*
 * Parameter ids for the analogue channel kinds. Each member is tagged with attributes that mark it
 * read-only, snapshotted or subject to ownership, map it to a shared ParameterId, or give it an
 * LED colour or value range. The three input enums share members 0 to 5 and then add their own, so
 * OwnerName, LocalOwnership and SignalClipFlag get a different number in each enum. A numeric
 * value therefore cannot be reused across enums.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.MixedFormatStageBox.Annotations;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.MixedFormatStageBox
{
	[InitialVersionFeature]
	public enum AnalogueInputParameterId
	{
		Name = 0,

		[ReadOnly (true)]
		Label = 1,

		[ReadOnly (true)]
		ResetLabel = 2,

		Level = 3,

		LevelClipFlag = 4,

		[SubjectToOwnership]
		[Snapshotted]
		[ParameterId (ParameterId.InputMute)]
		[Colour (LedColourType.Red)]
		Mute = 5,

		/// <summary>
		/// OwnerName and LocalOwnership both map to ParameterId.Owner; only LocalOwnership is
		/// snapshotted and provides the local ownership state.
		/// </summary>
		[ParameterId (ParameterId.Owner)]
		OwnerName = 6,

		[Snapshotted]
		[ParameterId (ParameterId.Owner)]
		[ProvidesLocalOwnershipState]
		LocalOwnership = 7,

		/// <summary>
		/// Maps to AdcClip, whereas LevelClipFlag has no ParameterId mapping.
		/// </summary>
		[ParameterId (ParameterId.AdcClip)]
		SignalClipFlag = 8,
	}

	[InitialVersionFeature]
	public enum AnalogueInputWithLineGainParameterId
	{
		Name = 0,

		[ReadOnly (true)]
		Label = 1,

		[ReadOnly (true)]
		ResetLabel = 2,

		Level = 3,

		LevelClipFlag = 4,

		[SubjectToOwnership]
		[Snapshotted]
		[ParameterId (ParameterId.InputMute)]
		[Colour (LedColourType.Red)]
		Mute = 5,

		/// <summary>
		/// LineGainRangeAttribute supplies -28 to 6 dB, starting at 0 dB.
		/// </summary>
		[LineGainRange]
		[ParameterId (ParameterId.LineGain)]
		[SubjectToOwnership]
		[Snapshotted]
		LineGain = 6,

		[ParameterId (ParameterId.Owner)]
		OwnerName = 7,

		[ParameterId (ParameterId.Owner)]
		[ProvidesLocalOwnershipState]
		[Snapshotted]
		LocalOwnership = 8,

		[ParameterId (ParameterId.AdcClip)]
		SignalClipFlag = 9,
	}

	[InitialVersionFeature]
	public enum AnalogueInputWithMicParameterId
	{
		Name = 0,

		[ReadOnly (true)]
		Label = 1,

		[ReadOnly (true)]
		ResetLabel = 2,

		Level = 3,

		LevelClipFlag = 4,

		[SubjectToOwnership]
		[Snapshotted]
		[ParameterId (ParameterId.InputMute)]
		[Colour (LedColourType.Red)]
		Mute = 5,

		/// <summary>
		/// PhantomPower, Pad and PadAmount below carry MicModeOnly; Mode is the member that
		/// provides the analogue input mode.
		/// </summary>
		[SubjectToOwnership]
		[Snapshotted]
		[ProvidesAnalogueInputMode]
		[ParameterId (ParameterId.AnalogueInputMode)]
		Mode = 6,

		/// <summary>
		/// MicGainRangeAttribute gives 2 to 46 dB, starting at 35 dB.
		/// </summary>
		[SubjectToOwnership]
		[Snapshotted]
		[MicGainRange]
		[ParameterId (ParameterId.MicGain)]
		[Colour (LedColourType.Yellow)]
		MicGain = 7,

		[SubjectToOwnership]
		[Snapshotted]
		[MicModeOnly]
		[ParameterId (ParameterId.PhantomPowerState)]
		PhantomPower = 8,

		[SubjectToOwnership]
		[Snapshotted]
		[MicModeOnly]
		[ParameterId (ParameterId.PadState)]
		Pad = 9,

		/// <summary>
		/// Read-only with no ParameterId mapping; MicGainPadAmountAttribute builds its value set
		/// from 30.
		/// </summary>
		[ReadOnly (true)]
		[MicModeOnly]
		[MicGainPadAmount]
		PadAmount = 10,

		[ParameterId (ParameterId.Owner)]
		OwnerName = 11,

		[ParameterId (ParameterId.Owner)]
		[ProvidesLocalOwnershipState]
		[Snapshotted]
		LocalOwnership = 12,

		[ParameterId (ParameterId.AdcClip)]
		SignalClipFlag = 13,
	}

	[InitialVersionFeature]
	public enum AnalogueOutputParameterId
	{
		Name = 0,

		[ReadOnly (true)]
		Label = 1,

		[ReadOnly (true)]
		ResetLabel = 2,

		Level = 3,

		/// <summary>
		/// In the output enum, value 4 is SignalClipFlag, and Mute maps to OutputMute with no
		/// ownership tag.
		/// </summary>
		SignalClipFlag = 4,

		[Snapshotted]
		[ParameterId (ParameterId.OutputMute)]
		[Colour (LedColourType.Red)]
		Mute = 5,
	}
}
