/*
 * When a Dante device is integrated, this builder takes the device's GPIO IO collection and wraps
 * it in a GpioPortDriver. That driver then registers the routable IOs with the shared
 * GpiIoRegistry instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.GpiIO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Gpio;

namespace TempestDante.IODevice.Gpio
{
   [Export(typeof(DeviceComponentBuilder))]
   sealed class GpioComponentBuilder : DeviceComponentBuilder
   {
      readonly GpiIoRegistry ioRegistry;

      GpioComponentBuilder()
      {
         ioRegistry = GpiIoRegistry.Instance;
      }

      protected override void HandleDeviceIntegrated(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
      {
         // The base class handles integration first, and only then are the GPIO IOs registered.
         base.HandleDeviceIntegrated(danteDeviceDriver);

         var deviceIOs = danteDeviceDriver.GetDeviceIOCollection(SubHostId.Gpio);
         // Devices without a GPIO IO collection return null and are skipped, so nothing is
         // registered for them.
         if(deviceIOs != null)
         {
            var portDriver = new GpioPortDriver(deviceIOs);
            portDriver.RegisterRoutableIO(ioRegistry);
         }
      }
   }
}
