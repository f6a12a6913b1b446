/*
 * Gathers the device-level ownership controls into one container. These are the owner name label,
 * the local ownership state and its switch, and three switches that act on all channels at once:
 * own the unowned ones, own or take all, and release the owned ones. Each control is created
 * exactly once in the constructor, registered as a child in the same call, and exposed through a
 * property with a private setter. Each property carries an `AssignableControl` attribute that
 * pairs a short name with a key under `SB_32_24.DeviceA`. This class implements `IOwnership` as
 * the per-channel ownership view models do, and adds `IHasOwnershipChannels` for the all-channel
 * actions.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;

namespace PRIRORA.SB_32_24.ViewModels
{
    public sealed class DeviceOwnershipViewModel : ContainerViewModel, IOwnership, IHasOwnershipChannels
    {
        public DeviceOwnershipViewModel()
        {
            // Assigning the properties inside the argument list ensures every exposed control is
            // also a child. A control added as a property without being listed here would not be
            // registered.
            AddChildren(
                        OwnerName = new LabelDisplayViewModel(),
                        LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
                        LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel(),
                        OwnAllUnownedChannels = new LedSwitchAssignerControlViewModel(),
                        OwnOrTakeAllChannels = new LedSwitchAssignerControlViewModel(),
                        ReleaseAllOwnedChannels = new LedSwitchAssignerControlViewModel()
                       );
        }

        private LabelDisplayViewModel ownerName;

        [AssignableControl("OwnerName", "SB_32_24.DeviceA.OwnerName")]
        public LabelDisplayViewModel OwnerName
        {
            get => ownerName;
            private set => ownerName = value;
        }

        /// <summary>
        /// The state value and the switch below are separate controls. The switch key repeats the
        /// state key with a `.Switch` suffix.
        /// </summary>
        private EnumAssignerControlViewModel<OwnershipState> localOwnership;

        [AssignableControl("LocalOwnership", "SB_32_24.DeviceA.LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership
        {
            get => localOwnership;
            private set => localOwnership = value;
        }

        private LedSwitchAssignerControlViewModel localOwnershipSwitch;

        [AssignableControl("LocalOwnershipSwitch", "SB_32_24.DeviceA.LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch
        {
            get => localOwnershipSwitch;
            private set => localOwnershipSwitch = value;
        }

        /// <summary>
        /// Acts only on channels that currently have no owner.
        /// </summary>
        private LedSwitchAssignerControlViewModel ownAllUnownedChannels;

        [AssignableControl("OwnAllUnownedChannels", "SB_32_24.DeviceA.OwnAllUnownedChannels")]
        public LedSwitchAssignerControlViewModel OwnAllUnownedChannels
        {
            get => ownAllUnownedChannels;
            private set => ownAllUnownedChannels = value;
        }

        /// <summary>
        /// Unlike the previous switch, this one also covers channels that already have an owner.
        /// </summary>
        private LedSwitchAssignerControlViewModel ownOrTakeAllChannels;

        [AssignableControl("OwnOrTakeAllChannels", "SB_32_24.DeviceA.OwnOrTakeAllChannels")]
        public LedSwitchAssignerControlViewModel OwnOrTakeAllChannels
        {
            get => ownOrTakeAllChannels;
            private set => ownOrTakeAllChannels = value;
        }

        /// <summary>
        /// This switch releases the device's own channels, the counterpart of the two
        /// ownership-taking switches.
        /// </summary>
        private LedSwitchAssignerControlViewModel releaseAllOwnedChannels;

        [AssignableControl("ReleaseAllOwnedChannels", "SB_32_24.DeviceA.ReleaseAllOwnedChannels")]
        public LedSwitchAssignerControlViewModel ReleaseAllOwnedChannels
        {
            get => releaseAllOwnedChannels;
            private set => releaseAllOwnedChannels = value;
        }
    }
}
