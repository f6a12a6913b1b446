/*
 * Changes a Dante destination's receive-channel subscription: LoadEditor subscribes it to a source
 * identified by device and channel name, and CopyResource clears it with an empty subscription.
 * Both only queue the request on the channel. A refused request is traced as an error and returns
 * RouteOperationFailed. An accepted request is traced and returns DestinationAlreadyRouted, which
 * callers such as NetworkManager pass back unchanged.
 */
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine;


using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    internal sealed class ToolboxList
    {
        /// <summary>
        /// One shared subscription with no device and no channel, used for every clear request.
        /// </summary>
        static readonly Subscription EmptySubscription = new Subscription(null, null);
        /// <summary>
        /// Public alias of the shared Dante routing trace source.
        /// </summary>
        public static readonly SeverityTraceSource urlInstance = DanteRoutingTraceSource.Trace;
        public Result LoadEditor(IDanteAudioSource audioSource,
                                        IDanteAudioDest audioDest)
        {
            Subscription subscription = CreateSubscription(audioSource);
            if(subscription == null)
            {
                // Any missing part of the source's identity is reported as SourceNotFound;
                // CreateSubscription has already traced the detail.
                return Result.SourceNotFound;
            }

            if(!audioDest.RxChannel.SetSubscription(new SubscriptionRequest(subscription)))
            {
                urlInstance.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Failed to make subscription from {0} to {1}", audioSource, audioDest);
                return Result.RouteOperationFailed;
            }

            urlInstance.TraceEvent(
                TraceEventType.Information,
                0,
                "Queued work to make subscription from {0} to {1}", audioSource, audioDest);
            return Result.DestinationAlreadyRouted;
        }

        public Result CopyResource(IDanteAudioDest audioDest)
        {
            if(!audioDest.RxChannel.SetSubscription(new SubscriptionRequest(EmptySubscription)))
            {
                urlInstance.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Failed to clear subscription of {0}", audioDest);
                return Result.RouteOperationFailed;
            }

            urlInstance.TraceEvent(
                TraceEventType.Information,
                0,
                "Queued work to clear subscription of {0}", audioDest);
            return Result.DestinationAlreadyRouted;
        }

        /// <summary>
        /// Builds the subscription from the host device's provisional name and the transmit
        /// channel's name. A missing host device is traced as an error and an empty name as a
        /// warning, and each of these cases returns null.
        /// </summary>
        static Subscription CreateSubscription(IDanteAudioSource audioSource)
        {
            PRIRORA.DanteDotNet.Routing.TxChannel txChannel = audioSource.TxChannel;
            RoutingDevice hostDevice = txChannel.HostDevice;
            if(hostDevice == null)
            {
                urlInstance.TraceEvent(
                    TraceEventType.Error, 0, "Failed to obtain host device for Dante TX channel.");
                return null;
            }

            string deviceName = hostDevice.Names.ProvisionalName;
            if(string.IsNullOrEmpty(deviceName))
            {
                urlInstance.TraceEvent(
                    TraceEventType.Warning, 0, "Failed to obtain source device name.");
                return null;
            }

            string channelName = txChannel.Name;
            if(string.IsNullOrEmpty(channelName))
            {
                urlInstance.TraceEvent(
                    TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", deviceName);
                return null;
            }

            return new Subscription(deviceName, channelName);
        }
    }
}
