/*
 * Tracks channel types subscribed globally through a ConMon Client. GlobalSubscribe and
 * GlobalUnsubscribe attach a callback and hand the request to the Client. On success the callbacks
 * add the channel type to the local list or remove it; on failure they resubmit until the response
 * count reaches the limit. ResubscribeAll sends new requests for listed types that the Client no
 * longer reports as subscribed, so the local list acts as the memory of what should be restored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.ConMon
{
    public sealed class GlobalChannelSubscriber
    {
        /// <summary>
        /// Resubmission happens only while ResponseCount is below 10; at 10 or more the failure is
        /// logged and dropped.
        /// </summary>
        private const uint MaxResponseCount = 10;
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("GlobalChannelSubscriber", SourceLevels.Information);
        private readonly Client client;
        /// <summary>
        /// Channel types confirmed as globally subscribed, kept free of duplicates by the add path;
        /// the list is also the lock object.
        /// </summary>
        private readonly List<ChannelType> activeSubscriptions = new List<ChannelType>();

        internal GlobalChannelSubscriber(Client client)
        {
            this.client = client;
        }

        private Client Client
        {
            get { return client; }
        }

        public ChannelType[] AllSubscriptions
        {
            get
            {
                lock (activeSubscriptions)
                {
                    return activeSubscriptions.ToArray();
                }
            }
        }

        /// <summary>
        /// Asks the Client directly rather than the local list, so the answer can differ from
        /// AllSubscriptions, which is what ResubscribeAll relies on.
        /// </summary>
        public bool IsGloballySubscribedToChannel(ChannelType channelType)
        {
            return Client.IsGloballySubscribed(channelType);
        }

        /// <summary>
        /// Has no limit check and no return value; the result is only seen through the callback.
        /// </summary>
        public void GlobalSubscribe(GlobalSubscriptionRequest request)
        {
            PriroraAssert.Assert(request != null);
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "GlobalSubscribe({0})", request);

            request.Callback += OnGlobalSubscribeRequestProcessed;
            Client.RequestGlobalSubscribe(request, false);
        }

        public void GlobalUnsubscribe(GlobalSubscriptionRequest request)
        {
            PriroraAssert.Assert(request != null);
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "GlobalUnsubscribe({0})", request);

            request.Callback += OnGlobalUnsubscribeRequestProcessed;
            Client.RequestGlobalUnsubscribe(request, false);
        }

        /// <summary>
        /// Listed types stay in the list while they are resubscribed; the Contains check in the
        /// success callback stops them being added twice.
        /// </summary>
        internal void ResubscribeAll()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Remaking subscriptions.");

            lock (activeSubscriptions)
            {
                foreach (var request in activeSubscriptions.Where(x => !IsGloballySubscribedToChannel(x)).Select(x => new GlobalSubscriptionRequest(x)))
                {
                    GlobalSubscribe(request);
                }
            }
        }

        private void OnGlobalSubscribeRequestProcessed(GlobalSubscriptionRequest request)
        {
            if (request.WasSuccessful)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ProcessGlobalSubscribeResponse({0}): request succeeded", request.Channel);
                lock (activeSubscriptions)
                {
                    // Prevents a duplicate entry when a type still in the list is subscribed
                    // again, for instance by ResubscribeAll.
                    if (!activeSubscriptions.Contains(request.Channel))
                    {
                        activeSubscriptions.Add(request.Channel);
                    }
                }
            }
            else if (request.ResponseCount < MaxResponseCount)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "ProcessGlobalSubscribeResponse({0}): request failed ({1}), resubmitting ({2})", request.Channel, request.ResultString, request.ResponseCount);
                // Reset so the same request can be sent again. For example, a failure at
                // ResponseCount 9 is retried, while one at 10 is only logged.
                request.ResetForResubmission();
                Client.RequestGlobalSubscribe(request, true);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ProcessGlobalSubscribeResponse({0}): request failed ({1}), not resubmitting ({2})", request.Channel, request.ResultString, request.ResponseCount);
            }
        }

        private void OnGlobalUnsubscribeRequestProcessed(GlobalSubscriptionRequest request)
        {
            if (request.WasSuccessful)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ProcessGlobalUnsubscribeResponse({0}): request succeeded", request.Channel);
                lock (activeSubscriptions)
                {
                    // Removing a type that is not in the list leaves the list unchanged.
                    activeSubscriptions.Remove(request.Channel);
                }
            }
            else if (request.ResponseCount < MaxResponseCount)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "ProcessGlobalUnsubscribeResponse({0}): request failed ({1}), resubmitting ({2})", request.Channel, request.ResultString, request.ResponseCount);
                request.ResetForResubmission();
                Client.RequestGlobalUnsubscribe(request, true);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ProcessGlobalUnsubscribeResponse({0}): request failed ({1}), not resubmitting ({2})", request.Channel, request.ResultString, request.ResponseCount);
            }
        }
    }
}
