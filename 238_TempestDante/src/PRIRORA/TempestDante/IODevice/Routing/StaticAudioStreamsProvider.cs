/*
 * Returns the fixed set of audio streams for a Dante device driver, choosing a handler by the
 * host's classification. All IProvidesStaticStreams parts are imported once into a map keyed by
 * DeviceClassification, and the shared instance serves every caller. When no handler matches, or
 * the matching one returns null, a default set is built from the driver's source IOs that carry
 * audio.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StaticAudioStreamsProvider
    {
        /// <summary>
        /// Holds one provider per classification, filled once by the constructor and only read
        /// afterwards.
        /// </summary>
        private readonly Dictionary<Classification, IProvidesStaticStreams> streamProviders;

        [ImportingConstructor]
        private StaticAudioStreamsProvider([ImportMany] IEnumerable<IProvidesStaticStreams> streamProviders)
        {
            // ToDictionary throws if two imported providers report the same DeviceClassification,
            // so the constructor then fails.
            this.streamProviders = streamProviders.ToDictionary(provider => provider.DeviceClassification,
                                                                provider => provider);
        }


        public Stream[] GetStaticAudioStreams(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(danteDeviceDriver != null, $"GetStaticAudioStreams: {nameof(danteDeviceDriver)} is null");

            var host = danteDeviceDriver.NetHost;

            Tracing.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                           0,
                                           "Getting static audio streams for {0}.",
                                           danteDeviceDriver.Name);


            // For example, a classification with no registered provider, or a provider that
            // returns null, falls through to the default build below.
            if (this.streamProviders.TryGetValue(host.Classification, out IProvidesStaticStreams provider))
            {
                var streams = provider.GetStaticStreams(danteDeviceDriver);

                if (streams != null) return streams;
            }

            return BuildDefaultStaticAudioStreamsForDevice(danteDeviceDriver);
        }

        private Stream[] BuildDefaultStaticAudioStreamsForDevice(DanteDeviceDriver danteDeviceDriver)
        {
            PriroraAssert.Assert(danteDeviceDriver != null,
                             $"{nameof(BuildDefaultStaticAudioStreamsForDevice)}: {nameof(danteDeviceDriver)} is null");

            // The query is deferred: the IOs are filtered only when the builder enumerates them.
            // An IO is kept only when its address is a source and its carried signals include the
            // Audio flag.
            var audioSourceIOs = from danteDeviceIO in danteDeviceDriver.DanteDeviceIO
                                 where danteDeviceIO.NetIO.Address.IsSource
                                 where danteDeviceIO.NetIO.CarriedSignals.HasBitFlag(SolraLor.Signals.Audio)
                                 select danteDeviceIO;

            return StaticOriginStreamsBuilder.BuildOriginStreamsForChannelRange(danteDeviceDriver,
                                                                                audioSourceIOs,
                                                                                SolraLor.Signals.Audio);
        }

    }
}
