/*
 * Splits a frame count at a given CFrameRate into hours, minutes, seconds and frames, first
 * turning drop-frame counts into nominal frame numbers. The readonly fields are tagged for both
 * serializers, and ToMilliseconds and ToString are derived from them.
 */
#region header

using System;
using System.Globalization;
using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.TimecodeLib
{
    [ProtoContract]
    [DataContract]
    public class TimeFromTimecode
    {
        [ProtoMember(1)] [DataMember] private readonly byte m_hours;

        [ProtoMember(2)] [DataMember] private readonly byte m_minutes;

        [ProtoMember(3)] [DataMember] private readonly byte m_seconds;

        [ProtoMember(4)] [DataMember] private readonly byte m_frames;

        [ProtoMember(5)] [DataMember] private readonly CFrameRate m_frameRate;

        public TimeFromTimecode(CFrameRate frameRate, Timecode timecode) : this(frameRate, timecode.FrameNumber)
        {
        }

        public TimeFromTimecode(CFrameRate frameRate, int frameNumber)
        {
            m_frameRate = frameRate;

            if (m_frameRate.IsDropFrame)
            {
                var dropFramesPerMin = m_frameRate.DropFramesPerMin;
                var framesPerMin = m_frameRate.FrameRate * 60 - dropFramesPerMin;
                var framesPer10Minute = framesPerMin * 10 + dropFramesPerMin;

                var d = frameNumber / framesPer10Minute;
                var m = frameNumber % framesPer10Minute;

                // Adds back the frame numbers skipped in every minute except each tenth one. With
                // FrameRate 30 and DropFramesPerMin 2, frame 1800 gives d 0 and m 1800, so 2 is
                // added and the result reads 00:01:00;02.
                frameNumber += m > dropFramesPerMin ? dropFramesPerMin * 9 * d + dropFramesPerMin * ((m - dropFramesPerMin) / framesPerMin) : dropFramesPerMin * 9 * d;
            }

            // Each byte cast truncates, so hours above 255 wrap around; a FrameRate of zero throws
            // DivideByZeroException.
            m_frames = (byte) (frameNumber % m_frameRate.FrameRate);
            var totalSeconds = frameNumber / m_frameRate.FrameRate;
            m_seconds = (byte) (totalSeconds % 60);
            var totalMinutes = frameNumber / m_frameRate.FrameRate / 60;
            m_minutes = (byte) (totalMinutes % 60);
            m_hours = (byte) (totalMinutes / 60);
        }

        /// <summary>
        /// Leaves every field at its default, for deserialization.
        /// </summary>
        public TimeFromTimecode()
        {
        }

        public byte Hours => m_hours;

        public byte Minutes => m_minutes;

        public byte Seconds => m_seconds;

        public byte Frames => m_frames;

        public int ToMilliseconds()
        {
            // Frames are converted with integer division, so at 30 frames per second each frame
            // counts as 33 ms and 29 frames add 957 ms.
            return Hours * 3600000 + Minutes * 60000 + Seconds * 1000 + Frames * (1000 / m_frameRate.FrameRate);
        }

        public override String ToString()
        {
            // For example, 1 h 2 min 3 s and 4 frames prints as 01:02:03;04 for drop frame and as
            // 01:02:03:04 otherwise.
            return String.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}{3}{4}", Hours.ToString("D2", CultureInfo.InvariantCulture),
                                 Minutes.ToString("D2", CultureInfo.InvariantCulture), Seconds.ToString("D2", CultureInfo.InvariantCulture), m_frameRate.IsDropFrame ? ";" : ":",
                                 Frames.ToString("D2", CultureInfo.InvariantCulture));
        }
    }
}
