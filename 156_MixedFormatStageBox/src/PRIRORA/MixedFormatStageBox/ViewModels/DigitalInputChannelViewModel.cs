/*
 * Builds the control tree for one digital input channel. The constructor creates each control
 * (label, editable name, name reset switch, ownership, mute, level meter and clip flag) and
 * registers them all as children in a single AddChildren call. Each control is exposed through a
 * property with a private setter and an attribute that names it for assignment. ChannelNumber is
 * the only value set from outside after construction.
 */
namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    using global::MixedFormatStageBox.ViewModels;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    [ScopeNamePrefix("DigitalInput.")]
    public class DigitalInputChannelViewModel : ContainerViewModel, IInputChannelVm
    {
        private int channelNumber;

        private LabelDisplayViewModel defaultName;

        private ValueDisplayStringViewModel name;

        private LedSwitchAssignerControlViewModel resetName;

        /// <summary>
        /// Typed as the interface, although the constructor always stores a
        /// DigitalInputChannelOwnershipViewModel here.
        /// </summary>
        private IOwnership ownership;
        private LedSwitchAssignerControlViewModel mute;

        private MeterViewModel signalLevel;
        private LedSwitchAssignerControlViewModel signalLevelClipFlag;

        /// <summary>
        /// constructor
        /// </summary>
        public DigitalInputChannelViewModel()
        {
            // Each assignment both sets a property and passes the new instance to AddChildren, so
            // the properties and the child list refer to the same objects.
            this.AddChildren(DefaultName = new LabelDisplayViewModel(), 
                Name = new ValueDisplayStringViewModel(), 
                ResetName = new LedSwitchAssignerControlViewModel(), 
                (Ownership = new DigitalInputChannelOwnershipViewModel()) as DigitalInputChannelOwnershipViewModel, 
                Mute = new LedSwitchAssignerControlViewModel(), 
                SignalLevel = new MeterViewModel(), 
                SignalLevelClipFlag = new LedSwitchAssignerControlViewModel());
        }
        /// <summary>
        /// No default is set, so the channel number stays 0 until the code that creates the channel
        /// assigns it.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber
        {
            get => channelNumber;
            set => channelNumber = value;
        }

        /// <summary>
        /// Port Label
        /// </summary>
        [AssignableDigitalInputControl("DefaultName")]
        public LabelDisplayViewModel DefaultName
        {
            get => defaultName;
            private set => defaultName = value;
        }

        /// <summary>
        /// Port Name
        /// </summary>
        [AssignableDigitalInputControl("Name")]
        public ValueDisplayStringViewModel Name
        {
            get => name;
            private set => name = value;
        }

        /// <summary>
        /// Reset Channel Name to Label
        /// </summary>
        [AssignableDigitalInputControl("ResetName")]
        public LedSwitchAssignerControlViewModel ResetName
        {
            get => resetName;
            private set => resetName = value;
        }

        /// <summary>
        /// Port Ownership
        /// </summary>
        [AssignableComponent("Ownership")]
        public IOwnership Ownership
        {
            get => ownership;
            private set => ownership = value;
        }

        /// <summary>
        /// Port Mute
        /// </summary>
        [AssignableDigitalInputControl("Mute")]
        public LedSwitchAssignerControlViewModel Mute
        {
            get => mute;
            private set => mute = value;
        }

        /// <summary>
        /// Unlike the attributes above, this one and the clip flag's carry a second name after the
        /// property name.
        /// </summary>
        [AssignableDigitalInputControl("SignalLevel", "Level")]
        public MeterViewModel SignalLevel
        {
            get => signalLevel;
            private set => signalLevel = value;
        }

        [AssignableDigitalInputControl("SignalLevelClipFlag", "SignalClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag
        {
            get => signalLevelClipFlag;
            private set => signalLevelClipFlag = value;
        }
    }
}
