/*
 * Keeps a local record of per-device channel subscriptions made through a ConMon Client. Subscribe
 * and Unsubscribe attach a completion callback to the request and pass it to the Client. On
 * success the callback fetches the resulting ClientSubscription from the Client and adds, replaces
 * or removes the local entry. On failure it resubmits the same request until its response count
 * reaches the limit. InvalidateAll marks every held entry invalid but keeps it, so a later
 * ResubscribeAll can find those entries and request them again; access to the list is serialised
 * by locking on the list itself.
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
    public sealed class DeviceChannelSubscriber
    {
        /// <summary>
        /// A failed request is resubmitted only while its ResponseCount is below this value; at 10
        /// or more the callback logs an error and gives up.
        /// </summary>
        private const uint MaxResponseCount = 10;
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DeviceChannelSubscriber", SourceLevels.Information);
        private readonly Client client;
        /// <summary>
        /// Holds subscriptions the Client has confirmed and also serves as the lock object. A new
        /// subscription that Matches an existing entry replaces it rather than being added beside
        /// it.
        /// </summary>
        private readonly List<ClientSubscription> activeSubscriptions = new List<ClientSubscription>();

        internal DeviceChannelSubscriber(Client client)
        {
            this.client = client;
        }

        private Client Client
        {
            get { return client; }
        }

        /// <summary>
        /// Read from the Client's own counters, not from activeSubscriptions, so it reflects what
        /// the Client holds.
        /// </summary>
        private bool TooManySubscriptions
        {
            // Uses greater-or-equal, so the check still reads true once the count has passed the
            // maximum.
            get { return Client.NumSubscriptions >= Client.MaxSubscriptions; }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while callbacks keep
        /// changing the list.
        /// </summary>
        public ClientSubscription[] AllSubscriptions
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
        /// Returns false only when the limit is already reached and nothing is sent. True means the
        /// request was handed to the Client, not that it succeeded; the outcome arrives later in
        /// OnSubscribeRequestProcessed.
        /// </summary>
        public bool Subscribe(SubscriptionRequest request)
        {
            PriroraAssert.Assert(request != null);
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Subscribe({0})", request);

            if (TooManySubscriptions)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Subscribe({0}): already reached maximum number of subscriptions.", request);
                return false;
            }

            request.Callback += OnSubscribeRequestProcessed;
            Client.RequestSubscribe(request, false);
            return true;
        }

        /// <summary>
        /// Unlike Subscribe there is no limit check, so this always returns true; the result
        /// arrives in OnUnsubscribeRequestProcessed.
        /// </summary>
        public bool Unsubscribe(SubscriptionRequest request)
        {
            PriroraAssert.Assert(request != null);
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Unsubscribe({0})", request);

            request.Callback += OnUnsubscribeRequestProcessed;
            Client.RequestUnsubscribe(request, false);
            return true;
        }

        /// <summary>
        /// Builds a fresh request from the channel and device name of each entry that is no longer
        /// valid. ToArray fixes the set of invalid entries before any Subscribe call runs, so
        /// callbacks that change the list cannot disturb the loop. The old entries stay in place
        /// until a successful subscribe replaces the one it Matches.
        /// </summary>
        internal void ResubscribeAll()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Remaking invalidated subscriptions.");

            lock (activeSubscriptions)
            {
                foreach (var request in activeSubscriptions.Where(sub => !sub.IsValid).ToArray().Select(sub => new SubscriptionRequest(sub.Channel, sub.DeviceName)))
                {
                    Subscribe(request);
                }
            }
        }

        /// <summary>
        /// Entries are only marked, not removed, which is what lets ResubscribeAll find them
        /// afterwards.
        /// </summary>
        internal void InvalidateAll()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Invalidating subscriptions.");

            lock (activeSubscriptions)
            {
                foreach (var subscription in activeSubscriptions)
                {
                    subscription.Invalidate();
                }
            }
        }

        /// <summary>
        /// Merges each given subscription into the list one at a time, taking the lock per item;
        /// entries absent from the array are left untouched.
        /// </summary>
        internal void UpdateActiveSubscriptionsFromResponse(ClientSubscription[] subscriptions)
        {
            foreach (var subscription in subscriptions)
            {
                AddOrUpdateSubscription(subscription);
            }
        }

        /// <summary>
        /// Handles three outcomes: success, which records the subscription; failure below the retry
        /// limit, which resubmits; and failure at the limit, which only logs.
        /// </summary>
        private void OnSubscribeRequestProcessed(SubscriptionRequest request)
        {
            var channel = request.Channel;
            var deviceName = request.DeviceName;

            if (request.WasSuccessful)
            {
                // The recorded object comes from the Client's lookup by channel and device name,
                // not from the request itself.
                var subscription = Client.GetClientSubscription(channel, deviceName);
                if (subscription != null)
                {
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Successfully subscribed to device channel ({0} {1})", request.DeviceName, request.Channel);
                    // The limit is checked after the fact only to warn; the subscription is still
                    // recorded.
                    if (TooManySubscriptions)
                    {
                        TraceSource.TraceEvent(TraceEventType.Warning, 0, "ProcessSubscribeResponse({0}): maximum number of subscriptions has now been reached.", request);
                    }
                    AddOrUpdateSubscription(subscription);
                    return;
                }


                // Success was reported but nothing is recorded locally, and no retry is made.
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ProcessSubscribeResponse({0}): request succeeded but subscription could not be retrieved.", request);
            }
            else if (request.ResponseCount < MaxResponseCount)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "ProcessSubscribeResponse({0}): request failed ({1}), resubmitting ({2})", request, request.ResultString, request.ResponseCount);
                // Reset before resubmitting so the same request object can be reused. For example,
                // ResponseCount 3 is below 10 and leads here, while ResponseCount 10 goes to the
                // error branch.
                request.ResetForResubmission();
                Client.RequestSubscribe(request, true);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ProcessSubscribeResponse({0}): request failed ({1}), not resubmitting ({2})", request, request.ResultString, request.ResponseCount);
            }
        }

        /// <summary>
        /// Mirrors OnSubscribeRequestProcessed, but on success it removes the matching local entry
        /// instead of adding one.
        /// </summary>
        private void OnUnsubscribeRequestProcessed(SubscriptionRequest request)
        {
            var channel = request.Channel;
            var deviceName = request.DeviceName;

            if (request.WasSuccessful)
            {
                var subscription = Client.GetClientSubscription(channel, deviceName);
                if (subscription != null)
                {
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Successfully unsubscribed from device channel ({0} {1})", request.DeviceName, request.Channel);
                    // The Client still returns a subscription for this channel and device, and
                    // that object is used to locate the local entry to drop.
                    RemoveOrUpdateSubscription(subscription);
                    return;
                }

                TraceSource.TraceEvent(TraceEventType.Error, 0, "ProcessUnsubscribeResponse({0}): request succeeded but subscription could not be retrieved.", request);
            }
            else if (request.ResponseCount < MaxResponseCount)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "ProcessUnsubscribeResponse({0}): request failed ({1}), resubmitting ({2})", request, request.ResultString, request.ResponseCount);
                request.ResetForResubmission();
                Client.RequestUnsubscribe(request, true);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ProcessUnsubscribeResponse({0}): request failed ({1}), not resubmitting ({2})", request, request.ResultString, request.ResponseCount);
            }
        }

        /// <summary>
        /// Replacement keeps the old entry's position, so the order seen through AllSubscriptions
        /// does not change when an entry is refreshed.
        /// </summary>
        private void AddOrUpdateSubscription(ClientSubscription subscription)
        {
            lock (activeSubscriptions)
            {
                var oldSubscription = activeSubscriptions.FirstOrDefault(subscription.Matches);
                if (oldSubscription == null)
                {
                    activeSubscriptions.Add(subscription);
                }
                else
                {
                    var index = activeSubscriptions.IndexOf(oldSubscription);
                    activeSubscriptions.Remove(oldSubscription);
                    activeSubscriptions.Insert(index, subscription);
                }
            }
        }

        /// <summary>
        /// Removes the first entry that Matches and invalidates that removed object, not the one
        /// passed in. If nothing matches, the call does nothing.
        /// </summary>
        private void RemoveOrUpdateSubscription(ClientSubscription subscription)
        {
            lock (activeSubscriptions)
            {
                var oldSubscription = activeSubscriptions.FirstOrDefault(sub => sub.Matches(subscription));
                if (oldSubscription != null)
                {
                    activeSubscriptions.Remove(oldSubscription);
                    oldSubscription.Invalidate();
                }
            }
        }
    }
}
