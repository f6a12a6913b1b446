/*
 * Collects every exported Dante device signal streamer provider through the composition importer
 * and exposes their streamers as one sequence. The projection is deferred, so each enumeration
 * reads Components again.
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
    internal sealed class DanteSignalStreamersImporter : InitComponentImporter<IProvidesDanteDeviceSignalStreamer>
    {
        public IEnumerable<IStreamsSignalTypes> SignalStreamers => Components.Select(componentImporter => componentImporter.SignalStreamer);
    }
}
