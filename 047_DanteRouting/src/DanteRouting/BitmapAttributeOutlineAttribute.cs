using System.Diagnostics;
using SolteRen.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    internal static class BitmapAttributeOutlineAttribute
    {
        #region Private Members

        private static readonly SeverityTraceSource s_Trace =
            new SeverityTraceSource("DanteRouting.SubscriptionSetter", SourceLevels.Information);

        #endregion Private Members

        #region Public Static Methods

        /// <summary>
        /// A source whose channel, host device, device name or channel name cannot be resolved
        /// gives TIMEDOUT and sends no request. OK only means the request was queued.
        /// </summary>
        public static Result ReplacePage(IDanteAudioSource source, IDanteAudioDest dest)
        {
            DanteSubscription subscription = BuildSubscription(source);
            
            if (subscription == null)
            {
                return Result.TIMEDOUT;
            }

            Result result = SetSubscription(dest, subscription);

            if (result == Result.OK)
            {
                s_Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "Queued work to make subscription from {0} to {1}", source, dest);
            }
            else
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to request make subscription from {0} to {1}", source, dest);
            }

            return result;
        }

        /// <summary>
        /// An RENSAVIA67 subscription can always be built, so only a bad destination can make this fail.
        /// </summary>
        public static Result ReplacePage(Rensavia67AudioSource source, IDanteAudioDest dest)
        {
            Rensavia67Subscription subscription = BuildSubscription(source);
            
            if (subscription == null)
            {
                return Result.TIMEDOUT;
            }

            Result result = SetSubscription(dest, subscription);

            if (result == Result.OK)
            {
                s_Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "Queued work to make subscription from {0} to {1}", source, dest);
            }
            else
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to request make subscription from {0} to {1}", source, dest);
            }

            return result;
        }

        /// <summary>
        /// Clearing means setting the blank Dante subscription, which serves for RENSAVIA67 routes too.
        /// </summary>
        public static Result ShowNetwork(IDanteAudioDest dest)
        {
            Result result = SetSubscription(dest, DanteSubscription.Blank);

            if (result == Result.OK)
            {
                s_Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "Queued work to clear subscription of {0}", dest);
            }
            else
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to request clear subscription of {0}", dest);
            }

            return result;
        }
        
        #endregion Public Static Methods

        #region Private Static Methods

        /// <summary>
        /// Attempt to change the subscription on a <see cref="IDanteAudioDest"/>
        /// </summary>
        /// <param name="dest">
        /// The <see cref="IDanteAudioDest"/> for which the subscription should be changed.
        /// </param>
        /// <param name="subscription">
        /// The new subscription.
        /// </param>
        /// <returns>
        /// <see cref="Result.OK"/> if the device is available.
        /// </returns>
        private static Result SetSubscription(IDanteAudioDest dest, DanteSubscription subscription)
        {
            // A null destination, channel or host device gives INVAL.
            if (dest == null)
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0, "Invalid dest");

                return Result.INVAL;
            }

            RxChannel channel = dest.RxChannel;

            if (channel == null)
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0,
                    "Invalid rx channel for {0}", dest);

                return Result.INVAL;
            }

            RoutingDevice device = channel.HostDevice;

            if (device == null)
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0,
                    "Invalid host device for {0}", channel);

                return Result.INVAL;
            }

            // While modification is suppressed, OK is still returned but the device is not
            // changed, so callers cannot tell the difference.
            if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
            {
                device.SetSubscription(channel, subscription);
            }
            
            return Result.OK;
        }

        /// <summary>
        /// Attempt to change the subscription on a <see cref="IDanteAudioDest"/> to use an RENSAVIA67
        /// source.
        /// </summary>
        /// <param name="dest">
        /// The <see cref="IDanteAudioDest"/> for which the subscription should be changed.
        /// </param>
        /// <param name="subscription">
        /// The new subscription.
        /// </param>
        /// <returns>
        /// <see cref="Result.OK"/> if the device is available.
        /// </returns>
        private static Result SetSubscription(IDanteAudioDest dest, Rensavia67Subscription subscription)
        {
            if (dest == null)
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0, "Invalid dest");

                return Result.INVAL;
            }

            RxChannel channel = dest.RxChannel;

            if (channel == null)
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0,
                    "Invalid rx channel for {0}", dest);

                return Result.INVAL;
            }

            RoutingDevice device = channel.HostDevice;

            if (device == null)
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0,
                    "Invalid host device for {0}", channel);

                return Result.INVAL;
            }

            // Same suppression rule as the Dante overload.
            if (!DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed())
            {
                device.SetSubscription(channel, subscription);
            }
            
            return Result.OK;
        }

        /// <summary>
        /// Build a <see cref="DanteSubscription"/> to the requested source channel.
        /// </summary>
        /// <param name="source">
        /// The <see cref="IDanteAudioSource"/> that the subscription is to the source of.
        /// </param>
        /// <returns>
        /// The new <see cref="DanteSubscription"/>. May be <see langword="null"/>.
        /// </returns>
        private static DanteSubscription BuildSubscription(IDanteAudioSource source)
        {
            TxChannel channel = source.TxChannel;

            if (channel == null)
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to Dante TX channel from source.");

                return null;
            }

            RoutingDevice sourceDevice = channel.HostDevice;

            if (sourceDevice == null)
            {
                s_Trace.TraceEvent(TraceEventType.Error, 0,
                    "Failed to obtain host device for Dante TX channel.");

                return null;
            }

            // The subscription names the provisional device name and the channel name. A null or
            // empty value for either gives null instead of a subscription that cannot be resolved.
            string sourceDeviceName = sourceDevice.Names.ProvisionalName;

            if (string.IsNullOrEmpty(sourceDeviceName))
            {
                s_Trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to obtain source device name.");

                return null;
            }

            string txChannelName = channel.Name;

            if (string.IsNullOrEmpty(txChannelName))
            {
                s_Trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to obtain name of channel in {0}.", sourceDeviceName);
                
                return null;
            }

            var subscription = new DanteSubscription(sourceDeviceName, txChannelName);

            return subscription;
        }

        /// <summary>
        /// Build a <see cref="Rensavia67Subscription"/> to the requested RENSAVIA67 source channel.
        /// </summary>
        /// <param name="source">
        /// The <see cref="Rensavia67AudioSource"/> that the subscription is to the source of.
        /// </param>
        /// <returns>
        /// The new <see cref="Rensavia67Subscription"/>.
        /// </returns>
        private static Rensavia67Subscription BuildSubscription(Rensavia67AudioSource source)
        {
            // The subscription uses the SDP identifier and slot rather than device and channel
            // names.
            var subscription = new Rensavia67Subscription(source.SdpGuid, source.Slot);

            return subscription;
        }
        
        #endregion Private Static Methods
    }
}
