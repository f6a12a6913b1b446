/*
 * Models one analogue input channel as a container of child controls: names, attention, ownership,
 * pad, mic/line mode, mute, a level meter, three clip flags and two gain sub-models. The mode
 * control MicLineSelect drives the gain view: GetSelectedChannelGainVm maps its current ValueName
 * to the mic or line sub-model, and CurrentGain, CurrentGainLabel and RealValVm read through that
 * choice. Those three are computed on each read, so the constructor subscribes to MicLineSelect
 * and raises change notifications for them whenever ValueName changes, letting bound views re-read
 * the newly selected gain.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;
    using PRIRORA.UtilsLib;
    using System.ComponentModel;

    [ScopeNamePrefix("AnalogueInput.")]
    public class AnalogueInputChannelViewModel : ContainerViewModel, IOwnable, INotifyPropertyChanged, IInputChannelVm,
                                                 IChannelVm, IHasAttention, IHasMute, IHasPad, IHasMicLineSwitch,
                                                 IHasMicGain, IHasGain, IHasLineGain, IHasSignalLevel,
                                                  IHasCompensationSignalClipFlags
    {
        private int m_channelNumber;
        private LabelDisplayViewModel m_defaultName;
        private ValueDisplayStringViewModel m_name;
        private LedSwitchAssignerControlViewModel m_resetName;
        private IOwnership m_ownership;
        private LedSwitchAssignerControlViewModel m_attention;
        private LedSwitchAssignerControlViewModel m_padEnable;
        private EnumValueNameAssignerControlViewModel m_micLineSelect;
        private LedSwitchAssignerControlViewModel m_mute;
        private MeterViewModel m_signalLevel;
        private LedSwitchAssignerControlViewModel m_signalLevelClipFlag;
        private LedSwitchAssignerControlViewModel m_uncompensatedSignalClipFlag;
        private LedSwitchAssignerControlViewModel m_compensatedSignalClipFlag;
        /// <summary>
        /// Both gain sub-models exist at the same time; only the mode selection decides which one
        /// the Current properties expose.
        /// </summary>
        private IChannelGainVm m_micViewModel;
        private IChannelGainVm m_lineViewModel;

        public AnalogueInputChannelViewModel()
        {
            // Arguments are evaluated left to right, so the clip flag properties are already
            // assigned when the line and mic sub-models receive this as their
            // IHasCompensationSignalClipFlags source; passing this also satisfies their non-null
            // assert.
            AddChildren(DefaultName = new LabelDisplayViewModel(),
                        Name = new ValueDisplayStringViewModel(),
                        ResetName = new LedSwitchAssignerControlViewModel(),
                        Attention = new LedSwitchAssignerControlViewModel(),
                        (Ownership = new AnalogueInputChannelOwnershipViewModel()) as AnalogueInputChannelOwnershipViewModel,
                        PadEnable = new LedSwitchAssignerControlViewModel(),
                        MicLineSelect = new GenericEnumValueNameAssignerControlViewModel(),
                        Mute = new LedSwitchAssignerControlViewModel(),
                        SignalLevel = new MeterViewModel(),
                        SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(),
                        UncompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(),
                        CompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(),
                        (LineViewModel = new AnalogueInputChannelLineViewModel(this)) as AnalogueInputChannelLineViewModel,
                        (MicViewModel = new AnalogueInputChannelMicViewModel(this)) as AnalogueInputChannelMicViewModel);

            // Subscribed after AddChildren so MicLineSelect is already set; without it, views
            // bound to the Current properties would keep showing the previous mode's gain.
            MicLineSelect.PropertyChanged += new PropertyChangedEventHandler(OnMicLineSelectPropertyChanged);
        }

        /// <summary>
        /// Only a ValueName change matters, since that is the sole input GetSelectedChannelGainVm
        /// reads; other property changes on the mode control are ignored.
        /// </summary>
        private void OnMicLineSelectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ValueName"))
            {
                OnPropertyChanged("RealValVm");
                OnPropertyChanged("CurrentGain");
                OnPropertyChanged("CurrentGainLabel");
            }
        }

        /// <summary>
        /// Marked with ScopeIndexSpecifierProperty; unlike the other properties it has a public
        /// setter and raises no change notification.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber
        {
            get => m_channelNumber;
            set => m_channelNumber = value;
        }

        [AssignableControl("DefaultName", "SB_32_24.AnalogueInput.DefaultName")]
        public LabelDisplayViewModel DefaultName
        {
            get => m_defaultName;
            private set => m_defaultName = value;
        }

        [AssignableControl("Name", "SB_32_24.AnalogueInput.Name")]
        public ValueDisplayStringViewModel Name
        {
            get => m_name;
            private set => m_name = value;
        }

        [AssignableControl("ResetName", "SB_32_24.AnalogueInput.ResetName")]
        public LedSwitchAssignerControlViewModel ResetName
        {
            get => m_resetName;
            private set => m_resetName = value;
        }

        [AssignableComponent("Ownership")]
        public IOwnership Ownership
        {
            get => m_ownership;
            private set => m_ownership = value;
        }

        [AssignableControl("Attention", "SB_32_24.AnalogueInput.Attention")]
        public LedSwitchAssignerControlViewModel Attention
        {
            get => m_attention;
            private set => m_attention = value;
        }

        [AssignableControl("Pad", "SB_32_24.AnalogueInput.Pad")]
        public LedSwitchAssignerControlViewModel PadEnable
        {
            get => m_padEnable;
            private set => m_padEnable = value;
        }

        [AssignableControl("Mode", "SB_32_24.AnalogueInput.Mode")]
        public EnumValueNameAssignerControlViewModel MicLineSelect
        {
            get => m_micLineSelect;
            private set => m_micLineSelect = value;
        }

        [AssignableControl("Mute", "SB_32_24.AnalogueInput.Mute")]
        public LedSwitchAssignerControlViewModel Mute
        {
            get => m_mute;
            private set => m_mute = value;
        }

        [AssignableControl("SignalLevel", "SB_32_24.AnalogueInput.Level")]
        public MeterViewModel SignalLevel
        {
            get => m_signalLevel;
            private set => m_signalLevel = value;
        }

        [AssignableControl("SignalLevelClipFlag", "SB_32_24.AnalogueInput.LevelClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag
        {
            get => m_signalLevelClipFlag;
            private set => m_signalLevelClipFlag = value;
        }

        [AssignableControl("UncompensatedSignalClipFlag", "SB_32_24.AnalogueInput.UncompensatedSignalClipFlag")]
        public LedSwitchAssignerControlViewModel UncompensatedSignalClipFlag
        {
            get => m_uncompensatedSignalClipFlag;
            private set => m_uncompensatedSignalClipFlag = value;
        }

        [AssignableControl("CompensatedSignalClipFlag", "SB_32_24.AnalogueInput.CompensatedSignalClipFlag")]
        public LedSwitchAssignerControlViewModel CompensatedSignalClipFlag
        {
            get => m_compensatedSignalClipFlag;
            private set => m_compensatedSignalClipFlag = value;
        }

        [AssignableComponent("Mic")]
        public IChannelGainVm MicViewModel
        {
            get => m_micViewModel;
            private set => m_micViewModel = value;
        }

        [AssignableComponent("Line")]
        public IChannelGainVm LineViewModel
        {
            get => m_lineViewModel;
            private set => m_lineViewModel = value;
        }

        /// <summary>
        /// Compares the mode's ValueName with the string forms of AnalogueInputMode.Mic and
        /// AnalogueInputMode.Line, in that order. A match on Mic returns MicViewModel, a match on
        /// Line returns LineViewModel, and any other text returns null, which the three derived
        /// properties pass on as null.
        /// </summary>
        private IChannelGainVm GetSelectedChannelGainVm()
        {
            // string.Equals on a string argument is an exact, case-sensitive ordinal match, so the
            // text must agree character for character.
            if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Mic.ToString()))
                return MicViewModel;
            if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Line.ToString()))
                return LineViewModel;
            else
                return null;
        }

        /// <summary>
        /// The null-conditional only covers the no-selection case; once a sub-model is chosen, its
        /// Gain and RealValueViewModel are read directly.
        /// </summary>
        public RealValueViewModel RealValVm =>
            GetSelectedChannelGainVm()?.Gain.RealValueViewModel.Value;

        /// <summary>
        /// Returns the selected sub-model's Gain object, or null when the mode matches neither Mic
        /// nor Line.
        /// </summary>
        public ISelectableRealValue CurrentGain =>
            GetSelectedChannelGainVm()?.Gain;

        /// <summary>
        /// Uses the same selection as CurrentGain, so for a given ValueName the label and the gain
        /// always come from the same sub-model.
        /// </summary>
        public ValueDisplayStringViewModel CurrentGainLabel =>
            GetSelectedChannelGainVm()?.GainLabel;
    }
}
