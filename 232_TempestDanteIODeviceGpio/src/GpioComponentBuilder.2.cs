/*
 * When a Dante device is integrated, this looks up the device's GPIO sub-host I/O collection. If
 * one exists, it builds a GpioPortDriver and registers the routable ports in the shared GPI/IO
 * registry.
 */
using System.ComponentModel.Composition;
using PRIRORA.GpiIO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Gpio;

namespace TempestDante.IODevice.Gpio
{
  [Export(typeof (DeviceComponentBuilder))]
  internal sealed class GpioComponentBuilder : DeviceComponentBuilder
  {
    /// <summary>
    /// Captured once from the singleton, so ports from every integrated device land in the same
    /// registry.
    /// </summary>
    private readonly GpiIoRegistry registry;

    private GpioComponentBuilder()
    {
      registry = GpiIoRegistry.Instance;
    }

    protected override void HandleDeviceIntegrated(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
    {
      base.HandleDeviceIntegrated(danteDeviceDriver);
      var deviceIoCollection = danteDeviceDriver.GetDeviceIOCollection(SubHostId.HOST_GPIO);
      // Devices without a GPIO sub-host yield null and are skipped, so no port driver is created
      // for them.
      if (deviceIoCollection != null)
        new GpioPortDriver(deviceIoCollection).RegisterRoutableIO(registry);
    }
  }
}
