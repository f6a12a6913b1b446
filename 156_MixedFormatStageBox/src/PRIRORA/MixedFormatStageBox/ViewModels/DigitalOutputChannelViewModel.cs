/*
 * Builds the control tree for one digital output channel: label, editable name, name reset switch,
 * mute, level meter and clip flag. The constructor creates each control and registers it as a
 * child in one call. It has the same layout as the input channel except that it has no ownership
 * component.
 */
namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    using global::MixedFormatStageBox.ViewModels;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;


    [ScopeNamePrefix("DigitalOutput.")]
    public class DigitalOutputChannelViewModel : ContainerViewModel, IOutputChannelVm
    {
        private int channelNumber;

        private LabelDisplayViewModel defaultName;

        private ValueDisplayStringViewModel name;
        private LedSwitchAssignerControlViewModel resetName;

        public DigitalOutputChannelViewModel()
        {
            // Mute, SignalLevel and SignalLevelClipFlag are assigned here even though their
            // backing fields are declared further down. Field order in a class has no effect on
            // this, so all six controls exist before the constructor returns.
            AddChildren(DefaultName = new LabelDisplayViewModel(),
                Name = new ValueDisplayStringViewModel(),
                ResetName = new LedSwitchAssignerControlViewModel(),
                Mute = new LedSwitchAssignerControlViewModel(),
                SignalLevel = new MeterViewModel(),
                SignalLevelClipFlag = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// Marked as the scope index specifier, and left at 0 until the creator assigns it.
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
        [AssignableDigitalOutputControl("DefaultName")]
        public LabelDisplayViewModel DefaultName
        {
            get => defaultName;
            private set => defaultName = value;
        }

        /// <summary>
        /// Port Name
        /// </summary>
        [AssignableDigitalOutputControl("Name")]
        public ValueDisplayStringViewModel Name
        {
            get => name;
            private set => name = value;
        }

        /// <summary>
        /// Reset Channel Name to Label
        /// </summary>
        [AssignableDigitalOutputControl("ResetName")]
        public LedSwitchAssignerControlViewModel ResetName
        {
            get => resetName;
            private set => resetName = value;
        }
        /// <summary>
        /// These three backing fields are declared after the name properties but are set in the
        /// constructor like the others. Their setters are private, so only the constructor sets
        /// them.
        /// </summary>
        private LedSwitchAssignerControlViewModel mute;

        private MeterViewModel signalLevel;
        private LedSwitchAssignerControlViewModel signalLevelClipFlag;

        /// <summary>
        /// Digital Channel Mute
        /// </summary>
        [AssignableDigitalOutputControl("Mute")]
        public LedSwitchAssignerControlViewModel Mute
        {
            get => mute;
            private set => mute = value;
        }

        /// <summary>
        /// The attribute carries a second name after the property name, as does the clip flag's
        /// below.
        /// </summary>
        [AssignableDigitalOutputControl("SignalLevel", "Level")]
        public MeterViewModel SignalLevel
        {
            get => signalLevel;
            private set => signalLevel = value;
        }

        [AssignableDigitalOutputControl("SignalLevelClipFlag", "SignalClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag
        {
            get => signalLevelClipFlag;
            private set => signalLevelClipFlag = value;
        }
    }
}
