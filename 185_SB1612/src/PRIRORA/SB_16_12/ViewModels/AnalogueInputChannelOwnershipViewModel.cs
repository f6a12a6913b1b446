/*
 * Holds the ownership controls of one analogue input channel: an owner name label, a local
 * ownership value over OwnershipState and a switch control. It only creates and registers these
 * three children; it has no logic or event wiring of its own.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
    /// <summary>
    /// The channel stores this object only as IOwnership and casts it back to this concrete type
    /// when it adds it as a child.
    /// </summary>
    public sealed class AnalogueInputChannelOwnershipViewModel : ContainerViewModel, IOwnership
    {
        public AnalogueInputChannelOwnershipViewModel()
        {
            AddChildren(OwnerName = new LabelDisplayViewModel(),
                LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
                LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
        }

        [AssignableControl("OwnerName", "SB_16_12.AnalogueInput.OwnerName")]
        public LabelDisplayViewModel OwnerName { get; private set; }

        [AssignableControl("LocalOwnership", "SB_16_12.AnalogueInput.LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

        [AssignableControl("LocalOwnershipSwitch", "SB_16_12.AnalogueInput.LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }
    }
}
