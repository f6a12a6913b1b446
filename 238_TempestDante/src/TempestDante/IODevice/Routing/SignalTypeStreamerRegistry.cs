/*
 * Supplies signal streamers for Dante devices through MEF. DanteAudioSignalStreamerProvider wraps
 * the injected DanteAudioSignalStreamer as a provider. DanteDeviceSignalStreamerImporter, exported
 * as one shared instance, turns the providers it gathers into their streamers.
 */
using PRIRORA.DanteRouting;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [Export(typeof(IProvidesDanteDeviceSignalStreamer))]
    internal sealed class DanteAudioSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
    {
        private IStreamsSignalTypes signalStreamer;

        [ImportingConstructor]
        private DanteAudioSignalStreamerProvider(DanteAudioSignalStreamer danteAudioStreamer)
        {
            SignalStreamer = danteAudioStreamer;
        }

        public IStreamsSignalTypes SignalStreamer
        {
            get => signalStreamer;
            private set => signalStreamer = value;
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DanteDeviceSignalStreamerImporter : InitComponentImporter<IProvidesDanteDeviceSignalStreamer>
    {
        /// <summary>
        /// Evaluated lazily on each enumeration, reading the SignalStreamer of every component the
        /// importer currently holds.
        /// </summary>
        public IEnumerable<IStreamsSignalTypes> SignalStreamers
                => Components.Select(c => c.SignalStreamer);
    }
}
