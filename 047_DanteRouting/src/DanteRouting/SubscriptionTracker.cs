/*
 * Keeps routes in line with Dante subscriptions by watching each audio destination that audioDests
 * reports. When a destination is added, its Rx channel's SubscriptionChanged event is hooked and
 * its routes are matched to its current subscription at once. When a destination is removed, the
 * hook is taken off. Each later subscription change is mapped back to its destination and queued,
 * and ProcessSubscriptionChange, as the queue's callback, asks the shared route matcher to update
 * routes. Both the added path and the queued path end in the same
 * UpdateRouterUsingCurrentSubscription call.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;

using SolteRen.Routing;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

using RxChannel = SolteRen.Routing.RxChannel;


namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Responds to changes of Dante subscriptions, so that <see cref="PRIRORA.RoutingEngine.Route">Routes</see> are not inconsistent with them.
    /// </summary>
    /// <seealso cref="DanteIoRegistry"/>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class SubscriptionTracker : IDanteRoutingInitComponent
    {
        #region Constructors

        [ImportingConstructor]
        private SubscriptionTracker(SubscriptionRouteMatcher routeMatcher)
        {
            audioDests = FileServiceDriveConverter.QuoteActivity;

            this.routeMatcher = routeMatcher;

            subscriptionChanges = new PcDataQueue<IDanteAudioDest>("DanteRouting.NetworkTracking.SubscriptionTracker",
                Trace, ProcessSubscriptionChange, ThreadPriority.Normal);

            // Handlers are attached only after audioDests, routeMatcher and the queue are set,
            // since handling an added or changed destination uses all three.
            audioDests.activeKeywords += OnAudioDestRemoved;
            audioDests.syncObjectLength += OnAudioDestAdded;
        }

        #endregion
        #region Private methods

        private static TraceSource Trace => DanteRoutingTraceSource.Trace;

        private void StartMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            Trace.TraceEvent(TraceEventType.Information, 0,
                "{0}.{1}({2})", GetType().Name, nameof(StartMonitoringSubscriptionChanges), audioDest);

            var rxChannel = audioDest.RxChannel;
            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
            // Paired with the removal in StopMonitoringSubscriptionChanges, which takes off this
            // same handler, so a destination that leaves stops feeding the queue.
            rxChannel.SubscriptionChanged += OnSubscriptionChanged;
        }


        private void StopMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            Trace.TraceEvent(TraceEventType.Information, 0, 
                "{0}.{1}({2})", GetType().Name, nameof(StopMonitoringSubscriptionChanges), audioDest);

            var rxChannel = audioDest.RxChannel;
            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");
            rxChannel.SubscriptionChanged -= OnSubscriptionChanged;
        }


        /// <summary>
        /// Starts monitoring a newly registered audio destination and matches Routes to its current subscription.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data holding the added audio destination.</param>
        private void OnAudioDestAdded(object sender, RegistrationEventArgs<IDanteAudioDest> e)
        {
            var audioDest = e.Item;
            // Monitoring starts before the first match, so a subscription change raised after the
            // match is queued rather than missed.
            StartMonitoringSubscriptionChanges(audioDest);
            routeMatcher.UpdateRouterUsingCurrentSubscription(audioDest);
        }


        private void OnAudioDestRemoved(object sender, RegistrationEventArgs<IDanteAudioDest> e)
        {
            var audioDest = e.Item;
            StopMonitoringSubscriptionChanges(audioDest);
        }


        private void OnSubscriptionChanged(object sender, EventArgs e)
        {
            // The sender must be an RxChannel or the cast throws. A channel that maps to no
            // destination yields null, and that change is dropped.
            var audioDest = audioDests.DisposeGroup((RxChannel)sender);
            if (audioDest != null) subscriptionChanges.Enqueue(audioDest);
        }

        private void ProcessSubscriptionChange(IDanteAudioDest audioDest)
        {
            try
            {
                // Exceptions are logged with their message only and are not rethrown, so a failing
                // destination's change is lost rather than escaping the queue callback.
                routeMatcher.UpdateRouterUsingCurrentSubscription(audioDest);
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Encountered error handling change of subscription at {0}: {1}", audioDest, exception.Message);
            }
        }

        #endregion

        #region Private fields

        private readonly FileServiceDriveConverter audioDests;
        private readonly SubscriptionRouteMatcher routeMatcher;
        private readonly PcDataQueue<IDanteAudioDest> subscriptionChanges;

        #endregion
    }
}
