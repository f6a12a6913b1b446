using System.Collections.Generic;

namespace PRIRORA.SolraLor.Connections
{
    /// <summary>
    /// The terminals made at run time (a device's ports as it joins), each with the protocol it
    /// speaks. Held by the <see cref="ConnectionsManager"/>.
    /// </summary>
    public sealed class DynamicPortsRegistry
    {
        private readonly Dictionary<Terminal, CommunicationsProtocol> m_ports =
            new Dictionary<Terminal, CommunicationsProtocol>();

        /// <summary>
        /// Makes the terminal known with its protocol, in place of an earlier registration of it.
        /// </summary>
        public void Register(Terminal terminal, CommunicationsProtocol protocol)
        {
            lock (m_ports)
            {
                m_ports[terminal] = protocol;
            }
        }
    }
}
