/*
 * Models one general-purpose input. It has a fixed label and a single state switch registered as
 * its only child here. GpiNumber is set by the creator, and in GpioRangeViewModel it counts from
 * 1.
 */
namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    using PRIRORA.MixedFormatStageBox.ViewModels.Annotations;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    [ScopeNamePrefix("Input.")]
    public class GpioInputViewModel : ContainerViewModel, IGpiVm
    {
        private readonly string label;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="label"></param>
        public GpioInputViewModel(string label)
        {
            // The label is stored unchanged. It is null when GpioRangeViewModel is given no
            // labeller, because the labeller call there uses a null-conditional invoke.
            this.label = label;
            AddChildren(GpInput = new LedSwitchAssignerControlViewModel());
        }

        public string Label => label;


        private int gpiNumber;

        private LedSwitchAssignerControlViewModel gpInput;

        [ScopeIndexSpecifierProperty]
        public int GpiNumber
        {
            get => gpiNumber;
            set => gpiNumber = value;
        }

        /// <summary>
        /// The assignment name is State rather than the property name GpInput.
        /// </summary>
        [AssignableGpioInputControl("State")]
        public LedSwitchAssignerControlViewModel GpInput
        {
            get => gpInput;
            private set => gpInput = value;
        }
    }
}
