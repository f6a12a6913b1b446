/*
 * GPIO output parameters. State maps to GpoState and is snapshotted and subject to ownership.
 * OwnerName is read-only, and both OwnerName and LocalOwnership map to Owner.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.MixedFormatStageBox.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.MixedFormatStageBox
{
	[InitialVersionFeature]
	public enum GpioOutputParameterId
	{
		[SubjectToOwnership]
		[Snapshotted]
		[ParameterId (ParameterId.GpoState)]
		State = 0,

		[ParameterId (ParameterId.Owner)]
		[ReadOnly (true)]
		OwnerName = 1,

		[ParameterId (ParameterId.Owner)]
		[ProvidesLocalOwnershipState]
		[Snapshotted]
		LocalOwnership = 2,
	}
}
