/*
 * Defines combinable bit flags: OverloadDisplay is implicitly 1, followed by 2 and 4, so
 * OverloadDisplay | OverloadDisplayInfiniteHold gives 3.
 */
using System;

namespace PRIRORA.NetworkTypes
{
    [Flags]
    public enum MeterOverloadDisplayMode
    {
        NoOverloadDisplay = 0,
        OverloadDisplay,
        OverloadDisplayInfiniteHold = (1 << 1),
        OverloadDisplayPreferInfiniteHold = (1 << 2)
    }
}
