/*
 * Converts the four data bytes of a selvorio timecode field into a Timecode and frame rate. Hours
 * and the rate share the first byte: the low five bits are the hour and bits 5–6 pick one of four
 * rates. Frames keep only their low five bits, so any flag bits above them are dropped. Minutes
 * and seconds pass through unchanged. Results carry the flag true.
 */
using PRIRORA.MidiUtilsLib.MidiTimecode;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using System.Diagnostics;
namespace MidiUtils
{
    /// <summary>
    /// Builds a timecode and frame rate from the four data bytes of a selvorio timecode
    /// field; results are flagged true, unlike quarter-frame and full-frame results.
    /// </summary>
    static internal class MmcTimecodeParser
    {
        /// <summary>
        /// Hours and rate are split out first because the Timecode constructor needs the rate along
        /// with every field.
        /// </summary>
        public static TimecodeAndFrameRateEventArgs ParseTimecode(byte hoursAndRate, byte minutes, byte seconds, byte framesAndFlags)
        {
            const byte realFrameMask = 0x1F;
            CFrameRate realFrameRate;
            byte realHours = ParseHoursAndFrameRate(hoursAndRate, out realFrameRate);
            // Only the low five bits hold the frame count (0–31); the bits above them are flags
            // and are dropped.
            byte realFrames = (byte) (framesAndFlags & realFrameMask);
            Timecode realTimecode = new Timecode(realFrameRate, realHours, minutes, seconds, realFrames);
            return new TimecodeAndFrameRateEventArgs(realFrameRate, realTimecode, true);
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("MidiSelvoRioMessageProcessor");

        private static byte ParseHoursAndFrameRate(byte hoursAndRate, out CFrameRate frameRate)
        {
            const byte tcFrameRatePosition = 5;
            const byte tcFrameRateMask = 3;

            // The shift by 5 and mask of 3 leave 0–3; for example 0x61 gives (0x61 >> 5) & 3 = 3,
            // so FrameRates[3], with hour 0x61 & 0x1F = 1.
            byte data = (byte)((hoursAndRate >> tcFrameRatePosition) & tcFrameRateMask);
            if (data <= MaxFrameRateIndex)
            {
                frameRate = FrameRates[data];
            }
            else
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate.");
                frameRate = CFrameRate.DefaultFrameRate;
            }

            return (byte)(hoursAndRate & 0x1F);
        }
        /// <summary>
        /// The array index is the two rate bits, so the order of these four entries must match the
        /// encoding read above.
        /// </summary>
        private static readonly CFrameRate[] FrameRates = { new CFrameRate(24, false), new CFrameRate(25, false), new CFrameRate(30, true), new CFrameRate(30, false) };
        private const int MaxFrameRateIndex = 3;
    }
}
