using System;
using System.ComponentModel;
using DanteStageBoxGUI.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    /// <summary>
    /// The prefix and the ScopeIndexSpecifierProperty on ChannelNumber are used together to place
    /// each channel in the assigner namespace, so ChannelNumber must be set before the channel is
    /// assigned.
    /// </summary>
    [ScopeNamePrefix("Input.")]
    public class CompensatedInputChannelVm : ContainerViewModel, IOwnable, IInputChannelVm, IHasMicLineSwitch, IHasMicGain, IHasLineGain, IHasCompensationSignalClipFlags
    {
        public CompensatedInputChannelVm()
        {
            // Every control is built and registered as a child in a single call, which means none
            // of the getter-only properties is ever null after construction.
            AddChildren(
                DefaultName = new LabelDisplayViewModel(),
                Name = new ValueDisplayStringViewModel(),
                ResetName = new LedSwitchAssignerControlViewModel(),
                Attention = new LedSwitchAssignerControlViewModel(),
                (Ownership = new CompensatedInputChannelOwnershipViewModel()) as CompensatedInputChannelOwnershipViewModel,
                PadEnable = new LedSwitchAssignerControlViewModel(),
                MicLineSelect = new GenericEnumValueNameAssignerControlViewModel(),
                Mute = new LedSwitchAssignerControlViewModel(),
                SignalLevel = new MeterViewModel(),
                SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(),
                CompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(),
                (LineViewModel = new CompensatedInputChannelLineVm(this)) as CompensatedInputChannelLineVm,
                (MicViewModel=new CompensatedInputChannelMicVm(this)) as CompensatedInputChannelMicVm
            );

            // The subscription is attached only after MicLineSelect exists, and nothing shown ever
            // removes it.
            MicLineSelect.PropertyChanged += OnMicLineSelectPropertyChanged;
        }

        /// <summary>
        /// Gets or sets the channels identifier which is used to work out 
        /// where in the ASSIGNER namespace the channel sits (the 
        /// <see cref="ScopeNamePrefixAttribute"/> and <see cref="ScopeIndexSpecifierPropertyAttribute"/> have to be used in conjunction)
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber { get; set; }

        [AssignableCompensatedAnalogueInputControl("DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }

        /// <summary>
        /// The name of the channel. Editable through the device, originally set by the 'DefaultName'
        /// </summary>
        [AssignableCompensatedAnalogueInputControl("Name")]
        public ValueDisplayStringViewModel Name { get; private set; }

        /// <summary>
        /// A command to reset the name of the channel to that assigned by the DefaultName field
        /// </summary>
        [AssignableCompensatedAnalogueInputControl("ResetName")]
        public LedSwitchAssignerControlViewModel ResetName { get; private set; }

        /// <summary>
        /// Handles the ownership state which is relevant to who can edit the channel.
        /// </summary>
        [AssignableComponent("Ownership")]
        public IOwnership Ownership { get; private set; }

        /// <summary>
        ///     An indication that the device Attention has been called
        /// </summary>
        [AssignableCompensatedAnalogueInputControl("Attention")]
        public LedSwitchAssignerControlViewModel Attention { get; private set; }

        /// <summary>
        ///     Pad enables a drop of the input gain
        /// </summary>
        [AssignableCompensatedAnalogueInputControl("Pad")]
        public LedSwitchAssignerControlViewModel PadEnable { get; private set; }

        /// <summary>
        /// Determins how the gain value on the device will be interpreted
        /// </summary>
        [AssignableCompensatedAnalogueInputControl("Mode")]
        public EnumValueNameAssignerControlViewModel MicLineSelect { get; private set; }

        /// <summary>
        /// Mutes the input
        /// </summary>
        [AssignableCompensatedAnalogueInputControl("Mute")]
        public LedSwitchAssignerControlViewModel Mute { get; private set; }

        /// <summary>
        ///     The value of the signal level meter.
        /// </summary>
       [AssignableCompensatedAnalogueInputControl("SignalLevel","Level")]
        public MeterViewModel SignalLevel { get; private set; }

        /// <summary>
        ///     A flag indicating whether the signal exceeds the max value the channel expects
        /// </summary>
        [AssignableCompensatedAnalogueInputControl("SignalLevelClipFlag","LevelClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }

        /// <summary>
        /// This channel exposes only the compensated clip flag, so the uncompensated flag is always
        /// null and callers must allow for that.
        /// </summary>
        public LedSwitchAssignerControlViewModel UncompensatedSignalClipFlag => null;

        [AssignableCompensatedAnalogueInputControl("CompensatedSignalClipFlag", "CompensatedSignalClipFlag")]
        public LedSwitchAssignerControlViewModel CompensatedSignalClipFlag { get; private set; }

        /// <summary>
        /// A view model which wraps other controls for gain
        /// </summary>
        [AssignableComponent("Mic")]
        public IChannelGainVm MicViewModel { get; private set; }

        /// <summary>
        /// A view model which wraps other controls for gain
        /// </summary>
        [AssignableComponent("Line")]
        public IChannelGainVm LineViewModel { get; private set; }

        /// <summary>
        /// Chooses the gain view model by comparing the selected enum name with the
        /// AnalogueInputMode names. Any name other than Mic or Line, such as one not yet received,
        /// returns null.
        /// </summary>
        private IChannelGainVm GetGainViewModel()
        {
            // The comparison is exact and case-sensitive, so the device value name has to match
            // the enum's ToString text exactly.
            if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Mic.ToString())) return MicViewModel;
            if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Line.ToString())) return LineViewModel;
            return null;
        }

        /// <summary>
        /// Resolved again on every read. If neither mode matches it gives null instead of throwing,
        /// because of the null-conditional chain.
        /// </summary>
        public RealValueViewModel RealValVm => GetGainViewModel()?.Gain.RealValueViewModel.Value;

        public ISelectableRealValue CurrentGain => GetGainViewModel()?.Gain;
        public ValueDisplayStringViewModel CurrentGainLabel { get { return GetGainViewModel()?.GainLabel; } }

        /// <summary>
        /// The three current-gain properties depend only on the mode selection, so a change to the
        /// ValueName is passed on as change notifications for all three. Without this, bindings
        /// would continue to show the previous mode's gain.
        /// </summary>
        private void OnMicLineSelectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EnumValueNameAssignerControlViewModel.ValueName))
            {
                OnPropertyChanged(nameof(RealValVm));
                OnPropertyChanged(nameof(CurrentGain));
                OnPropertyChanged(nameof(CurrentGainLabel));
            }
        }
    }
}
