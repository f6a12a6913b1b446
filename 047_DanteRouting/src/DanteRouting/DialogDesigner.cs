/*
 * Watches routing devices and, whenever one stops having valid channels, removes from the shared
 * IO registry every Dante source and destination built from that device's channels. The inherited
 * channel-change handler runs first, and the override then returns early for devices that still
 * have valid channels. For a device that lost them, the two injected lookups map its transmit
 * channels to sources and its receive channels to destinations. Each routable that is found is
 * then deregistered and traced.
 */
using System.ComponentModel.Composition;
using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.DanteRouting;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class DialogDesigner : RoutingDevicesConfigComponent, IDanteRoutingInitComponent 
    {
        readonly DanteIORegistry ioRegistry;
        readonly OutlineSerializer sourceLookup;
        readonly ReferenceStack destLookup;
        [ImportingConstructor]
        DialogDesigner(DanteIORegistry ioRegistry,
                                                                  OutlineSerializer sourceLookup,
                                                                  ReferenceStack destLookup)
        {
            this.ioRegistry = ioRegistry;
            this.sourceLookup = sourceLookup;
            this.destLookup = destLookup;
        }

        static readonly TraceSource InvalidationTrace = new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");

        /// <summary>
        /// Maps every channel of the device through the lookup, drops channels that map to null,
        /// and deregisters the remaining routables one at a time, tracing each.
        /// </summary>
        static void DeregisterAll<T1, T2>(Registry<T2> registry, DeviceChannels<T1> channels, Func<T1, T2> lookup)
            
            where T1 : SolteRen.Routing.Channel
            where T2 : class, IRoutable
        {
            foreach (var routable in channels.AllChannels.Select(lookup).WhereNotNull())
            {
                InvalidationTrace.TraceEvent(TraceEventType.Information, 0, "Deregistering {0}.", routable);
                registry.Deregister(routable);
            }
        }

        protected override void HandleDeviceHasValidChannelsChanged(RoutingDevice routingDevice)
        {
            // The base handler is called before the validity check so that its handling runs for
            // every change, whether the device became valid or invalid.
            base.HandleDeviceHasValidChannelsChanged(routingDevice);

            if (routingDevice.HasValidChannels)
            {
                return;
            }

            this.DeregisterChannels(routingDevice);
        }

        void DeregisterChannels(RoutingDevice routingDevice)
        {
            InvalidationTrace.TraceEvent(TraceEventType.Information, 0, "Deregistering all routable channels associated with {0}.", routingDevice.DebugName);

            DeregisterAll(this.ioRegistry.Sources, routingDevice.DeviceTxChannels, this.LookupSource);
            DeregisterAll(this.ioRegistry.Dests, routingDevice.DeviceRxChannels, this.LookupDest);
        }

        IDanteAudioSource LookupSource(TxChannel txChannel)
        {
            return this.sourceLookup.CheckPath(txChannel);
        }

        IDanteAudioDest LookupDest(RxChannel rxChannel)
        {
            return this.destLookup.CheckPath(rxChannel);
        }
    }
}
