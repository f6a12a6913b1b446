/*
 * Request that wraps a subscription together with a receive-channel handle, which stays
 * IntPtr.Zero until a caller assigns it through the setter.
 */
using System;


namespace SolteRen.Routing
{
    public class SubscriptionRequest : RequestWithCallback<SubscriptionRequest>
    {
        public SubscriptionRequest(Subscription subscription)
        {
            m_subscription = subscription;
            m_rxChannelId = IntPtr.Zero;
        }

        public Subscription Subscription
        {
            get
            {
                return m_subscription;
            }
        }

        public IntPtr RxChannelId
        {
            get
            {
                return m_rxChannelId;
            }
            set
            {
                m_rxChannelId = value;
            }
        }

        public override string ToString()
        {
            // Adds the subscription's own string form after the base text and a space; if the
            // subscription is null, the result ends with just the space.
            return base.ToString() + " " + m_subscription;
        }

        private Subscription m_subscription;
        private IntPtr m_rxChannelId;
    }
}
