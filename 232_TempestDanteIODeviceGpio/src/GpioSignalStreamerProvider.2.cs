/*
 * Exposes the GPI signal streamer to the Dante device streaming layer. The composition container
 * injects the streamer into the private constructor, which stores it as the single value this
 * provider offers to its importers.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace TempestDante.IODevice.Gpio
{
    /// <summary>
    ///     GPIO Routing and Streaming Services
    /// </summary>
    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class GpioSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
    {
        [ImportingConstructor]
        private GpioSignalStreamerProvider(PRIRORA.GpiIO.GpiSignalStreamer streamer)
        {
            SignalStreamer = streamer;
        }

        public IStreamsSignalTypes SignalStreamer { get; private set; }
    }
}
