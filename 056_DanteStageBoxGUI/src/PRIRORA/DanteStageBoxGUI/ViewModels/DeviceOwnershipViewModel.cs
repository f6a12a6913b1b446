/*
 * Holds the ownership controls for a whole stage box: an owner-name label, a local-ownership state
 * with its switch, and own, own-or-take and release actions for channels and for GPOs. The
 * constructor creates every control and registers each as a child in a single call, and the
 * attributes publish them to the assigner under literal names.
 */
namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    #region

    using global::DanteStageBoxGUI.ViewModels;

    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
    using PRIRORA.TempestDante.JalveVik.Ownership;
    using PRIRORA.UIFramework.Assigner;

    #endregion

    public sealed class DeviceOwnershipViewModel : ContainerViewModel, IOwnership, IHasOwnershipChannels, IHasOwnershipGpos
    {
        public DeviceOwnershipViewModel()
        {
            // Each property is assigned inside the argument list, so the child registered is the
            // same instance the property returns.
            this.AddChildren(
                this.OwnerName = new LabelDisplayViewModel(),
                this.LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
                this.LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel(),
                this.OwnAllUnownedChannels = new LedSwitchAssignerControlViewModel(),
                this.OwnOrTakeAllChannels = new LedSwitchAssignerControlViewModel(),
                this.ReleaseAllOwnedChannels = new LedSwitchAssignerControlViewModel(),
                this.OwnAllUnownedGpos = new LedSwitchAssignerControlViewModel(),
                this.OwnOrTakeAllGpos = new LedSwitchAssignerControlViewModel(),
                this.ReleaseAllOwnedGpos = new LedSwitchAssignerControlViewModel());
        }

        [AssignableStageBoxDeviceControl("OwnerName")]
        public LabelDisplayViewModel OwnerName { get; private set; }

        [AssignableStageBoxDeviceControl("LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

        /// <summary>
        /// This control is published under a second name as well as its own.
        /// </summary>
        [AssignableStageBoxDeviceControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }

        /// <summary>
        /// The three channel actions and the three GPO actions below form matching sets, differing
        /// only in whether they target channels or GPOs.
        /// </summary>
        [AssignableStageBoxDeviceControl("OwnAllUnownedChannels")]
        public LedSwitchAssignerControlViewModel OwnAllUnownedChannels { get; private set; }

        [AssignableStageBoxDeviceControl("OwnOrTakeAllChannels")]
        public LedSwitchAssignerControlViewModel OwnOrTakeAllChannels { get; private set; }

        [AssignableStageBoxDeviceControl("ReleaseAllOwnedChannels")]
        public LedSwitchAssignerControlViewModel ReleaseAllOwnedChannels { get; private set; }

        /// <summary>
        /// Names here are string literals, so renaming a property leaves its assigner name
        /// unchanged.
        /// </summary>
        [AssignableStageBoxDeviceControl("OwnAllUnownedGpos")]
        public LedSwitchAssignerControlViewModel OwnAllUnownedGpos { get; private set; }

        [AssignableStageBoxDeviceControl("OwnOrTakeAllGpos")]
        public LedSwitchAssignerControlViewModel OwnOrTakeAllGpos { get; private set; }

        [AssignableStageBoxDeviceControl("ReleaseAllOwnedGpos")]
        public LedSwitchAssignerControlViewModel ReleaseAllOwnedGpos { get; private set; }
    }
}
