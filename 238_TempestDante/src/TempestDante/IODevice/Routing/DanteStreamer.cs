using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice.Routing {
	/// <summary>
	///     Provides a <see cref="IStreamsSignalTypes" />,
	///     which is the "Extender" object for the Dante signal types (Atp and MCast).
	/// </summary>
	[Export(typeof (IProvidesDanteDeviceSignalStreamer))]
	internal sealed class DanteDeviceSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer {
		/// <summary>
		/// Wraps the single Dante audio streamer that handles the Atp and MCast signal types.
		/// </summary>
		[ImportingConstructor]
		private DanteDeviceSignalStreamerProvider(DanteAudioSignalStreamer dante) {
			SignalStreamer = dante;
		}

		public IStreamsSignalTypes SignalStreamer { get; private set; }
	}

	/// <summary>
	///     Imports all instances of <see cref="IProvidesDanteDeviceSignalStreamer" />
	///     and exposes the signal streamers they provide.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteStreamer : InitComponentImporter<IProvidesDanteDeviceSignalStreamer> {
		/// <summary>
		/// Providers are collected by the base importer rather than passed in through this
		/// constructor.
		/// </summary>
		public DanteStreamer() {}

		public IEnumerable<IStreamsSignalTypes> DeviceStreamers {
			// Evaluated on each access, so it reflects whatever providers have been imported at
			// that moment.
			get { return Components.Select(component => component.SignalStreamer); }
		}
	}
}
