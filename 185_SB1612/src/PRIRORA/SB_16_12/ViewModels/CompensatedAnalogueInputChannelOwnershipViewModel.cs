/*
 * Holds the ownership controls for one compensated analogue input channel: an owner name display,
 * a local ownership state taking OwnershipState values, and a local ownership switch. All three
 * are created and registered as children in the constructor and have private setters. No code in
 * this class reassigns them, so each property keeps the same instance for the object's life.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    public sealed class CompensatedAnalogueInputChannelOwnershipViewModel : ContainerViewModel, IOwnership
    {
        public CompensatedAnalogueInputChannelOwnershipViewModel()
        {
            AddChildren(
                OwnerName             = new LabelDisplayViewModel(),
                LocalOwnership        = new EnumAssignerControlViewModel<OwnershipState>(),
                LocalOwnershipSwitch  = new LedSwitchAssignerControlViewModel()
            );
        }
        [AssignableControl("OwnerName", "SB_16_12.CompensatedAnalogueInput.OwnerName")]
        public LabelDisplayViewModel OwnerName { get; private set; }

        [AssignableControl("LocalOwnership", "SB_16_12.CompensatedAnalogueInput.LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

        [AssignableControl("LocalOwnershipSwitch", "SB_16_12.CompensatedAnalogueInput.LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }

    }
}
