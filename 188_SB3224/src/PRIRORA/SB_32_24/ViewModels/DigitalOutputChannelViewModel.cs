/*
 * Models one digital output channel as a container of six controls: default label, editable name,
 * name reset, mute, level meter and clip flag. Each control is created once in the constructor and
 * registered as a child. Each property carries an AssignableControl attribute pairing a local name
 * with an SB_32_24.DigitalOutput key. ChannelNumber, marked as the scope index, and the
 * DigitalOutput. prefix on the class form its scope. Unlike the digital input channel it has no
 * ownership component.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
    using TempestDante.IODevice.ViewModels;

    using UIFramework;
    using UIFramework.Assigner;
    using UIFramework.Assigner.Annotations;

    [ScopeNamePrefix("DigitalOutput.")]
    public class DigitalOutputChannelViewModel : ContainerViewModel, IOutputChannelVm
    {
        public DigitalOutputChannelViewModel()
        {
            // Each assignment inside the array both sets the property and yields the same instance
            // as the child entry, so a property and its registered child are always one object.
            this.AddChildren(
                    new ViewModel[]
                        {
                            this.DefaultName = new LabelDisplayViewModel(),
                            this.Name = new ValueDisplayStringViewModel(),
                            this.ResetName = new LedSwitchAssignerControlViewModel(),
                            this.Mute = new LedSwitchAssignerControlViewModel(),
                            this.SignalLevel = new MeterViewModel(),
                            this.SignalLevelClipFlag = new LedSwitchAssignerControlViewModel()
                        });
        }

        #region IHasInputChannel Implementation. . .

        /// <summary> The zero based index used to index into the HasChannel.Channels enumeration. . .</summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber { get; set; }

        /// <summary>
        /// The string used to derive the names used to access the name of the channel.
        /// </summary>
        [AssignableControl("DefaultName", "SB_32_24.DigitalOutput.DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }

        /// <summary>
        /// A string value display kept apart from DefaultName, which is a fixed label, so the shown
        /// name can change while the default stays available.
        /// </summary>
        [AssignableControl("Name", "SB_32_24.DigitalOutput.Name")]
        public ValueDisplayStringViewModel Name { get; private set; }

        /// <summary>
        /// A property denoting the use of the reset channel name input method.
        /// </summary>
        [AssignableControl("ResetName", "SB_32_24.DigitalOutput.ResetName")]
        public LedSwitchAssignerControlViewModel ResetName {
            get;
            private set;
        }

        #endregion

        #region IOwnable Implementation. . .

        /// <summary>
        /// Mute is a switch with an LED, the same control type as ResetName, keyed under the
        /// DigitalOutput scope.
        /// </summary>
        [AssignableControl("Mute", "SB_32_24.DigitalOutput.Mute")]
        public LedSwitchAssignerControlViewModel Mute {
            get;
            private set;
        }

        /// <summary>
        /// The key ends in Level rather than SignalLevel, so renaming the property leaves the key
        /// unchanged and the key must be kept as it is.
        /// </summary>
        [AssignableControl("SignalLevel", "SB_32_24.DigitalOutput.Level")]
        public MeterViewModel SignalLevel {
            get;
            private set;
        }

        /// <summary>
        /// The key ends in SignalClipFlag while the property is SignalLevelClipFlag; only the
        /// attribute strings decide how the control is assigned.
        /// </summary>
        [AssignableControl("SignalLevelClipFlag", "SB_32_24.DigitalOutput.SignalClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag {
            get;
            private set;
        }

        #endregion
    }
}
