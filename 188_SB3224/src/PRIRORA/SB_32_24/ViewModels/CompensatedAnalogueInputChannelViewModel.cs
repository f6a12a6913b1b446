/*
 * A view model for one compensated analogue input channel. It builds and registers all its child
 * controls in the constructor and keeps separate mic and line gain view models. RealValVm,
 * CurrentGain and CurrentGainLabel are not stored: each read asks GetSelectedGainViewModel which
 * gain view model matches the mode selector's current value name. When that selector reports a
 * ValueName change, the channel raises change notifications for those three properties so bindings
 * read them again. The mic and line gain view models are given this channel, which also supplies
 * the compensation clip flag controls.
 */
using System.ComponentModel;

using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24.ViewModels
{
	/// <summary>
	/// The view model for a Compensated Analogue Input Channel of the device.
	/// </summary>
	[ScopeNamePrefix("Input.")]
	public class CompensatedAnalogueInputChannelViewModel
		: ContainerViewModel
		, IOwnable
		, IInputChannelVm
		, IHasCompensationSignalClipFlags
	{
		/// <summary>
		/// Has no default other than zero and raises no change notification.
		/// CompensatedChannelsViewModel sets it through the object initializer right after
		/// construction, numbering channels from 1.
		/// </summary>
		private int channelNumber;

		/// <inheritdoc />		
		[ScopeIndexSpecifierProperty]
		public int ChannelNumber
		{
			get { return channelNumber; }
			set { channelNumber = value; }
		}

		/// <summary>
		/// Gets or sets the Device-generated Name of this channel. It is the default 
		/// value of the eponymous channel name assignment parameter.
		/// </summary>
		[AssignableControl("DefaultName", "SB_32_24.CompensatedAnalogueInput.DefaultName")]
		public LabelDisplayViewModel DefaultName 
		{ 
			get { return defaultName; }
			private set { defaultName = value; }
		}
		private LabelDisplayViewModel defaultName;

		/// <inheritdoc/>
		[AssignableControl("Name", "SB_32_24.CompensatedAnalogueInput.Name")]
		public ValueDisplayStringViewModel Name
		{
			get { return name; }
			private set { name = value; }
		}
		private ValueDisplayStringViewModel name;

		/// <inheritdoc/>
		[AssignableControl("ResetName", "SB_32_24.CompensatedAnalogueInput.ResetName")]
		public LedSwitchAssignerControlViewModel ResetName
		{
			get { return resetName; }
			private set { resetName = value; }
		}
		private LedSwitchAssignerControlViewModel resetName;

		/// <inheritdoc/>
		[AssignableComponent("Ownership")]
		public IOwnership Ownership
		{
			get { return ownership; }
			private set { ownership = value; }
		}
		private IOwnership ownership;

		/// <inheritdoc/>
		[AssignableControl("Attention", "SB_32_24.CompensatedAnalogueInput.Attention")]
		public LedSwitchAssignerControlViewModel Attention
		{
			get { return attention; }
			private set { attention = value; }
		}
		private LedSwitchAssignerControlViewModel attention;

		/// <inheritdoc/>
		[AssignableControl("Pad", "SB_32_24.CompensatedAnalogueInput.Pad")]
		public LedSwitchAssignerControlViewModel PadEnable
		{
			get { return padEnable; }
			private set { padEnable = value; }
		}
		private LedSwitchAssignerControlViewModel padEnable;

		/// <inheritdoc/>
		[AssignableControl("Mode", "SB_32_24.CompensatedAnalogueInput.Mode")]
		public EnumValueNameAssignerControlViewModel MicLineSelect
		{
			get { return micLineSelect; }
			private set { micLineSelect = value; }
		}
		private EnumValueNameAssignerControlViewModel micLineSelect;

		/// <inheritdoc/>
		[AssignableControl("Mute", "SB_32_24.CompensatedAnalogueInput.Mute")]
		public LedSwitchAssignerControlViewModel Mute
		{
			get { return mute; }
			private set { mute = value; }
		}
		private LedSwitchAssignerControlViewModel mute;

		/// <inheritdoc/>
		[AssignableControl("Level", "SB_32_24.CompensatedAnalogueInput.Level")]
		public MeterViewModel SignalLevel
		{
			get { return signalLevel; }
			private set { signalLevel = value; }
		}
		private MeterViewModel signalLevel;

		/// <inheritdoc/>
		[AssignableControl("LevelClipFlag", "SB_32_24.CompensatedAnalogueInput.LevelClipFlag")]
		public LedSwitchAssignerControlViewModel SignalLevelClipFlag
		{
			get { return signalLevelClipFlag; }
			private set { signalLevelClipFlag = value; }
		}
		private LedSwitchAssignerControlViewModel signalLevelClipFlag;

		/// <inheritdoc />
		public LedSwitchAssignerControlViewModel UncompensatedSignalClipFlag
		{
			// This channel has no uncompensated clip flag control, so the getter always returns
			// null and interface callers must allow for that.
			get { return null; }
		}

		/// <inheritdoc/>
		[AssignableControl("CompensatedSignalClipFlag", "SB_32_24.CompensatedAnalogueInput.CompensatedSignalClipFlag")]
		public LedSwitchAssignerControlViewModel CompensatedSignalClipFlag
		{
			get { return compensatedSignalClipFlag; }
			private set { compensatedSignalClipFlag = value; }
		}
		private LedSwitchAssignerControlViewModel compensatedSignalClipFlag;
		
		/// <inheritdoc/>
		[AssignableComponent("Mic")]
		public IChannelGainVm MicViewModel
		{
			get { return micViewModel; }
			private set { micViewModel = value; }
		}
		private IChannelGainVm micViewModel;

		/// <inheritdoc/>
		[AssignableComponent("Line")]
		public IChannelGainVm LineViewModel
		{
			get { return lineViewModel; }
			private set { lineViewModel = value; }
		}
		private IChannelGainVm lineViewModel;

		/// <summary>
		/// Matches the selector's ValueName against the enum member names with a case-sensitive
		/// string comparison. For example, "Mic" returns MicViewModel and "Line" returns
		/// LineViewModel. Any other name returns null, which the three derived gain properties
		/// below pass on as null.
		/// </summary>
		private IChannelGainVm GetSelectedGainViewModel()
		{
			if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Mic.ToString()))
				return MicViewModel;
			if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Line.ToString()))
				return LineViewModel;
			return null;
		}

		/// <inheritdoc/>
		public RealValueViewModel RealValVm
		{
			// Recomputed on every read from the currently selected gain view model, so it is only
			// as fresh as the last PropertyChanged raised for it in
			// OnMicLineSelectPropertyChanged.
			get
			{
				IChannelGainVm channelGainVm = GetSelectedGainViewModel();
				return (channelGainVm != null) ? channelGainVm.Gain.RealValueViewModel.Value : null;
			}
		}

		/// <inheritdoc/>
		public ISelectableRealValue CurrentGain
		{
			// Returns the whole selected gain object, or null when neither mode name matches.
			get {
				IChannelGainVm channelGainVm = GetSelectedGainViewModel();
				return (channelGainVm != null) ? channelGainVm.Gain : null;
			}
		}

		/// <inheritdoc/>
		public ValueDisplayStringViewModel CurrentGainLabel
		{
			// Returns the label of the selected gain view model, or null when no mode matches.
			get {
				IChannelGainVm channelGainVm = GetSelectedGainViewModel();
				return (channelGainVm != null) ? channelGainVm.GainLabel : null;
			}
		}

		/// <summary>
		/// Constructs an instance of <see cref="CompensatedAnalogueInputChannelViewModel"/>.
		/// </summary>
		public CompensatedAnalogueInputChannelViewModel()
		{
			// Each property is assigned inside the argument list, so every child is both stored
			// and registered in one call. The interface-typed members are cast with "as ViewModel"
			// so they can be passed with the concrete children. The line and mic gain view models
			// are created last and receive this channel.
			AddChildren(DefaultName = new LabelDisplayViewModel(),
						Name = new ValueDisplayStringViewModel(),
						ResetName = new LedSwitchAssignerControlViewModel(),
						Attention = new LedSwitchAssignerControlViewModel(),
						(Ownership = new CompensatedAnalogueInputChannelOwnershipViewModel()) as ViewModel,
						PadEnable = new LedSwitchAssignerControlViewModel(),
						MicLineSelect = new GenericEnumValueNameAssignerControlViewModel(),
						Mute = new LedSwitchAssignerControlViewModel(),
						SignalLevel = new MeterViewModel(),
						SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(),
						CompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(),
						(LineViewModel = new CompensatedAnalogueInputChannelLineViewModel(this)) as ViewModel,
						(MicViewModel = new CompensatedAnalogueInputChannelMicViewModel(this)) as ViewModel);
			// Subscribed only after MicLineSelect exists. Without this handler, bindings to
			// RealValVm, CurrentGain and CurrentGainLabel would keep showing the old mode's gain
			// after a Mic/Line switch.
			MicLineSelect.PropertyChanged += OnMicLineSelectPropertyChanged;
		}

		private void OnMicLineSelectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only ValueName changes affect which gain view model is selected, so other property
			// changes on the selector are ignored.
			if (e.PropertyName.Equals("ValueName"))
			{
				OnPropertyChanged("RealValVm");
				OnPropertyChanged("CurrentGain");
				OnPropertyChanged("CurrentGainLabel");
			}
		}
	}
}
