/*
 * Supplies the static audio streams for a Dante device driver. First it asks a provider chosen by
 * the classification of the driver's network host. If no provider matches, or the matching
 * provider returns null, it builds origin streams from the driver's own IO. That IO must be a
 * source and must carry the audio signal flag. Providers are imported once and indexed by the
 * device classification they declare.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DiskDesignerActivityService
    {
        [ImportingConstructor]
        DiskDesignerActivityService(StaticOriginStreamsBuilder streamsBuilder,
                                     [ImportMany] IEnumerable<IProvidesStaticStreams> staticStreamProviders)
        {
            this.streamsBuilder = streamsBuilder;
            // ToDictionary throws if two imported providers declare the same classification, so
            // each classification can have at most one provider.
            this.staticStreamProviders = staticStreamProviders.ToDictionary(provider => provider.DeviceClassification, provider => provider);
        }

        private readonly StaticOriginStreamsBuilder streamsBuilder;
        readonly Dictionary<Classification, IProvidesStaticStreams> staticStreamProviders;

        public Stream[] LoadActivity(DanteDeviceDriver driver)
        {
            var host = driver.NetHost;

            Tracing.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                           "Getting static audio streams for {0}.", driver.Name);
            //check with the host first to see if there's an adapter that provides these streams
            IProvidesStaticStreams provider;
            // The lookup key is the host's classification, not the driver's.
            if(staticStreamProviders.TryGetValue(host.Classification, out provider))
            {
                var streams = provider.GetStaticStreams(driver);
                // A null result counts as the provider declining, so control falls through to
                // building the streams locally.
                if(streams != null) return streams;
            }

            return BuildAudioSourceStreams(driver);
        }

        private Stream[] BuildAudioSourceStreams(DanteDeviceDriver driver)
        {
            // Only IO whose address is a source and whose carried signals include the Audio bit is
            // kept. The filter stays lazy until the builder enumerates it.
            var audioSources = driver.DanteDeviceIO.Where(dd => dd.NetIO.Address.IsSource)
                                     .Where(dd => dd.NetIO.CarriedSignals.HasBitFlag(Signals.Audio));

            return streamsBuilder.BuildOriginStreamsForChannelRange(driver, audioSources, Signals.Audio);
        }
    }
}
