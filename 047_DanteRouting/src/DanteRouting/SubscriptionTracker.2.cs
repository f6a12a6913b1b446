/*
 * Watches the subscription of every Dante audio destination that the subscription tracker reports
 * and keeps the router's shadow routes matched to it. On DestRegistered it hooks the destination
 * channel's SubscriptionChanged event and updates routes at once; on DestDeregistered it unhooks.
 * Each subscription change looks up the channel's destination and, if one is still registered,
 * enqueues it; the queue's callback asks the route matcher to update and logs, rather than
 * rethrows, any exception.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.CmdInterp.Param.Dest;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;
    using SolteRen.Routing;

    /// <summary>Monitors DanteAudioDests to determine their routing subscription and keep it refreshed.</summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SubscriptionTracker : IDanteRoutingInitComponent
    {
        #region fields

        private readonly PcDataQueue<IDanteAudioDest> subscriptionChangeQueue;
        private readonly DanteSubscriptionTracker danteSubscriptionTracker;
        private readonly SubscriptionRouteMatcher routeMatcher;

        #endregion

        #region construction

        [ImportingConstructor]
        private SubscriptionTracker(SubscriptionRouteMatcher routeMatcher)
        {
            danteSubscriptionTracker = DanteSubscriptionTracker.Instance;
            this.routeMatcher = routeMatcher;

            // HandleSubscriptionChange is the callback given to this queue for the destinations
            // that OnSubscriptionChanged enqueues.
            subscriptionChangeQueue = new PcDataQueue<IDanteAudioDest>(
                "DanteRouting.NetworkTracking.SubscriptionTracker", Trace, HandleSubscriptionChange, System.Threading.ThreadPriority.Normal);

            // Handlers are attached after the queue exists, so a registration raised right away
            // can already enqueue changes.
            danteSubscriptionTracker.DestDeregistered += OnDestDeregistered;
            danteSubscriptionTracker.DestRegistered += OnDestRegistered;
        }

        #endregion

        #region properties

        private static TraceSource Trace
        {
            get { return DanteRoutingTraceSource.Trace; }
        }
        #endregion

        #region methods


        #region StartMonitoringSubscriptionChanges

        private void StartMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");

            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "SubscriptionTracker.StartMonitoringSubscriptionChanges({0})",
                audioDest);

            var rxChannel = audioDest.RxChannel;

            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

            // One handler serves every channel; OnSubscriptionChanged tells them apart by the
            // sender.
            rxChannel.SubscriptionChanged += OnSubscriptionChanged;
        }

        #endregion

        #region StopMonitoringSubscriptionChanges

        private void StopMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");

            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "SubscriptionTracker.StopMonitoringSubscriptionChanges({0})",
                audioDest);

            var rxChannel = audioDest.RxChannel;

            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

            // The same method group is removed, so the delegate matches the one added for this
            // channel and the handler is detached.
            rxChannel.SubscriptionChanged -= OnSubscriptionChanged;
        }

        #endregion

        private void OnDestRegistered(object sender, RegistrationEventArgs<IDanteAudioDest> e)
        {
            var audioDest = e.Item;
            StartMonitoringSubscriptionChanges(audioDest);
            // Hook first, then update: a change arriving between the two is still queued, and the
            // immediate update covers the subscription as it stood at registration.
            routeMatcher.UpdateRouterUsingCurrentSubscription(audioDest);
        }

        private void OnDestDeregistered(object sender, RegistrationEventArgs<IDanteAudioDest> e)
        {
            var audioDest = e.Item;
            StopMonitoringSubscriptionChanges(audioDest);
        }

        private void OnSubscriptionChanged(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only to RxChannel objects.
            var rxChannel = (RxChannel)sender;

            var audioDest = danteSubscriptionTracker.GetDanteAudioDest(rxChannel);

            // Null means no destination is registered for the channel, for example one
            // deregistered after the change was raised, so the change is dropped.
            if (audioDest != null)
            {
                subscriptionChangeQueue.Enqueue(audioDest);
            }
        }

        private void HandleSubscriptionChange(IDanteAudioDest audioDest)
        {
            // Exceptions are caught so a failure for one destination is only logged and does not
            // escape into the queue's processing.
            try
            {
                routeMatcher.UpdateRouterUsingCurrentSubscription(audioDest);
            }
            catch (Exception e)
            {
                Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Encountered error handling change of subscription at {0}: {1}",
                    audioDest,
                    e.Message);
            }
        }
        #endregion
    }
}
