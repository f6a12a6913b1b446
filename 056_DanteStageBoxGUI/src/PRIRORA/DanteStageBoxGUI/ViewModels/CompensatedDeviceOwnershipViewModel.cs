/*
 * Holds device-level ownership state for the assigner: an owner name label, an enum control over
 * OwnershipState and an LED switch. The constructor creates all three, registers them as children,
 * and exposes them through properties tagged AssignableDeviceControl.
 */
using System.ComponentModel;
using DanteStageBoxGUI.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
	public sealed class CompensatedDeviceOwnershipViewModel : ContainerViewModel, IOwnership, INotifyPropertyChanged
	{
		private LabelDisplayViewModel _ownerName;
		private EnumAssignerControlViewModel<OwnershipState> _localOwnership;
		private LedSwitchAssignerControlViewModel _localOwnershipSwitch;

		/// <summary>
		/// The setters are private and only used here, so these three objects stay the same for the
		/// life of the view model and bindings to them remain valid.
		/// </summary>
		public CompensatedDeviceOwnershipViewModel()
		{
			AddChildren(
				OwnerName = new LabelDisplayViewModel(),
                LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
				LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel()
			);
		}

		[AssignableDeviceControl("OwnerName")]
		public LabelDisplayViewModel OwnerName
		{
			get => _ownerName;
			private set => _ownerName = value;
		}

		[AssignableDeviceControl("LocalOwnership")]
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnership
		{
			get => _localOwnership;
			private set => _localOwnership = value;
		}

		[AssignableDeviceControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
		public LedSwitchAssignerControlViewModel LocalOwnershipSwitch
		{
			get => _localOwnershipSwitch;
			private set => _localOwnershipSwitch = value;
		}

	}
}
