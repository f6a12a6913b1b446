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
    /// <summary>
    /// Singleton class that monitors IO registry for Dante subscriptions that
    /// have been initiated or cancelled, and raises events for these
    /// lifecycle changes.
    /// </summary>
    internal class DanteSubscriptionTracker
    {
        #region Private Fields -----------------------------------------------

        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds the tracker once, thread-safely, on first
        /// access to Instance, which is also when the registry handlers get attached.
        /// </summary>
        private static readonly Lazy<DanteSubscriptionTracker> instance =
            new Lazy<DanteSubscriptionTracker>(() => new DanteSubscriptionTracker());

        /// <summary>
        /// Keyed by rx channel, so a second dest registered on the same channel replaces the first.
        /// Every access goes through a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<RxChannel, IDanteAudioDest> audioDests = new Dictionary<RxChannel, IDanteAudioDest>();

        #endregion

        #region Private Constructors -----------------------------------------

        /// <summary>
        /// Private so the only instance is the one Lazy creates. Dests registered before this runs
        /// raise no events here and are not in the table.
        /// </summary>
        private DanteSubscriptionTracker()
        {
            var registry = DanteIoRegistry.Instance;
            registry.Dests.ItemsRegistered += Dests_ItemsRegistered;
            registry.Dests.ItemDeregistered += Dests_ItemDeregistered;
        }

        #endregion

        #region Private Properties -------------------------------------------

        private static TraceSource Trace => DanteRoutingTraceSource.Trace;

        #endregion

        #region Public Methods -----------------------------------------------

        /// <summary>
        /// Looks up an AudioDest by its rx channel. Returns null if no such
        /// dest can be found. This method is thread-safe.
        /// </summary>
        /// <param name="rxChannel">the rx channel of the required dest</param>
        /// <returns>the <see cref="IDanteAudioDest"/> for the specified
        /// channel, or null if no such object exists</returns>
        public IDanteAudioDest GetDanteAudioDest(RxChannel rxChannel)
        {
            // The lock covers only the lookup. The trace and the null return happen outside it.
            lock (audioDests)
                if (audioDests.TryGetValue(rxChannel, out IDanteAudioDest result))
                    return result;

            // A miss is traced at Information level rather than raised as an error, because
            // callers are expected to handle a null result.
            Trace.TraceEvent(TraceEventType.Information, 0,
                "DanteSubscriptionTracker.GetDanteAudioDest: no domain known for dest {0}", rxChannel);
            return null;
        }

        #endregion

        #region Public Properties --------------------------------------------

        public static DanteSubscriptionTracker Instance => instance.Value;

        #endregion

        #region Private Methods ----------------------------------------------

        /// <summary>
        /// Responds to a subscription being initiated by updating the
        /// lookup table and by raising a <c>SubscriptionStarted</c> event.
        /// </summary>
        private void AddDest([NotNull] IDanteAudioDest audioDest)
        {
            // Called once per routable in a registration batch, so a null partway through a batch
            // stops at this assert before later items are added.
            PriroraAssert.Assert(audioDest != null, "audioDest != null");

            var rxChannel = audioDest.RxChannel;
            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

            Trace.TraceEvent(TraceEventType.Information, 0,
                "DanteSubscriptionTracker.StartMonitoringDanteDestSubscriptions({0})", audioDest);

            lock (audioDests)
            {
                // The indexer is used rather than Add, so re-registering a channel overwrites the
                // entry instead of throwing.
                audioDests[rxChannel] = audioDest;
            }

            // Raised after the lock is released, so handlers can call GetDanteAudioDest without
            // holding the lock.
            OnSubscriptionStarted(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
        }

        /// <summary>
        /// Responds to a subscription being cancelled by updating the
        /// lookup table and by raising a <c>SubscriptionCancelled</c> event.
        /// </summary>
        private void RemoveDest(IDanteAudioDest audioDest)
        {
            var rxChannel = audioDest.RxChannel;

            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

            lock (audioDests)
            {
                // Removing an unknown channel is a no-op, but SubscriptionCancelled is still
                // raised for it.
                if (audioDests.TryGetValue(rxChannel, out IDanteAudioDest current) && Equals(current, audioDest))
                    audioDests.Remove(rxChannel);
            }

            OnSubscriptionCancelled(new RegistrationEventArgs<IDanteAudioDest>(audioDest));
        }

        #endregion

        #region Public Events ------------------------------------------------

        /// <summary>
        /// Occurs when a Dante audio dest subscription update has been
        /// initiated or updated.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> SubscriptionStarted;

        private void OnSubscriptionStarted(RegistrationEventArgs<IDanteAudioDest> e)
        {
            // The ?. reads the delegate once, so an unsubscribe on another thread between the
            // check and the call cannot cause a null invoke.
            SubscriptionStarted?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when a Dante subscription has been cancelled.
        /// </summary>
        public event EventHandler<RegistrationEventArgs<IDanteAudioDest>> SubscriptionCancelled;

        private void OnSubscriptionCancelled(RegistrationEventArgs<IDanteAudioDest> e)
        {
            SubscriptionCancelled?.Invoke(this, e);
        }

        #endregion

        #region Private Event Handlers ---------------------------------------

        /// <summary>
        /// One registration event can carry several routables, and each is added and announced
        /// separately.
        /// </summary>
        private void Dests_ItemsRegistered(object sender, RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>> e)
        {
            foreach (var pair in e.Item.All)
            {
                AddDest(pair.Routable);
            }
        }

        private void Dests_ItemDeregistered(object sender, RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>> e)
        {
            RemoveDest(e.Item.Routable);
        }

        #endregion
    }
}
