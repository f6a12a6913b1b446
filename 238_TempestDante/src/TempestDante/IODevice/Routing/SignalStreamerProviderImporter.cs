/*
 * Shared importer that exposes the SignalStreamer of each imported
 * IProvidesDanteDeviceSignalStreamer. The projection is lazy, so each enumeration reads Components
 * again.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SignalStreamerProviderImporter : InitComponentImporter<IProvidesDanteDeviceSignalStreamer>
	{
		public IEnumerable<IStreamsSignalTypes> SignalStreamers
		{
			get
			{
				return Components.Select(c => c.SignalStreamer);
			}
		}
	}
}
