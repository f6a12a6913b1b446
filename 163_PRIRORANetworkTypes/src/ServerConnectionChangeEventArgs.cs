/*
 * Event data holding a server IP address string and a connectivity command, both settable after
 * construction.
 */
using System;

namespace PRIRORA.NetworkTypes
{
    public class ServerConnectionChangeEventArgs : EventArgs
    {
        public ServerConnectionChangeEventArgs() { }
        public string ServerIpAddress { get; set; }
        public ServerConnectivityCommand Command { get; set; }
    }
}
