/*
 * Exports the injected DanteAudioSignalStreamer as this part's IProvidesDanteDeviceSignalStreamer
 * implementation. SignalStreamer hands back that same instance, and only the constructor sets it.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class EditorSiteDatabaseEditor : IProvidesDanteDeviceSignalStreamer
    {
        private IStreamsSignalTypes signalStreamer;

        [ImportingConstructor]
        private EditorSiteDatabaseEditor(DanteAudioSignalStreamer audioSignalStreamer)
        {
            SignalStreamer = audioSignalStreamer;
        }

        public IStreamsSignalTypes SignalStreamer
        {
            get => signalStreamer;
            private set => signalStreamer = value;
        }
    }
}
