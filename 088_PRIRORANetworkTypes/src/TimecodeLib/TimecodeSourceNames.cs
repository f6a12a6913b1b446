using System;

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    /// <summary>
    /// Timecode sources as flags, so a set of allowed sources is one value.
    /// </summary>
    [Flags]
    public enum TimecodeSourceNames
    {
        None = 0,
        Internal = 0x0001,
        External = 0x0002
    }
}
