/*
 * Registers the B16/12 driver with shared registries through one entry point, ComposeDriver. It
 * first adds the driver's parameter id enums as known snapshot types. It then registers a
 * parameter factory and the per-id factory lookups with the parameter factory repository. Last, it
 * registers the factories for the two device variants with the global Dante driver factory. All of
 * these are process-wide singletons, so the registrations exist only after ComposeDriver has run.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SB_16_12.Driver.Construction;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_16_12.Driver
{
    /// <summary>
    /// Registers the snapshot parameter types and the device driver factories of the B16/12.
    /// </summary>
    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Generated.")]
    public static class DriverComposer
    {
        /// <summary>
        /// Composes the device drivers.
        /// </summary>
        public static void ComposeDriver()
        {
            // The six parameter id enums, covering the device and each channel kind, are keyed
            // into snapshots, such as the digital channels' ISnapshottable ids, so they are added
            // as known snapshot types before anything else.
            Snapshot.AddKnownTypes(typeof(DeviceParameterId), typeof(AnalogueInputParameterId),
                typeof(AnalogueOutputParameterId), typeof(DigitalInputParameterId), typeof(DigitalOutputParameterId),
                typeof(ChannelSwitchInputParameterId));
            ComposeDevices();
            ComposeComponents();
            RegisterDeviceDriverFactories();
        }

        /// <summary>
        /// Has no body, so this step of ComposeDriver registers nothing.
        /// </summary>
        private static void ComposeDevices()
        {
        }

        private static void ComposeComponents()
        {
            // The driver's own parameter factory and the lookups that name the factory of each
            // parameter id; nothing else registers them.
            ParameterFactoryRepository.Instance.RegisterParameterFactory(new ResetGainCompensationDeviceParameterFactory());
            // Eleven lookups cover device, analogue, digital, channel switch, Dante module and
            // diagnostic event parameters; the compensated variants are registered alongside the
            // plain ones.
            ParameterFactoryRepository.Instance.RegisterParameterFactoryLookups(
                new global::SB_16_12.Driver.DeviceParameterFactoryLookup(),
                new global::SB_16_12.Driver.CompensatedDeviceParameterFactories(),
                new global::SB_16_12.Driver.AnalogueInputParameterFactoryLookup(),
                new global::SB_16_12.Driver.CompensatedAnalogueInputParameterFactoryLookup(),
                new global::SB_16_12.Driver.AnalogueOutputParameterFactoryLookup(),
                new global::SB_16_12.Driver.DigitalInputParameterFactories(),
                new global::SB_16_12.Driver.DigitalOutputParameterFactories(),
                new global::SB_16_12.Driver.ChannelSwitchInputParameterFactoryLookup(),
                new global::SB_16_12.Driver.DanteModuleParameterFactories(),
                new global::SB_16_12.Driver.DanteModuleWithSrcParameterFactoryLookup(),
                new global::SB_16_12.Driver.DiagnosticEventParameterFactoryLookup());
        }

        private static void RegisterDeviceDriverFactories()
        {
            // Each factory is built with the classification object of its own variant, A or B.
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactories(
                new global::SB_16_12.Driver.SB_16_12_A_DeviceDriver.Factory(new SB_16_12_A_DeviceClassification()),
                new global::SB_16_12.Driver.SB_16_12_B_DeviceDriver.Factory(new SB_16_12_B_DeviceClassification()));
        }
    }
}
