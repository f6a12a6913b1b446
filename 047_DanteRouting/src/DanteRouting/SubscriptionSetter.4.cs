using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using System.Diagnostics;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Static class which manages the tie between a audio destination and a subscription.
    /// </summary>
    internal static class SubscriptionSetter
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteRouting.SubscriptionSetter", SourceLevels.Information);

        /// <summary>
        /// Subscribe the dest to the Dante audio source.
        /// </summary>
        public static Result MakeSubscription(IDanteAudioSource source, IDanteAudioDest dest)
        {
            // A null subscription means the TX channel, its host device, the device name or the
            // channel name was missing, and each of those cases has already been traced.
            DanteSubscription subscription = GetSubscription(source);
            if (subscription == null)
            {
                // Failed to get a subscription for the source
                return Result.INVALID;
            }

            // Only SUCCESS_QUEUED counts as success here. The device applies the subscription
            // later, so a queued result does not mean the route is live yet.
            Result result = SetSubscription(dest, subscription);
            if (result == Result.SUCCESS_QUEUED)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Queued work to make subscription from {0} to {1}", source, dest);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to request make subscription from {0} to {1}", source, dest);
            }

            return result;
        }

        /// <summary>
        /// RENSAVIA67 overload. Its subscription is built from the source's SDP guid and slot, so it
        /// does not depend on any device or channel name being present.
        /// </summary>
        public static Result MakeSubscription(Rensavia67AudioSource source, IDanteAudioDest dest)
        {
            Rensavia67Subscription subscription = GetSubscription(source);
            if (subscription == null)
            {
                // Failed to get a subscription for the source
                return Result.INVALID;
            }

            Result result = SetSubscription(dest, subscription);
            if (result == Result.SUCCESS_QUEUED)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Queued work to make subscription from {0} to {1}", source, dest);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to request make subscription from {0} to {1}", source, dest);
            }

            return result;
        }

        /// <summary>
        /// Clearing means writing DanteSubscription.Blank to the receive channel. It goes through
        /// the same validation and suppression path as making a subscription.
        /// </summary>
        public static Result ClearSubscription(IDanteAudioDest dest)
        {
            Result result = SetSubscription(dest, DanteSubscription.Blank);
            if (result == Result.SUCCESS_QUEUED)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Queued work to clear subscription of {0}", dest);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to request clear subscription of {0}", dest);
            }

            return result;
        }

        private static Result SetSubscription(IDanteAudioDest dest, DanteSubscription subscription)
        {
            if (dest == null)
            {
                // Failed to request subscription to {0} because invalid dest
                trace.TraceEvent(TraceEventType.Error, 0, "Invalid dest");
                // A missing dest, RX channel or host device all return INVALID_SOURCE, even though
                // the fault is on the receiving side. Callers cannot tell these cases apart by the
                // result alone.
                return Result.INVALID_SOURCE;
            }

            RxChannel rxChannel = dest.RxChannel;
            if (rxChannel == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Invalid rx channel for {0}", dest);
                return Result.INVALID_SOURCE;
            }

            RoutingDevice hostDevice = rxChannel.HostDevice;
            if (hostDevice == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Invalid host device for {0}", rxChannel);
                return Result.INVALID_SOURCE;
            }
            // dest and rxChannel and hostDevice are all valid

            if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
            {
                hostDevice.SetSubscription(rxChannel, subscription);
            }

            return Result.SUCCESS_QUEUED; // Queued to make subscription in background
        }

        private static Result SetSubscription(IDanteAudioDest dest, Rensavia67Subscription subscription)
        {
            if (dest == null)
            {
                // Failed to request subscription to {0} because invalid dest
                trace.TraceEvent(TraceEventType.Error, 0, "Invalid dest");
                return Result.INVALID_SOURCE;
            }

            RxChannel rxChannel = dest.RxChannel;
            if (rxChannel == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Invalid rx channel for {0}", dest);
                return Result.INVALID_SOURCE;
            }

            RoutingDevice hostDevice = rxChannel.HostDevice;
            if (hostDevice == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Invalid host device for {0}", rxChannel);
                return Result.INVALID_SOURCE;
            }
            // dest and rxChannel and hostDevice are all valid

            if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
            {
                hostDevice.SetSubscription(rxChannel, subscription);
            }

            return Result.SUCCESS_QUEUED; // Queued to make subscription in background
        }

        /// <summary>
        /// Get the Dante subscription from the Dante audio source.
        /// </summary>
        private static DanteSubscription GetSubscription(IDanteAudioSource source)
        {
            TxChannel txChannel = source.TxChannel;
            if (txChannel == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to Dante TX channel from source.");
                return null;
            }

            RoutingDevice hostDevice = txChannel.HostDevice;
            if (hostDevice == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Failed to obtain host device for Dante TX channel.");
                return null;
            }

            // The provisional name is used as the device part of the subscription. An empty name
            // would give a subscription that matches no device, so null is returned instead.
            string deviceName = hostDevice.Names.ProvisionalName;
            if (string.IsNullOrEmpty(deviceName))
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain source device name.");
                return null;
            }

            string channelName = txChannel.Name;
            if (string.IsNullOrEmpty(channelName))
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", deviceName);
                return null;
            }

            return new DanteSubscription(deviceName, channelName);
        }

        private static Rensavia67Subscription GetSubscription(Rensavia67AudioSource source)
        {
            // There is no null check on source here. The caller must pass a non-null RENSAVIA67 source.
            return new Rensavia67Subscription(source.SdpGuid, source.Slot);
        }
    }
}
