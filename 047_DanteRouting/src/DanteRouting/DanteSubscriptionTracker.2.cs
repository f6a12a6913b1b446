/*
 * Keeps a process-wide map from each receive channel to the Dante audio destination registered for
 * it, fed by the Dante I/O registry's destination events, and republishes those changes as
 * DestRegistered and DestDeregistered. The lazily created singleton subscribes to the registry in
 * its constructor, so tracking starts on the first access to Instance. A batch registration stores
 * each destination under its RxChannel and raises one DestRegistered per destination; a
 * deregistration removes the entry only if it still maps to that same destination, then raises
 * DestDeregistered.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.IO;
    using SolteRen.Routing;

    internal class DanteSubscriptionTracker
    {
        #region fields

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode is thread-safe, so concurrent first calls to Instance
        /// create one tracker and subscribe to the registry once.
        /// </summary>
        private static readonly Lazy<DanteSubscriptionTracker> instance =
            new Lazy<DanteSubscriptionTracker>(() => new DanteSubscriptionTracker());

        /// <summary>Dictionary of current Dante routing subscriptions.</summary>
        private readonly Dictionary<RxChannel, IDanteAudioDest> audioDests =
            new Dictionary<RxChannel, IDanteAudioDest>();

        #endregion

        private DanteSubscriptionTracker()
        {
            var danteRegistry = DanteIoRegistry.Instance;

            danteRegistry.Dests.ItemsRegistered += HandleItemsRegistered;
            danteRegistry.Dests.ItemDeregistered += HandleItemDeregistered;
        }

        private static TraceSource Trace
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        public IDanteAudioDest GetDanteAudioDest(RxChannel rxChannel)
        {
            // The map is locked on every read and write so a lookup never sees it part-way through
            // an update.
            lock (audioDests)
            {
                IDanteAudioDest audioDest;
                if (audioDests.TryGetValue(rxChannel, out audioDest))
                {
                    return audioDest;
                }
            }

            // Reached when the channel has no registered destination, either never registered or
            // already deregistered; callers must handle the null returned below.
            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}",
                rxChannel);

            return null;
        }

        #region singleton accessor

        public static DanteSubscriptionTracker Instance
        {
            get { return instance.Value; }
        }

        #endregion

        #region methods

        private void StartMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(audioDest != null, "audioDest != null");

            var rxChannel = audioDest.RxChannel;

            PRIRORA.UtilsLib.PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})",
                audioDest);

            lock (audioDests)
            {
                // Indexer assignment, so a second destination for the same channel replaces the
                // first instead of throwing as Add would.
                audioDests[rxChannel] = audioDest;
            }

            // Raised after the lock is released, so handlers run without holding it and may call
            // GetDanteAudioDest.
            OnDestRegistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
        }

        private void StopMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
        {
            var rxChannel = audioDest.RxChannel;

            PRIRORA.UtilsLib.PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

            lock (audioDests)
            {
                IDanteAudioDest current;
                // Removes only when the stored destination equals the one being deregistered; if a
                // newer destination has replaced it for this channel, that newer mapping survives.
                if (audioDests.TryGetValue(rxChannel, out current) && Equals(current, audioDest))
                {
                    audioDests.Remove(rxChannel);
                }
            }

            // Raised even when nothing was removed, so subscribers still detach from this
            // destination's channel.
            OnDestDeregistered(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
        }

        #endregion

        #region events

        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestRegistered;

        private void OnDestRegistered(RegistrationEventArgs<IDanteAudioDest> e)
        {
            DestRegistered?.Invoke(this, e);
        }

        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> DestDeregistered;

        private void OnDestDeregistered(RegistrationEventArgs<IDanteAudioDest> e)
        {
            DestDeregistered?.Invoke(this, e);
        }

        #endregion

        private void HandleItemsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
        {
            // One registration event can carry several destinations; each is stored and announced
            // separately.
            foreach (var registration in e.Item.All)
            {
                StartMonitoringDanteDestSubscriptions(registration.Routable);
            }
        }

        private void HandleItemDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
        {
            StopMonitoringDanteDestSubscriptions(e.Item.Routable);
        }
    }
}
