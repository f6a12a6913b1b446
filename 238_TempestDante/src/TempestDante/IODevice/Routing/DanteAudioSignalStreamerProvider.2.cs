/*
 * Exports the imported DanteAudioSignalStreamer as an IProvidesDanteDeviceSignalStreamer, so
 * SignalStreamerProviderImporter gathers it and DantePortBuilder ties it to each terminal.
 */
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.DanteRouting;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[Export(typeof(IProvidesDanteDeviceSignalStreamer))]
	internal sealed class DanteAudioSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
	{
		[ImportingConstructor]
		private DanteAudioSignalStreamerProvider(DanteAudioSignalStreamer streamer)
		{
			SignalStreamer = streamer;
		}

		public IStreamsSignalTypes SignalStreamer { get; private set; }
	}
}
