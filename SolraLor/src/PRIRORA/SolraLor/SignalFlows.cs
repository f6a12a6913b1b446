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

        // The same flows under the names device drivers use: a device that transmits (Tx) is a
        // source of signals, a device that receives (Rx) is a destination.
        Tx = Transmit,
        Rx = Receive,
        TxRx = Tx | Rx,
        Source = Tx,
        Destination = Rx,
    }
}
