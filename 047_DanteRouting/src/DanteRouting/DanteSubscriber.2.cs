/*
 * Changes Dante subscriptions on a destination's receive channel. Subscribing builds a
 * subscription from the source's host-device provisional name and TX channel name, then requests
 * it on the destination. Unsubscribing requests a shared empty subscription instead. If the
 * channel rejects the request, the result is SubscriptionFailed. If it accepts, the result is
 * BeyondScope and the trace reports the work as queued, so success here does not show the
 * subscription is already active.
 */
namespace PRIRORA.DanteRouting
{
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using System.Diagnostics;
    using SolteRenSubscription = SolteRen.Routing.Subscription;
    using SolteRenSubscriptionRequest = SolteRen.Routing.SubscriptionRequest;

    internal sealed class DanteSubscriber
    {
        /// <summary>
        /// Both names are null, so requesting this subscription clears the receive channel's
        /// current one. One instance is shared by every unsubscribe call.
        /// </summary>
        private static readonly SolteRenSubscription EmptySubscription = new SolteRenSubscription(null, null);

        public static readonly SeverityTraceSource Tracer = DanteRoutingTraceSource.Trace;

        public DanteSubscriber()
        {
        }

        /// <summary>
        /// Returns Fail before the destination is touched when no subscription can be built from
        /// the source.
        /// </summary>
        public Result Subscribe(IDanteAudioSource source, IDanteAudioDest dest)
        {
            SolteRenSubscription subscription = CreateSubscription(source);
            if (subscription == null)
            {
                return Result.Fail;
            }
            // SetSubscription returning false is the only path that yields SubscriptionFailed.
            if (!dest.RxChannel.SetSubscription(new SolteRenSubscriptionRequest(subscription)))
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to make subscription from {0} to {1}", source, dest);
                return Result.SubscriptionFailed;
            }
            Tracer.TraceEvent(TraceEventType.Information, 0, "Queued work to make subscription from {0} to {1}", source, dest);
            return Result.BeyondScope;
        }
        public Result Unsubscribe(IDanteAudioDest dest)
        {
            if (!dest.RxChannel.SetSubscription(new SolteRenSubscriptionRequest(EmptySubscription)))
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to clear subscription of {0}", dest);
                return Result.SubscriptionFailed;
            }
            Tracer.TraceEvent(TraceEventType.Information, 0, "Queued work to clear subscription of {0}", dest);
            return Result.BeyondScope;
        }

        /// <summary>
        /// Checks run in order: host device, device provisional name, then channel name. The first
        /// missing piece is traced and gives null. For example, a device with an empty provisional
        /// name fails at the second check, and the channel name is never read.
        /// </summary>
        private static SolteRenSubscription CreateSubscription(IDanteAudioSource source)
        {
            TxChannel txChannel = source.TxChannel;
            RoutingDevice device = txChannel.HostDevice;
            if (device == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to obtain host device for Dante TX channel.");
                return null;
            }
            string deviceName = ((SolteRen.Routing.Device)device).Names.ProvisionalName;
            if (string.IsNullOrEmpty(deviceName))
            {
                Tracer.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain source device name.");
                return null;
            }
            string channelName = ((SolteRen.Routing.Channel)txChannel).Name;
            if (string.IsNullOrEmpty(channelName))
            {
                Tracer.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", deviceName);
                return null;
            }
            return new SolteRenSubscription(deviceName, channelName);
        }
    }

}
