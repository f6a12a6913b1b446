/*
 * Request data for a network-latency change: a latency value and a flag for whether existing flows
 * are reconfigured. Both are plain settable fields, and any uint is accepted as the latency.
 */
using System.Runtime.InteropServices;

namespace SolteRen.Routing
{
    public class NetworkLatencyRequest : RequestWithCallback<NetworkLatencyRequest>
    {
        private uint m_latency;
        private bool m_reconfigureExistingFlows;

        public uint Latency
        {
            get { return m_latency; }
            set { m_latency = value; }
        }

        public bool ReconfigureExistingFlows
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_reconfigureExistingFlows; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_reconfigureExistingFlows = value; }
        }
    }
}
