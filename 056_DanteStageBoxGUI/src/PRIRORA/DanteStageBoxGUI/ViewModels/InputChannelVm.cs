/*
 * Models one input channel: default and editable names, reset-name, attention, pad, mute,
 * ownership, a level meter, three clip flags, and separate mic and line gain groups. A mic/line
 * mode control decides which gain group is active. RealValVm, CurrentGain and CurrentGainLabel
 * look up that group on every read by comparing the mode's ValueName with the AnalogueInputMode
 * names. A handler on the mode control raises change notifications for those three properties when
 * ValueName changes. The channel passes itself to both gain groups as their clip-flag source.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DanteStageBoxGUI.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    [ScopeNamePrefix("Input.")]
    public class InputChannelVm : ContainerViewModel, IOwnable, INotifyPropertyChanged, IInputChannelVm, IChannelVm, IHasAttention, IHasPad, IHasMicLineSwitch, IHasMicGain, IHasGain, IHasLineGain, IHasMute, IHasSignalLevel, IHasCompensationSignalClipFlags
    {
        /// <summary>
        /// Backing field for ChannelNumber. It is plain storage and raises no change notification.
        /// </summary>
        private int channelNumber;

        public InputChannelVm()
        {
            AddChildren(
                DefaultName = new LabelDisplayViewModel(), 
                Name = new ValueDisplayStringViewModel(), 
                ResetName = new LedSwitchAssignerControlViewModel(), 
                Attention = new LedSwitchAssignerControlViewModel(), 
                (Ownership = new InputChannelOwnershipViewModel()) as InputChannelOwnershipViewModel, 
                PadEnable = new LedSwitchAssignerControlViewModel(), 
                MicLineSelect = new GenericEnumValueNameAssignerControlViewModel(), 
                Mute = new LedSwitchAssignerControlViewModel(), 
                SignalLevel = new MeterViewModel(), 
                SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(), 
                UncompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(), 
                CompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(), 
                (LineViewModel = new InputChannelLineVm(this)) as InputChannelLineVm, 
                (MicViewModel = new InputChannelMicVm(this)) as InputChannelMicVm);

            // This must come after AddChildren, because MicLineSelect is only assigned there.
            // Without it, bindings to the current-gain properties would not refresh when the mode
            // changes.
            MicLineSelect.PropertyChanged += OnMicLineSelectPropertyChanged;
        }

        /// <summary>
        /// Marked as the scope index property. The setter only stores the value and raises no
        /// PropertyChanged.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber
        {
            get { return channelNumber; }
            set { channelNumber = value; }
        }

        [AssignableAnalogueInputControl("DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }

        [AssignableAnalogueInputControl("Name")]
        public ValueDisplayStringViewModel Name { get; private set; }

        [AssignableAnalogueInputControl("ResetName")]
        public LedSwitchAssignerControlViewModel ResetName { get; private set; }

        [AssignableComponent("Ownership")]
        public IOwnership Ownership { get; private set; }

        [AssignableAnalogueInputControl("Attention")]
        public LedSwitchAssignerControlViewModel Attention { get; private set; }

        [AssignableAnalogueInputControl("Pad")]
        public LedSwitchAssignerControlViewModel PadEnable { get; private set; }

        /// <summary>
        /// Declared as the base enum-value-name type but built as
        /// GenericEnumValueNameAssignerControlViewModel. GetActiveGainVm reads only its ValueName.
        /// </summary>
        [AssignableAnalogueInputControl("Mode")]
        public EnumValueNameAssignerControlViewModel MicLineSelect { get; private set; }

        [AssignableAnalogueInputControl("Mute")]
        public LedSwitchAssignerControlViewModel Mute { get; private set; }

        [AssignableAnalogueInputControl("SignalLevel", "Level")]
        public MeterViewModel SignalLevel { get; private set; }

        [AssignableAnalogueInputControl("LevelClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }

        [AssignableAnalogueInputControl("UncompensatedSignalClipFlag")]
        public LedSwitchAssignerControlViewModel UncompensatedSignalClipFlag { get; private set; }

        [AssignableAnalogueInputControl("CompensatedSignalClipFlag")]
        public LedSwitchAssignerControlViewModel CompensatedSignalClipFlag { get; private set; }

        /// <summary>
        /// Returns MicViewModel when ValueName equals "Mic" and LineViewModel when it equals
        /// "Line", using a case-sensitive string.Equals comparison. Any other name returns null, so
        /// the three derived properties below become null.
        /// </summary>
        private IChannelGainVm GetActiveGainVm()
        {
            if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Mic.ToString())) return MicViewModel;

            if (MicLineSelect.ValueName.Equals(AnalogueInputMode.Line.ToString())) return LineViewModel;

            return null;
        }

        /// <summary>
        /// The null-conditional covers only a missing active group; otherwise this reads the
        /// group's Gain, then that Gain's RealValueViewModel, then its Value.
        /// </summary>
        public RealValueViewModel RealValVm => GetActiveGainVm()?.Gain.RealValueViewModel.Value;

        public ISelectableRealValue CurrentGain => GetActiveGainVm()?.Gain;

        public ValueDisplayStringViewModel CurrentGainLabel => GetActiveGainVm()?.GainLabel;

        [AssignableComponent("Mic")]
        public IChannelGainVm MicViewModel { get; private set; }

        [AssignableComponent("Line")]
        public IChannelGainVm LineViewModel { get; private set; }

        /// <summary>
        /// Backing field for IsSelected, which is stored with no change notification.
        /// </summary>
        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }

        /// <summary>
        /// Only ValueName changes are acted on, because the active gain group is chosen from
        /// ValueName alone. Other property changes on the mode control are ignored.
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
    }
}
