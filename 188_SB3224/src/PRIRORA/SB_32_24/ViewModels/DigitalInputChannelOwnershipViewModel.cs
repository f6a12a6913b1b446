/*
 * Groups the ownership controls for a single digital input channel: an owner name label, the local
 * ownership state and a switch for it. All three are created and registered as children in the
 * constructor and exposed through properties with private setters. Their `AssignableControl` keys
 * sit under `SB_32_24.DigitalInput` rather than the device-level keys. Unlike
 * `DeviceOwnershipViewModel`, it implements only `IOwnership` and has no all-channel action
 * switches.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;

namespace PRIRORA.SB_32_24.ViewModels
{
    public sealed class DigitalInputChannelOwnershipViewModel : ContainerViewModel, IOwnership
    {
        public DigitalInputChannelOwnershipViewModel()
        {
            AddChildren(
                        OwnerName = new LabelDisplayViewModel(),
                        LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
                        LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel()
                       );
        }

        private LabelDisplayViewModel ownerName;

        [AssignableControl("OwnerName", "SB_32_24.DigitalInput.OwnerName")]
        public LabelDisplayViewModel OwnerName
        {
            get => ownerName;
            private set => ownerName = value;
        }

        private EnumAssignerControlViewModel<OwnershipState> localOwnership;

        [AssignableControl("LocalOwnership", "SB_32_24.DigitalInput.LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership
        {
            get => localOwnership;
            private set => localOwnership = value;
        }

        private LedSwitchAssignerControlViewModel localOwnershipSwitch;

        /// <summary>
        /// The switch key repeats the state key with a `.Switch` suffix, matching the device-level
        /// naming.
        /// </summary>
        [AssignableControl("LocalOwnershipSwitch", "SB_32_24.DigitalInput.LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch
        {
            get => localOwnershipSwitch;
            private set => localOwnershipSwitch = value;
        }
    }
}
