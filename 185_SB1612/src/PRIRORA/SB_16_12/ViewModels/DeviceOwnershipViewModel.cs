/*
 * Exposes the ownership of the device whose assignment keys use the DeviceA prefix. Besides the
 * owner name label, the OwnershipState enum control and the local ownership switch, it adds three
 * switches that act on channels as a group. These are own all unowned channels, own or take all
 * channels, and release all owned channels. All six controls are created and registered as
 * children in one AddChildren call in the constructor.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
	public sealed class DeviceOwnershipViewModel : ContainerViewModel, IOwnership, INotifyPropertyChanged,
												   IHasOwnershipChannels
	{
		public DeviceOwnershipViewModel()
		{
			// The same instances are assigned to the properties and registered as children, so
			// bindings and the child list refer to the same objects.
			AddChildren(OwnerName = new LabelDisplayViewModel(), LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
						LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel(), OwnAllUnownedChannels = new LedSwitchAssignerControlViewModel(),
						OwnOrTakeAllChannels = new LedSwitchAssignerControlViewModel(), ReleaseAllOwnedChannels = new LedSwitchAssignerControlViewModel());
		}

		[AssignableControl("OwnerName", "SB_16_12.DeviceA.OwnerName")]
		public LabelDisplayViewModel OwnerName { get; private set; }

		[AssignableControl("LocalOwnership", "SB_16_12.DeviceA.LocalOwnership")]
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

		[AssignableControl("LocalOwnershipSwitch", "SB_16_12.DeviceA.LocalOwnership.Switch")]
		public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }

		/// <summary>
		/// This and the next two switches implement IHasOwnershipChannels, which
		/// CompensatedDeviceOwnershipViewModel does not.
		/// </summary>
		[AssignableControl("OwnAllUnownedChannels", "SB_16_12.DeviceA.OwnAllUnownedChannels")]
		public LedSwitchAssignerControlViewModel OwnAllUnownedChannels { get; private set; }

		[AssignableControl("OwnOrTakeAllChannels", "SB_16_12.DeviceA.OwnOrTakeAllChannels")]
		public LedSwitchAssignerControlViewModel OwnOrTakeAllChannels { get; private set; }

		[AssignableControl("ReleaseAllOwnedChannels", "SB_16_12.DeviceA.ReleaseAllOwnedChannels")]
		public LedSwitchAssignerControlViewModel ReleaseAllOwnedChannels { get; private set; }
	}
}
