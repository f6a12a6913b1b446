using System.Net;
using System.Text;

namespace SolteRen.ConMon
{
    /// <summary>
    /// An array of network interface addresses and masks for device discovery and resoltion
    /// </summary>
    public class MultiNetworkEndpoint
    {
        /// <summary>
        /// Kept equal to the length of m_endPoints, so NumNetworks and Addresses always agree.
        /// </summary>
        private ushort m_networkCount;
        private ushort m_networkMask;
        private IPEndPoint[] m_endPoints;

        /// <summary>
        /// Total number of networks
        /// </summary>
        /// <remarks>
        /// This is equivalent to the length of <see cref="Addresses"/>
        /// </remarks>
        internal unsafe MultiNetworkEndpoint(conmon_endpoint_addresses_t* addresses)
        {
            m_networkCount = addresses->num_networks;
            m_networkMask = addresses->network_mask;
            m_endPoints = new IPEndPoint[m_networkCount];
            dante_ipv4_address* address = &addresses->addresses;
            for (int i = 0; i < m_networkCount; ++i)
            {
                // The host is in network order, as IPAddress takes it; the port is in host order.
                m_endPoints[i] = new IPEndPoint(new IPAddress(address[i].host), address[i].port);
            }
        }

        public ushort NumNetworks
        {
            get { return m_networkCount; }
        }

        /// <summary>
        /// Mask of active and configured interfaces
        /// </summary>
        /// <remarks>Generally it is expected that all, or all but one, network interface will be specified.</remarks>
        public ushort Mask
        {
            get { return m_networkMask; }
        }

        /// <summary>
        /// Gets all IP addresses and ports on which the configured Dante network is currently available
        /// </summary>
        public IPEndPoint[] Addresses
        {
            get
            {
                // The array is shared with the unmanaged layer, so callers receive a copy and can
                // never reorder or replace its elements.
                var result = m_endPoints;

                // The unmanaged code layer allocates this array, so we do not modify it further
                return (IPEndPoint[])result.Clone();
            }
        }

        /// <summary>
        /// Formats values of this MultiNetworkEndpoint for debugging purposes.
        /// </summary>
        /// <returns>A string representation of this MultiNetworkEndpoint.</returns>
        public override string ToString()
        {
            var debugStringBuilder = new StringBuilder();
            debugStringBuilder.Append("Mask: ").AppendLine(Mask.ToString());

            // Reads the field directly rather than Addresses, so formatting does not allocate a
            // cloned array.
            foreach (var address in m_endPoints)
            {
                debugStringBuilder.AppendLine(address.ToString());
            }

            return debugStringBuilder.ToString();
        }
    }
}
