/*
 * ComposeDriver builds a new A16.D16 driver factory with a fresh classification and registers it
 * with the global Dante driver factory instance.
 */
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.A16_D16.Driver
{
    public static class DriverComposer
    {
        public static void ComposeDriver()
        {
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(new DeviceDriver.Factory(new DeviceClassification()));
        }
    }
}
