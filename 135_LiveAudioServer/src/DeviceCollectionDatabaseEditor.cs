/*
 * Registers the server's providers, generators and factories with the Dante and Dante IO core
 * component layers. The order matters: core components are imported and the tag registry is
 * initialised before the two initialisers receive their factory sets. The final builder
 * registration defers reading AudioEngine state until it is invoked.
 */
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.Construction;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal static class DeviceCollectionDatabaseEditor
    {
        internal static void RegisterTreeNode()
        {
            Singleton<LocalHostProviderManager>.Instance.RegisterLocalHostProvider(new ProcessLoaderDatabaseEditor());

            RouteNameGeneratorProvider.RegisterRouteNameGenerator(new RouteNameGenerator());
            CoreComponentsImporter.Initialise();
            CoreComponentsImporter.GlobalTagsRegistry.Initialise(new GlobalTagUidFactoryGenericFunction());

            // The factories are lambdas, so each queue or editor object is created only when the
            // initialiser asks for it, not here.
            var dante = new CoreComponentsInitialiserFactories(() => new TextFileQueueDatabaseEditor());
            var danteIO = new PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiserFactories(() => new AddinQueueDatabaseEditor(), () => new ServerOptionsDatabaseEditor(),
                                                                                                        () => new ConfiguredNetworkIoGroupingIdsProvider());

            // Both factory sets are built before either Init call. The Dante set is initialised
            // before the Dante IO set.
            CoreComponentsInitialiser.Init(dante);
            PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiser.Init(danteIO);
            // The lambda reads AudioEngine.Instance and the connector indices each time the
            // builder runs. An AudioEngine that is not yet ready is only a problem at that point,
            // not at registration.
            DanteExpansionMadiResourcesBuilder.RegisterBuilderFunc(() => new EditorLoaderDatabaseEditor(AudioEngine.DanteMadiConnectorIndices.ToArray(), ConsoleSampleRateStatus.Instance, AudioEngine.Instance.DanteBrooklynSrcController,
                                                                                                        AudioEngine.Instance.DanteSampleRatePushHandler));
        }
    }
}
