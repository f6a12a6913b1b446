/*
 * Exported through MEF so that Dante device routing can obtain a signal streamer. The importing
 * constructor receives the GPI signal streamer from the container and exposes it unchanged through
 * SignalStreamer.
 */
using System.ComponentModel.Composition;
using PRIRORA.GpiIO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace TempestDante.IODevice.Gpio
{
    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class DanteSignalStreamer : IProvidesDanteDeviceSignalStreamer
    {
        // ReSharper disable UnusedMember.Local
        [ImportingConstructor]
        // ReSharper restore UnusedMember.Local
        private DanteSignalStreamer(GpiSignalStreamer gpiSignalStreamer)
        {
            SignalStreamer = gpiSignalStreamer;
        }

        public IStreamsSignalTypes SignalStreamer { get; private set; }
    }
}
