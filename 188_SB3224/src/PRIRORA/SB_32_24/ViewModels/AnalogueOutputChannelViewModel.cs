/*
 * Models one analogue output channel as a container of six child controls: default name, editable
 * name, name reset switch, level meter, clip flag and mute. Each child is created once in the
 * constructor, registered with AddChildren and then exposed through a property with a private
 * setter, so the set of controls cannot be swapped after construction. Unlike the input channel,
 * it has no mode selection, gain or ownership.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    [ScopeNamePrefix("AnalogueOutput.")]
    public class AnalogueOutputChannelViewModel : ContainerViewModel, IOutputChannelVm, IChannelVm, IHasSignalLevel, IHasMute
    {
        /// <summary>
        /// Apart from m_channelNumber, these fields are written only through the private setters
        /// during construction.
        /// </summary>
        private int m_channelNumber;
        private LabelDisplayViewModel m_defaultName;
        private ValueDisplayStringViewModel m_name;
        private LedSwitchAssignerControlViewModel m_resetName;
        private MeterViewModel m_signalLevel;
        private LedSwitchAssignerControlViewModel m_signalLevelClipFlag;
        private LedSwitchAssignerControlViewModel m_mute;

        public AnalogueOutputChannelViewModel()
        {
            // Each property assignment yields the new object, so storing and registering happen in
            // one expression; the arguments are evaluated in the order listed.
            AddChildren(DefaultName = new LabelDisplayViewModel(),
                        Name = new ValueDisplayStringViewModel(),
                        ResetName = new LedSwitchAssignerControlViewModel(),
                        SignalLevel = new MeterViewModel(),
                        SignalLevelClipFlag = new LedSwitchAssignerControlViewModel(),
                        Mute = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// This is the only property with a public setter, so the channel number can be assigned
        /// from outside after construction and is zero until then.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber
        {
            get => m_channelNumber;
            set => m_channelNumber = value;
        }

        [AssignableControl("DefaultName", "SB_32_24.AnalogueOutput.DefaultName")]
        public LabelDisplayViewModel DefaultName
        {
            get => m_defaultName;
            private set => m_defaultName = value;
        }

        [AssignableControl("Name", "SB_32_24.AnalogueOutput.Name")]
        public ValueDisplayStringViewModel Name
        {
            get => m_name;
            private set => m_name = value;
        }

        [AssignableControl("ResetName", "SB_32_24.AnalogueOutput.ResetName")]
        public LedSwitchAssignerControlViewModel ResetName
        {
            get => m_resetName;
            private set => m_resetName = value;
        }

        [AssignableControl("SignalLevel", "SB_32_24.AnalogueOutput.Level")]
        public MeterViewModel SignalLevel
        {
            get => m_signalLevel;
            private set => m_signalLevel = value;
        }

        [AssignableControl("SignalLevelClipFlag", "SB_32_24.AnalogueOutput.SignalClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag
        {
            get => m_signalLevelClipFlag;
            private set => m_signalLevelClipFlag = value;
        }

        [AssignableControl("Mute", "SB_32_24.AnalogueOutput.Mute")]
        public LedSwitchAssignerControlViewModel Mute
        {
            get => m_mute;
            private set => m_mute = value;
        }
    }
}
