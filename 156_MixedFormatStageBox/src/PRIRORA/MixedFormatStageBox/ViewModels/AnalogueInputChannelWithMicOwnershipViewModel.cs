/*
 * Holds the ownership display and controls of an analogue input with mic: an owner name label, an
 * ownership state control and a switch. All three are created once in the constructor and
 * registered as children, and the private setters keep them fixed after that.
 */
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
	public sealed class AnalogueInputChannelWithMicOwnershipViewModel : ContainerViewModel, IOwnership
	{
	    public AnalogueInputChannelWithMicOwnershipViewModel()
	    {
	        // The children are added in property declaration order.
	        AddChildren(OwnerName = new LabelDisplayViewModel(), LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(), LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
	    }

	    #region IOwnership Members

		[AssignableAnalogueInputWithMicControl("OwnerName")]
		public LabelDisplayViewModel OwnerName { get; private set; }
		/// <summary>
		/// Controls and displays the local ownership.
		/// </summary>
		[AssignableAnalogueInputWithMicControl("LocalOwnership")]
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }
		/// <summary>
		/// Controls the turning on or off of local ownership.
		/// </summary>
		[AssignableAnalogueInputWithMicControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
		public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }

	    #endregion
	}
}
