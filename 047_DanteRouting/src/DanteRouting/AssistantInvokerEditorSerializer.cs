/*
 * Keeps a lock-guarded map from each receive channel to its Dante audio destination, filled and
 * emptied by the registry's destination registration events, and re-raises each change as its own
 * event. The single instance is created on first access to DisconnectPage, and only then
 * subscribes to the registry. GenerateAssembly looks a channel up and returns null, with a trace,
 * when no destination is registered for it.
 */
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RxChannel = SolteRen.Routing.RxChannel;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Tracks subscription (routing) changes to Dante audio destinations.
    /// </summary>
    internal class AssistantInvokerEditorSerializer
    {
        /// <summary>
        /// Keyed by the destination's RxChannel, so a later destination on the same channel
        /// replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<RxChannel, IDanteAudioDest> destsByChannel = new Dictionary<RxChannel, IDanteAudioDest>();

        private AssistantInvokerEditorSerializer()
        {
            DanteIoRegistry registry = DanteIoRegistry.Instance;
            registry.Dests.ItemsRegistered += Dests_ItemsRegistered;
            registry.Dests.ItemDeregistered += Dests_ItemDeregistered;
        }

        /// <summary>
        /// The default Lazy mode runs the constructor only once even under concurrent first access,
        /// so the registry handlers are attached only once.
        /// </summary>
        private static readonly Lazy<AssistantInvokerEditorSerializer> instance = new Lazy<AssistantInvokerEditorSerializer>(() => new AssistantInvokerEditorSerializer());

        private static TraceSource Tracer {
            get { return DanteRoutingTraceSource.Trace; }
        }

        public IDanteAudioDest GenerateAssembly(RxChannel rxChannel)
        {
            lock (destsByChannel) {
                // Only the lookup is locked; the miss is traced after the lock is released.
                if (destsByChannel.TryGetValue(rxChannel, out IDanteAudioDest audioDest)) {
                    return audioDest;
                }
            }

            Tracer.TraceEvent(TraceEventType.Information, 0,
                    "DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}", rxChannel);
            return null;
        }

        /// <summary>
        /// The singleton <see cref="DanteSubscriptionTracker"/>
        /// used to monitor subscriptions.
        /// </summary>
        public static AssistantInvokerEditorSerializer DisconnectPage {
            get { return instance.Value; }
        }

        private void StartMonitoringDest(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            RxChannel rxChannel = audioDest.RxChannel;
            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
            Tracer.TraceEvent(TraceEventType.Information, 0,
                    "DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})", audioDest);
            lock (destsByChannel) {
                // The indexer overwrites an existing entry instead of throwing on a duplicate
                // channel.
                destsByChannel[rxChannel] = audioDest;
            }

            // The event is raised after the lock is released, so handlers run without holding it.
            RaiseDestRegistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
        }

        private void StopMonitoringDest(IDanteAudioDest audioDest)
        {
            RxChannel rxChannel = audioDest.RxChannel;
            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
            lock (destsByChannel) {
                // Removing a channel that is not in the map does nothing.
                destsByChannel.Remove(rxChannel);
            }

            RaiseDestDeregistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
        }

        /// <summary>
        /// Raised when a destination is added to the map, despite its name.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> containerDisposed;

        private void RaiseDestRegistered(RegistrationEventArgs<IDanteAudioDest> e)
        {
            containerDisposed?.Invoke(this, e);
        }

        /// <summary>
        /// Raised when a destination is removed from the map.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> sessionPosition;

        private void RaiseDestDeregistered(RegistrationEventArgs<IDanteAudioDest> e)
        {
            sessionPosition?.Invoke(this, e);
        }

        private void Dests_ItemsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
        {
            // A batch registration adds each destination in turn and raises one event per
            // destination.
            foreach (AddressedRoutable<IDanteAudioDest> routable in e.Item.All) {
                StartMonitoringDest(routable.Routable);
            }
        }

        private void Dests_ItemDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
        {
            StopMonitoringDest(e.Item.Routable);
        }
    }
}
