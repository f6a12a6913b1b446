/*
 * Event arguments carrying one endpoint connection record, fixed at construction because the
 * setter is private.
 */
using System;

namespace PRIRORA.NetworkTypes
{
    public class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(EndpointConnectionData connection)
        {
            Connection = connection;
        }

        public EndpointConnectionData Connection { get; private set; }
    }
}
