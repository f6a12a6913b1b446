/*
 * Exposes, as the MEF export for IProvidesDanteDeviceSignalStreamer, the DanteAudioSignalStreamer
 * it receives at construction; the private setter is only called from the constructor, so the
 * value stays fixed afterwards.
 */
namespace PRIRORA.TempestDante.IODevice.Routing
{
    using System.ComponentModel.Composition;
    using PRIRORA.TempestDante.IODevice.Routing.Streaming;
    using PRIRORA.DanteRouting;
    using PRIRORA.RoutingEngine.Streams;

    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class MethodInvokerBuilderType : IProvidesDanteDeviceSignalStreamer
    {
        private IStreamsSignalTypes signalStreamer;

        /// <summary>
        /// MEF calls this private constructor and supplies the imported streamer; other code cannot
        /// construct the class directly.
        /// </summary>
        [ImportingConstructor]
        private MethodInvokerBuilderType(DanteAudioSignalStreamer streamer)
        {
            this.SignalStreamer = streamer;
        }

        public IStreamsSignalTypes SignalStreamer
        {
            get
            {
                return this.signalStreamer;
            }

            private set
            {
                this.signalStreamer = value;
            }
        }
    }
}
