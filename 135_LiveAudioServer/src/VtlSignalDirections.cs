/*
 * Combinable bit flags for VTL signal direction, with None as zero.
 */
namespace LiveAudioServer
{
    using System;

    [Flags]
    public enum VtlSignalDirections
    {
        None = 0,
        Input = 1,
        Output = 2,
        Loopback = 4
    }
}
