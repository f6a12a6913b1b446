/*
 * Builds and registers the per-pin drivers for one device's GPIO collection. The constructor wraps
 * every input in an InputDriver and every output in an OutputDriver. RegisterRoutableIO then
 * registers the inputs as sources and the outputs as destinations in the GPI registry, keying each
 * driver by its network IO.
 */
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Gpio;

namespace PRIRORA.TempestDante.IODevice.Gpio
{
    public sealed class GpioPortDriver
    {
        private readonly InputDriver[] inputDrivers;
        private readonly OutputDriver[] outputDrivers;

        private static InputDriver[] CreateInputDrivers(DeviceIOCollection deviceIOCollection)
        {
            PriroraAssert.Assert(deviceIOCollection != null, "deviceIOCollection != null");

            var inputs = deviceIOCollection.Inputs.ToArray();

            // An empty input list yields null rather than an empty array, and RegisterRoutableIO
            // checks for that null.
            return inputs.Length == 0
                ? null
                : inputs.Select(i => new InputDriver(i)).ToArray();
        }

        private static OutputDriver[] CreateOutputDrivers(DeviceIOCollection deviceIOCollection)
        {
            PriroraAssert.Assert(deviceIOCollection != null, "deviceIOCollection != null");

            var outputs = deviceIOCollection.Outputs.ToArray();

            // Same rule as for inputs: no outputs gives null.
            return outputs.Length == 0
                ? null
                : outputs.Select(o => new OutputDriver(o)).ToArray();
        }

        public GpioPortDriver(DeviceIOCollection deviceIOCollection)
        {
            PriroraAssert.Assert(deviceIOCollection != null, "deviceIOCollection != null");

            inputDrivers = CreateInputDrivers(deviceIOCollection);
            outputDrivers = CreateOutputDrivers(deviceIOCollection);
        }

        public void RegisterRoutableIO(GpiIoRegistry gpiIoRegistry)
        {
            PriroraAssert.Assert(gpiIoRegistry != null, "gpiIoRegistry != null");

            // Null means the device had no inputs, so there is nothing to register.
            if(inputDrivers != null)
            {
                // Each driver is registered under its own NetIO, the same object that supplies the
                // driver's Index.
                foreach(var driver in inputDrivers)
                    gpiIoRegistry.Sources.Register(driver, driver.DeviceIO.NetIO);
            }

            if(outputDrivers != null)
            {
                foreach(var driver in outputDrivers)
                    gpiIoRegistry.Dests.Register(driver, driver.DeviceIO.NetIO);
            }
        }
    }
}
