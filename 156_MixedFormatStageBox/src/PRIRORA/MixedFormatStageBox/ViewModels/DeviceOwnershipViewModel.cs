/*
 * Holds device-wide ownership controls: an owner name label, an OwnershipState selector and a
 * local ownership switch, each created and registered inside one AddChildren call.
 */
using System.Runtime.CompilerServices;
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{	
	public sealed class DeviceOwnershipViewModel : ContainerViewModel, IOwnership
	{
		public DeviceOwnershipViewModel()
		{
			AddChildren(OwnerName = new LabelDisplayViewModel(),
				LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
				LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
		}

		/// <summary>
		/// These members match the analogue input ownership view model, but they are tagged with
		/// AssignableDeviceControl instead of AssignableAnalogueInputControl.
		/// </summary>
		[AssignableDeviceControl("OwnerName")]
		public LabelDisplayViewModel OwnerName { get; private set; }

		[AssignableDeviceControl("LocalOwnership")]
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

		[AssignableDeviceControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
		public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }
	}
}
