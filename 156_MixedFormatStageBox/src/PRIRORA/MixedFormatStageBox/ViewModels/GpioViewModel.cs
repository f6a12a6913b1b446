/*
 * Groups a device's GPIO into one assignable range plus Lock and Fitted LED switches, and reports
 * whether any output in the range supports ownership.
 */
using PRIRORA.MixedFormatStageBox.ViewModels.Annotations;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using System;
using System.Linq;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    public class GpioViewModel : ContainerViewModel, IGpioVm
    {
        public GpioViewModel(ushort gpioInputCount = 0, ushort gpioOutputCount = 0,
            bool gpioOutputsHaveOwnership = true, Func<int, bool, string> gpioLabeller = null)
        {
            // The input and output counts, the ownership flag and the labeller all go to the
            // range; with the defaults it holds no inputs or outputs.
            var gpioAll = new GpioRangeViewModel(gpioInputCount, gpioOutputCount, gpioOutputsHaveOwnership, gpioLabeller);
            GpioAll = gpioAll;
            // The concrete-typed local is what is registered as a child, while the property
            // exposes only the interface.
            AddChildren(
                gpioAll,
                Lock = new LedSwitchAssignerControlViewModel { BoolLedState = false },
                Fitted = new LedSwitchAssignerControlViewModel { BoolLedState = true }
            );
        }

        /// <summary>
        /// Exposes the range as an assignable component named "IO".
        /// </summary>
        [AssignableComponent("IO")]
        public IGpioRangeVm GpioAll { get; }

        /// <summary>
        /// Re-evaluated on every read by scanning the outputs for IOwnable; false when the range
        /// has no outputs.
        /// </summary>
        public bool HasOwnership => GpioAll.Gpos.Any(gpo => gpo is IOwnable);
        public LedSwitchAssignerControlViewModel Lock { get; private set; }
        public LedSwitchAssignerControlViewModel Fitted { get; private set; }
    }
}
