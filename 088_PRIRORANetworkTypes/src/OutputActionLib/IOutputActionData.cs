using System;

namespace PRIRORA.NetworkTypes.OutputActionLib
{
    /// <summary>
    /// What an output action sends when it fires: an event, a GPO state, a MIDI message or a
    /// timecode.
    /// </summary>
    public interface IOutputActionData : IComparable
    {
    }
}
