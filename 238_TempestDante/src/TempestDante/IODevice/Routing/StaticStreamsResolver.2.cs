/*
 * Picks the static audio streams for a Dante device. It looks up a provider by the classification
 * of the device's host and uses that provider's result. Otherwise it builds default origin streams
 * from the device's audio-carrying source I/O. The providers are gathered through ImportMany and
 * indexed once in the constructor.
 */
namespace PRIRORA.TempestDante.IODevice.Routing
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Routing.Construction;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class StaticStreamsResolver
    {
        private readonly StaticOriginStreamsBuilder originStreamsBuilder;
        private readonly Dictionary<Classification, IProvidesStaticStreams> providers;

        [ImportingConstructor]
        private StaticStreamsResolver(
            StaticOriginStreamsBuilder originStreamsBuilder,
            [ImportMany] IEnumerable<IProvidesStaticStreams> providers)
        {
            this.originStreamsBuilder = originStreamsBuilder;
            // DeviceClassification is read on each provider here, and ToDictionary throws
            // ArgumentException when two providers report the same classification.
            this.providers = providers.ToDictionary(GetClassification, SelectProvider);
        }

        public RoutingEngine.DeviceStreamRegistryTree[] GetStaticAudioStreams(DanteDeviceDriver danteDeviceDriver)
        {
            // The cast throws InvalidCastException when the driver is not a
            // ContextLayoutRegistryTree.
            var host = ((global::IODevice.ContextLayoutRegistryTree)danteDeviceDriver).TestComponentAndTestStream;

            PRIRORA.TempestDante.IODevice.Routing.Tracing.TraceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "Getting static audio streams for {0}.",
                ((global::IODevice.ContextLayoutRegistryTree)danteDeviceDriver).addressPosition);

            IProvidesStaticStreams provider;

            // Only a null result falls back to the defaults; an empty array from a provider is
            // returned as it is. When no provider matches the classification, the defaults are
            // built as well.
            if (this.providers.TryGetValue(host.Classification, out provider))
            {
                var streams = provider.GetStaticStreams(danteDeviceDriver);
                if (streams != null)
                {
                    return streams;
                }
            }

            return this.BuildDefaultStreams(danteDeviceDriver);
        }

        private RoutingEngine.DeviceStreamRegistryTree[] BuildDefaultStreams(DanteDeviceDriver danteDeviceDriver)
        {
            // Keeps entries whose address is a source and whose carried signals have the Audio
            // flag. The Where chain is not materialised here, so its filters run as the sequence
            // is enumerated.
            var audioSources = danteDeviceDriver.DanteDeviceIO.Where(IsSource).Where(CarriesAudio);

            return this.originStreamsBuilder.BuildOriginStreamsForChannelRange(danteDeviceDriver, audioSources, Signals.Audio);
        }

        private static Classification GetClassification(IProvidesStaticStreams provider)
        {
            return provider.DeviceClassification;
        }

        private static IProvidesStaticStreams SelectProvider(IProvidesStaticStreams provider)
        {
            return provider;
        }

        private static bool IsSource(DanteDeviceIO deviceIO)
        {
            return ((global::IODevice.PaneContextRegistryTree)deviceIO).DeleteProcessAndTestStream.Address.IsSource;
        }

        private static bool CarriesAudio(DanteDeviceIO deviceIO)
        {
            return ((global::IODevice.PaneContextRegistryTree)deviceIO).DeleteProcessAndTestStream.CarriedSignals.HasBitFlag(Signals.Audio);
        }
    }
}
