using System;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace IpMidi
{
    /// <summary>
    /// Contains a timecode value whicb is understood as being the instant of time at the locate message received event. Also has a bool telling us whether that timecode was a locate transmission or not.
    /// </summary>
    internal class MtcTimecodeEventArgs : EventArgs
    {
        /// <summary>
        /// IsPositionalLocate is true only for MMC locates; timecode rebuilt from quarter or full
        /// frames always carries false.
        /// </summary>
        readonly CFrameRate frameRate;
        readonly Timecode timecode;
        readonly bool isPositionalLocate;

        ///
        /// <param name="frameRate">The timecode rate at which the subject timecode value was received at.</param>
        /// <param name="timecode">The timecode</param>
        /// <param name="isPositionalLocate">Whether this is the timecode value of a locate message param.</param>
        public MtcTimecodeEventArgs(
            CFrameRate frameRate,
            Timecode timecode,
            bool isPositionalLocate)
        {
            this.frameRate = frameRate;
            this.timecode = timecode;
            this.isPositionalLocate = isPositionalLocate;
        }

        public CFrameRate FrameRate
        { get { return this.frameRate; } }

        public Timecode Timecode
        { get { return this.timecode; } }

        public bool IsPositionalLocate
        { get { return this.isPositionalLocate; } }
    }
}
