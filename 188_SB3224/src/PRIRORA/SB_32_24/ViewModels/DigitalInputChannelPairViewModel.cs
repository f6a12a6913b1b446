namespace PRIRORA.SB_32_24.ViewModels
{
    using TempestDante.IODevice.ViewModels;

    using UIFramework;
    using UIFramework.Assigner;
    using UIFramework.Assigner.Annotations;

    using UtilsLib;

    /// <summary>
    /// Pair scopes are indexed by Index, so each pair needs a distinct Index for its assigned
    /// controls to resolve separately.
    /// </summary>
    [ScopeNamePrefix("DigitalInputPair.")]
    public class DigitalInputChannelPairViewModel : ContainerViewModel, IInputChannelPairVm
    {
        #region ctors...


        /// <summary>
        /// The first and second channels are expected to be adjacent; the second mapped channel is
        /// always one past the first, whatever the second argument's own number is.
        /// </summary>
        public DigitalInputChannelPairViewModel(IChannelVm first, IChannelVm second, IChannelSwitchVm channelSwitch, int analogueMapOffset = 0)
        {
            // SrcInput is created and added as a child before the channels are stored, so the
            // assigner can see it as soon as the pair exists.
            this.AddChildren(new ViewModel[] { this.SrcInput = new LedSwitchAssignerControlViewModel() });
            this.First = first;
            this.Second = second;
            this.Switch = channelSwitch;

            // With an offset of 16 and first.ChannelNumber 4, the switch maps to channels 20 and
            // 21.
            this.SwitchMappedFirstAnalogueChannel = analogueMapOffset + first.ChannelNumber;
            // These values are set once in the constructor and are not recomputed if the first
            // channel's number changes later.
            this.SwitchMappedSecondAnalogueChannel = this.SwitchMappedFirstAnalogueChannel + 1;
        }

        #endregion

        #region IInputChannelPairVm Implementation. . .

        /// <summary>
        /// Digital input pairs are always enabled; nothing in this class turns them off.
        /// </summary>
        public bool Enabled => true;

        [ScopeIndexSpecifierProperty]
        public int Index
        {
            get;
            set;
        }

        [AssignableControl("SrcInput", "SB_32_24.ChannelSwitch.SrcInput")]
        public LedSwitchAssignerControlViewModel SrcInput
        {
            get;
            private set;
        }

        public IChannelVm First {
            get;
            private set;
        }

        public IChannelVm Second {
            get;
            private set;
        }

        public IChannelSwitchVm Switch {
            get;
            private set;
        }

        #endregion

        #region // Settings. . .

        /// <summary>
        /// Variation of IChannelSwitchVm.MappedFirstAnalogueChannel but based on the channel
        /// number that the switch is attached to as opposed to the channel number that the
        /// switch is assigned to as attained from <see cref="IChannelSwitchVm.MappedFirstAnalogueChannel"/>
        /// </summary>
        public int SwitchMappedFirstAnalogueChannel {
            get;
            private set;
        }

        /// <summary>
        /// Variation of IChannelSwitchVm.MappedSecondAnalogueChannel but based on the channel
        /// number that the switch is attached to as opposed to the channel number that the
        /// switch is assigned to as attained from <see cref="IChannelSwitchVm.MappedSecondAnalogueChannel"/>
        /// </summary>
        public int SwitchMappedSecondAnalogueChannel {
            get;
            private set;
        }

        #endregion
    }
}
