using PRIRORA.ZenleLin.ViewModels.Annotations;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ZenleLin.ViewModels
{
    /// <summary>
    /// One instance per output, exposing the owner label, the ownership state and a switch with its
    /// LED.
    /// </summary>
    public sealed class GpoOwnershipViewModel : ContainerViewModel, IOwnership
    {
        public GpoOwnershipViewModel()
        {
            // The three controls are added in a fixed order: label, then state, then switch.
            AddChildren(OwnerName = new LabelDisplayViewModel());
            // The state uses the OwnershipState enum, so the values it can take follow that type.
            AddChildren(LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>());
            // Per its summary, the LED lights when ownership is fully taken and flashes when this
            // device owns the output but another device also owns it.
            AddChildren(LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// The owner of this device.
        /// </summary>
        [AssignableGpioOutputControl("OwnerName")]
        public LabelDisplayViewModel OwnerName { get; private set; }

        /// <summary>
        /// Takes, or releases, the ownership of a gpo.
        /// </summary>
        [AssignableGpioOutputControl("LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

        /// <summary>
        /// Illuminates when local ownership of this gpo is fully taken.
        /// <para>Flashes when this device has ownership, but is owned by another device.</para>
        /// </summary>
        [AssignableGpioOutputControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }
    }
}
