using System;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Event Arguments for reporting information about changes in Proxy Clients, used in the Client Observer List.
    /// </summary>
    public class ProxyClientEventArgs : EventArgs
    {
        public ProxyClientEventArgs(ProxyClientDetails pc)
        {
            Details = pc;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public ProxyClientDetails Details { get; private set; }
    }
}
