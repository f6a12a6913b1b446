/*
 * Wires the device driver into the shared registries through the single entry point ComposeDriver.
 * It first adds the listed parameter-id enum types to the snapshot known types. It then registers
 * the reset-gain-compensation parameter factory and one factory lookup per parameter family.
 * Protocol-interpreter registration currently adds nothing. Last, it registers driver factories
 * for the A and B device variants, each with its own classification, in the global Dante driver
 * factory repository.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SB_32_24.Driver.Construction;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    /// <summary>
    /// Assembles this EvveRo device driver.
    /// </summary>
    public static class DriverComposer
    {
        public static void ComposeDriver()
        {
            // These six enum types are registered with Snapshot before any parameter factory or
            // driver factory is added.
            Snapshot.AddKnownTypes(new[]
            {
                typeof (DeviceParameterId),
                typeof (AnalogueInputParameterId),
                typeof (AnalogueOutputParameterId),
                typeof (DigitalInputParameterId),
                typeof (DigitalOutputParameterId),
                typeof (ChannelSwitchInputParameterId)
            });

            RegisterDeviceTypes();
            RegisterProtocolInterpreters();
            RegisterDeviceDriverFactories();
        }

        /// <summary>
        /// Adds device driver factories for each device type to the global device driver factory repository.
        /// </summary>
        private static void RegisterDeviceDriverFactories()
        {
            // Each factory receives a new classification instance for its variant, so the two
            // variants share no classification state.
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactories(new DeviceDriverFactory[]
            {
                new SB_32_24_A_DeviceDriver.Factory(new SB_32_24_A_DeviceClassification()),
                new global::SB_32_24.Driver.SB_32_24_B_DeviceDriver.Factory(new SB_32_24_B_DeviceClassification())
            });
        }

        private static void RegisterProtocolInterpreters()
        {
        }

        private static void RegisterDeviceTypes()
        {
            // The driver's own parameter factory and the lookups that name the factory of each
            // parameter id; nothing else registers them.
            ParameterFactoryRepository.Instance.RegisterParameterFactory(new ResetGainCompensationDeviceParameterFactory());
            // There is one lookup for each parameter-id family, with separate lookups for the
            // compensated device and compensated analogue input parameters, so each family's ids
            // map to factories independently.
            ParameterFactoryRepository.Instance.RegisterParameterFactoryLookups(
                new global::SB_32_24.Driver.DeviceParameterFactoryLookup(),
                new global::SB_32_24.Driver.CompensatedDeviceParameterFactoryLookup(),
                new global::SB_32_24.Driver.AnalogueInputParameterFactoryLookup(),
                new global::SB_32_24.Driver.CompensatedAnalogueInputParameterFactoryLookup(),
                new global::SB_32_24.Driver.AnalogueOutputParameterFactoryLookup(),
                new global::SB_32_24.Driver.DigitalInputParameterFactoryLookup(),
                new global::SB_32_24.Driver.DigitalOutputParameterFactoryLookup(),
                new global::SB_32_24.Driver.ChannelSwitchInputParameterFactoryLookup(),
                new global::SB_32_24.Driver.DanteModuleParameterFactoryLookup(),
                new global::SB_32_24.Driver.DanteModuleWithSrcParameterFactoryLookup(),
                new global::SB_32_24.Driver.DiagnosticEventParameterFactoryLookup());
        }
    }
}
