/*
 * Holds the display and control models of one output channel, covering name handling, a level
 * meter, a clip flag, attention and mute. The class attribute gives its scope names an Output.
 * prefix, and ChannelNumber is the property marked as the scope index specifier. All controls are
 * created once in the constructor and handed to AddChildren; only ChannelNumber can be changed
 * afterwards.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
	[ScopeNamePrefix("Output.")]
	public class OutputChannelVm : ContainerViewModel, IOutputChannelVm
	{
		private int _channelNumber;
		private LabelDisplayViewModel _defaultName;
		private ValueDisplayStringViewModel _name;
		private LedSwitchAssignerControlViewModel _resetName;
		private MeterViewModel _signalLevel;
		/// <summary>
		/// Backs the SignalLevelClipFlag property, though its name is shorter.
		/// </summary>
		private LedSwitchAssignerControlViewModel _signalLevelClip;
		private LedSwitchAssignerControlViewModel _attention;
		private LedSwitchAssignerControlViewModel _mute;

		public OutputChannelVm()
		{
			AddChildren(
				DefaultName = new LabelDisplayViewModel(),
				Name = new ValueDisplayStringViewModel(),
				ResetName = new LedSwitchAssignerControlViewModel(),
				SignalLevel = new MeterViewModel(),
				SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(),
				Attention = new LedSwitchAssignerControlViewModel(),
				Mute = new LedSwitchAssignerControlViewModel());
		}

		/// <summary>
		/// Unlike the controls, this has a public setter. A new instance starts at 0 until a caller
		/// sets it, and nothing here checks the range.
		/// </summary>
		[ScopeIndexSpecifierProperty]
		public int ChannelNumber
		{
			get { return _channelNumber; }
			set { _channelNumber = value; }
		}

		[AssignableControl("DefaultName")]
		public LabelDisplayViewModel DefaultName
		{
			get { return _defaultName; }
			private set { _defaultName = value; }
		}

		[AssignableControl("Name")]
		public ValueDisplayStringViewModel Name
		{
			get { return _name; }
			private set { _name = value; }
		}

		[AssignableControl("ResetName")]
		public LedSwitchAssignerControlViewModel ResetName
		{
			get { return _resetName; }
			private set { _resetName = value; }
		}

		/// <summary>
		/// The attribute gives this meter two names, SignalLevel and Level.
		/// </summary>
		[AssignableControl("SignalLevel", "Level")]
		public MeterViewModel SignalLevel
		{
			get { return _signalLevel; }
			private set { _signalLevel = value; }
		}

		[AssignableControl("SignalLevelClipFlag", "SignalClipFlag")]
		public LedSwitchAssignerControlViewModel SignalLevelClipFlag
		{
			get { return _signalLevelClip; }
			private set { _signalLevelClip = value; }
		}

		[AssignableControl("Attention")]
		public LedSwitchAssignerControlViewModel Attention
		{
			get { return _attention; }
			private set { _attention = value; }
		}

		[AssignableControl("Mute")]
		public LedSwitchAssignerControlViewModel Mute
		{
			get { return _mute; }
			private set { _mute = value; }
		}
	}
}
