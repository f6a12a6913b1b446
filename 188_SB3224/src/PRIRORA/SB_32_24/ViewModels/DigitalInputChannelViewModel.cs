namespace PRIRORA.SB_32_24.ViewModels
{
    using TempestDante.IODevice.ViewModels;

    using UIFramework;
    using UIFramework.Assigner;
    using UIFramework.Assigner.Annotations;

    /// <summary>
    /// The prefix and ChannelNumber together form the scope of each assignable control, so two
    /// channels with the same number would share control names.
    /// </summary>
    [ScopeNamePrefix("DigitalInput.")]
    public class DigitalInputChannelViewModel : ContainerViewModel, IInputChannelVm
    {
        public DigitalInputChannelViewModel()
        {
            // Ownership is kept in a local so that it can be added to the children array and also
            // exposed through the IOwnership property.
            var ownership = new DigitalInputChannelOwnershipViewModel();

            // Each property is assigned inside the array initializer, so every child is a member
            // and is added to the container by AddChildren.
            ViewModel[] children =
                    {
                        DefaultName = new LabelDisplayViewModel(),
                        Name = new ValueDisplayStringViewModel(),
                        ResetName = new LedSwitchAssignerControlViewModel(),
                        ownership,
                        Mute = new LedSwitchAssignerControlViewModel(), 
                        SignalLevel = new MeterViewModel(),
                        SignalLevelClipFlag = new LedSwitchAssignerControlViewModel()
                    };

            // Ownership is assigned outside the initializer because the property is typed as
            // IOwnership, not ViewModel.
            Ownership = ownership;

            // Children are added only after Ownership is set, so all properties are filled before
            // the container holds them.
            this.AddChildren(children);
        }

        #region IHasInputChannel Implementation. . .

        /// <summary> The zero based index used to index into the HasChannel.Channels enumeration. . .</summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber { get; set; }

        /// <summary>
        /// The string used to derive the names used to access the name of the channel.
        /// </summary>
        [AssignableControl("DefaultName", "SB_32_24.DigitalInput.DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }

        [AssignableControl("Name", "SB_32_24.DigitalInput.Name")]
        public ValueDisplayStringViewModel Name { get; private set; }

        /// <summary>
        /// A property denoting the use of the reset channel name input method.
        /// </summary>
        [AssignableControl("ResetName", "SB_32_24.DigitalInput.ResetName")]
        public LedSwitchAssignerControlViewModel ResetName { get; private set; }

        /// <summary>
        /// Ownership of the signal.  This would traditionally be inside of the scoping but since this
        /// owner information is related to the signal sent to the device and returned for display,
        /// it felt appropriate to place this directly in the model.
        /// </summary>
        [AssignableComponent("Ownership")]
        public IOwnership Ownership
        {
            get;
            private set;
        }
        
        #endregion

        #region IOwnable Implementation. . .

        [AssignableControl("Mute", "SB_32_24.DigitalInput.Mute")]
        public LedSwitchAssignerControlViewModel Mute { get; private set; }

        [AssignableControl("SignalLevel", "SB_32_24.DigitalInput.Level")]
        public MeterViewModel SignalLevel { get; private set; }

        [AssignableControl("SignalLevelClipFlag", "SB_32_24.DigitalInput.SignalClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }

        #endregion
    }
}
