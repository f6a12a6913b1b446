/*
 * Exports the injected GpiSignalStreamer under the Dante device signal-streamer contract, so
 * whoever imports that contract gets the GPI streamer.
 */
using System.ComponentModel.Composition;

using PRIRORA.GpiIO;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.RoutingEngine.Streaming;

namespace TempestDante.IODevice.Gpio
{
    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class DanteGpiSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
    {
        /// <summary>
        /// MEF calls this private constructor and supplies the exported GpiSignalStreamer.
        /// </summary>
        [ImportingConstructor]
        private DanteGpiSignalStreamerProvider(GpiSignalStreamer streamer)
        {
            SignalStreamer = streamer;
        }

        public IStreamsSignalTypes SignalStreamer { get; private set; }
    }
}
