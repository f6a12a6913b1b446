using System;
using PRIRORA.NetworkDatabaseLib;

namespace PRIRORA.NetworkConnectionManagerLib
{
    /// <summary>
    /// Clients of a component are to disconnect from it.
    /// </summary>
    public class DisconnectFromComponentEventArgs : EventArgs
    {
        public DisconnectFromComponentEventArgs(NetworkComponentType component)
        {
            Component = component;
        }

        public NetworkComponentType Component { get; }
    }
}
