using ZenleLin.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using System.Linq;

namespace PRIRORA.ZenleLin.ViewModels
{
    /// <summary>
    /// Wraps a single range holding all pins, together with a control for whether GPIO hardware is
    /// fitted.
    /// </summary>
    public class GpioVm : ContainerViewModel, IGpioVm
    {
        private readonly GpioRangeVm gpioAll;

        public GpioVm()
        {
            // Fitted is added as a child before the pin range, which fixes their order among the
            // children.
            AddChildren(Fitted = new LedSwitchAssignerControlViewModel());
            AddChildren(gpioAll = new GpioRangeVm());
        }

        /// <summary>
        /// The control and feedback for the GPI and GPO pins.
        /// </summary>
        [AssignableComponent("IO")]
        public IGpioRangeVm GpioAll => gpioAll;

        /// <inheritdoc/>
        public bool HasOwnership => GpioAll.Gpos.Any(p => p is IOwnable);

        /// <summary>
        /// The control for whether a GPIO device is fitted.
        /// </summary>
        [BuilderDriveConverter("FittedGpio", "GpioFitted")]public LedSwitchAssignerControlViewModel Fitted { get; private set; }
    }
}
