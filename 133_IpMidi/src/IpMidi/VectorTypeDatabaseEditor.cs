/*
 * Immutable event arguments that carry a frame rate, a timecode and a flag saying whether the
 * position came from a locate.
 */
using System;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace IpMidi
{
    internal class VectorTypeDatabaseEditor : EventArgs
    {
        private readonly CFrameRate frameRate;
        private readonly Timecode timecode;
        /// <summary>
        /// True only for locate positions built by MemoryInfoDatabaseEditor; the frame builder
        /// always passes false.
        /// </summary>
        private readonly bool isPositionalLocate;

        public VectorTypeDatabaseEditor(CFrameRate frameRate, Timecode timecode, bool isPositionalLocate)
        {
            this.frameRate = frameRate;
            this.timecode = timecode;
            this.isPositionalLocate = isPositionalLocate;
        }

        public CFrameRate FrameRate
        {
            get { return frameRate;}
        }

        public Timecode Timecode
        {
            get { return timecode;}
        }

        public bool IsPositionalLocate
        {
            get { return isPositionalLocate;}
        }
    }
}
