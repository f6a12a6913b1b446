/*
 * Registers the stage box driver with the shared framework registries: the snapshot parameter id
 * types, the reset gain compensation parameter factory, the parameter factory lookups and the four
 * device driver factories. ComposeDriver is the single entry point and runs these steps in a fixed
 * order. The configure methods are private, keep no fields of their own and each writes only to a
 * global singleton.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;

using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    public static class DriverComposer
    {
        /// <summary>
        /// Static with no guard, so each call repeats every registration.
        /// </summary>
        public static void ComposeDriver()
        {
            // Adds the device, analogue input, analogue output and GPI output parameter id types
            // to Snapshot's known types.
            Snapshot.AddKnownTypes(typeof(DeviceParameterId),
                typeof(AnalogueInputParameterId),
                typeof(AnalogueOutputParameterId),
                typeof(GpiOutputParameterId));

            ConfigureGainCompensationData();

            ConfigureEnumeratedParameterHandling();

            ConfigureData();
        }

        static void ConfigureGainCompensationData()
        {
            // The reset gain compensation parameters of the analogue inputs are built by this
            // part's own factory, which the parameter builder finds only once it is registered.
            ParameterFactoryRepository.Instance.RegisterParameterFactory(new ResetGainCompensationDeviceParameterFactory());
        }

        static void ConfigureEnumeratedParameterHandling()
        {
            // Tells the parameter builder which factory builds each parameter of the driver's id
            // types; nothing else registers these lookups.
            ParameterFactoryRepository.Instance.RegisterParameterFactoryLookups(
                new DeviceParameterFactoryLookup(),
                new CompensatedDeviceParameterFactoryLookup(),
                new AnalogueInputParameterFactoryLookup(),
                new CompensatedAudioInputChannelParameterFactoryLookup(),
                new AnalogueOutputParameterFactoryLookup(),
                new GpiInputParameterFactoryLookup(),
                new GpiOutputParameterFactoryLookup(),
                new DiagnosticEventParameterFactoryLookup());
        }

        static void ConfigureData()
        {
            // Each driver factory is paired with its own classification. The eight-in-out and
            // sixteen-in models each come in uncompensated and compensated forms, which gives four
            // factories.
            GlobalDanteDeviceDriversFactory.Instance
                .RegisterDeviceDriverFactories(
                    new UncompensatedEightInOutDeviceDriver.Factory(
                        new UncompensatedEightInOutClassification()),
                    new CompensatedEightInOutDeviceDriver.Factory(
                        new CompensatedEightInOutClassification()),
                    new UncompensatedSixteenInDeviceDriver.Factory(
                        new UncompensatedSixteenInClassification()),
                    new CompensatedSixteenInDeviceDriver.Factory(
                        new CompensatedSixteenInClassification()));
        }
    }
}
