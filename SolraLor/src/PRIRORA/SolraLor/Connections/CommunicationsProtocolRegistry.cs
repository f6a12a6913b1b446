using System;
using System.Collections.Generic;

namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// The protocols made in this process, by title (each protocol registers itself when made).
    /// Used as <c>Singleton&lt;CommunicationsProtocolRegistry&gt;.Instance</c>.
    /// </summary>
    public sealed class CommunicationsProtocolRegistry
    {
        private readonly Dictionary<string, CommunicationsProtocol> m_protocols =
            new Dictionary<string, CommunicationsProtocol>(StringComparer.Ordinal);

        private CommunicationsProtocolRegistry()
        {
        }

        /// <summary>
        /// Makes the protocol known by its title, in place of one of the same title.
        /// </summary>
        public void Register(CommunicationsProtocol protocol)
        {
            lock (m_protocols)
            {
                m_protocols[protocol.Title] = protocol;
            }
        }

        /// <summary>
        /// The protocol of the title, or null.
        /// </summary>
        public CommunicationsProtocol GetProtocol(string title)
        {
            lock (m_protocols)
            {
                CommunicationsProtocol protocol;
                return title != null && m_protocols.TryGetValue(title, out protocol) ? protocol : null;
            }
        }
    }
}
