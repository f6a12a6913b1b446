using System;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    /// <summary>
    /// Broken-down clock time for a frame number at a given rate; stores its rate so ToString knows
    /// the drop-frame separator.
    /// </summary>
    [DataContract,ProtoContract]
    public class TimeFromTimecode
    {
        [DataMember, ProtoMember(1)]
        private readonly byte m_hours;

        [DataMember, ProtoMember(2)]
        private readonly byte m_minutes;

        [DataMember, ProtoMember(3)]
        private readonly byte m_seconds;

        [DataMember, ProtoMember(4)]
        private readonly byte m_frames;

        [DataMember, ProtoMember(5)]
        private readonly CFrameRate m_frameRate;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="frameRate">The frame rate object to use to get time and calculations</param>
        /// <param name="timecode">Timecode to get time from</param>
        public TimeFromTimecode(CFrameRate frameRate, Timecode timecode)
            : this(frameRate, timecode.FrameNumber)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="frameRate">The frame rate object to use to get time and calculations</param>
        /// <param name="frameNumber">Frame number to get time from</param>
        public TimeFromTimecode(CFrameRate frameRate, int frameNumber)
        {
            // The frame rate must not be null; it is dereferenced straight away.
            m_frameRate = frameRate;
            if (m_frameRate.IsDropFrame)
            {
                var dropFrames = m_frameRate.DropFramesPerMin;
                // 30 DF drops 2 per minute, so each of the 9 dropping minutes holds 1798 frames.
                var framesInTenMin = m_frameRate.FrameRate * 60 - dropFrames; //Number of frames in each of the 9 minutes after top of 10 min
                // 30 DF: 1798*10 + 2 = 17982 frames in each ten-minute block.
                var framesInTenMinWithDrops = framesInTenMin * 10 + dropFrames;

                var numberOfTenMinBlocks = frameNumber / (framesInTenMinWithDrops);

                //Time so far (mod of the blocks added together, the number of whole blocks being added to the frame number playback values)
                var lastBlockTime = frameNumber % (framesInTenMinWithDrops);

                // Adds back the frame labels skipped so the plain division below yields the
                // displayed time; the first dropFrames frames of a block are still in its first
                // minute and need no extra.
                if (lastBlockTime > dropFrames)
                {
                    //(9*number of 10 min blocks*drop frames/min) + ((framesInPlayback - dropFrames)/minPlayback) of the last (1 >= , 0.1 minutes left in increment)
                    frameNumber = frameNumber + dropFrames*9 * numberOfTenMinBlocks +
                                     dropFrames*(((lastBlockTime - dropFrames)/framesInTenMin));
                }
                else
                {
                    frameNumber = frameNumber + dropFrames * 9 * numberOfTenMinBlocks;
                }

            }
            
            // Frame is the remainder within the second after the drop-frame adjustment.
            m_frames = (byte) (frameNumber%m_frameRate.FrameRate);

            var secondsSoFar = frameNumber / m_frameRate.FrameRate;

            m_seconds = (byte) (secondsSoFar%60);

            var minutesSoFar = frameNumber/m_frameRate.FrameRate/60;

            m_minutes = (byte) (minutesSoFar%60);
            // Hours are not wrapped at 24, so frame numbers beyond a day give hours of 24 or more,
            // limited by the byte cast.
            m_hours = (byte) (minutesSoFar/60);
            
        }

		/// <summary>
		/// Leaves the rate null; ToString and ToMilliseconds need a deserialised instance.
		/// </summary>
		public TimeFromTimecode()
		{
			// Supporting Protocol.Buffers
		}

        /// <summary>
        /// Hours part of timecode 00+
        /// </summary>
        public byte Hours
        {
            get { return m_hours; }
        }

        /// <summary>
        /// Minutes part of timecode 00+
        /// </summary>
        public byte Minutes
        {
            get { return m_minutes; }
        }

        /// <summary>
        /// Seconds part of timecode 00+
        /// </summary>
        public byte Seconds
        {
            get { return m_seconds; }
        }

        /// <summary>
        /// Frames part of timecode 00+
        /// </summary>
        public byte Frames
        {
            get { return m_frames; }
        }

        public int ToMilliseconds()
        {
            int millisecsSoFar = Hours * 1000 * 60 * 60;
            millisecsSoFar += Minutes * 1000 * 60;
            millisecsSoFar += Seconds * 1000;
            // Integer division per frame, so 30 fps uses 33 ms per frame and the total is slightly
            // short; drop-frame labels are treated as real time.
            millisecsSoFar += Frames * (1000 / m_frameRate.FrameRate);
            return millisecsSoFar;
        }

        /// <summary>
        /// Pretty print time in HH:MM:SS:FF
        /// </summary>
        /// <returns>The time as HH:MM:SS:FF, or HH:MM:SS;FF for drop frame</returns>
        public override string ToString()
        {
            // Invariant culture keeps the two-digit fields independent of the user locale.
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:{1}:{2}{3}{4}",
                Hours.ToString("D2", System.Globalization.CultureInfo.InvariantCulture),
                Minutes.ToString("D2", System.Globalization.CultureInfo.InvariantCulture),
                Seconds.ToString("D2", System.Globalization.CultureInfo.InvariantCulture),
                m_frameRate.IsDropFrame ? ";" : ":",
                Frames.ToString("D2", System.Globalization.CultureInfo.InvariantCulture));
        }

        
    }
}
