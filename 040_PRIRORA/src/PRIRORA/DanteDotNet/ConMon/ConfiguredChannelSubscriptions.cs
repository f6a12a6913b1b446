/*
 * Mirrors a channels subscriber's activated, changed and deactivated events into one locked list
 * of channel subscriptions. Each added or changed subscription replaces any stored entry it
 * matches, keeping that entry's position, and then raises SubscriptionStatusChanged. When the
 * client disconnects, every stored subscription is invalidated but kept. On reconnect, each
 * invalid one is requested again from the subscriber by channel and device name. Deactivation
 * removes and invalidates the entry without raising the status event, and disposal detaches every
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.ConMon
{
    public sealed class ConfiguredChannelSubscriptions : ClientComponent
    {
        /// <summary>
        /// Guarded by locking on the list itself; replaced entries keep their index, so order
        /// follows first arrival.
        /// </summary>
        private readonly List<ClientSubscription> m_AllSubscriptions =
            new List<ClientSubscription>();

        private ChannelsSubscriber m_ChannelsSubscriber;

        /// <summary>
        /// Explicit backing delegate for the event, so that Dispose can drop all listeners at once.
        /// </summary>
        private EventHandler<ClientSubscriptionEventArgs> m_SubscriptionStatusChanged;

        internal ConfiguredChannelSubscriptions(Client client, ChannelsSubscriber channelsSubscriber)
            : base(client)
        {
            PriroraAssert.Assert(client != null, "client != null");
            PriroraAssert.Assert(channelsSubscriber != null, "channelsSubscriber != null");
            m_ChannelsSubscriber = channelsSubscriber;
            m_ChannelsSubscriber.SubscriptionActivated += ChannelsSubscriberSubscriptionAdded;
            m_ChannelsSubscriber.SubscriptionsChanged += ChannelsSubscriberSubscriptionsUpdated;
            m_ChannelsSubscriber.SubscriptionDeactivated += ChannelsSubscriberSubscriptionRemoved;
            Client.Reconnected += ClientOnReconnected;
            Client.Disconnected += ClientOnDisconnected;
        }

        public ClientSubscription[] AllSubscriptions
        {
            get
            {
                lock (m_AllSubscriptions)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it while
                    // events keep changing the list.
                    return m_AllSubscriptions.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds or replaces in place, for example [A, B, C] plus a new B2 that matches B gives [A,
        /// B2, C]. The announcement comes after the lock is released, so status handlers run
        /// without holding the list.
        /// </summary>
        private void AddSubscription(ClientSubscription subscription)
        {
            PriroraAssert.Assert(subscription != null, "subscription != null");
            lock (m_AllSubscriptions)
            {
                // The incoming subscription's Matches is called with each stored entry, and the
                // first hit wins.
                var existing = m_AllSubscriptions.FirstOrDefault(subscription.Matches);
                if (existing == null)
                {
                    m_AllSubscriptions.Add(subscription);
                }
                else
                {
                    var index = m_AllSubscriptions.IndexOf(existing);
                    m_AllSubscriptions.Remove(existing);
                    m_AllSubscriptions.Insert(index, subscription);
                }
            }

            AnnounceSubscriptionStatus(subscription);
        }

        /// <summary>
        /// Marks entries invalid without removing them, so that RemakeInvalidatedSubscriptions can
        /// find them after reconnecting.
        /// </summary>
        private void OnSubscriptionsMightNoLongerBeValid()
        {
            lock (m_AllSubscriptions)
            {
                foreach (var clientSubscription in m_AllSubscriptions)
                {
                    clientSubscription.Invalidate();
                }
            }
        }

        private void RemakeInvalidatedSubscriptions()
        {
            lock (m_AllSubscriptions)
            {
                // ToArray copies the invalid entries first, so if Subscribe raises an activation
                // that changes the list, this loop is unaffected. The lock is reentrant on the
                // same thread.
                var invalidSubscriptions =
                    m_AllSubscriptions.Where(subscription => !subscription.IsValid).ToArray();
                Client.Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "ConfiguredChannelSubscriptions.RemakeInvalidatedSubscriptions: attempting to remake {0} invalidated subscriptions.",
                    invalidSubscriptions.Length);
                foreach (var subscriptionRequest in
                    invalidSubscriptions.Select(
                        subscription =>
                            new SubscriptionRequest(subscription.Channel, subscription.DeviceName)))
                {
                    // The new subscription reaches the list only through the subscriber's
                    // activated or changed events, which replace the matching invalid entry.
                    m_ChannelsSubscriber.Subscribe(subscriptionRequest);
                }
            }
        }

        private void ClientOnReconnected(object sender, EventArgs eventArgs)
        {
            RemakeInvalidatedSubscriptions();
        }

        private void ClientOnDisconnected(object sender, EventArgs eventArgs)
        {
            OnSubscriptionsMightNoLongerBeValid();
        }

        private void ChannelsSubscriberSubscriptionAdded(object sender,
            ClientSubscriptionEventArgs eventArgs)
        {
            var subscription = eventArgs.Subscription;
            // An activation without a subscription is ignored.
            if (subscription != null)
            {
                AddSubscription(subscription);
            }
        }

        private void ChannelsSubscriberSubscriptionsUpdated(object sender,
            ClientSubscriptionsEventArgs eventArgs)
        {
            // Each entry goes through AddSubscription, so every one raises its own status event.
            foreach (var subscription in eventArgs.ClientSubscriptions)
            {
                AddSubscription(subscription);
            }
        }

        private void ChannelsSubscriberSubscriptionRemoved(object sender,
            ClientSubscriptionEventArgs eventArgs)
        {
            var removed = eventArgs.Subscription;
            lock (m_AllSubscriptions)
            {
                // Here each stored entry's Matches is called with the removed subscription, the
                // reverse direction of AddSubscription.
                var existing = m_AllSubscriptions.FirstOrDefault(subscription => subscription.Matches(removed));
                if (existing != null)
                {
                    m_AllSubscriptions.Remove(existing);
                    // The entry is invalidated after it leaves the list, and no status event is
                    // raised for the removal.
                    existing.Invalidate();
                }
            }
        }

        private void AnnounceSubscriptionStatus(ClientSubscription subscription)
        {
            PriroraAssert.Assert(subscription != null, "subscription != null");
            Client.Trace.TraceEvent(TraceEventType.Verbose, 0,
                "AnnounceSubscriptionStatus: {0} ({1})", subscription, subscription.RxStatus);
            // Copying the delegate to a local means a listener removed between the null check and
            // the call cannot cause a null invocation.
            var handler = m_SubscriptionStatusChanged;
            if (handler != null)
            {
                handler(this, new ClientSubscriptionEventArgs(subscription));
            }
        }

        public event EventHandler<ClientSubscriptionEventArgs> SubscriptionStatusChanged
        {
            add { m_SubscriptionStatusChanged += value; }
            remove { m_SubscriptionStatusChanged -= value; }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    m_SubscriptionStatusChanged = null;
                    var client = Client;
                    if (client != null)
                    {
                        client.Reconnected -= ClientOnReconnected;
                        client.Disconnected -= ClientOnDisconnected;
                    }

                    var channelsSubscriber = m_ChannelsSubscriber;
                    if (channelsSubscriber != null)
                    {
                        channelsSubscriber.SubscriptionActivated -= ChannelsSubscriberSubscriptionAdded;
                        channelsSubscriber.SubscriptionsChanged -= ChannelsSubscriberSubscriptionsUpdated;
                        channelsSubscriber.SubscriptionDeactivated -= ChannelsSubscriberSubscriptionRemoved;
                        m_ChannelsSubscriber = null;
                    }
                }
            }
            finally
            {
                // Runs even if detaching a handler throws.
                base.Dispose(disposing);
            }
        }
    }
}
