/*
 * Models an analogue input channel with no mic stage, as a container of name, ownership, mute,
 * meter and clip-flag child view models built in one AddChildren call. It has no mode selector and
 * no gain child, so its gain members are constant null and it raises no change notifications for
 * them.
 */
using System.Runtime.CompilerServices;
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
	[ScopeNamePrefix("AnalogueInput.")]
	public class AnalogueInputChannelWithoutMicViewModel : ContainerViewModel,
		IOwnable, IInputChannelVm, IHasMute, IHasSignalLevel, IHasLineGain
	{
		public AnalogueInputChannelWithoutMicViewModel()
		{
			// Ownership is typed as IOwnership, so the assignment is converted with as before it
			// joins the other children in AddChildren.
			AddChildren(DefaultName = new LabelDisplayViewModel(),
				Name = new ValueDisplayStringViewModel(),
				ResetName = new LedSwitchAssignerControlViewModel(),
				(Ownership = new AnalogueInputChannelWithoutMicOwnershipViewModel()) as ContainerViewModel,
				Mute = new LedSwitchAssignerControlViewModel(),
				SignalLevel = new MeterViewModel(),
				SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(),
				UncompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel());
		}

		/// <summary>
		/// The constructor does not set ChannelNumber, so it stays 0 until a caller assigns it.
		/// </summary>
		[ScopeIndexSpecifierProperty]
		public int ChannelNumber { get; set; }

		[AssignableAnalogueInputControl("DefaultName")]
		public LabelDisplayViewModel DefaultName { get; private set; }

		[AssignableAnalogueInputControl("Name")]
		public ValueDisplayStringViewModel Name { get; private set; }

		[AssignableAnalogueInputControl("ResetName")]
		public LedSwitchAssignerControlViewModel ResetName { get; private set; }

		[AssignableComponent("Ownership")]
		public IOwnership Ownership { get; private set; }

		[AssignableAnalogueInputControl("Mute")]
		public LedSwitchAssignerControlViewModel Mute { get; private set; }

		[AssignableAnalogueInputControl("SignalLevel", "Level")]
		public MeterViewModel SignalLevel { get; private set; }

		[AssignableAnalogueInputControl("SignalLevelClipFlag", "LevelClipFlag")]
		public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }

		[AssignableAnalogueInputControl("SignalClipFlag", "UncompensatedSignalClipFlag")]
		public LedSwitchAssignerControlViewModel UncompensatedSignalClipFlag { get; private set; }

		/// <summary>
		/// The gain members return null on every read, because this channel creates no gain view
		/// model for them to expose.
		/// </summary>
		public IChannelGainVm LineViewModel => null;

		public RealValueViewModel RealValVm => null;

		public ISelectableRealValue CurrentGain => null;

		public ValueDisplayStringViewModel CurrentGainLabel => null;
	}
}
