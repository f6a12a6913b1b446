/*
 * Exposes the GPI signal streamer to the Dante routing side: MEF injects a GpiSignalStreamer
 * through the importing constructor, and the exported provider hands it out as an
 * IStreamsSignalTypes.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace TempestDante.IODevice.Gpio
{
    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class GpioSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
    {
        [ImportingConstructor]
        private GpioSignalStreamerProvider(PRIRORA.GpiIO.GpiSignalStreamer signalStreamer)
        {
            SignalStreamer = signalStreamer;
        }

        #region Public Properties

        public IStreamsSignalTypes SignalStreamer { get; private set; }

        #endregion
    }
}
