/*
 * Exposes the ownership state of a compensated analogue input as three controls: an owner name
 * label, an enum control holding an OwnershipState, and an LED switch for local ownership. The
 * controls are created and registered as children once, in the constructor, and their private
 * setters are used only there, so consumers always see the same instances.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
	using System.ComponentModel;
	using TempestDante.IODevice.ViewModels;
	using TempestDante.JalveVik.Ownership;
	using UIFramework.Assigner;
	using UIFramework.Assigner.Annotations;

	public sealed class CompensatedAnalogueInputChannelOwnershipViewModel : ContainerViewModel, IOwnership, INotifyPropertyChanged
	{
		public CompensatedAnalogueInputChannelOwnershipViewModel()
		{
			this.AddChildren(
				this.OwnerName = new LabelDisplayViewModel(),
				this.LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
				this.LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
		}

		[AssignableControl("OwnerName", "SB_32_24.CompensatedAnalogueInput.OwnerName")]
		public LabelDisplayViewModel OwnerName { get; private set; }

		[AssignableControl("LocalOwnership", "SB_32_24.CompensatedAnalogueInput.LocalOwnership")]
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

		[AssignableControl("LocalOwnershipSwitch", "SB_32_24.CompensatedAnalogueInput.LocalOwnership.Switch")]
		public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }
	}
}
