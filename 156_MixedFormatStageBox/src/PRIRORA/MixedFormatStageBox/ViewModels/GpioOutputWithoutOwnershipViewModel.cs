/*
 * Models one general-purpose output without ownership. It holds a fixed label and a single state
 * switch registered as its child, and GpioRangeViewModel creates it when outputs are configured
 * without ownership.
 */
namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox.ViewModels.Annotations;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    /// <summary>
    ///  Defines the <see cref="GpioOutputWithoutOwnershipViewModel" />
    /// </summary>
    [ScopeNamePrefix("Output.")]
    public class GpioOutputWithoutOwnershipViewModel : ContainerViewModel, IGpoVm
    {
        private readonly string label;
        private int gpoNumber;

        private LedSwitchAssignerControlViewModel gpOutput;  

        public GpioOutputWithoutOwnershipViewModel(string label)
        {
            this.label = label;
            AddChildren(GpOutput = new LedSwitchAssignerControlViewModel());
        }

        public string Label => label;

        /// <summary>
        /// Assigned by the creator after construction. In GpioRangeViewModel it runs from 1 to the
        /// output count.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int GpoNumber
        {
            get => gpoNumber;
            set => gpoNumber = value;
        }

        /// <summary>
        /// This uses a different attribute from GpioOutputViewModel's state switch, so this output
        /// type's switch is annotated separately.
        /// </summary>
        [AssignableGpioOutputWithoutOwnershipControl("State")]
        public LedSwitchAssignerControlViewModel GpOutput
        {
            get => gpOutput;
            private set => gpOutput = value;
        }
    }
}
