/*
 * Connects Dante devices that have a GPIO sub-host to the Gpi routing registry. For each newly
 * integrated device driver, it asks for the Gpio DeviceIO collection. If one exists, it wraps it
 * in a GpioPortDriver and registers that driver's routable IOs with the shared GpiIoRegistry.
 */
#region

using System.ComponentModel.Composition;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Gpio;

#endregion

namespace TempestDante.IODevice.Gpio
{
    /// <summary>
    ///     This class defines a builder for constructing Gpi io components from a DanteDeviceDriver
    /// </summary>
    [Export(typeof (DeviceComponentBuilder))]
    internal sealed class GpioDeviceComponentBuilder : DeviceComponentBuilder
    {
        private readonly GpiIoRegistry _netGpiRegistry;

        #region Construction

        private GpioDeviceComponentBuilder()
        {
            // The registry singleton is captured once here and reused for every integrated device.
            _netGpiRegistry = GpiIoRegistry.Instance;
        }

        #endregion

        #region IDeviceControlBuilder implementation

        /// <summary>
        ///     Handles a newly integrated Dante device driver
        /// </summary>
        /// <param name="danteDeviceDriver"></param>
        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);

            // A null result means the device has no GPIO sub-host, so no port driver is created
            // and nothing is registered.
            var deviceIO = danteDeviceDriver.GetDeviceIOCollection(SubHostId.Gpio);
            if (deviceIO != null)
            {
                var driver = new GpioPortDriver(deviceIO);
                driver.RegisterRoutableIO(_netGpiRegistry);
            }
        }

        #endregion
    }
}
