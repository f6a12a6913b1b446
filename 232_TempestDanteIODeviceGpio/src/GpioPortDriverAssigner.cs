/*
 * Attaches GPIO routing to each Dante device once it is integrated. The exported builder keeps the
 * GpiIoRegistry singleton. On integration it wraps the device's Readers I/O collection in a
 * GpioPortDriver and registers that driver's routable I/O with the registry.
 */
using System.ComponentModel.Composition;

using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Gpio;

namespace TempestDante.IODevice.Gpio
{
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class GpioPortDriverAssigner : DeviceComponentBuilder
    {
        private readonly GpiIoRegistry registry;

        private GpioPortDriverAssigner()
        {
            registry = GpiIoRegistry.Instance;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver deviceDriver)
        {
            base.HandleDeviceIntegrated(deviceDriver);


            DeviceIOCollection collection = deviceDriver.GetDeviceIOCollection
                (SubHostId.Readers);

            //add the GPIO tolls
            if (collection != null)
            {
                var gpioDriver = new GpioPortDriver(collection);
                gpioDriver.RegisterRoutableIO(registry);
            }
        }
    }
}
