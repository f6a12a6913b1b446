/*
 * Removes a device's routable channels from the Dante IO registry once that device stops having
 * valid channels. When the base config component reports a change in a device's channel validity,
 * the handler returns early if the channels are still valid. Otherwise it walks the device's TX
 * and RX channels and maps each one to its registered audio source or destination through the two
 * injected lookups. It then deregisters every match from the matching registry and skips channels
 * that have no registered counterpart.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.Routing;
    using PRIRORA.UtilsLib;

    [Export(typeof(IDanteRoutingInitComponent))]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1134:AttributesMustNotShareLine", Justification = "MEF attribute clarity.")]
    internal sealed class ActivityType : RoutingDevicesConfigComponent, IDanteRoutingInitComponent
    {
        private readonly DanteIORegistry ioRegistry;
        private readonly TemplateOptions audioSourceLookup;
        private readonly GroupScope audioDestLookup;

        [ImportingConstructor]
        private ActivityType(DanteIORegistry ioRegistry, TemplateOptions audioSourceLookup, GroupScope audioDestLookup)
        {
            this.ioRegistry = ioRegistry;
            this.audioSourceLookup = audioSourceLookup;
            this.audioDestLookup = audioDestLookup;
        }

        private static readonly TraceSource Trace = new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler", true);

        /// <summary>
        /// Generic over channel and routable types, so one loop serves both sources (TX) and dests
        /// (RX). The lookup yields null for channels that were never registered, and WhereNotNull
        /// drops those, so Deregister only ever sees routables the lookup knows about.
        /// </summary>
        private static void DeregisterChannels<TChannel, TRoutable>(Registry<TRoutable> registry, DeviceChannels<TChannel> channels, Func<TChannel, TRoutable> lookup) where TChannel : SolteRen.Routing.Channel where TRoutable : class, IRoutable
        {
            foreach (TRoutable r in channels.AllChannels.Select(lookup).WhereNotNull())
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Deregistering {0}.", r);
                registry.Deregister(r);
            }
        }

        protected override void HandleDeviceHasValidChannelsChanged(RoutingDevice routingDevice)
        {
            // Base handling runs first on every validity change, before any deregistration done
            // here.
            base.HandleDeviceHasValidChannelsChanged(routingDevice);

            // Only a change to invalid needs work here; a device that becomes valid again gets
            // nothing re-registered by this handler.
            if (routingDevice.HasValidChannels)
            {
                return;
            }

            DeregisterAllChannels(routingDevice);
        }

        private void
            DeregisterAllChannels(RoutingDevice routingDevice)
        {
            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Deregistering all routable channels associated with {0}.",
                routingDevice.DebugName);

            // Sources are removed before dests, and each call is paired with the lookup that
            // matches its channel direction.
            DeregisterChannels(ioRegistry.Sources, routingDevice.DeviceTxChannels, LookupSource);
            DeregisterChannels(ioRegistry.Dests, routingDevice.DeviceRxChannels, LookupDest);
        }

        private IDanteAudioSource LookupSource(TxChannel txChannel)
        {
            return audioSourceLookup.CheckAction(txChannel);
        }

        private IDanteAudioDest LookupDest(RxChannel rxChannel)
        {
            return audioDestLookup.CheckAction(rxChannel);
        }
    }
}
