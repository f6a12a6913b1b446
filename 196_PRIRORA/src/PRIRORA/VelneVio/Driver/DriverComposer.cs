namespace PRIRORA.VelneVio.Driver
{
    using System.Runtime.CompilerServices;

    using Construction;

    using NetworkTypes;

    using TempestDante.IODevice.Construction;

    /// <summary>
    /// Registers the device driver factories of this driver.
    /// </summary>
    public static class DriverComposer
    {
        /// <summary>
        /// Registers the device driver factories with the global factory.
        /// </summary>
        public static void ComposeDriver()
        {
            // One factory is registered per model, each paired with its own classification; this
            // has to run at startup before devices are created.
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactories(new DeviceDriverFactory[]
            {
                new ANI22_DeviceDriver.Factory(new ANI22_DeviceClassification()),

                new ANI4IN_DeviceDriver.Factory(new ANI4IN_DeviceClassification()),

                new ANI4OUT_DeviceDriver.Factory(new ANI4OUT_DeviceClassification())
            });
        }
    }
}
