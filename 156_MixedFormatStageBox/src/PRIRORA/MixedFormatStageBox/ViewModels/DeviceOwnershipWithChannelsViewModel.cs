/*
 * Groups the ownership controls of a device that has channels but no GPO switches into one
 * container view model. Each control is built once in the constructor, stored in a property with a
 * private setter, and added as a child in the same expression, so the property and the child list
 * hold one instance. The attributes tag each property with a string key.
 */
using JetBrains.Annotations;
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    public sealed class DeviceOwnershipWithChannelsViewModel : ContainerViewModel, IOwnership, IHasOwnershipChannels
    {
        [UsedImplicitly, AssignableDeviceControl("OwnerName")]
        public LabelDisplayViewModel OwnerName { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

        /// <summary>
        /// Only this attribute is given a second string, LocalOwnership.Switch, after its own key.
        /// </summary>
        [UsedImplicitly, AssignableDeviceControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("OwnAllUnownedChannels")]
        public LedSwitchAssignerControlViewModel OwnAllUnownedChannels { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("OwnOrTakeAllChannels")]
        public LedSwitchAssignerControlViewModel OwnOrTakeAllChannels { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("ReleaseAllOwnedChannels")]
        public LedSwitchAssignerControlViewModel ReleaseAllOwnedChannels { get; private set; }

        public DeviceOwnershipWithChannelsViewModel()
        {
            // The assignments inside the array both set each property and register its value as a
            // child, in declaration order. Any property omitted here would stay null.
            AddChildren(new ViewModel[]
                    {
                        (OwnerName = new LabelDisplayViewModel()),
                        (LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>()),
                        (LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel()),
                        (OwnAllUnownedChannels = new LedSwitchAssignerControlViewModel()),
                        (OwnOrTakeAllChannels = new LedSwitchAssignerControlViewModel()),
                        (ReleaseAllOwnedChannels = new LedSwitchAssignerControlViewModel())
                    });
        }
    }
}
