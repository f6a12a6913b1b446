using System;

namespace SolteRen.Domains
{
    /// <summary>
    /// Describes support for requesting a Domain handler to manually configure a Domain Database Manager
    /// </summary>
    public class SetManualDdmRequest : RequestWithCallback<SetManualDdmRequest>
    {
        #region Public Interfaces

        /// <summary>
        /// Constructs an instance of the request
        /// </summary>
        /// <param name="hostnameOrIpAddress">Hostname or IP address of the host to be resolved</param>
        /// <param name="port">Port number associated with the host</param>
        public SetManualDdmRequest(string hostnameOrIpAddress, ushort port)
        {
            // Stored as given with no validation; resolving the host and using the port are left
            // to whoever handles the request.
            m_hostnameOrIpAddress = hostnameOrIpAddress;
            m_port = port;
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
        #region Data
        private String m_hostnameOrIpAddress;
        private UInt16 m_port;
        #endregion
    }
}
