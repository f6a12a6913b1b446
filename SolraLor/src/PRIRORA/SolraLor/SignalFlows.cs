using System;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Which way signals flow along a connection, seen from its first terminal.
    /// </summary>
    [Flags]
    public enum SignalFlows
    {
        None = 0,
        Transmit = 1 << 0,
        Receive = 1 << 1,
        TransmitOrReceive = Transmit | Receive,
    }
}
