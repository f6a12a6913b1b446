/*
 * Keeps one imported static-stream provider per device classification, collected once by the
 * shared MEF part. GetStaticAudioStreams looks up the provider by the device host's classification
 * and returns its streams; when no provider matches or it returns null, it builds default origin
 * streams from the device's audio source IO instead.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.UtilsLib;
using Classification = PRIRORA.NetworkTypes.IODevice.Classification;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Manager class used to import <see cref="IProvidesStaticStreams"/> objects and provide a method to invoke their behavior.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class StaticAudioStreamsManager
    {
        private readonly Dictionary<Classification, IProvidesStaticStreams> _deviceBuildMap;

        [ImportingConstructor]
        private StaticAudioStreamsManager([ImportMany] IEnumerable<IProvidesStaticStreams> components)
        {
            // ToDictionary throws on duplicate keys, so at most one imported provider may declare
            // each classification or construction fails.
            _deviceBuildMap = components.ToDictionary(c => c.DeviceClassification, c => c);
        }

        public Stream[] GetStaticAudioStreams(DanteDeviceDriver dev)
        {
            PriroraAssert.Assert(dev != null, "GetStaticAudioStreams: danteDeviceDriver is null");
            var host = dev.NetHost;
            Tracing.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Getting static audio streams for {0}.", dev.Name);

            IProvidesStaticStreams impl;
            if (_deviceBuildMap.TryGetValue(host.Classification, out impl))
            {
                var streams = impl.GetStaticStreams(dev);
                // Only null falls through to the defaults; an empty array from a provider is
                // returned as is.
                if (streams != null)
                    return streams;
            }

            return BuildDefaultStaticAudioStreamsForDevice(dev);
        }

        private Stream[] BuildDefaultStaticAudioStreamsForDevice(DanteDeviceDriver dev)
        {
            PriroraAssert.Assert(dev != null, "BuildDefaultStaticAudioStreamsForDevice: danteDeviceDriver is null");
            // Keeps IO whose address is a source and whose carried-signal flags include audio;
            // other IO is ignored.
            var sourceStreamIO = dev.DanteDeviceIO.Where(io => io.NetIO.Address.IsSource)
            .Where(io => io.NetIO.CarriedSignals.HasBitFlag(SolraLor.Signals.Audio));

            return StaticOriginStreamsBuilder.BuildOriginStreamsForChannelRange(dev, sourceStreamIO, SolraLor.Signals.Audio);
        }
    }
}
