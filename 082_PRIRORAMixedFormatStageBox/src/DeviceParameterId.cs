/*
 * Device-wide parameter ids: operating level, clip summary, device ownership, ownership macros for
 * channels and GPOs, protection and reset.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.MixedFormatStageBox.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.MixedFormatStageBox
{
	[InitialVersionFeature]
	public enum DeviceParameterId
	{
		/// <summary>
		/// Allowed values come from OperatingLevelsAttribute: 15, 18, 20, 22 or 24, with 24 as the
		/// default.
		/// </summary>
		[SubjectToOwnership]
		[Snapshotted]
		[ParameterId (ParameterId.OperatingLevel)]
		[OperatingLevels]
		OperatingLevel = 0,

		[ReadOnly (true)]
		AnySignalClipped = 1,

		[ParameterId (ParameterId.Owner)]
		OwnerName = 2,

		[ParameterId (ParameterId.Owner)]
		[ProvidesLocalOwnershipState]
		[Snapshotted]
		LocalOwnership = 3,

		/// <summary>
		/// Values 4 to 6 act on channel ownership and values 7 to 9 on GPO ownership, each group in
		/// the order: own unowned, own or take, release.
		/// </summary>
		[ChannelOwnershipMacro]
		OwnAllUnownedChannels = 4,

		[ChannelOwnershipMacro]
		OwnOrTakeAllChannels = 5,

		[ChannelOwnershipMacro]
		ReleaseAllOwnedChannels = 6,

		[GpoOwnershipMacro]
		OwnAllUnownedGpos = 7,

		[GpoOwnershipMacro]
		OwnOrTakeAllGpos = 8,

		[GpoOwnershipMacro]
		ReleaseAllOwnedGpos = 9,

		[ReadOnly (true)]
		[ParameterId (ParameterId.DeviceProtect)]
		DeviceProtect = 10,

		[SubjectToOwnership]
		DeviceReset = 11,
	}
}
