using System;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// The layers of the network a route is made on or a domain takes part in. A domain's layers
    /// combine; a route has one.
    /// </summary>
    [Flags]
    public enum Layers
    {
        None = 0,
        L2 = 1 << 0,
        Ip = 1 << 1,
        Logical = 1 << 2,
        Application = 1 << 3,
        DualDomainRouting = 1 << 4,
        VirtualTieLines = 1 << 5,
        Io = 1 << 6,
        Dsp = 1 << 7,
    }
}
