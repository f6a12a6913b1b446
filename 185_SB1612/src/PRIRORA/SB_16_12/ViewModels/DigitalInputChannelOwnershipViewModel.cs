/*
 * Groups the ownership controls of one digital input channel: a label for the owner name, an enum
 * control over OwnershipState for local ownership, and an LED switch for local ownership. The
 * constructor creates all three and registers them as children in a single call. Each control
 * carries an assignable name and a key under SB_16_12.DigitalInput.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    public sealed class DigitalInputChannelOwnershipViewModel : ContainerViewModel, IOwnership
    {
        public DigitalInputChannelOwnershipViewModel()
        {
            // Each assignment inside the argument list sets its property before AddChildren
            // receives the value, so the properties and children refer to the same instances.
            AddChildren(OwnerName = new LabelDisplayViewModel(), LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(), LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
        }

        [AssignableControl("OwnerName", "SB_16_12.DigitalInput.OwnerName")]
        public LabelDisplayViewModel OwnerName   { get; private set; }

        [AssignableControl("LocalOwnership", "SB_16_12.DigitalInput.LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership   { get; private set; }

        [AssignableControl("LocalOwnershipSwitch", "SB_16_12.DigitalInput.LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }
    }
}
