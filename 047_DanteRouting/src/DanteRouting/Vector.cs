/*
 * Lazily created process-wide instance, reached through SortStream, that listens to
 * DanteIoRegistry destination registrations. It keeps a map from each destination's RxChannel back
 * to the destination, which JoinCondition queries. It re-raises each addition as timerHandle and
 * each removal as namesInstance. The map is updated before each event is raised, so handlers can
 * rely on the lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SolteRen.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    internal class Vector
    {
        /// <summary>
        /// Lazy with only a factory uses its default thread-safe mode, so the constructor, and its
        /// registry subscriptions, run at most once.
        /// </summary>
        private static readonly Lazy<Vector> instance = new Lazy<Vector>(() => new Vector());

        private Vector()
        {
            DanteIoRegistry registry = DanteIoRegistry.Instance;

            registry.Dests.ItemsRegistered += this.HandleDestsRegistered;
            registry.Dests.ItemDeregistered += this.HandleDestDeregistered;
        }

        private static TraceSource Tracer
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        /// <summary>
        /// The lookup holds the lock, but a miss is traced after the lock is released, and null is
        /// returned.
        /// </summary>
        public IDanteAudioDest JoinCondition(RxChannel rxChannel)
        {
            lock (this.destsByChannel)
            {
                IDanteAudioDest audioDest;

                if (this.destsByChannel.TryGetValue(rxChannel, out audioDest))
                {
                    return audioDest;
                }
            }

            Tracer.TraceEvent(TraceEventType.Information, 0, "DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}", rxChannel);

            return null;
        }

        public static Vector SortStream
        {
            get { return instance.Value; }
        }

        private void StartMonitoringDest(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");

            var rxChannel = audioDest.RxChannel;

            PriroraAssert.Assert((object)rxChannel != null, "rxChannel != null");

            Tracer.TraceEvent(TraceEventType.Information, 0, "DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})", audioDest);

            lock (this.destsByChannel)
            {
                // Registering a second destination on the same channel replaces the earlier entry.
                this.destsByChannel[rxChannel] = audioDest;
            }

            // This is raised after the map entry exists, so subscribers that look the channel up
            // later find the destination.
            this.OnDestRegistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
        }

        private void StopMonitoringDest(IDanteAudioDest audioDest)
        {
            var rxChannel = audioDest.RxChannel;

            PriroraAssert.Assert((object)rxChannel != null, "rxChannel != null");

            lock (this.destsByChannel)
            {
                // Once the entry is removed, JoinCondition returns null for this channel, even
                // before namesInstance subscribers run.
                this.destsByChannel.Remove(rxChannel);
            }

            this.OnDestDeregistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
        }

        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> timerHandle;

        private void OnDestRegistered(RegistrationEventArgs<IDanteAudioDest> e)
        {
            // The null-conditional invoke reads the delegate once, so an unsubscribe on another
            // thread cannot cause a null call.
            this.timerHandle?.Invoke(this, e);
        }

        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> namesInstance;

        private void OnDestDeregistered(RegistrationEventArgs<IDanteAudioDest> e)
        {
            this.namesInstance?.Invoke(this, e);
        }

        private void HandleDestsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
        {
            // A batch registration is split up, so timerHandle fires once per destination.
            foreach (var addressedRoutable in e.Item.All)
            {
                this.StartMonitoringDest(addressedRoutable.Routable);
            }
        }

        private void HandleDestDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
        {
            this.StopMonitoringDest(e.Item.Routable);
        }

        /// <summary>
        /// This dictionary is also the lock object for every access to itself.
        /// </summary>
        private readonly Dictionary<RxChannel, IDanteAudioDest> destsByChannel = new Dictionary<RxChannel, IDanteAudioDest>();
    }
}
