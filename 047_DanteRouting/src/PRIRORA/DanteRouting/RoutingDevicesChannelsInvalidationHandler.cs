/*
 * Drops Dante routables from the shared IO registry when their device stops having valid channels.
 * On a valid-channels change the base handling runs first. Then, only if the device now has no
 * valid channels, each TX channel is mapped to its audio source and each RX channel to its audio
 * dest through the singleton lookups, and every match is deregistered. The class is exported under
 * IDanteRoutingInitComponent, the contract type that the importer part's base class is
 * parameterized with.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;
using Severity = PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class RoutingDevicesChannelsInvalidationHandler : RoutingDevicesConfigComponent, IDanteRoutingInitComponent
    {
        private static readonly TraceSource trace =
            new PRIRORA.Severity.SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");

        private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;
        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;
        private readonly DanteSubscriptionTracker audioDestLookup = DanteSubscriptionTracker.Instance;

        private RoutingDevicesChannelsInvalidationHandler()
        {
        }

        /// <summary>
        /// Generic over channel and routable type, so one loop serves both TX channels with their
        /// sources and RX channels with their dests. Channels whose lookup returns null have no
        /// registered routable and are skipped by WhereNotNull.
        /// </summary>
        private static void DeregisterRoutables<TChannel, TRoutable>(Registry<TRoutable> registryOfRoutables,
            DeviceChannels<TChannel> danteRoutingDeviceChannels, Func<TChannel, TRoutable> lookupRoutable)
            where TChannel : SolteRen.Routing.Channel where TRoutable : class, IRoutable
        {
            PriroraAssert.Assert(registryOfRoutables != null, "registryOfRoutables != null");
            PriroraAssert.Assert(danteRoutingDeviceChannels != null, "danteRoutingDeviceChannels != null");
            PriroraAssert.Assert(lookupRoutable != null, "lookupRoutable != null");
            foreach (var routable in danteRoutingDeviceChannels.AllChannels.Select(lookupRoutable).WhereNotNull())
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Deregistering {0}.", routable);
                registryOfRoutables.Deregister(routable);
            }
        }

        protected override void HandleDeviceHasValidChannelsChanged(RoutingDevice routingDevice)
        {
            base.HandleDeviceHasValidChannelsChanged(routingDevice);
            // A device that still has valid channels keeps its routables; only a change to having
            // no valid channels triggers deregistration.
            if (routingDevice.HasValidChannels)
                return;

            DeregisterRoutableChannels(routingDevice);
        }

        private void DeregisterRoutableChannels(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null, "routingDevice != null");
            trace.TraceEvent(TraceEventType.Information, 0,
                "Deregistering all routable channels associated with {0}.", routingDevice.DebugName);
            DeregisterRoutables(danteIoRegistry.Sources, routingDevice.DeviceTxChannels, LookupSource);
            DeregisterRoutables(danteIoRegistry.Dests, routingDevice.DeviceRxChannels, LookupDest);
        }

        private IDanteAudioSource LookupSource(TxChannel txChannel) => audioSourceLookup.Lookup(txChannel);
        private IDanteAudioDest LookupDest(RxChannel rxChannel) => audioDestLookup.GetDanteAudioDest(rxChannel);
    }
}
