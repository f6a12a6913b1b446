/*
 * Hooks GPIO ports into routing when a Dante device is integrated: after the base builder handles
 * the device, the port's IO collection is wrapped in a GpioPortDriver, which registers its
 * routable IO with the shared GpiIoRegistry instance captured at construction.
 */
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Gpio;
using System.ComponentModel.Composition;
using PRIRORA.GpiIO;


namespace TempestDante.IODevice.Gpio
{
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class GpioComponentBuilder : DeviceComponentBuilder
    {
        private readonly GpiIoRegistry registry;
        private GpioComponentBuilder()
        {
            registry = GpiIoRegistry.Instance;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);

            // Devices with no GPIO port collection, or whose collection is not a
            // DeviceIOCollection, are skipped and register nothing.
            if (danteDeviceDriver.GetDeviceIOCollection(SubHostId.GpioPort) is DeviceIOCollection gpioPort)
            {
                new GpioPortDriver(gpioPort).RegisterRoutableIO(registry);
            }
        }
    }
}
