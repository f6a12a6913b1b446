/*
 * Turns Dante routing requests into RX channel subscription requests. MakeSubscription builds a
 * subscription that names the source's host device by its provisional name and the TX channel by
 * its name, then submits it to the dest's RX channel. ClearSubscription submits an empty
 * subscription instead. Both return Result.Unchanged once the request is accepted, because the
 * traced message only reports the work as queued.
 */
using System.Diagnostics;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using Severity = PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    internal sealed class DanteSubscriber
    {
        public DanteSubscriber() { }

        /// <summary>
        /// Shared empty subscription with null device and channel names, sent by ClearSubscription
        /// to remove a dest's subscription.
        /// </summary>
        private static readonly Subscription EmptySubscription = new Subscription(null, null);

        public static readonly PRIRORA.Severity.SeverityTraceSource Trace = DanteRoutingTraceSource.Trace;

        public Result MakeSubscription(IDanteAudioSource source,
            IDanteAudioDest dest)
        {
            PriroraAssert.Assert(source != null, "source != null");
            PriroraAssert.Assert(dest != null, "dest != null");
            var subscription = CreateSubscription(source);
            // A subscription that cannot be built yields Result.Failure, while a refused request
            // below yields Result.Fail, so callers can tell the two outcomes apart.
            if (subscription == null)
                return Result.Failure;
            if (!dest.RxChannel.SetSubscription(new SubscriptionRequest(subscription)))
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to request make subscription from {0} to {1}", source, dest);
                return Result.Fail;
            }

            Trace.TraceEvent(TraceEventType.Information, 0,
                "Queued work to make subscription from {0} to {1}", source, dest);
            return Result.Unchanged;
        }

        public Result ClearSubscription(IDanteAudioDest dest)
        {
            PriroraAssert.Assert(dest != null);
            if (!dest.RxChannel.SetSubscription(new SubscriptionRequest(EmptySubscription)))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to request clear subscription of {0}",
                    dest);
                return Result.Fail;
            }

            Trace.TraceEvent(TraceEventType.Information, 0, "Queued work to clear subscription of {0}",
                dest);
            return Result.Unchanged;
        }

        /// <summary>
        /// Returns null, after tracing why, when the TX channel has no host device or when the
        /// device or channel name is null or empty. This keeps callers from submitting a
        /// subscription with missing names.
        /// </summary>
        private static Subscription CreateSubscription(IDanteAudioSource source)
        {
            PriroraAssert.Assert(source != null);
            var txChannel = source.TxChannel;
            PriroraAssert.Assert(txChannel != null);
            var hostDevice = txChannel.HostDevice;
            if (hostDevice == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to obtain host device for Dante TX channel.");
                return null;
            }

            var deviceName = hostDevice.Names.ProvisionalName;
            if (string.IsNullOrEmpty(deviceName))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain source device name.");
                return null;
            }

            var channelName = txChannel.Name;
            if (string.IsNullOrEmpty(channelName))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to obtain name of channel in {0}.", deviceName);
                return null;
            }

            return new Subscription(deviceName, channelName);
        }
    }
}
