/*
 * Exports, through composition, a provider that hands out the audio signal streamer it receives at
 * construction, typed as the general streamer interface, for the provider registry to collect.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[Export(typeof(IProvidesDanteDeviceSignalStreamer))]
	internal sealed class DanteDeviceSignalStreamerImporter : IProvidesDanteDeviceSignalStreamer
	{
		private IStreamsSignalTypes _signalStreamer;

		/// <summary>
		/// Only the composition container can call this private constructor, and it supplies the
		/// streamer.
		/// </summary>
		[ImportingConstructor]
		private DanteDeviceSignalStreamerImporter(DanteAudioSignalStreamer signalStreamer)
		{
			SignalStreamer = signalStreamer;
		}

		public IStreamsSignalTypes SignalStreamer
		{
			get { return _signalStreamer; }
			private set { _signalStreamer = value; }
		}
	}
}
