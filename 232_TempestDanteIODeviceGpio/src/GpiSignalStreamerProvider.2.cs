/*
 * Publishes the GPI signal streamer to MEF composition as a device signal streamer provider: the
 * container injects the GpiSignalStreamer part through the private importing constructor, and the
 * provider returns it unchanged from SignalStreamer.
 */
using PRIRORA.GpiIO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;


namespace TempestDante.IODevice.Gpio
{
    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class GpiSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
    {
        private IStreamsSignalTypes signalStreamer;

        [ImportingConstructor]
        private GpiSignalStreamerProvider(GpiSignalStreamer gpiSignalStreamer)
        {
            SignalStreamer = gpiSignalStreamer;
        }

        #region IProvidesDanteDeviceSignalStreamer Members

        public IStreamsSignalTypes SignalStreamer
        {
            get { return signalStreamer; }
            // The setter is private, so the streamer stays fixed once composition has built this
            // provider.
            private set { signalStreamer = value; }
        }

        #endregion
    }
}
