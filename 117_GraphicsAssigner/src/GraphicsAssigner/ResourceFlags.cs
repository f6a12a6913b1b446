/*
 * Declares bit flags that can be combined with bitwise OR, plus one predefined combination.
 */
using System;

namespace GraphicsAssigner
{
    [Flags]
    public enum ResourceFlags : int
    {
        Flag1 = 1,
        Flag2 = 2,
        Flag4 = 4,
        Flag8 = 8,
        Flag16 = 16,
        Flag32 = 32,
        Flag64 = 64,
        Flag128 = 128,
        Combined = 526,
    }
}
