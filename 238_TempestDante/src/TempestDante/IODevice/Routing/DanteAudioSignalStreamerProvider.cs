/*
 * Exports the Dante audio signal streamer to the composition container under the provider
 * interface, so any part importing that interface can collect it as one of the Dante device signal
 * streamers.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class DanteAudioSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
    {
        [ImportingConstructor]
        private DanteAudioSignalStreamerProvider(DanteAudioSignalStreamer danteAudioSignalStreamer)
        {
            SignalStreamer = danteAudioSignalStreamer;
        }

        public IStreamsSignalTypes SignalStreamer { get; private set; }
    }
}
