/*
 * Declares delegate signatures for listeners to timecode value, frame rate and timecode source
 * changes, each taking a sender object.
 */
using System;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.TalbeVik.TimecodeLib
{
    public delegate void TimecodeChangedListener(Object o, TimecodeValueEventArgs e);
    /// <summary>
    /// Here the second argument is the CFrameRate itself, not an event-args type.
    /// </summary>
    public delegate void FrameRateChangedListener(Object o, CFrameRate e);
    public delegate void TimecodeSourceChangedListener(Object o, TimecodeSourceValueEventArgs e);
}
