/*
 * Event data that pairs a decoded timecode with the frame rate it was decoded under. Both values
 * are fixed in the constructor and exposed through read-only properties; the frame builder and the
 * locate decoder create it, and MtcHandler passes it to subscribers.
 */
using System;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace IpMidi
{
    internal class TimecodeEventArgs: EventArgs
    {
        #region Fields

        private readonly CFrameRate frameRate;
        private readonly Timecode timecode;

        #endregion Fields

        #region Constructors

        public TimecodeEventArgs(CFrameRate frameRate, Timecode timecode)
        {
            this.frameRate = frameRate;
            this.timecode = timecode;
        }

        #endregion Constructors

        #region Properties

        public CFrameRate FrameRate
        {
            get { return this.frameRate; }
        }

        public Timecode Timecode
        {
            get { return this.timecode; }
        }

        #endregion Properties
    }
}
