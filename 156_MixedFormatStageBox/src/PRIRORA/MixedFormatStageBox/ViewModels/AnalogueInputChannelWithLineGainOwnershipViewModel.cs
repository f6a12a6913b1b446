/*
 * Holds the ownership display and controls of an analogue input with line gain: an owner name
 * label, an ownership state control and a switch. All three are created once in the constructor
 * and registered as children, and the private setters keep them from being replaced later.
 */
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
	public sealed class AnalogueInputChannelWithLineGainOwnershipViewModel : ContainerViewModel, IOwnership
	{
	    public AnalogueInputChannelWithLineGainOwnershipViewModel()
	    {
	        // The children are added in the same order the properties are declared.
	        AddChildren(OwnerName = new LabelDisplayViewModel(), LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(), LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
	    }

	    #region IOwnership Members

		[AssignableAnalogueInputWithLineControl("OwnerName")]
		public LabelDisplayViewModel OwnerName { get; private set; }
		/// <summary>
		/// Controls and displays the local ownership.
		/// </summary>
		[AssignableAnalogueInputWithLineControl("LocalOwnership")]
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }
		/// <summary>
		/// Controls the turning on or off of local ownership.
		/// </summary>
		[AssignableAnalogueInputWithLineControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
		public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }

	    #endregion
	}
}
