/*
 * Supplies the static audio streams for a Dante device driver. Imported providers are indexed by
 * the device classification each one declares. If the device host's classification has a provider
 * and that provider returns a non-null array, that array is used. Otherwise streams are built from
 * the device's source IOs that carry audio.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class StaticAudioStreamsProvider
    {
        private readonly StaticOriginStreamsBuilder streamsBuilder;
        private readonly Dictionary<Classification, IProvidesStaticStreams> providersByClassification;

        [ImportingConstructor]
        private StaticAudioStreamsProvider(StaticOriginStreamsBuilder streamsBuilder,
            [ImportMany] IEnumerable<IProvidesStaticStreams> providers)
        {
            this.streamsBuilder = streamsBuilder;
            // Two providers declaring the same classification make ToDictionary throw
            // ArgumentException during construction.
            this.providersByClassification = providers.ToDictionary(provider => provider.DeviceClassification, provider => provider);
        }

        public Stream[] GetStaticAudioStreams(DanteDeviceDriver device)
        {
            Host host = device.NetHost;

            Tracing.TraceSource.TraceEvent(TraceEventType.Information, 0, "Getting static audio streams for {0}.", device.Name);
            IProvidesStaticStreams provider;
            // Falls through to the channel-based build when no provider matches or the provider
            // returns null.
            if (providersByClassification.TryGetValue(host.Classification, out provider))
            {
                Stream[] streams = provider.GetStaticStreams(device);
                if (streams != null)
                {
                    return streams;
                }
            }
            return BuildStreamsFromAudioSourceChannels(device);
        }

        private Stream[] BuildStreamsFromAudioSourceChannels(DanteDeviceDriver device)
        {
            // Keeps IOs whose address is a source and whose carried signals include the Audio
            // flag; a source carrying only non-audio signals is excluded.
            IEnumerable<DanteDeviceIO> audioSources = device.DanteDeviceIO
                .Where(io => io.NetIO.Address.IsSource)
                .Where(io => io.NetIO.CarriedSignals.HasBitFlag(Signals.Audio));
            return this.streamsBuilder.BuildOriginStreamsForChannelRange(device, audioSources, Signals.Audio);
        }
    }
}
