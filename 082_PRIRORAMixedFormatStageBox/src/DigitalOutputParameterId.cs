/*
 * Parameter ids for a digital output channel, numbered like AnalogueOutputParameterId. Mute is
 * snapshotted and maps to DigitalOutputMute, but it carries no ownership tag.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.MixedFormatStageBox.Annotations;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MixedFormatStageBox
{
	[InitialVersionFeature]
	public enum DigitalOutputParameterId
	{
		Name = 0,

		[ReadOnly (true)]
		Label = 1,

		[ReadOnly (true)]
		ResetLabel = 2,

		Level = 3,

		SignalClipFlag = 4,

		[Snapshotted]
		[ParameterId (ParameterId.DigitalOutputMute)]
		[Colour (LedColourType.Red)]
		Mute = 5,
	}
}
