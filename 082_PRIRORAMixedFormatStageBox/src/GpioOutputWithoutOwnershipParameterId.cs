/*
 * GPO state parameter like GpioOutputParameterId.State, but only snapshotted, with no ownership
 * tag and no owner members.
 */
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.MixedFormatStageBox.Annotations;

namespace PRIRORA.MixedFormatStageBox
{
	[InitialVersionFeature]
	public enum GpioOutputWithoutOwnershipParameterId
	{
		[Snapshotted]
		[ParameterId (ParameterId.GpoState)]
		State = 0,
	}
}
