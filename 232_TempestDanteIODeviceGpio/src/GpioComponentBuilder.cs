/*
 * Plugs GPIO support into Dante device integration. The builder is exported through MEF as a
 * DeviceComponentBuilder. When a device is integrated, it looks up that device's GPIO sub-device
 * IO collection and wraps it in a GpioPortDriver, which registers its routable IO with the shared
 * GpiIoRegistry instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.GpiIO;
using PRIRORA.TempestDante.IODevice.Construction;

namespace TempestDante.IODevice.Gpio
{
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class GpioComponentBuilder : DeviceComponentBuilder
    {
        #region Private Fields

        private readonly GpiIoRegistry gpiIoRegistry;

        #endregion

        #region Constructors and Destructor

        private GpioComponentBuilder()
        {
            gpiIoRegistry = GpiIoRegistry.Instance;
        }

        #endregion

        #region DeviceComponentBuilder Overrides

        protected override void HandleDeviceIntegrated(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);

            // add support for GPIO
            DeviceIOCollection gpiIoCollection = danteDeviceDriver.GetDeviceIOCollection(PRIRORA.TempestDante.IODevice.SubHostId.GpioSubDevice);

            // Devices without a GPIO sub-device yield null here and get no GPIO registration.
            if(gpiIoCollection != null)
            {
                new PRIRORA.TempestDante.IODevice.Gpio.GpioPortDriver(gpiIoCollection).RegisterRoutableIO(gpiIoRegistry);
            }
        }

        #endregion
    }
}
