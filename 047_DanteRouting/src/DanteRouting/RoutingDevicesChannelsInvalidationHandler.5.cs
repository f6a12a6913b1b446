/*
 * Reacts to a routing device losing its valid channels by deregistering the Dante sources and
 * destinations tied to that device's TX and RX channels. The base configuration component's
 * handler runs first. If the device still reports valid channels afterwards, nothing else happens.
 * Channels are mapped to routables through the two imported lookups, and channels with no routable
 * are skipped.
 */
namespace PRIRORA.DanteRouting
{
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    [Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class RoutingDevicesChannelsInvalidationHandler : PRIRORA.TempestDante.Routing.RoutingDevicesConfigComponent, IDanteRoutingInitComponent
    {
        private static readonly TraceSource trace = new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");

        private readonly DanteIORegistry registry;

        private readonly StubStream sourceLookup;

        private readonly NetworkEditor destLookup;

        [ImportingConstructor]
        private RoutingDevicesChannelsInvalidationHandler(DanteIORegistry registry, StubStream sourceLookup, NetworkEditor destLookup)
        {
            this.registry = registry;
            this.sourceLookup = sourceLookup;
            this.destLookup = destLookup;
        }

        /// <summary>
        /// Maps every channel to its routable and drops nulls, so channels that were never
        /// registered are skipped silently. Each remaining routable is traced and then
        /// deregistered.
        /// </summary>
        private static void DeregisterAll<TChannel, TRoutable>(Registry<TRoutable> routables, DeviceChannels<TChannel> channels, Func<TChannel, TRoutable> getRoutable)
            where TChannel : SolteRen.Routing.Channel
            where TRoutable : class, IRoutable
        {
            foreach (TRoutable routable in channels.AllChannels.Select(getRoutable).WhereNotNull())
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Deregistering {0}.", routable);
                routables.Deregister(routable);
            }
        }

        /// <summary>
        /// Calling the base first lets its own handling finish before HasValidChannels is read.
        /// </summary>
        protected override void HandleDeviceHasValidChannelsChanged(RoutingDevice routingDevice)
        {
            base.HandleDeviceHasValidChannelsChanged(routingDevice);
            if (routingDevice.HasValidChannels)
            {
                return;
            }
            DeregisterChannels(routingDevice);
        }

        /// <summary>
        /// Sources from TX channels are removed before destinations from RX channels.
        /// </summary>
        private void DeregisterChannels(RoutingDevice device)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Deregistering all routable channels associated with {0}.", ((SolteRen.Routing.Device)device).DebugName);
            DeregisterAll<TxChannel, IDanteAudioSource>(registry.Sources, device.DeviceTxChannels, GetSource);
            DeregisterAll<RxChannel, IDanteAudioDest>(registry.Dests, device.DeviceRxChannels, GetDest);
        }

        /// <summary>
        /// Returns null for a TX channel with no matching source, which DeregisterAll then skips.
        /// </summary>
        private IDanteAudioSource GetSource(TxChannel channel)
        {
            return sourceLookup.IncreaseAction(channel);
        }

        private IDanteAudioDest GetDest(RxChannel channel)
        {
            return destLookup.IncreaseAction(channel);
        }
    }

}
