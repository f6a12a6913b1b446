/*
 * Models one general-purpose input pin as a container whose only child is an LED switch control,
 * named with the Input. prefix and indexed by GpiNumber.
 */
using ZenleLin.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.ZenleLin.ViewModels
{
    [ScopeNamePrefix("Input.")]
    public class GpiVm : ContainerViewModel, IGpiVm
    {
        public GpiVm()
        {
            AddChildren(GpInput = new LedSwitchAssignerControlViewModel());
        }
        /// <summary>
        /// Set after construction; GpioRangeVm assigns the values 1 to 12.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int GpiNumber { get; set; }

        /// <summary>
        /// The control and feedback of this GPI.
        /// </summary>
        [DeviceConverterDriveConverter("State")]
        public LedSwitchAssignerControlViewModel GpInput { get; private set; }
    }
}
