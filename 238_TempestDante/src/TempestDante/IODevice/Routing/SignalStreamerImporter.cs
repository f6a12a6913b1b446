/*
 * Exposes the signal streamer of each imported provider component as one sequence. A single shared
 * instance is exported, and the projection is deferred, so each enumeration reads the providers'
 * current SignalStreamer values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.UtilsLib.Composition;
using PRIRORA.RoutingEngine.Streams;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    internal sealed class SignalStreamerImporter : InitComponentImporter<IProvidesDanteDeviceSignalStreamer>
    {
        private static Func<IProvidesDanteDeviceSignalStreamer, IStreamsSignalTypes> streamerSelector = null;
        public IEnumerable<IStreamsSignalTypes> SignalStreamers { get
        {
            IEnumerable<IProvidesDanteDeviceSignalStreamer> components = this.Components;
            // The selector is created on first access and cached statically, so later reads reuse
            // one delegate.
            if (streamerSelector == null) streamerSelector = GetSignalStreamer;
            return components.Select(streamerSelector);
        } }

        private static IStreamsSignalTypes GetSignalStreamer(IProvidesDanteDeviceSignalStreamer provider) => provider.SignalStreamer;
    }
}
