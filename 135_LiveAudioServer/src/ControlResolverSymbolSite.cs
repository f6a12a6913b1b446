/*
 * Performs the server's start-up wiring in a fixed order. It registers the local host provider and
 * route name generator, then initialises the core component importer and its device database and
 * tags registry. Next it sets up the two TempestDante initialisers from factory delegates and
 * registers a builder for Dante expansion MADI resources. It finishes with
 * LineProviderSymbolSite.SaveStream and starting the Blacklight disconnection monitor.
 */
using System.Linq;

using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.IO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.Network;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal static class ControlResolverSymbolSite
    {
        internal static void TogglePlugin()
        {
            Singleton<LocalHostProviderManager>.Instance.RegisterLocalHostProvider(new DriveFactorySymbolSite());
            RouteNameGeneratorProvider.RegisterRouteNameGenerator(new PRIRORA.ConsoleIO.RouteNameGenerator());

            // Must run before AllowedDevicesDatabase and GlobalTagsRegistry are used on the
            // following lines.
            CoreComponentsImporter.Initialise();
            CoreComponentsImporter.AllowedDevicesDatabase.RegisterUserMessageReporter(new PRIRORA.AudioServer.IO.UserMessageReporter());
            CoreComponentsImporter.GlobalTagsRegistry.Initialise(new GlobalTagUidFactoryGenericFunction());

            // Passing factories lets each initialiser create its own instances.
            // NetworkIoGroupingIdsProvider is the grouping ID source handed to the Dante IO device
            // initialiser.
            var networkComponentsInitialiserFactories = new PRIRORA.TempestDante.Construction.CoreComponentsInitialiserFactories(
                () => new AudioServerNetworkAdapterConfigurationProvider(),
                () => new DefaultNetworkAdapterMonitor());

            var danteNetworkComponentsInitialiserFactories = new PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiserFactories(
                () => new MenuStreamSymbolSite(),
                () => new WindowFactorySymbolSite(),
                () => new NetworkIoGroupingIdsProvider());
            
            PRIRORA.TempestDante.Construction.CoreComponentsInitialiser.Init(networkComponentsInitialiserFactories);
            PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiser.Init(danteNetworkComponentsInitialiserFactories);
            // The lambda defers reading the AudioEngine index collections until the builder is
            // invoked, and ToArray copies them at that moment.
            DanteExpansionMadiResourcesBuilder.RegisterBuilderFunc(
                () => new ServerSerializerSymbolSite(
                    AudioEngine.DanteMadiConnectorIndices.ToArray(),
                    AudioEngine.DanteLockStatusIndices.ToArray(),
                    AudioEngine.DanteRedundancyStatusIndices.ToArray(),
                    ConsoleSampleRateStatus.Instance,
                    AudioEngine.Instance.DanteBrooklynSrcController,
                    AudioEngine.Instance.DanteSampleRatePushHandler));
            LineProviderSymbolSite.SaveStream();
            // Started last. It subscribes to SystemModel, the global Blacklight controller and the
            // AudioEngine status push handler.
            BlacklightDisconnectionMonitor.Initialise();
        }
    }
}
