/*
 * Keeps a map from receive channel to Dante audio destination, fed by the IO registry's Dests
 * events: parentVersion starts monitoring and childUrl stops it. It rebroadcasts each change as
 * DestAdded or DestRemoved. The map is guarded by locking the dictionary itself, and events and
 * traces run after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using SolteRen.Routing;
using PRIRORA.RoutingEngine;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    ///     Keeps track of Dante audio destinations by their receive channel.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DanteSubscriptionTracker
    {
        /// <summary>
        /// Holds one destination per receive channel. A later registration on the same channel
        /// replaces the earlier one.
        /// </summary>
        private readonly Dictionary<RxChannel, IDanteAudioDest> destsByChannel
            = new Dictionary<RxChannel, IDanteAudioDest>();

        [ImportingConstructor]
        DanteSubscriptionTracker([Import] DanteIORegistry ioRegistry)
        {
            ioRegistry.Dests.parentVersion += DestsOnRegistered;
            ioRegistry.Dests.childUrl  += DestsOnUnregistered;
        }

        TraceSource Trace => DanteRoutingTraceSource.Trace;

        /// <summary>
        /// A miss logs an Information event with id 8 outside the lock and returns null.
        /// </summary>
        public IDanteAudioDest GetDanteAudioDest(RxChannel rxChannel)
        {
            lock (this.destsByChannel)
            {
                if (this.destsByChannel.TryGetValue(rxChannel, out var dest))
                    return dest;
            }

            Trace.TraceEvent(TraceEventType.Information, 8,
                             "DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}", rxChannel);
            return null;
        }

        void StartMonitoringDanteDestSubscriptions(IDanteAudioDest dest)
        {
            var rxChannel = dest.RxChannel;
            Trace.TraceEvent(TraceEventType.Information, 8,
                             "DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})", dest);
            lock (this.destsByChannel)
                this.destsByChannel[rxChannel] = dest;
            OnDestAdded(new RegistrationEventArgs<IDanteAudioDest>(dest));
        }

        void StopMonitoringDanteDestSubscriptions(IDanteAudioDest dest)
        {
            var rxChannel = dest.RxChannel;
            lock (this.destsByChannel)
                if (this.destsByChannel.TryGetValue(rxChannel, out var current) && Equals(current, dest))
                    this.destsByChannel.Remove(rxChannel);
            OnDestRemoved(new RegistrationEventArgs<IDanteAudioDest>(dest));
        }

        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestAdded;

        void OnDestAdded(RegistrationEventArgs<IDanteAudioDest> e)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // check and the call.
            var c = DestAdded;
            c?.Invoke(this, e);
        }

        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestRemoved;

        void OnDestRemoved(RegistrationEventArgs<IDanteAudioDest> e)
        {
            var c = DestRemoved;
            c?.Invoke(this, e);
        }

        void DestsOnRegistered(Object sender, RegistrationEventArgs<RoutingEngine.ProjectSiteRegistryTree<IDanteAudioDest>> e)
        {
            StartMonitoringDanteDestSubscriptions(e.Item.DetachBookmark);
        }

        void DestsOnUnregistered(Object sender, RegistrationEventArgs<RoutingEngine.ProjectSiteRegistryTree<IDanteAudioDest>> e)
        {
            StopMonitoringDanteDestSubscriptions(e.Item.DetachBookmark);
        }
    }
}
