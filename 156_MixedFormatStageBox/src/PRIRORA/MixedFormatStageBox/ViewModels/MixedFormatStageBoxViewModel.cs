/*
 * Adds a device-level Reset switch to the Dante device view model, as a shared base for this
 * device's view models.
 */
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    public abstract class MixedFormatStageBoxViewModel : DanteDeviceViewModel, IResettable
    {
        protected MixedFormatStageBoxViewModel()
        {
            AddChildren(
                Reset = new LedSwitchAssignerControlViewModel()
            );
        }

        /// <summary>
        /// Registered under function "MixedFormatStageBox.Device.DeviceReset".
        /// </summary>
        [AssignableDeviceControl("DeviceReset", "DeviceReset")]
        public LedSwitchAssignerControlViewModel Reset { get; private set; }
    }
}
