/*
 * Chooses the static audio streams for a Dante device. Device-specific providers are imported and
 * indexed by the device classification each one declares. GetStaticAudioStreams uses the provider
 * that matches the host's classification. It falls back to default streams built from the device's
 * source audio IO when no provider matches or the provider returns null.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class StaticAudioStreamsProvider
    {
        private readonly Dictionary<Classification, IProvidesStaticStreams> streamProvidersByDeviceClassification;

        [ImportingConstructor]
        private StaticAudioStreamsProvider([ImportMany]IEnumerable<IProvidesStaticStreams> streamProviders)
        {
            // ToDictionary throws if two imported providers declare the same classification, so
            // each classification can have only one provider.
            streamProvidersByDeviceClassification = streamProviders.ToDictionary(
                sp => sp.DeviceClassification, sp => sp);
        }

        public Stream[] GetStaticAudioStreams(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(danteDeviceDriver!=null, "GetStaticAudioStreams: danteDeviceDriver is null");

            var host = danteDeviceDriver.NetHost;
            Tracing.TraceSource.TraceEvent(TraceEventType.Information, 0, "Getting static audio streams for {0}.",
                danteDeviceDriver.Name);


            if (streamProvidersByDeviceClassification
                .TryGetValue(host.Classification, out var provider))
            {
                var streams = provider.GetStaticStreams(danteDeviceDriver);
                // A null result means the provider declines and the default build below takes
                // over. An empty array is returned as it is.
                if (streams != null)
                    return streams;
            }

            return BuildDefaultStaticAudioStreamsForDevice(danteDeviceDriver);
        }

        private Stream[] BuildDefaultStaticAudioStreamsForDevice(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(danteDeviceDriver != null,
                             "BuildDefaultStaticAudioStreamsForDevice: danteDeviceDriver is null");

            // The sequence is lazy, so the filters run only when the builder enumerates it. A
            // device with no source audio IO yields an empty sequence.
            var channels = danteDeviceDriver
                           .DanteDeviceIO // all Dante Device IO
                           .Where(dio => dio.NetIO.Address // whose port address is source
                                            .IsSource)
                           .Where(dio => dio.NetIO //  and carries audio signals
                                            .CarriedSignals.HasBitFlag(Signals.Audio));

            return StaticOriginStreamsBuilder.BuildOriginStreamsForChannelRange(danteDeviceDriver, channels, Signals.Audio);
        }
    }
}
