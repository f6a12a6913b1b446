/*
 * Runs the server's one-time startup wiring in a fixed sequence. It registers the local host
 * provider, route name generator, user message reporter and global tag UID factory. It then
 * initialises the core Dante and Dante IO device components from factory delegates and registers a
 * builder for Dante expansion MADI resources. Last, it composes the device drivers, runs
 * ProjectEventArgsDriveConverter.DisposeGroup and sets up the rehearsal environment.
 * CoreComponentsImporter.Initialise is called before its AllowedDevicesDatabase and
 * GlobalTagsRegistry are used.
 */
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.RehearseMode;
using PRIRORA.TempestDante.Network;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.AudioServer.IO;


namespace LiveAudioServer
{
    internal static class BuilderTypeDriveConverter
    {
        internal static void OrderResource()
        {
            Singleton<LocalHostProviderManager>.Instance.RegisterLocalHostProvider(new FileAttributeDriveConverter());
            PRIRORA.RoutingEngine.RouteNameGeneratorProvider.RegisterRouteNameGenerator(new RouteNameGenerator());
            CoreComponentsImporter.Initialise();
            CoreComponentsImporter.AllowedDevicesDatabase.RegisterUserMessageReporter(new UserMessageReporter());
            CoreComponentsImporter.GlobalTagsRegistry.Initialise(new GlobalTagUidFactoryGenericFunction());
            // The factories are lambdas, so the adapter configuration provider and monitor are
            // created only when the initialiser invokes them, not here.
            PRIRORA.TempestDante.Construction.CoreComponentsInitialiserFactories argument = new PRIRORA.TempestDante.Construction.CoreComponentsInitialiserFactories(() => new AudioServerNetworkAdapterConfigurationProvider(), () => new DefaultNetworkAdapterMonitor());
            PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiserFactories coreComponentsInitialiserFactories = new PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiserFactories(() => new TeltanexProviderDriveConverter(), () => new OutlineConverterDriveConverter(), () => new TemplateCollectionDriveConverter());
            PRIRORA.TempestDante.Construction.CoreComponentsInitialiser.Init(argument);
            PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiser.Init(coreComponentsInitialiserFactories);
            // The index collections are copied with ToArray each time the builder runs, so every
            // built instance sees AudioEngine's values at build time rather than at registration.
            DanteExpansionMadiResourcesBuilder.RegisterBuilderFunc(() => new MenuContextDriveConverter(AudioEngine.DanteMadiConnectorIndices.ToArray(), AudioEngine.DanteLockStatusIndices.ToArray(), AudioEngine.DanteRedundancyStatusIndices.ToArray(), ConsoleSampleRateStatus.Instance, AudioEngine.Instance.DanteBrooklynSrcController, AudioEngine.Instance.DanteSampleRatePushHandler));
            // Composes every live Dante device driver family listed in
            // ContextSerializerDriveConverter.
            ContextSerializerDriveConverter.AddCommand();
            ProjectEventArgsDriveConverter.DisposeGroup();
            RehearsalEnvironment.Init(new LineListDriveConverter());
        }
    }
}
