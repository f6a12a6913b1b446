/*
 * Creates a per-input ownership state: an owner name label, an enum control over OwnershipState
 * and an LED switch. All three are built and registered as children in the constructor. Each is
 * exposed through a property whose setter is private and used only there, so the objects never
 * change afterwards.
 */
using System.ComponentModel;
using DanteStageBoxGUI.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
	/// <summary>
	/// Ownership of a single input channel. It has the same members as the device version but is
	/// bound through AssignableCompensatedAnalogueInputControl instead of AssignableDeviceControl.
	/// </summary>
	public sealed class CompensatedInputChannelOwnershipViewModel : ContainerViewModel, IOwnership, INotifyPropertyChanged
	{
		private LabelDisplayViewModel _ownerName;
		private EnumAssignerControlViewModel<OwnershipState> _localOwnership;
		private LedSwitchAssignerControlViewModel _localOwnershipSwitch;

		public CompensatedInputChannelOwnershipViewModel()
		{
			AddChildren(
				OwnerName = new LabelDisplayViewModel(),
				LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
				LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel()
			);
		}

		[AssignableCompensatedAnalogueInputControl("OwnerName")]
		public LabelDisplayViewModel OwnerName
		{
			get => _ownerName;
			private set => _ownerName = value;
		}

		[AssignableCompensatedAnalogueInputControl("LocalOwnership")]
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnership
		{
			get => _localOwnership;
			private set => _localOwnership = value;
		}

		/// <summary>
		/// This keeps the same second argument, "LocalOwnership.Switch", that the device-level
		/// switch uses, so the two name strings should stay in step.
		/// </summary>
		[AssignableCompensatedAnalogueInputControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
		public LedSwitchAssignerControlViewModel LocalOwnershipSwitch
		{
			get => _localOwnershipSwitch;
			private set => _localOwnershipSwitch = value;
		}
	}
}
