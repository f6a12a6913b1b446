/*
 * Keeps a map from each Dante receive channel to the audio destination registered for it, and
 * fills it from the registry's Dests register and deregister events. The single lazily built
 * instance subscribes to those events in its private constructor, so the map only sees
 * registrations made after Instance is first read; earlier ones are not replayed. After storing or
 * removing an entry it raises DanteDestAdded or DanteDestRemoved outside the lock, so listeners
 * such as the subscription change tracker follow each change. GetDanteAudioDest lets channel event
 * handlers turn a channel back into its destination.
 */
using System.Collections.Generic;
using System.Diagnostics;
using SolteRen.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    internal class DanteDestTracker
    {
        /// <summary>
        /// Every read and write locks on this dictionary itself, because entries change from
        /// registry callbacks while lookups come from channel subscription events.
        /// </summary>
        private readonly Dictionary<RxChannel, IDanteAudioDest> rxChannels = new Dictionary<RxChannel, IDanteAudioDest>();

        #region construction and destruction

        private DanteDestTracker()
        {
            var dad = DanteIoRegistry.Instance;
            dad.Dests.ItemsRegistered += registry_RegisteredItems;
            dad.Dests.ItemDeregistered += registry_DeregisteredItems;
        }

        #endregion

        #region properties

        private static TraceSource Trace
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        #endregion

        #region instance methods

        /// <summary>
        /// Returns null, after an information trace, when the channel has no entry, for example
        /// when its destination was deregistered before a late channel event arrived.
        /// </summary>
        public IDanteAudioDest GetDanteAudioDest(RxChannel rxChannel)
        {
            lock (rxChannels)
            {
                IDanteAudioDest result;
                if (rxChannels.TryGetValue(rxChannel, out result))
                {
                    return result;
                }
            }

            Trace.TraceEvent(TraceEventType.Information, 0, "DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}", rxChannel);
            return null;
        }

        private void StartMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            var rxChannel = audioDest.RxChannel;
            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
            Trace.TraceEvent(TraceEventType.Information, 0, "DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})", audioDest);

            lock (rxChannels)
            {
                // Uses indexer assignment rather than Add, so registering a destination again for
                // the same channel replaces the earlier entry instead of throwing.
                rxChannels[(RxChannel)rxChannel] = audioDest;
            }
            // Raised after the lock is released, so handler work does not hold up lookups on other
            // threads.
            OnDanteDestAdded(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
        }

        private void StopMonitoringDanteDestSubscriptions(IDanteAudioDest audioDest)
        {
            var rxChannel = audioDest.RxChannel;
            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
            lock (rxChannels)
            {
                // Remove on a key that is not present returns false without throwing, and
                // DanteDestRemoved is still raised below.
                rxChannels.Remove((RxChannel)rxChannel);
            }
            OnDanteDestRemoved(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
        }

        public static DanteDestTracker Instance
        {
            get { return SingletonHolder.Value; }
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode builds the tracker exactly once, on the
        /// first read of Instance, even under concurrent first access.
        /// </summary>
        private static readonly System.Lazy<DanteDestTracker> SingletonHolder = new System.Lazy<DanteDestTracker>(() => new DanteDestTracker());

        public event System.EventHandler<RegistrationEventArgs<IDanteAudioDest>> DanteDestRemoved;

        public event System.EventHandler<RegistrationEventArgs<IDanteAudioDest>> DanteDestAdded;

        #endregion

        #region event dispatchers

        private void OnDanteDestAdded(RegistrationEventArgs<IDanteAudioDest> e)
        {
            // Copying the delegate first means an unsubscribe on another thread cannot null it
            // between the check and the call.
            var handler = DanteDestAdded;
            handler?.Invoke(this, e);
        }

        private void OnDanteDestRemoved(RegistrationEventArgs<IDanteAudioDest> e)
        {
            var handler = DanteDestRemoved;
            handler?.Invoke(this, e);
        }

        #endregion

        #region event handlers

        /// <summary>
        /// One registration event can carry several addressed routables, and each one's destination
        /// is added in turn and raises its own DanteDestAdded.
        /// </summary>
        private void registry_RegisteredItems(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
        {
            foreach (var pair in e.Item.All)
            {
                StartMonitoringDanteDestSubscriptions(pair.Routable);
            }
        }

        /// <summary>
        /// A deregistration carries a single routable, so exactly one destination is removed per
        /// event.
        /// </summary>
        private void registry_DeregisteredItems(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
        {
            StopMonitoringDanteDestSubscriptions(e.Item.Routable);
        }
        #endregion
    }
}
