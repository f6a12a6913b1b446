/*
 * Exposes, as a single shared part, the signal streamer of each provider component held by the
 * base importer; the LINQ projection is lazy, so every enumeration reads Components afresh.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class SignalStreamerProviderImporter : InitComponentImporter<IProvidesDanteDeviceSignalStreamer>
	{
		public IEnumerable<IStreamsSignalTypes> SignalStreamers
		{
			get {return Components.Select(provider => provider.SignalStreamer);}
		}
	}
}
