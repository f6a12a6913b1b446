/*
 * Builds the full control set of one analogue input channel and passes itself as the clip-flag
 * source to its mic and line gain groups. RealValVm, CurrentGain and CurrentGainLabel have no
 * backing state: each read chooses the mic or line group from the current mode name. A
 * PropertyChanged handler on the mode control raises change notifications for those three
 * properties whenever the mode name changes, so anything bound to them reads them again.
 */
using System.ComponentModel;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    [ScopeNamePrefix("AnalogueInput.")]
    public class AnalogueInputChannelViewModel : ContainerViewModel, IOwnable, IInputChannelVm,
        IHasCompensationSignalClipFlags
    {
        public AnalogueInputChannelViewModel()
        {
            // C# evaluates arguments left to right, so the clip flag controls are assigned before
            // the line and mic groups receive this still-constructing channel as their flag
            // source.
            AddChildren(DefaultName = new LabelDisplayViewModel(),
                Name = new ValueDisplayStringViewModel(),
                ResetName = new LedSwitchAssignerControlViewModel(),
                Attention = new LedSwitchAssignerControlViewModel(),
                (AnalogueInputChannelOwnershipViewModel) (Ownership = new AnalogueInputChannelOwnershipViewModel()),
                PadEnable = new LedSwitchAssignerControlViewModel(),
                MicLineSelect = new GenericEnumValueNameAssignerControlViewModel(),
                Mute = new LedSwitchAssignerControlViewModel(),
                SignalLevel = new MeterViewModel(),
                SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(),
                UncompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(),
                CompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(),
                (AnalogueInputChannelLineViewModel) (LineViewModel = new AnalogueInputChannelLineViewModel(this)),
                (AnalogueInputChannelMicViewModel) (MicViewModel = new AnalogueInputChannelMicViewModel(this)));

            // Subscribes after MicLineSelect has been assigned inside the AddChildren call; the
            // handler stays attached for the lifetime of both objects.
            MicLineSelect.PropertyChanged += OnMicLineSelectPropertyChanged;
        }

        /// <summary>
        /// Only a ValueName change can move the active group, so only that change raises
        /// notifications. Other property changes on the mode control are ignored.
        /// </summary>
        private void OnMicLineSelectPropertyChanged(object value, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(MicLineSelect.ValueName)))
            {
                OnPropertyChanged(nameof(RealValVm));
                OnPropertyChanged(nameof(CurrentGain));
                OnPropertyChanged(nameof(CurrentGainLabel));
            }
        }


        [ScopeIndexSpecifierProperty]
        public int ChannelNumber { get; set; }

        [AssignableControl("DefaultName", "SB_16_12.AnalogueInput.DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }

        [AssignableControl("Name", "SB_16_12.AnalogueInput.Name")]
        public ValueDisplayStringViewModel Name { get; private set; }

        [AssignableControl("ResetName", "SB_16_12.AnalogueInput.ResetName")]
        public LedSwitchAssignerControlViewModel ResetName { get; private set; }

        [AssignableComponent("Ownership")]
        public IOwnership Ownership { get; private set; }

        [AssignableControl("Attention", "SB_16_12.AnalogueInput.Attention")]
        public LedSwitchAssignerControlViewModel Attention { get; private set; }

        [AssignableControl("Pad", "SB_16_12.AnalogueInput.Pad")]
        public LedSwitchAssignerControlViewModel PadEnable { get; private set; }

        [AssignableControl("Mode", "SB_16_12.AnalogueInput.Mode")]
        public EnumValueNameAssignerControlViewModel MicLineSelect { get; private set; }

        [AssignableControl("Mute", "SB_16_12.AnalogueInput.Mute")]
        public LedSwitchAssignerControlViewModel Mute { get; private set; }

        [AssignableControl("SignalLevel", "SB_16_12.AnalogueInput.Level")]
        public MeterViewModel SignalLevel { get; private set; }

        [AssignableControl("SignalLevelClipFlag", "SB_16_12.AnalogueInput.LevelClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }

        [AssignableControl("UncompensatedSignalClipFlag",
            "SB_16_12.AnalogueInput.UncompensatedSignalClipFlag")]
        public LedSwitchAssignerControlViewModel UncompensatedSignalClipFlag { get; private set; }

        [AssignableControl("CompensatedSignalClipFlag",
            "SB_16_12.AnalogueInput.CompensatedSignalClipFlag")]
        public LedSwitchAssignerControlViewModel CompensatedSignalClipFlag { get; private set; }


        [AssignableComponent("Mic")]
        public IChannelGainVm MicViewModel { get; private set; }

        [AssignableComponent("Line")]
        public IChannelGainVm LineViewModel { get; private set; }


        //Gain
        private IChannelGainVm GetActiveGainViewModel()
        {
            // Matching is by name: a ValueName equal to the name from
            // AnalogueInputMode.Mic.ToString() selects the mic group. The comparison is
            // string.Equals, so it is exact and case-sensitive.
            if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Mic.ToString()))
            {
                return MicViewModel;
            }

            if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Line.ToString()))
            {
                return LineViewModel;
            }

            // Any other mode name, including an empty one, selects no group. The properties below
            // then return null through their null-conditional access.
            return null;
        }

        public RealValueViewModel RealValVm
        {
            get
            {
                var gain = GetActiveGainViewModel();

                // Only the group is null-checked here; the mic and line groups always assign Gain
                // in their constructors, so the chain reaches RealValueViewModel.Value when a
                // group is active.
                return gain?.Gain.RealValueViewModel.Value;
            }
        }

        public ISelectableRealValue CurrentGain
        {
            get
            {
                var gain = GetActiveGainViewModel();

                return gain?.Gain;
            }
        }

        public ValueDisplayStringViewModel CurrentGainLabel
        {
            get
            {
                var gain = GetActiveGainViewModel();

                return gain?.GainLabel;
            }
        }
    }
}
