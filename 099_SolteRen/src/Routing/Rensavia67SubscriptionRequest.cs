/*
 * Pairs one receive channel with one subscription for a routing request. ToString lists both after
 * the base text, and the routing override reports true.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace SolteRen.Routing
{
    /// <summary>
    /// Request to subscribe one receive channel to an RENSAVIA67 flow; both values are kept as given and
    /// never changed.
    /// </summary>
    public class Rensavia67SubscriptionRequest : RequestWithCallback<Rensavia67SubscriptionRequest>
    {
        private RxChannel m_rxChannel;
        private Rensavia67Subscription m_subscription;

        public Rensavia67SubscriptionRequest(RxChannel rxChannel, Rensavia67Subscription subscription)
        {
            m_rxChannel = rxChannel;
            m_subscription = subscription;
        }

        public RxChannel RxChannel
        {
            get { return m_rxChannel; }
        }

        public Rensavia67Subscription Subscription
        {
            get { return m_subscription; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // The output takes the form base[channel][subscription], using each object's ToString.
            // A null value leaves its brackets empty.
            sb.Append(base.ToString()).Append("[").Append(m_rxChannel).Append("][").Append(m_subscription).Append("]");
            return sb.ToString();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected override bool IsRoutingRequestImpl()
        {
            // Always answers true for this type, the same as BatchDanteSubscriptionRequest.
            return true;
        }
    }
}
