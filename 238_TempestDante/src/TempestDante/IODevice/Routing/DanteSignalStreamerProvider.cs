#region Std Usings

using System.ComponentModel.Composition;

#endregion

#region Proj Usings

using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

#endregion

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// Provides Audio signal streaming to and from Dante devices.
	/// </summary>
	[Export(typeof (IProvidesDanteDeviceSignalStreamer))]
	internal sealed class DanteSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
	{
		#region Components

		/// <summary>
		/// Set once from the constructor, so it is the injected audio streamer for the life of the
		/// part.
		/// </summary>
		private IStreamsSignalTypes signalStreamer;

		/// <summary>
		/// Provides signal streaming functionality that is associated with the Dante Audio Protocol.
		/// </summary>
		public IStreamsSignalTypes SignalStreamer
		{
			get { return signalStreamer; }
			private set { signalStreamer = value; }
		}

		#endregion

		#region CTOR

		[ImportingConstructor]
		private DanteSignalStreamerProvider( DanteAudioSignalStreamer audioStreamer )
		{
			// Only the audio streamer is offered, so importers of this provider get audio
			// streaming alone.
			SignalStreamer = audioStreamer;
		}

		#endregion
	}
}
