/*
 * Builds GPIO port drivers for Dante devices as they are integrated, and registers their routable
 * IO with the shared GPI IO registry singleton captured at construction.
 */
using PRIRORA.UtilsLib;

using PRIRORA.GpiIO;

using PRIRORA.NetworkTypes.GpioLib;

using PRIRORA.TempestDante.IODevice.Construction;

namespace TempestDante.IODevice.Gpio
{
    [System.ComponentModel.Composition.Export(typeof(DeviceComponentBuilder))]
    internal sealed class GpioPortComponentBuilder : DeviceComponentBuilder
    {
        private GpioPortComponentBuilder() { gpiIoRegistry = GpiIoRegistry.Instance; }
        protected override void HandleDeviceIntegrated(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);

			PRIRORA.IODevice.DeviceIOCollection deviceIOCollection = danteDeviceDriver.GetDeviceIOCollection(PRIRORA.TempestDante.IODevice.SubHostId.RemoteControl);

			// Devices without a remote control IO collection get no GPIO driver; the new driver
			// itself is not kept, only its registration with the registry.
			if (deviceIOCollection != null)
                new PRIRORA.TempestDante.IODevice.Gpio.GpioPortDriver(deviceIOCollection).RegisterRoutableIO(gpiIoRegistry);
        }

        private readonly GpiIoRegistry gpiIoRegistry;
    }
}
