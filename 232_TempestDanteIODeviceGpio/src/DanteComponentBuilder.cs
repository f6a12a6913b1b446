/*
 * Exported through MEF as a device component builder, it connects a newly integrated Dante
 * device's GPIO inputs and outputs to the shared GPI routing registry. When integration is
 * signalled, it runs the base handling, fetches the device's GPIO sub-host collection, wraps it in
 * a port driver and registers that driver's sources and destinations.
 */
using System.ComponentModel.Composition;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Gpio;

namespace TempestDante.IODevice.Gpio
{
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class DanteComponentBuilder : DeviceComponentBuilder
    {
        private readonly GpiIoRegistry gpiIoRegistry;

        // ReSharper disable UnusedMember.Local
        // ReSharper restore UnusedMember.Local
        private DanteComponentBuilder()
        {
            gpiIoRegistry = GpiIoRegistry.Instance;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);

            var deviceIOCollection = danteDeviceDriver.GetDeviceIOCollection(SubHostId.Gpio);

            // A device with no GPIO sub-host yields null here, so no port driver is built and
            // nothing is registered.
            if(deviceIOCollection == null)
                return;

            var gpioPortDriver = new GpioPortDriver(deviceIOCollection);
            gpioPortDriver.RegisterRoutableIO(gpiIoRegistry);
        }
    }
}
