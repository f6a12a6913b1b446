/*
 * Turns routing requests into subscriptions set on the host device of a destination's RX channel.
 * A Dante audio source becomes a subscription named by its device's browsed name and its TX
 * channel name. A Rensavia67AudioSource becomes a subscription built from its SDP GUID and slot.
 * Clearing sets the blank Dante subscription. Validation runs before anything is sent, and
 * failures come back as UnknownSource or GeneralError. When the registered suppressor reports
 * suppression, no subscription is sent but Ok is still returned.
 */
using System;
using System.Diagnostics;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    internal static class SubscriptionSetter
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource(
            "DanteRouting.SubscriptionSetter", SourceLevels.Information);

        #region Scalar Channel Routing Interface

        /// <summary>
        /// UnknownSource means no subscription could be built from the source. Otherwise the result
        /// comes from SetSubscription and is logged as queued or failed.
        /// </summary>
        public static Result MakeSubscription(IDanteAudioSource source, IDanteAudioDest dest)
        {
            var subscription = CreateSubscription(source);

            if (subscription == null)
            {
                return Result.UnknownSource;
            }

            var result = SetSubscription(dest, subscription);

            if (result == Result.Ok)
            {
                ((TraceSource)Trace).TraceEvent(
                    TraceEventType.Verbose, 0, "Queued work to make subscription from {0} to {1}", source, dest);
            }
            else
            {
                ((TraceSource)Trace).TraceEvent(
                    TraceEventType.Error, 0, "Failed to request make subscription from {0} to {1}", source,
                    dest);
            }

            return result;
        }

        /// <summary>
        /// This overload follows the same steps for a Rensavia67 source.
        /// </summary>
        public static Result MakeSubscription(Rensavia67AudioSource source, IDanteAudioDest dest)
        {
            var subscription = CreateSubscription(source);

            if (subscription == null)
            {
                return Result.UnknownSource;
            }

            var result = SetSubscription(dest, subscription);

            if (result == Result.Ok)
            {
                ((TraceSource)Trace).TraceEvent(
                    TraceEventType.Verbose, 0, "Queued work to make subscription from {0} to {1}", source, dest);
            }
            else
            {
                ((TraceSource)Trace).TraceEvent(
                    TraceEventType.Error, 0, "Failed to request make subscription from {0} to {1}", source,
                    dest);
            }

            return result;
        }

        /// <summary>
        /// Clearing means writing DanteSubscription.Blank, so it goes through the same checks and
        /// suppression as making a subscription.
        /// </summary>
        public static Result ClearSubscription(IDanteAudioDest dest)
        {
            var result = SetSubscription(dest, DanteSubscription.Blank);

            if (result == Result.Ok)
            {
                ((TraceSource)Trace).TraceEvent(
                    TraceEventType.Verbose, 0, "Queued work to clear subscription of {0}", dest);
            }
            else
            {
                ((TraceSource)Trace).TraceEvent(
                    TraceEventType.Error, 0, "Failed to request clear subscription of {0}", dest);
            }

            return result;
        }

        /// <summary>
        /// The dest, its RX channel and the channel's host device are checked in that order. The
        /// first null found is logged and returns GeneralError.
        /// </summary>
        private static Result SetSubscription(IDanteAudioDest dest, DanteSubscription subscription)
        {
            if (dest == null)
            {
                ((TraceSource)Trace).TraceEvent(TraceEventType.Error, 0,
                    "Invalid dest");

                return Result.GeneralError;
            }

            var rxChannel = dest.RxChannel;

            if (rxChannel == null)
            {
                ((TraceSource)Trace).TraceEvent(TraceEventType.Error, 0,
                    "Invalid rx channel for {0}", dest);

                return Result.GeneralError;
            }

            var device = rxChannel.HostDevice;

            if (device == null)
            {
                ((TraceSource)Trace).TraceEvent(TraceEventType.Error, 0,
                    "Invalid host device for {0}", rxChannel);

                return Result.GeneralError;
            }

            // Under suppression the device is never called, yet Ok is still returned. Callers
            // cannot tell a suppressed request from a sent one.
            if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
            {
                device.SetSubscription(rxChannel, subscription);
            }

            return Result.Ok;
        }

        /// <summary>
        /// This mirrors the Dante overload above, differing only in the subscription type passed to
        /// the device.
        /// </summary>
        private static Result SetSubscription(
            IDanteAudioDest dest, Rensavia67Subscription subscription)
        {
            if (dest == null)
            {
                ((TraceSource)Trace).TraceEvent(TraceEventType.Error, 0,
                    "Invalid dest");

                return Result.GeneralError;
            }

            var rxChannel = dest.RxChannel;

            if (rxChannel == null)
            {
                ((TraceSource)Trace).TraceEvent(TraceEventType.Error, 0,
                    "Invalid rx channel for {0}", dest);

                return Result.GeneralError;
            }

            var device = rxChannel.HostDevice;

            if (device == null)
            {
                ((TraceSource)Trace).TraceEvent(TraceEventType.Error, 0,
                    "Invalid host device for {0}", rxChannel);

                return Result.GeneralError;
            }

            if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
            {
                device.SetSubscription(rxChannel, subscription);
            }

            return Result.Ok;
        }

        /// <summary>
        /// The source must not be null because it is dereferenced unchecked. Each later step
        /// returns null at the first missing piece, which callers report as UnknownSource.
        /// </summary>
        private static DanteSubscription CreateSubscription(IDanteAudioSource source)
        {
            var txChannel = source.TxChannel;

            if (txChannel == null)
            {
                ((TraceSource)Trace).TraceEvent(
                    TraceEventType.Error, 0, "Failed to Dante TX channel from source.");

                return null;
            }

            var txDevice = txChannel.HostDevice;

            if (txDevice == null)
            {
                ((TraceSource)Trace).TraceEvent(
                    TraceEventType.Error, 0, "Failed to obtain host device for Dante TX channel.");

                return null;
            }

            // The browsed name identifies the transmitting device in the subscription. A null or
            // empty name makes the subscription impossible to build.
            var deviceName = txDevice.Names.BrowsedName;

            if (String.IsNullOrEmpty(deviceName))
            {
                ((TraceSource)Trace).TraceEvent(
                    TraceEventType.Warning, 0, "Failed to obtain source device name.");

                return null;
            }

            var channelName = txChannel.Name;

            if (String.IsNullOrEmpty(channelName))
            {
                ((TraceSource)Trace).TraceEvent(
                    TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", deviceName);

                return null;
            }

            // A subscription is built only when both the device name and the channel name are
            // non-empty.
            return new DanteSubscription(deviceName, channelName);
        }

        private static Rensavia67Subscription CreateSubscription(Rensavia67AudioSource source)
        {
            // No checks are made here; an RENSAVIA67 subscription is built from the SDP GUID and slot
            // as given, so this never returns null.
            return new Rensavia67Subscription(source.SdpGuid, source.Slot);
        }

        #endregion
    }
}
