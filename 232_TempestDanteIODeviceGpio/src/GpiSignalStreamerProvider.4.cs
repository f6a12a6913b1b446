/*
 * Hands a composed GPI signal streamer to whatever imports the Dante device signal streamer
 * provider contract through MEF export and import.
 */
using System.ComponentModel.Composition;

using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.GpiIO;

using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace TempestDante.IODevice.Gpio
{
    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class GpiSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
    {
        [ImportingConstructor]
        private GpiSignalStreamerProvider(GpiSignalStreamer streamer)
        {
            // Set once at composition; the private setter keeps the streamer fixed afterwards.
            SignalStreamer = streamer;
        }

        public IStreamsSignalTypes SignalStreamer
        {
            get { return signalStreamer; }
            private set { signalStreamer = value; }
        }
        private IStreamsSignalTypes signalStreamer;
    }
}
