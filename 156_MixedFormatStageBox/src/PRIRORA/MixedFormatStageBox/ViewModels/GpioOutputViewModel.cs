/*
 * Models one general-purpose output that has ownership. It carries a fixed label and registers two
 * children: the state switch and a GpioOutputOwnershipViewModel. The ownership object is exposed
 * only through the IOwnership interface.
 */
namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox.ViewModels.Annotations;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    /// <summary>
    ///  Defines the <see cref="GpioOutputViewModel" />
    /// </summary>
    [ScopeNamePrefix("Output.")]
    public class GpioOutputViewModel : ContainerViewModel, IGpoVm, IOwnable
    {
        /// <summary>
        /// A readonly field may be assigned inside the constructor's AddChildren argument, which is
        /// where this one gets its single instance.
        /// </summary>
        private readonly GpioOutputOwnershipViewModel ownership;
        private readonly string label;
        private int gpoNumber;

        private LedSwitchAssignerControlViewModel gpOutput;
        /// <summary>
        ///  Defines the label
        /// </summary>
        public GpioOutputViewModel(string label)
        {
            this.label = label;
            // Both the output switch and the ownership model are registered as children of this
            // output in one call.
            AddChildren(GpOutput = new LedSwitchAssignerControlViewModel(),
                ownership = new GpioOutputOwnershipViewModel());
        }

        public string Label =>label;
 
    [ScopeIndexSpecifierProperty]
        public int GpoNumber
        {
            get => gpoNumber;
            set => gpoNumber = value;
        }

        [AssignableGpioOutputControl("State")]
        public LedSwitchAssignerControlViewModel GpOutput
        {
            get => gpOutput;
            private set => gpOutput = value;
        }

        /// <summary>
        /// There is no setter, so the ownership object created in the constructor stays for the
        /// life of the output.
        /// </summary>
        [AssignableComponent("Ownership")]
        public IOwnership Ownership => ownership;
    }
}
