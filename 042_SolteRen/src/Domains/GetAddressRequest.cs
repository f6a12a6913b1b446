using System;

namespace SolteRen.Domains
{
    /// <summary>
    /// Describes support for requesting address information for a Domain Database Manager
    /// </summary>
    public class GetAddressRequest : RequestWithCallback<GetAddressRequest>
    {
        #region Public Interfaces
        /// <summary>
        /// Constructs an instance of the request
        /// </summary>
        public GetAddressRequest()
        {
            // Starts empty with port 0 until the handler fills them in, so a caller reading before
            // completion sees these defaults rather than null.
            m_hostnameOrIpAddress = String.Empty;
            m_port = 0;
        }

        /// <summary>
        /// Gets the hostname or IP address of the host to be resolved
        /// </summary>
        public string HostnameOrIpAddress
        {
            get
            {
                return m_hostnameOrIpAddress;
            }
        }

        /// <summary>
        /// Gets the port
        /// </summary>
        public ushort Port
        {
            get
            {
                return m_port;
            }
        }
        #endregion

        #region Infrastructure
        internal void SetHostnameOrIpAddress(string hostnameOrIpAddress)
        {
            m_hostnameOrIpAddress = hostnameOrIpAddress;
        }

        /// <summary>
        /// Only internal code can set these, so callers see the address and port as read-only
        /// results.
        /// </summary>
        internal void PriroraSetPort(ushort port)
        {
            m_port = port;
        }
        #endregion
        #region Data
        private String m_hostnameOrIpAddress;
        private UInt16 m_port;
        #endregion
    }
}
