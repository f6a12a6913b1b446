/*
 * Groups the ownership controls of a device that has GPOs but no channel switches into one
 * container view model. Each control is built once in the constructor, stored in a property with a
 * private setter, and added as a child in the same expression, so the property and the child list
 * share one instance. The attributes tag each property with a string key.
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
    public sealed class DeviceOwnershipWithGposViewModel : ContainerViewModel, IOwnership, IHasOwnershipGpos
    {
        [UsedImplicitly, AssignableDeviceControl("OwnerName")]
        public LabelDisplayViewModel OwnerName { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

        /// <summary>
        /// This attribute alone takes a second string, LocalOwnership.Switch, after the key.
        /// </summary>
        [UsedImplicitly, AssignableDeviceControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("OwnAllUnownedGpos")]
        public LedSwitchAssignerControlViewModel OwnAllUnownedGpos { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("OwnOrTakeAllGpos")]
        public LedSwitchAssignerControlViewModel OwnOrTakeAllGpos { get; private set; }

        [UsedImplicitly, AssignableDeviceControl("ReleaseAllOwnedGpos")]
        public LedSwitchAssignerControlViewModel ReleaseAllOwnedGpos { get; private set; }

        public DeviceOwnershipWithGposViewModel()
        {
            // Every element assigns its property and also registers the same object as a child, in
            // declaration order. Dropping an element would leave that property null.
            AddChildren(new ViewModel[]
                    {
                        (OwnerName = new LabelDisplayViewModel()),
                        (LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>()),
                        (LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel()),
                        (OwnAllUnownedGpos = new LedSwitchAssignerControlViewModel()),
                        (OwnOrTakeAllGpos = new LedSwitchAssignerControlViewModel()),
                        (ReleaseAllOwnedGpos = new LedSwitchAssignerControlViewModel())
                    });
        }
    }
}
