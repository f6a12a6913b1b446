using System;

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    /// <summary>
    /// Timecode sources as flags, so a set of allowed sources is one value.
    /// </summary>
    [Flags]
    public enum TimecodeSourceNames
    {
        None = 0
    }
}
