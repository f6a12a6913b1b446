/*
 * Wraps the composed DanteAudioSignalStreamer as an IProvidesDanteDeviceSignalStreamer export, so
 * SignalStreamerProviderImporter collects it alongside any other providers.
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
		private IStreamsSignalTypes signalStreamer;
		
		/// <summary>
		/// The streamer is set once here, and the private setter keeps it fixed afterwards.
		/// </summary>
		[ImportingConstructor]
		private DanteAudioSignalStreamerProvider(DanteAudioSignalStreamer danteAudioSignalStreamer) {SignalStreamer = danteAudioSignalStreamer;}

		public IStreamsSignalTypes SignalStreamer
		{
			get {return signalStreamer;}
			private set { signalStreamer = value; }
		}
	}
}
