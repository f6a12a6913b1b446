/*
 * Defines one digital input channel. Its constructor creates the default-name label, the editable
 * name display, the reset-name, mute and clip-flag switches, a level meter and an ownership group,
 * and registers all seven as children. Each control carries a key under SB_16_12.DigitalInput, and
 * ChannelNumber serves as the index that separates channels within the DigitalInput. scope prefix.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    [ScopeNamePrefix("DigitalInput.")]
    public class DigitalInputChannelViewModel : ContainerViewModel, IInputChannelVm
    {
        public DigitalInputChannelViewModel()
        {
            // The ownership instance is kept in a local of its concrete type because the Ownership
            // property only exposes IOwnership, while AddChildren is given the same object as a
            // child.
            var ownership = new DigitalInputChannelOwnershipViewModel();
            Ownership = ownership;

            AddChildren(DefaultName = new LabelDisplayViewModel(), Name = new ValueDisplayStringViewModel(), ResetName = new LedSwitchAssignerControlViewModel(), ownership, Mute = new LedSwitchAssignerControlViewModel(), SignalLevel = new MeterViewModel(), SignalLevelClipFlag = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// DigitalChannelsViewModel sets this 1-based number through an object initializer, so it
        /// is still zero while the constructor builds the children.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber { get; set; }

        [AssignableControl("DefaultName", "SB_16_12.DigitalInput.DefaultName")]
        public LabelDisplayViewModel DefaultName { get; private set; }

        [AssignableControl("Name", "SB_16_12.DigitalInput.Name")]
        public ValueDisplayStringViewModel Name { get; private set; }

        [AssignableControl("ResetName", "SB_16_12.DigitalInput.ResetName")]
        public LedSwitchAssignerControlViewModel ResetName { get; private set; }

        [AssignableComponent("Ownership")]
        public IOwnership Ownership { get; private set; }

        [AssignableControl("Mute", "SB_16_12.DigitalInput.Mute")]
        public LedSwitchAssignerControlViewModel Mute { get; private set; }

        [AssignableControl("SignalLevel", "SB_16_12.DigitalInput.Level")]
        public MeterViewModel SignalLevel { get; private set; }

        [AssignableControl("SignalLevelClipFlag", "SB_16_12.DigitalInput.SignalClipFlag")]
        public LedSwitchAssignerControlViewModel SignalLevelClipFlag { get; private set; }
    }
}
