using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	/// <summary>
	/// Declares a signal streaming capability that backs a Dante (IODevice) host.
	/// </summary>
	[Export(typeof(IProvidesDanteDeviceSignalStreamer))]
	sealed class DanteAudioSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
	{
		/// <summary>
		/// Gets the signal streamer.
		/// </summary>
		/// <value>The signal streamer.</value>
		public IStreamsSignalTypes SignalStreamer
			{ get => signalStreamer; private set => signalStreamer = value; }

		#region Instance Data

		private IStreamsSignalTypes signalStreamer;

		#endregion


		/// <summary>
		/// The single imported DanteAudioSignalStreamer is exposed as this provider's streamer, so
		/// it is always included among the Dante device streamers.
		/// </summary>
		[ImportingConstructor]
#pragma warning disable IDE1006
		DanteAudioSignalStreamerProvider(DanteAudioSignalStreamer audioSignalStreamer)
#pragma warning restore IDE1006
		{
			SignalStreamer = audioSignalStreamer;
		}
	}

	/// <summary>
	/// Defines a composition container for IProvidesDanteDeviceSignalStreamer applicable for an arbitrary
	/// endpoint.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class DanteDeviceSignalStreamerProviders : InitComponentImporter<IProvidesDanteDeviceSignalStreamer>
	{
		/// <summary>
		/// Lazily projected on every read, so it reflects the imported providers each time it is
		/// enumerated.
		/// </summary>
		public IEnumerable<IStreamsSignalTypes> SignalStreamers
		{ get { return Components.Select(provider => provider.SignalStreamer); } }
	}
}
