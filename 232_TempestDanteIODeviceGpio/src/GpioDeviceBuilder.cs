/*
 * Builds GPIO routable IO for a Dante device once it is integrated. The composition container
 * supplies the GPI registry through the private constructor. The integration handler then runs the
 * base handling first, wraps the host's IO collection in a port driver, and has that driver
 * register its IO with the stored registry.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Config;
using PRIRORA.UtilsLib;
using PRIRORA.GpiIO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Streaming;

namespace TempestDante.IODevice.Gpio
{
    /// <summary>
    /// GPI Device Builder component is taking responsibility to build GPI Device after its detection.
    /// </summary>
    [Export(typeof(DeviceComponentBuilder))]
    internal sealed class GpioDeviceBuilder : DeviceComponentBuilder
    {
        private readonly GpiIORegistry gpiRegistry;

        [ImportingConstructor]
        private GpioDeviceBuilder(GpiIORegistry registry)
        {
            gpiRegistry = registry;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);

            var channel = danteDeviceDriver.GetDeviceIOCollection(SubHostId.Host);

            // Devices with no host IO collection are skipped, so nothing is registered with the
            // registry for them.
            if (channel != null)
                new PRIRORA.TempestDante.IODevice.Gpio.GpioPortDriver(channel).RegisterRoutableIO(gpiRegistry);
        }
    }
}
