/*
 * Holds the ownership controls of an analogue input channel that has no mic: an owner name label,
 * a local ownership selector over OwnershipState, and a local ownership switch.
 */
using System.Runtime.CompilerServices;
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
	public sealed class AnalogueInputChannelWithoutMicOwnershipViewModel : ContainerViewModel, IOwnership
	{
		public AnalogueInputChannelWithoutMicOwnershipViewModel()
		{
			// Each property is assigned inside the AddChildren call, so the registered child and
			// the exposed instance are the same object.
			AddChildren(OwnerName = new LabelDisplayViewModel(),
				LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
				LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
		}

		[AssignableAnalogueInputControl("OwnerName")]
		public LabelDisplayViewModel OwnerName { get; private set; }

		[AssignableAnalogueInputControl("LocalOwnership")]
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

		[AssignableAnalogueInputControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
		public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }
	}
}
