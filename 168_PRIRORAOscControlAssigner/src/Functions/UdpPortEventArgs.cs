/*
 * Event arguments carrying a nullable unsigned 16-bit UDP port, set once in the constructor.
 */
using System;

namespace PRIRORA.OscControl.Assigner.Functions
{
    public class UdpPortEventArgs : EventArgs
    {
        public UdpPortEventArgs(ushort? port)
        {
            Port = port;
        }

        public ushort? Port { get; }
    }
}
