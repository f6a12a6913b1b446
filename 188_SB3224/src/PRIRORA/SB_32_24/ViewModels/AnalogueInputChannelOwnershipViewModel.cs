/*
 * Groups the ownership controls of an analogue input channel: an owner name label, a local
 * ownership state enum control and a local ownership switch. All three are created once in the
 * constructor and registered as children. After that they can only be read from outside, so
 * consumers of IOwnership see the same instances for the life of the object.
 */
namespace PRIRORA.SB_32_24.ViewModels
{
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.TempestDante.JalveVik.Ownership;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;
    using System.ComponentModel;

    public sealed class AnalogueInputChannelOwnershipViewModel : ContainerViewModel, IOwnership, INotifyPropertyChanged
    {
        private LabelDisplayViewModel m_ownerName;
        private EnumAssignerControlViewModel<OwnershipState> m_localOwnership;
        private LedSwitchAssignerControlViewModel m_commandLocalOwnershipSwitch;

        public AnalogueInputChannelOwnershipViewModel()
        {
            AddChildren(OwnerName = new LabelDisplayViewModel(),
                        LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
                        LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
        }

        [AssignableControl("OwnerName", "SB_32_24.AnalogueInput.OwnerName")]
        public LabelDisplayViewModel OwnerName
        {
            get => m_ownerName;
            private set => m_ownerName = value;
        }

        [AssignableControl("LocalOwnership", "SB_32_24.AnalogueInput.LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership
        {
            get => m_localOwnership;
            private set => m_localOwnership = value;
        }

        [AssignableControl("LocalOwnershipSwitch", "SB_32_24.AnalogueInput.LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch
        {
            // The backing field name differs from the property name; LocalOwnershipSwitch reads
            // and writes this field.
            get => m_commandLocalOwnershipSwitch;
            private set => m_commandLocalOwnershipSwitch = value;
        }
    }
}
