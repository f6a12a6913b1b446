/*
 * Represents one numbered input channel of a receiver: name labels, a mute switch, RF power and
 * battery readouts, and a nested microphone view model that holds the gain. Every control is
 * created once in the constructor and added as a child, and from then on the getters only return
 * the stored instances. The owning channel container sets ChannelNumber after construction, and it
 * serves as the scope index. The gain shortcuts at the end all reach through MicViewModel, so they
 * rely on the constructor having filled it.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    [ScopeNamePrefix ( "Input." )]
    public class AxientAudioInputChannelViewModel : ContainerViewModel, IInputChannelVm
    {
        #region construction and compulsory members

        /// <summary>
        ///     Constructor of AxientAudioInputChannelViewModel
        /// </summary>
        public AxientAudioInputChannelViewModel()
        {
            AddChildren ( new ViewModel[]
                {
                    DefaultName             = new LabelDisplayViewModel(),
                    Name                    = new ValueDisplayStringViewModel(),
                    (MicViewModel           = new AxientAudioInputChannelMicViewModel()) as AxientAudioInputChannelMicViewModel,
                    Mute                    = new LedSwitchAssignerControlViewModel(),
                    rfPowerLevel            = new RealAsIntAssignerControlViewModel(),
                    batteryStatus           = new RealAsIntAssignerControlViewModel(),
                }
            );
        }

        #endregion

        #region external members

        /// <summary>
        /// Stays 0 until the container assigns it in its object initializer, where numbering starts
        /// at 1.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber
        {
            get => channelNumber;
            set => channelNumber = value;
        }

        [AssignableControl("DefaultName", "RenveliaWirelessStagebox.AudioInput.DefaultName")]
        public LabelDisplayViewModel DefaultName
        {
            get => defaultName;
            private set => defaultName = value;
        }

        [AssignableControl("Name", "RenveliaWirelessStagebox.AudioInput.Name")]
        public ValueDisplayStringViewModel Name
        {
            get => name;
            private set => name = value;
        }

        /// <summary>
        /// Input channels offer no name-reset control, so this member always returns null.
        /// </summary>
        public LedSwitchAssignerControlViewModel ResetName => null;

        [AssignableComponent("Mic")]
        public IChannelGainVm MicViewModel
        {
            get => micViewModel;
            private set => micViewModel = value;
        }

        [AssignableControl("Mute", "RenveliaWirelessStagebox.AudioInput.Mute")]
        public LedSwitchAssignerControlViewModel Mute
        {
            get => mute;
            private set => mute = value;
        }

        [AssignableControl("RFPowerLevel", "RenveliaWirelessStagebox.AudioInput.RFPowerBars")]
        public RealAsIntAssignerControlViewModel RfPowerLevel => rfPowerLevel;


        [AssignableControl("BatteryStatus", "RenveliaWirelessStagebox.AudioInput.BatteryBars")]
        public RealAsIntAssignerControlViewModel BatteryStatus => batteryStatus;

        /// <summary>
        /// Walks MicViewModel, then Gain, then RealValueViewModel on every read, so it always
        /// reflects the current gain control. It is not cached.
        /// </summary>
        public RealValueViewModel RealValVm => MicViewModel.Gain.RealValueViewModel.Value;

        /// <summary>
        /// Returns the same instance the Mic component exposes, not a copy.
        /// </summary>
        public ISelectableRealValue CurrentGain => MicViewModel.Gain;

        public ValueDisplayStringViewModel CurrentGainLabel => MicViewModel.GainLabel;

        #endregion

        #region local members

        private int                             channelNumber;
        private LabelDisplayViewModel           defaultName;
        private ValueDisplayStringViewModel     name;
        private IChannelGainVm                  micViewModel;
        private LedSwitchAssignerControlViewModel mute;
        private readonly RealAsIntAssignerControlViewModel rfPowerLevel;
        private readonly RealAsIntAssignerControlViewModel batteryStatus;

        #endregion
    }
}
