using System;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// The kinds of signal an I/O or component carries. A domain may carry several; None also
    /// stands for "no filter" where domains are looked up by signal.
    /// </summary>
    [Flags]
    public enum Signals
    {
        None = 0,
        Audio = 1 << 0,
        Midi = 1 << 1,
        Gpio = 1 << 2,
        Control = 1 << 3,
        Video = 1 << 4,
        Timecode = 1 << 5,
        Metering = 1 << 6,
        Data = 1 << 7,
        All = Audio | Midi | Gpio | Control | Video | Timecode | Metering | Data,
    }
}
