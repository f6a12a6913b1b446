/*
 * Collects every exported streamer provider through the composition importer base class and
 * exposes their streamers as one sequence; the shared creation policy gives all consumers one
 * instance.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice.Routing
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteDeviceSignalStreamerRegistryImports : InitComponentImporter<IProvidesDanteDeviceSignalStreamer>
	{
		public IEnumerable<IStreamsSignalTypes> SignalStreamers
		{
			get
			{
				// Select is deferred, so each enumeration reads every provider's streamer at that
				// moment.
				return Components.Select(importer => importer.SignalStreamer);
			}
		}
	}
}
