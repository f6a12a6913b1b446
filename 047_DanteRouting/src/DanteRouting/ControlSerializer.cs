/*
 * Requests changes to Dante subscriptions on a destination's receive channel. One change
 * subscribes the channel to a source, named by the source's host device and transmit channel name.
 * The other clears the subscription with an all-null Subscription. Both only queue the request: an
 * accepted request returns Result.Pending, a refused one returns
 * FailedToRouteRxChannelToTxChannel, and each outcome is traced.
 */
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using SolteRen.Routing;

namespace PRIRORA.DanteRouting
{
    /// <remarks>
    ///     Encapsulates routing logic for Dante routing operations.
    /// </remarks>
    internal sealed class ControlSerializer
    {
        #region Class Values

        /// <summary>
        /// One null-device, null-channel subscription is shared by every clear request.
        /// </summary>
        private static readonly Subscription clear = new Subscription(null, null);

        public static readonly SeverityTraceSource Trace = DanteRoutingTraceSource.Trace;

        #endregion

        #region Constructors

        public ControlSerializer()
        {
        }

        #endregion

        #region Instance Methods

        public Result EnableQueue(IDanteAudioSource source, IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(source != null, "source != null");
            PriroraAssert.Assert(audioDest != null, "dest != null");

            // A null subscription means the source's device or channel names could not be read.
            // That case is reported as AudioSourceDoesNotExist even though the source object
            // exists.
            var subscription = CreateSubscription(source);
            if (null == subscription)
                return Result.AudioSourceDoesNotExist;

            var request = new SubscriptionRequest(subscription);

            // A false return means the channel did not accept the request, so nothing was queued.
            if (!audioDest.RxChannel.SetSubscription(request))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to request make subscription from {0} to {1}",
                                 source, audioDest);

                return Result.FailedToRouteRxChannelToTxChannel;
            }
            Trace.TraceEvent(TraceEventType.Information, 0, "Queued work to make subscription from {0} to {1}",
                             source, audioDest);

            // Pending means the subscription was only queued, not confirmed.
            return Result.Pending;
        }

        public Result InsertXmlFile(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null);

            // Clearing does not depend on which source is currently subscribed; the same empty
            // subscription is always sent.
            if (!audioDest.RxChannel.SetSubscription(new SubscriptionRequest(ControlSerializer.clear)))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to request clear subscription of {0}", audioDest);

                return Result.FailedToRouteRxChannelToTxChannel;
            }
            Trace.TraceEvent(TraceEventType.Information, 0, "Queued work to clear subscription of {0}", audioDest);

            return Result.Pending;
        }

        private static Subscription CreateSubscription(IDanteAudioSource audioSource)
        {
            PriroraAssert.Assert(audioSource != null);

            var txChannel = audioSource.TxChannel;
            PriroraAssert.Assert(txChannel != null);

            // The checks run in order: host device, device name, channel name. The first one that
            // is missing returns null, and later checks do not run.
            var hostDevice = txChannel.HostDevice;
            if (null == hostDevice)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to obtain host device for Dante TX channel.");

                return null;
            }

            // The device's provisional name is what goes into the subscription, so a device
            // without one cannot be subscribed to.
            string deviceName = hostDevice.Names.ProvisionalName;
            if (string.IsNullOrEmpty(deviceName))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain source device name.");

                return null;
            }

            string channelName = txChannel.Name;
            if (string.IsNullOrEmpty(channelName))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", deviceName);

                return null;
            }

            return new Subscription(deviceName, channelName);
        }

        #endregion
    }
}
