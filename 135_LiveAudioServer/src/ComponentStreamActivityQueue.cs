/*
 * Performs the server's startup wiring in one static call, in the order written. It registers the
 * local host provider and route name generator, initialises the core components and their
 * registries, and runs the two TempestDante initialisers. It then registers the Dante MADI
 * resources builder, composes the device drivers, calls PackageInfoActivityQueue.JoinCommand and
 * sets up the rehearsal environment.
 */
namespace LiveAudioServer {
	using System.Linq;
	using PRIRORA.AudioEngineLib;
	using PRIRORA.AudioServer.IO;
	using PRIRORA.BulkIO.GenericControl;
	using PRIRORA.ConsoleIO;
	using PRIRORA.SolraLor;
	using PRIRORA.RehearseMode;
	using PRIRORA.RoutingEngine;
	using PRIRORA.TempestDante.Network;
	using PRIRORA.UtilsLib;

    static class ComponentStreamActivityQueue
	{
		internal static void PublishDeployment()
		{
			Singleton<LocalHostProviderManager>.Instance.RegisterLocalHostProvider(new CommandServiceActivityQueue());
			RouteNameGeneratorProvider.RegisterRouteNameGenerator(new RouteNameGenerator());

			CoreComponentsImporter.Initialise();
			CoreComponentsImporter.AllowedDevicesDatabase.RegisterUserMessageReporter(new UserMessageReporter());
			CoreComponentsImporter.GlobalTagsRegistry.Initialise(new GlobalTagUidFactoryGenericFunction());

			// Each argument is a lambda, so the initialiser creates the provider objects itself
			// when it invokes them, rather than receiving ready instances.
			var initialiserFactories = new PRIRORA.TempestDante.Construction.CoreComponentsInitialiserFactories(
				() => new AudioServerNetworkAdapterConfigurationProvider(),
				() => new DefaultNetworkAdapterMonitor());
			var initialiserFactories2 = new PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiserFactories(
				() => new EnvironmentConfiguration(),
				() => new DevicesBehaviourSpecifier(),
				() => new ProcessListActivityQueue());

			PRIRORA.TempestDante.Construction.CoreComponentsInitialiser.Init(initialiserFactories);
			PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiser.Init(initialiserFactories2);

			// The builder lambda reads the AudioEngine index lists only when invoked, and ToArray
			// copies each list as it is at that moment.
			DanteExpansionMadiResourcesBuilder.RegisterBuilderFunc(() => new DriveScopeActivityQueue(
				AudioEngine.DanteMadiConnectorIndices.ToArray(),
				AudioEngine.DanteLockStatusIndices.ToArray(),
				AudioEngine.DanteRedundancyStatusIndices.ToArray(),
				ConsoleSampleRateStatus.Instance,
				AudioEngine.Instance.DanteBrooklynSrcController,
				AudioEngine.Instance.DanteSampleRatePushHandler));

			// Drivers are composed only after both initialisers above have run.
			ActivatorListActivityQueue.FindStore();

			PackageInfoActivityQueue.JoinCommand();

			RehearsalEnvironment.Init(new AssistantStackActivityQueue());
		}
	}
}
