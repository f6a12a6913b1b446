/*
 * Exposes the ownership state of the device whose assignment keys use the DeviceB prefix. It holds
 * three child controls, created and registered together in the constructor: the owner's name as a
 * label, the local ownership as an OwnershipState enum control, and a switch tied to local
 * ownership.
 */
using System.ComponentModel;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
	public sealed class CompensatedDeviceOwnershipViewModel : ContainerViewModel, IOwnership, INotifyPropertyChanged
	{
		public CompensatedDeviceOwnershipViewModel()
		{
			AddChildren(OwnerName = new LabelDisplayViewModel(), LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(), LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
		}

		[AssignableControl("OwnerName", "SB_16_12.DeviceB.OwnerName")]
		public LabelDisplayViewModel OwnerName { get; private set; }

		[AssignableControl("LocalOwnership", "SB_16_12.DeviceB.LocalOwnership")]
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

		[AssignableControl("LocalOwnershipSwitch", "SB_16_12.DeviceB.LocalOwnership.Switch")]
		public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }
	}
}
