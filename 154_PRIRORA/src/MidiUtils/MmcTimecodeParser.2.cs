/*
 * Decodes the four data bytes of a full frame timecode message into a timecode event.
 * ParseTimecode passes the rate-and-hours byte to GetHoursAndFrameRate, which returns the hours
 * and selects the frame rate. It then builds a Timecode from the frame rate, the hours and the
 * other three bytes, and wraps both in event args with the flag set to true.
 */
namespace MidiUtils
{
    using System.Diagnostics;
    using PRIRORA.MidiUtilsLib.MidiTimecode;
    using PRIRORA.NetworkTypes.TimecodeLib;
    using PRIRORA.Severity;

    /// <summary>
    /// Reads the timecode and frame rate held in full frame MIDI selvorio data.
    /// </summary>
    internal static class MmcTimecodeParser
    {
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("MidiSelvoRioMessageProcessor");
        //// Frame rates indexed by bits 5 and 6 of the rate and hour byte
        private static readonly CFrameRate[] FrameRates =
        {
            new CFrameRate(24, false),
            new CFrameRate(25, false),
            new CFrameRate(30, true),
            new CFrameRate(30, false),
        };

        private const int MaxFrameRateIndex = 3;

        public static TimecodeAndFrameRateEventArgs ParseTimecode(byte rateAndHours, byte minutes, byte seconds, byte frames)
        {
            var hours = GetHoursAndFrameRate(rateAndHours, out var frameRate);

            // Keeps only the low five bits of the frames byte; any higher bits are discarded.
            frames &= 31;
            var timecode = new Timecode(frameRate, hours, minutes, seconds, frames);
            return new TimecodeAndFrameRateEventArgs(frameRate, timecode, true);
        }

        private static byte GetHoursAndFrameRate(byte rateAndHours, out CFrameRate frameRate)
        {
            // Shifting right by five and masking with 3 isolates bits 5 and 6; for example 0x61
            // gives 3, which selects 30 non-drop.
            var frameRateBits = (byte)((rateAndHours >> 5) & 3);
            if (frameRateBits <= MaxFrameRateIndex)
            {
                frameRate = MmcTimecodeParser.FrameRates[frameRateBits];
            }
            else
            {
                MmcTimecodeParser.Tracer.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate.");
                frameRate = CFrameRate.DefaultFrameRate;
            }

            // Bits 0 to 4 hold the hours, so 0x61 yields 1.
            return (byte)(rateAndHours & 31);
        }
    }
}
