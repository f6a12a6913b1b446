using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.ZenleLin.Driver
{
    /// <summary>
    /// Functions for set up and composition of driver functionality.
    /// </summary>
    public static class DriverComposer
    {
        /// <summary>
        /// Registers the parameter factory lookups of the ZenleLin parameter ids and the factories of
        /// the ZenleLin and ZenleLin SRC drivers.
        /// </summary>
        public static void ComposeDriver()
        {
            ParameterFactoryRepository.Instance.RegisterParameterFactoryLookups(
                new DeviceParameterFactoryLookup(),
                new GpiInputParameterFactoryLookup(),
                new GpiOutputParameterFactoryLookup(),
                new DiagnosticEventParameterFactoryLookup());

            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactories(
                new ZenleLinDeviceDriverFactory(new ZenleLinDeviceClassification()),
                new ZenleLinSrcDeviceDriverFactory(new ZenleLinSrcDeviceClassification()));
        }
    }
}
