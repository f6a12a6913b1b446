/*
 * Registers one driver factory for each of four device models with the global Dante driver factory
 * singleton. Each factory is built around its model's classification object and creates drivers of
 * one type.
 */
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    public static class DriverComposer
    {
        public static void ComposeDriver()
        {
            // All four factories are passed in a single registration call.
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactories(new AD4D_DeviceDriver.FactoryClass(new AD4D_DeviceClassification()),
                                                                                   new AD4Q_DeviceDriver.FactoryClass(new AD4Q_DeviceClassification()),
                                                                                   new ULXD4D_DeviceDriver.ContextSetDriveConverter(new ULXD4D_DeviceClassification()),
                                                                                   new ULXD4Q_DeviceDriver.EditorTokenDriveConverter(new ULXD4Q_DeviceClassification()));
        }
    }
}
