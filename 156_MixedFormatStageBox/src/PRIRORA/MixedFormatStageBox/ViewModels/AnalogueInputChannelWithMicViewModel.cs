/*
 * Models an analogue input channel that can switch between mic and line, as a container of child
 * view models. The constructor builds every child in one AddChildren call, then watches the mode
 * selector. A ValueName change on that selector raises notifications for the three gain
 * properties. Each of those properties looks up the active gain view model through
 * GetCurrentChannelGainVm every time it is read.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MixedFormatStageBox.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
	[ScopeNamePrefix("AnalogueInput.")]
	public class AnalogueInputChannelWithMicViewModel : ContainerViewModel,
		IOwnable, IInputChannelVm, IHasMute, IHasPad, IHasMicLineSwitch, IHasMicGain, IHasLineGain, IHasSignalLevel
	{
		public AnalogueInputChannelWithMicViewModel()
		{
			// Each child is assigned inside the argument list, so AddChildren registers the same
			// instance the property exposes. The two assignments with interface types are
			// converted with as so they can be passed alongside the rest.
			AddChildren(DefaultName = new LabelDisplayViewModel(),
				Name = new ValueDisplayStringViewModel(),
				ResetName = new LedSwitchAssignerControlViewModel(),
				(Ownership = new AnalogueInputChannelWithMicOwnershipViewModel()) as ContainerViewModel,
				PadEnable = new LedSwitchAssignerControlViewModel(),
				MicLineSelect = new GenericEnumValueNameAssignerControlViewModel(),
				Mute = new LedSwitchAssignerControlViewModel(),
				SignalLevel = new MeterViewModel(),
				SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(),
				UncompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(),
				(MicViewModel = new AnalogueInputChannelWithMicMicViewModel()) as ContainerViewModel);

			// Subscribing comes after AddChildren because MicLineSelect is only assigned there;
			// subscribing earlier would dereference null.
			MicLineSelect.PropertyChanged += OnMicLineSelectPropertyChanged;
		}

		void OnMicLineSelectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a ValueName change can alter which gain view model is selected, so the
			// selector's other property changes are ignored.
			if (e.PropertyName.Equals("ValueName"))
			{
				// The three gain properties are computed on read and store no value, so listeners
				// only see a mode switch through these notifications.
				OnPropertyChanged("RealValVm");
				OnPropertyChanged("CurrentGain");
				OnPropertyChanged("CurrentGainLabel");
			}
		}

		[ScopeIndexSpecifierProperty]
		public int ChannelNumber { get; set; }

		[AssignableAnalogueInputWithMicControl("DefaultName")]
		public LabelDisplayViewModel DefaultName { get; private set; }

		[AssignableAnalogueInputWithMicControl("Name")]
		public ValueDisplayStringViewModel Name { get; private set; }

		[AssignableAnalogueInputWithMicControl("ResetName")]
		public LedSwitchAssignerControlViewModel ResetName { get; private set; }

		[AssignableComponent("Ownership")]
		public IOwnership Ownership { get; private set; }

		[AssignableAnalogueInputWithMicControl("Pad")]
		public LedSwitchAssignerControlViewModel PadEnable { get; private set; }

		[AssignableAnalogueInputWithMicControl("Mode")]
		public EnumValueNameAssignerControlViewModel MicLineSelect { get; private set; }

		[AssignableAnalogueInputWithMicControl("Mute")]
		public LedSwitchAssignerControlViewModel Mute { get; private set; }

		[AssignableAnalogueInputWithMicControl("SignalLevel", "Level")]
		public MeterViewModel SignalLevel { get; private set; }

		[AssignableAnalogueInputWithMicControl("SignalLevelClipFlag", "LevelClipFlag")]
		public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }

		[AssignableAnalogueInputWithMicControl("SignalClipFlag", "UncompensatedSignalClipFlag")]
		public LedSwitchAssignerControlViewModel UncompensatedSignalClipFlag { get; private set; }

		[AssignableComponent("Mic")]
		public IChannelGainVm MicViewModel { get; private set; }

		public IChannelGainVm LineViewModel => null;

		IChannelGainVm GetCurrentChannelGainVm()
		{
			// The mode is matched by the enum member's name, so renaming
			// AnalogueInputMode.Mic or Line changes which gain view model is picked.
			if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Mic.ToString()))
				return MicViewModel;
			if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Line.ToString()))
				return LineViewModel;
			// Any other ValueName yields null. Line also yields null, because LineViewModel is
			// null, which makes RealValVm, CurrentGain and CurrentGainLabel null as well.
			return null;
		}

		/// <summary>
		/// Only the gain view model lookup is null-guarded; once Mic is selected, Gain and its
		/// RealValueViewModel are dereferenced directly.
		/// </summary>
		public RealValueViewModel RealValVm => GetCurrentChannelGainVm()?.Gain.RealValueViewModel.Value;

		public ISelectableRealValue CurrentGain => GetCurrentChannelGainVm()?.Gain;

		public ValueDisplayStringViewModel CurrentGainLabel => GetCurrentChannelGainVm()?.GainLabel;
	}
}
