namespace IpMidi
{
    using System.Diagnostics;

    using PRIRORA.IpMidi;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.Severity;

    /// <summary>
    /// Turns the time fields of a selvorio locate message into timecode.
    /// </summary>
    internal static class MidiSelvoRioMessageProcessor
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("MidiSelvoRioMessageProcessor");

        /// <summary>
        /// These are indexed by the two rate bits, bits 5 and 6 of the rate/hour byte.
        /// </summary>
        private static readonly CFrameRate[] FrameRates =
            {
                new CFrameRate(fps: 24, dropFrame: false),
                new CFrameRate(fps: 25, dropFrame: false),
                new CFrameRate(fps: 30, dropFrame: true),
                new CFrameRate(fps: 30, dropFrame: false)
            };

        /// <summary>
        /// The rate bits are masked to 0..3, so this check always passes and the default rate is
        /// never used.
        /// </summary>
        private const int MaxFrame = 3; // corresponds to index of 30fps

        public static TimecodeEventArgs ParseLocate(byte rateAndHour, byte minute, byte second, byte frame)
        {
            // For example, 0x61 gives rate bits 3, which is 30 fps non-drop, and hour 1.
            byte hour = ReadRateAndHour(rateAndHour, out var frameRate);

            // Only the lowest 5 bits hold the frame number
            byte frameNumber = (byte)(frame & 0x1F);

            var tc = new Timecode(frameRate, hour, minute, second, frameNumber);

            return new TimecodeEventArgs(frameRate, tc);
        }

        private static byte ReadRateAndHour(byte rateAndHour, out CFrameRate frameRate)
        {
            // 2 bits represent frame rate
            byte frameData = (byte)((byte)(rateAndHour >> 5) & 0x03);

            if (frameData <= MaxFrame)
            {
                frameRate = FrameRates[frameData];
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate.");
                frameRate = CFrameRate.DefaultFrameRate;
            }

            // Then lowest 5 bits represent the hour
            return (byte)(rateAndHour & 0x1F);
        }
    }
}
