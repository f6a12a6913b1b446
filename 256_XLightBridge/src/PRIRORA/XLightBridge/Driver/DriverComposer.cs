/*
 * Wires the driver into shared registries. ComposeDriver first registers the parameter factory
 * lookups, then a driver factory bound to the singleton classification. Both targets are static
 * singleton instances, so the registrations are visible process-wide.
 */
namespace PRIRORA.XLightBridge.Driver
{
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;

    public static class DriverComposer
    {
        public static void ComposeDriver()
        {
            RegisterParameterFactoryLookups();
            RegisterDeviceDriverFactory();
        }

        private static void RegisterParameterFactoryLookups()
        {
            ParameterFactoryRepository.Instance.RegisterParameterFactoryLookups(
                new ParameterFactoryLookup[] {
                    new global::XLightBridge.Driver.DeviceParameterFactoryLookup(),
                    new global::XLightBridge.Driver.DiagnosticEventParameterFactoryLookup()
                });
        }

        private static void RegisterDeviceDriverFactory()
        {
            // Uses the same singleton classification that XLightBridgeDeviceChecker compares
            // detected devices against.
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(
                new XLightBridge.Driver.DeviceDriver.DriverFactory(
                    DeviceClassification.Instance));
        }
    }
}
