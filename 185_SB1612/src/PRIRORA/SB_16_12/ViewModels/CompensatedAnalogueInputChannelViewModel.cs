/*
 * Models one compensated analogue input channel. The constructor creates its name, attention,
 * ownership, pad, mode, mute, meter and clip flag controls, plus separate mic and line gain
 * groups, and registers them all as children. The mode control decides which gain group is
 * current. RealValVm, CurrentGain and CurrentGainLabel are computed on every read from the mode's
 * value name. A handler on the mode control raises change notifications for all three whenever
 * that name changes.
 */
using System.ComponentModel;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    [ScopeNamePrefix("Input.")]
    public class CompensatedAnalogueInputChannelViewModel : ContainerViewModel, IInputChannelVm, IHasCompensationSignalClipFlags
    {
       

        public CompensatedAnalogueInputChannelViewModel()
        {
            // Arguments are evaluated left to right, so both clip flag properties are already
            // assigned when this is passed to the line and mic groups at the end. Moving those two
            // entries earlier would hand over an object whose CompensatedSignalClipFlag is still
            // null.
            AddChildren(
                DefaultName            = new LabelDisplayViewModel(),
                Name                   = new ValueDisplayStringViewModel(),
                ResetName              = new LedSwitchAssignerControlViewModel(),
                Attention              = new LedSwitchAssignerControlViewModel(),
                Ownership              = new CompensatedAnalogueInputChannelOwnershipViewModel(),
                PadEnable              = new LedSwitchAssignerControlViewModel(),
                MicLineSelect          = new GenericEnumValueNameAssignerControlViewModel(),
                Mute                   = new LedSwitchAssignerControlViewModel(),
                SignalLevel            = new MeterViewModel(),
                SignalLevelClipFlag    = new LedSwitchAssignerControlViewModel(),
                CompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(),
                LineViewModel          = new CompensatedAnalogueInputChannelLineViewModel(this),
                MicViewModel           = new CompensatedAnalogueInputChannelMicViewModel(this)
            );

            // Without this subscription, bound views of the three derived gain properties would
            // keep showing the previous gain group after a mode change.
            MicLineSelect.PropertyChanged += this.handle_ringmode;
        }

        private void handle_ringmode(object sender, PropertyChangedEventArgs e)
        {
            // Only value name changes matter, since the derived properties read nothing else from
            // the mode control.
            if (e.PropertyName.Equals(nameof(MicLineSelect.ValueName)))
            {
                OnPropertyChanged(nameof(RealValVm));
                OnPropertyChanged(nameof(CurrentGain));
                OnPropertyChanged(nameof(CurrentGainLabel));
            }
        }

        [ScopeIndexSpecifierProperty]
        public int ChannelNumber { get; set; }

        [AssignableControl("DefaultName", "SB_16_12.CompensatedAnalogueInput.DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }

        [AssignableControl("Name", "SB_16_12.CompensatedAnalogueInput.Name")]
        public ValueDisplayStringViewModel Name { get; private set; }

        [AssignableControl("ResetName", "SB_16_12.CompensatedAnalogueInput.ResetName")]
        public LedSwitchAssignerControlViewModel ResetName { get; private set; }

        [AssignableComponent("Ownership")]
        public IOwnership Ownership { get; private set; }

        [AssignableControl("Attention", "SB_16_12.CompensatedAnalogueInput.Attention")]
        public LedSwitchAssignerControlViewModel Attention { get; private set; }

        [AssignableControl("Pad", "SB_16_12.CompensatedAnalogueInput.Pad")]
        public LedSwitchAssignerControlViewModel PadEnable { get; private set; }

        [AssignableControl("Mode", "SB_16_12.CompensatedAnalogueInput.Mode")]
        public EnumValueNameAssignerControlViewModel MicLineSelect { get; private set; }

        [AssignableControl("Mute", "SB_16_12.CompensatedAnalogueInput.Mute")]
        public LedSwitchAssignerControlViewModel Mute { get; private set; }

        [AssignableControl("Level", "SB_16_12.CompensatedAnalogueInput.Level")]
        public MeterViewModel SignalLevel { get; private set; }

        [AssignableControl("LevelClipFlag", "SB_16_12.CompensatedAnalogueInput.LevelClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }

        /// <summary>
        /// Always null. This channel has only a compensated clip flag, so readers of the
        /// uncompensated flag through the interface get no control.
        /// </summary>
        public LedSwitchAssignerControlViewModel UncompensatedSignalClipFlag { get { return null; } }

        [AssignableControl("CompensatedSignalClipFlag", "SB_16_12.CompensatedAnalogueInput.CompensatedSignalClipFlag")]
        public LedSwitchAssignerControlViewModel CompensatedSignalClipFlag { get; private set; }

        [AssignableComponent("Mic")]
        public IChannelGainVm MicViewModel { get; private set; }

        [AssignableComponent("Line")]
        public IChannelGainVm LineViewModel { get; private set; }

        /// <summary>
        /// Picks a gain group by comparing the mode's value name with the enum member names, so Mic
        /// gives MicViewModel and Line gives LineViewModel. Any other name, including null, gives
        /// null.
        /// </summary>
        private IChannelGainVm visible_state_change()
        {
            if(MicLineSelect.ValueName == AnalogueInputMode.Mic.ToString())
            {
                return MicViewModel;
            }
            else if(MicLineSelect.ValueName == AnalogueInputMode.Line.ToString())
            {
                return LineViewModel;
            }
            else
            {
                return null;
            }
        }
        public RealValueViewModel RealValVm
        {
            get
            {
                var vm = visible_state_change();
                // Null when no gain group matches the current mode. Otherwise it is the real value
                // model of that group's gain.
                return vm != null ? vm.Gain.RealValueViewModel.Value : null;
            }
        }
        public ISelectableRealValue CurrentGain
        {
            get
            {
                var vm = visible_state_change();
                return vm != null ? vm.Gain : null;
            }
        }
        public ValueDisplayStringViewModel CurrentGainLabel
        {
            get
            {
                var vm = visible_state_change();
                return vm != null ? vm.GainLabel : null;
            }
        }
    }
}
