/*
 * Holds the controls of one wireless input channel: default and user names, a mic gain group,
 * mute, RF power level and battery status. All of them are created once in the constructor and
 * added as children. The channel list assigns ChannelNumber after construction. The shortcut
 * properties at the end reach into the mic group for its gain, gain label and current real value.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    [ScopeNamePrefix("Input.")]
    public class ULXD4_AudioInputChannelViewModel : ContainerViewModel, IInputChannelVm
    {
        public ULXD4_AudioInputChannelViewModel()
        {
            AddChildren(
                DefaultName = new LabelDisplayViewModel(),
                Name = new ValueDisplayStringViewModel(),
                (MicViewModel = new ULXD4_AudioInputChannelMicViewModel()) as ULXD4_AudioInputChannelMicViewModel,          
                Mute = new LedSwitchAssignerControlViewModel(),                
                rfPowerLevel = new RealAsIntAssignerControlViewModel(),
                batteryStatus = new RealAsIntAssignerControlViewModel());
        }

        [ScopeIndexSpecifierProperty]
        public int ChannelNumber { get; set; }

        [AssignableControl("DefaultName", "RenveliaWirelessStagebox.AudioInput.DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }

        [AssignableControl("Name", "RenveliaWirelessStagebox.AudioInput.Name")]
        public ValueDisplayStringViewModel Name { get; private set; }

        /// <summary>
        /// This channel has no reset-name control, so the interface member always returns null.
        /// </summary>
        public LedSwitchAssignerControlViewModel ResetName { get { return null; } }

        [AssignableComponent("Mic")]
        public IChannelGainVm MicViewModel { get; private set; }

        [AssignableControl("Mute", "RenveliaWirelessStagebox.AudioInput.Mute")]
        public LedSwitchAssignerControlViewModel Mute { get; private set; }

        [AssignableControl("RFPowerLevel", "RenveliaWirelessStagebox.AudioInput.RFPowerBars")]
        public RealAsIntAssignerControlViewModel RfPowerLevel
        {
            get { return rfPowerLevel; }
        }

        [AssignableControl("BatteryStatus", "RenveliaWirelessStagebox.AudioInput.BatteryBars")]
        public RealAsIntAssignerControlViewModel BatteryStatus
        {
            get { return batteryStatus; }
        }


        /// <summary>
        /// Follows MicViewModel to Gain, then to RealValueViewModel, then to its Value. Every link
        /// up to RealValueViewModel is created in the constructors, so none of those links is null.
        /// </summary>
        public RealValueViewModel RealValVm { get { return MicViewModel.Gain.RealValueViewModel.Value; } }


        public ISelectableRealValue CurrentGain { get { return MicViewModel.Gain; } }

        public ValueDisplayStringViewModel CurrentGainLabel { get { return MicViewModel.GainLabel; } }

        /// <summary>
        /// These backing fields are readonly, so the RF and battery controls stay fixed for the
        /// channel's lifetime. The other controls use private-set properties instead.
        /// </summary>
        private readonly RealAsIntAssignerControlViewModel
            rfPowerLevel;

        private readonly RealAsIntAssignerControlViewModel
            batteryStatus;
    }
}
