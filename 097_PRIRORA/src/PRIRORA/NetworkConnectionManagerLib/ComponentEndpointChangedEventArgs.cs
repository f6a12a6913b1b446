using System;
using PRIRORA.NetworkDatabaseLib;

namespace PRIRORA.NetworkConnectionManagerLib
{
    /// <summary>
    /// The endpoints of a component are to be looked up again: clients of it reconnect.
    /// </summary>
    public class ComponentEndpointChangedEventArgs : EventArgs
    {
        public ComponentEndpointChangedEventArgs(NetworkComponentType component)
        {
            Component = component;
        }

        public NetworkComponentType Component { get; }
    }
}
