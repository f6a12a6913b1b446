/*
 * Builds the server's runtime objects at start-up through a fixed sequence of registrations and
 * initialiser calls. A local host provider and a route name generator are registered first. Then
 * the core components importer is initialised before its device database and tag registry are
 * used. Next, factory sets are built for the two TempestDante initialisers and those initialisers
 * run. A builder for Dante expansion MADI resources is registered, and finally the page
 * replacement runs and the Blacklight disconnection monitor starts.
 */
namespace LiveAudioServer
{
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.IO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.ConsoleIO;
    using PRIRORA.DanteDotNet.Network;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.Network;
    using PRIRORA.UtilsLib;
    using System.Linq;

    /// <summary>Configures the live audio server at start-up.</summary>
    internal static class LiveAudioServerConfigurator
    {
        /// <summary>
        /// Configures the program, creating internal objects that are displayed to the user, analogous to
        /// constructing a traditional console type at the time of manufacture.
        /// </summary>
        internal static void Configure()
        {
            // This is registered first, and RoutingGroupNamesProvider later reads this provider's
            // host grouping name when it is constructed.
            Singleton<LocalHostProviderManager>.Instance.RegisterLocalHostProvider(new PluginProviderOutlineAttribute());

            RouteNameGeneratorProvider.RegisterRouteNameGenerator(new RouteNameGenerator());

            // Runs before its AllowedDevicesDatabase and GlobalTagsRegistry are used on the next
            // two lines.
            CoreComponentsImporter.Initialise();

            CoreComponentsImporter.AllowedDevicesDatabase.RegisterUserMessageReporter(new UserMessageReporter());

            CoreComponentsImporter.GlobalTagsRegistry.Initialise(new GlobalTagUidFactoryGenericFunction());

            // The factories are lambdas, so each adapter configuration provider and monitor is
            // created only when the initialiser invokes it.
            var networkSystemInitialiserFactories = 
                new PRIRORA.TempestDante.Construction.CoreComponentsInitialiserFactories(() => new AudioServerNetworkAdapterConfigurationProvider(),
                                                       () => new DefaultNetworkAdapterMonitor());

            var tempestDanteSystemInitialiserFactories =
                new PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiserFactories(() => new ViewSetOutlineAttribute(),
                                                           () => new VectorServiceOutlineAttribute(),
                                                           () => new NetworkSetOutlineAttribute());

            // The network-level initialiser runs before the IO-device initialiser, in the same
            // order their factory sets were built.
            PRIRORA.TempestDante.Construction.CoreComponentsInitialiser.Init(networkSystemInitialiserFactories);
            PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiser.Init(tempestDanteSystemInitialiserFactories);

            // The lambda defers everything, so the AudioEngine index lists are copied into arrays,
            // and its controllers fetched, each time the builder is invoked rather than at
            // registration.
            DanteExpansionMadiResourcesBuilder.RegisterBuilderFunc(
                                                                   () =>
                                                                   new MenuManagerOutlineAttribute(
                                                                                                                      AudioEngine.DanteMadiConnectorIndices.ToArray(),
                                                                                                                      AudioEngine.DanteLockStatusIndices.ToArray(),
                                                                                                                      AudioEngine.DanteRedundancyStatusIndices.ToArray(),
                                                                                                                      ConsoleSampleRateStatus.Instance,
                                                                                                                      AudioEngine.Instance.DanteBrooklynSrcController,
                                                                                                                      AudioEngine.Instance
                                                                                                                                 .DanteSampleRatePushHandler));

            DatabaseSerializerOutlineAttribute.ReplacePage();
            // Runs last, so its event subscriptions are made only after every other start-up step
            // above has completed.
            BlacklightDeviceDisconnectionMonitor.Initialise();
        }
    }
}
