/*
 * Tracks, as a duplicate-free list, the channel types that a global subscriber reports as
 * activated, and drops them when it reports them deactivated. When the client reconnects, each
 * tracked type that the subscriber says is not currently subscribed is requested again.
 * Disconnects are not handled, so the list is left unchanged across them. Disposal detaches the
 * reconnect handler, clears the list, and unhooks from the subscriber.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.ConMon
{
    public sealed class ConfiguredGlobalSubscriptions : ClientComponent
    {
        private GlobalSubscriber m_GlobalSubscriber;
        /// <summary>
        /// Used as a set: GlobalSubscriptionAdded checks Contains before adding. Every access locks
        /// the list itself.
        /// </summary>
        private readonly List<ChannelType> m_AllSubscriptions = new List<ChannelType>();

        public ConfiguredGlobalSubscriptions(Client client, GlobalSubscriber globalSubscriber)
            : base(client)
        {
            m_GlobalSubscriber = globalSubscriber;
            m_GlobalSubscriber.GlobalSubscriptionActivated += GlobalSubscriptionAdded;
            m_GlobalSubscriber.GlobalSubscriptionDeactivated += GlobalSubscriptionRemoved;
            Client.Reconnected += ClientOnReconnected;
        }

        public ChannelType[] AllSubscriptions
        {
            get
            {
                lock (m_AllSubscriptions)
                {
                    return m_AllSubscriptions.ToArray();
                }
            }
        }

        private void MakeMissingSubscriptions()
        {
            // After disposal the subscriber is null, so a late call does nothing.
            if (m_GlobalSubscriber == null)
            {
                return;
            }

            lock (m_AllSubscriptions)
            {
                // The query is lazy and walks the live list while GlobalSubscribe runs. An
                // activation raised for a type that is already tracked does not add it again
                // because of the Contains check, so the list stays unchanged during the loop.
                foreach (var request in
                    m_AllSubscriptions.Where(NotCurrentlySubscribed)
                        .Select(channelType => new GlobalSubscriptionRequest(channelType)))
                {
                    m_GlobalSubscriber.GlobalSubscribe(request);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
            MessageId = "1",
            Justification =
                "Is constructed and managed by the Client class, which has already validated arguments.")
        ]
        private void GlobalSubscriptionAdded(object sender, ChannelTypeEventArgs eventArgs)
        {
            var channelType = eventArgs.ChannelType;
            lock (m_AllSubscriptions)
            {
                if (!m_AllSubscriptions.Contains(channelType))
                {
                    m_AllSubscriptions.Add(channelType);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
            MessageId = "1",
            Justification =
                "Is constructed and managed by the Client class, which has already validated arguments.")
        ]
        private void GlobalSubscriptionRemoved(object sender, ChannelTypeEventArgs eventArgs)
        {
            lock (m_AllSubscriptions)
            {
                // Removing a type that is not tracked has no effect.
                m_AllSubscriptions.Remove(eventArgs.ChannelType);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification =
                "Framework events (naturally) always have the correct parameter types.")]
        private void ClientOnReconnected(object sender, EventArgs eventArgs)
        {
            MakeMissingSubscriptions();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    var client = Client;
                    if (client != null)
                    {
                        client.Reconnected -= ClientOnReconnected;
                    }

                    lock (m_AllSubscriptions)
                    {
                        m_AllSubscriptions.Clear();
                    }

                    var globalSubscriber = m_GlobalSubscriber;
                    if (globalSubscriber != null)
                    {
                        // Cleared before the handlers are unhooked, so a MakeMissingSubscriptions
                        // call that starts after this point returns early.
                        m_GlobalSubscriber = null;
                        globalSubscriber.GlobalSubscriptionActivated -= GlobalSubscriptionAdded;
                        globalSubscriber.GlobalSubscriptionDeactivated -= GlobalSubscriptionRemoved;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private bool NotCurrentlySubscribed(ChannelType channelType)
        {
            // Assumes a non-null subscriber; the only caller checks this first.
            return !m_GlobalSubscriber.IsGloballySubscribedToChannel(channelType);
        }
    }
}
