/*
 * Groups the ownership controls of one general-purpose output: the owner's name label, a control
 * over OwnershipState values and a switch for local ownership. The constructor creates all three
 * and registers them as children. Each is exposed through a private-setter property whose
 * attribute name comes from nameof, so renaming a property also changes its assignment name.
 */
namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox.ViewModels.Annotations;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.TempestDante.JalveVik.Ownership;
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    ///  Defines the <see cref="GpioOutputOwnershipViewModel" />
    /// </summary>
    public sealed class GpioOutputOwnershipViewModel : ContainerViewModel, IOwnership
    {
        private LabelDisplayViewModel ownerName;

        /// <summary>
        /// Generic over OwnershipState, so it works on that enum's values rather than on a plain
        /// on/off state.
        /// </summary>
        private EnumAssignerControlViewModel<OwnershipState> localOwnership;

        private LedSwitchAssignerControlViewModel localOwnershipSwitch;

        /// <summary>
        /// Initializes a new instance of the <see cref="GpioOutputOwnershipViewModel"/> class.
        /// </summary>
        public GpioOutputOwnershipViewModel()
        {
            // All three children are created and registered here, and nothing outside the
            // constructor can replace them.
            AddChildren(OwnerName = new LabelDisplayViewModel(),
                LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(),
                LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// Gets the OwnerName
        /// </summary>
        [AssignableGpioOutputControl(nameof(OwnerName))]
        public LabelDisplayViewModel OwnerName
        {
            get => ownerName;
            private set => ownerName = value;
        }

        /// <summary>
        /// Gets the LocalOwnership
        /// </summary>
        [AssignableGpioOutputControl(nameof(LocalOwnership))]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership
        {
            get => localOwnership;
            private set => localOwnership = value;
        }

        /// <summary>
        /// Besides its own name, this switch's attribute also carries LocalOwnership.Switch.
        /// </summary>
        [AssignableGpioOutputControl(nameof(LocalOwnershipSwitch), "LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch
        {
            get => localOwnershipSwitch;
            private set => localOwnershipSwitch = value;
        }
    }
}
