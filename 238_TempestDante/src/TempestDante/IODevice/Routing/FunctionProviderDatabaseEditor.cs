/*
 * Collects the imported IProvidesDanteDeviceSignalStreamer parts through InitComponentImporter and
 * exposes their streamers. SearchBookmark is a deferred Select, so each enumeration reads every
 * provider's current SignalStreamer again.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FunctionProviderDatabaseEditor : InitComponentImporter<IProvidesDanteDeviceSignalStreamer>
    {
        /// <summary>
        /// Get the signal streamers of the imported providers.
        /// </summary>
        public IEnumerable<IStreamsSignalTypes> SearchBookmark =>
            Components.Select(static provider => provider.SignalStreamer);
    }
}
