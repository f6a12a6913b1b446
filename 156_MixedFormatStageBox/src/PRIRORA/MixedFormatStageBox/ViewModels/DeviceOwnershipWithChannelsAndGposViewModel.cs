/*
 * Groups the ownership controls of a device that has both channels and GPOs into one container
 * view model. Each control is created once in the constructor, kept in a property whose setter is
 * private, and added as a child of the container, so the property and the child list point at the
 * same instance. Each property carries an attribute with a string key, and UsedImplicitly marks it
 * as used through reflection rather than by direct calls. No state is shared between instances.
 */
using JetBrains.Annotations;
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    /// <summary>
    /// Carries both the channel and the GPO switch sets, which the two sibling models below each
    /// carry only one of; that is why it implements both IHasOwnershipChannels and
    /// IHasOwnershipGpos.
    /// </summary>
    public sealed class DeviceOwnershipWithChannelsAndGposViewModel : ContainerViewModel, IOwnership, IHasOwnershipChannels, IHasOwnershipGpos
    {
        [UsedImplicitly, AssignableDeviceControl("OwnerName")]
        public LabelDisplayViewModel OwnerName { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

        /// <summary>
        /// Unlike the other properties, its attribute is given a second string,
        /// LocalOwnership.Switch, after its own key.
        /// </summary>
        [UsedImplicitly, AssignableDeviceControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("OwnAllUnownedChannels")]
        public LedSwitchAssignerControlViewModel OwnAllUnownedChannels { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("OwnOrTakeAllChannels")]
        public LedSwitchAssignerControlViewModel OwnOrTakeAllChannels { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("ReleaseAllOwnedChannels")]
        public LedSwitchAssignerControlViewModel ReleaseAllOwnedChannels { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("OwnAllUnownedGpos")]
        public LedSwitchAssignerControlViewModel OwnAllUnownedGpos { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("OwnOrTakeAllGpos")]
        public LedSwitchAssignerControlViewModel OwnOrTakeAllGpos { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("ReleaseAllOwnedGpos")]
        public LedSwitchAssignerControlViewModel ReleaseAllOwnedGpos { get; private set; }

        /// <summary>
        /// Takes no arguments and reads no outside state, so every instance gets its own fresh
        /// controls.
        /// </summary>
        public DeviceOwnershipWithChannelsAndGposViewModel()
        {
            // Each array element assigns a property and also yields the new instance, so a single
            // expression creates, stores and registers each control. Children are added in
            // declaration order. A control left out of this array would leave its property null,
            // because nothing else assigns it.
            AddChildren(new ViewModel[]
                    {
                        (OwnerName = new LabelDisplayViewModel()),
                        (LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>()),
                        (LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel()),
                        (OwnAllUnownedChannels = new LedSwitchAssignerControlViewModel()),
                        (OwnOrTakeAllChannels = new LedSwitchAssignerControlViewModel()),
                        (ReleaseAllOwnedChannels = new LedSwitchAssignerControlViewModel()),
                        (OwnAllUnownedGpos = new LedSwitchAssignerControlViewModel()),
                        (OwnOrTakeAllGpos = new LedSwitchAssignerControlViewModel()),
                        (ReleaseAllOwnedGpos = new LedSwitchAssignerControlViewModel())
                    });
        }
    }
}
