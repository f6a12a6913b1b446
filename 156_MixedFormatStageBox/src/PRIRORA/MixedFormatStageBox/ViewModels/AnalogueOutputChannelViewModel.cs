/*
 * Models an analogue output channel as a container of name, reset-name, meter, clip-flag and mute
 * child view models, all created and registered in a single AddChildren call. Unlike the input
 * channels, it has no ownership, pad or gain children.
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
	[ScopeNamePrefix("AnalogueOutput.")]
	public class AnalogueOutputChannelViewModel :
		ContainerViewModel, IOutputChannelVm, IHasSignalLevel, IHasMute
	{
		public AnalogueOutputChannelViewModel()
		{
			AddChildren(DefaultName = new LabelDisplayViewModel(),
				Name = new ValueDisplayStringViewModel(),
				ResetName = new LedSwitchAssignerControlViewModel(),
				SignalLevel = new MeterViewModel(),
				SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(),
				Mute = new LedSwitchAssignerControlViewModel());
		}

		/// <summary>
		/// The constructor leaves this at 0; it holds a channel value only once a caller sets it.
		/// </summary>
		[ScopeIndexSpecifierProperty]
		public int ChannelNumber { get; set; }
		
		[AssignableAnalogueOutputControl("DefaultName")]
		public LabelDisplayViewModel DefaultName { get; private set; }

		[AssignableAnalogueOutputControl("Name")]
		public ValueDisplayStringViewModel Name { get; private set; }

		[AssignableAnalogueOutputControl("ResetName")]
		public LedSwitchAssignerControlViewModel ResetName { get; private set; }

		[AssignableAnalogueOutputControl("SignalLevel", "Level")]
		public MeterViewModel SignalLevel { get; private set; }

		/// <summary>
		/// The second name here is SignalClipFlag, whereas the input channel classes pair
		/// SignalLevelClipFlag with LevelClipFlag.
		/// </summary>
		[AssignableAnalogueOutputControl("SignalLevelClipFlag", "SignalClipFlag")]
		public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }

		[AssignableAnalogueOutputControl("Mute")]
		public LedSwitchAssignerControlViewModel Mute { get; private set; }
	}
}
