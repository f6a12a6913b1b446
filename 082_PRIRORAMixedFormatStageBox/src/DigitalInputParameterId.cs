/*
 * Parameter ids for a digital input channel, numbered like AnalogueInputParameterId up to
 * LocalOwnership = 7, except that 4 is SignalClipFlag with no ParameterId. Mute maps to
 * DigitalInputMute, and OwnerName and LocalOwnership both map to Owner.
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
	public enum DigitalInputParameterId
	{
		Name = 0,

		[ReadOnly (true)]
		Label = 1,

		[ReadOnly (true)]
		ResetLabel = 2,

		Level = 3,

		SignalClipFlag = 4,

		[SubjectToOwnership]
		[Snapshotted]
		[ParameterId (ParameterId.DigitalInputMute)]
		[Colour (LedColourType.Red)]
		Mute = 5,

		[ParameterId (ParameterId.Owner)]
		OwnerName = 6,

		[Snapshotted]
		[ParameterId (ParameterId.Owner)]
		[ProvidesLocalOwnershipState]
		LocalOwnership = 7,
	}
}
