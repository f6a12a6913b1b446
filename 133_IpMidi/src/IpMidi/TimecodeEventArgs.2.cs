/*
 * Immutable event payload that pairs a decoded Timecode with the frame rate it was built from.
 * Both are set once in the constructor and exposed through read-only properties to
 * TimecodeReceived subscribers.
 */
namespace IpMidi
{
    using System;

    using PRIRORA.NetworkTypes.TimecodeLib;

    internal class TimecodeEventArgs : EventArgs
    {
        private readonly CFrameRate frameRate;
        private readonly Timecode timecode;

        public TimecodeEventArgs(CFrameRate frameRate, Timecode timecode)
        {
            this.frameRate = frameRate;
            this.timecode = timecode;
        }

        public CFrameRate FrameRate
        {
            get
            {
                return this.frameRate;
            }
        }

        public Timecode Timecode
        {
            get
            {
                return this.timecode;
            }
        }
    }
}
