/*
 * Decodes the four data bytes of a MIDI timecode message into a timecode plus its frame rate.
 * DecodeTimecode splits the first byte through DecodeHoursAndFrameRate, which picks a rate from
 * the static FrameRates table by a two-bit code and keeps the low five bits as hours, then builds
 * the event arguments from the result.
 */
using System.Diagnostics;
using PRIRORA.MidiUtilsLib.MidiTimecode;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;

namespace PRIRORA.MidiUtilsLib
{
    internal static class MidiSelvoRioMessageProcessor
    {
        private static readonly SeverityTraceSource Log;
        /// <summary>
        /// Indexed by the two-bit rate code, so the order 24, 25, 30 drop frame, 30 must stay as it
        /// is.
        /// </summary>
        private static readonly CFrameRate[] FrameRates;
        private const int MaxFrameRateIndex = 3;

        static MidiSelvoRioMessageProcessor()
        {
            Log = new SeverityTraceSource("MidiSelvoRioMessageProcessor");

            FrameRates = new[]
            {
                new CFrameRate(24, false),
                new CFrameRate(25, false),
                new CFrameRate(30, true),
                new CFrameRate(30, false)
            };
        }

        /// <summary>
        ///     First byte is like
        ///     [rate[6-5]][hh[4-0]], the other bytes are minutes, seconds and frames.
        ///     Returns the timecode, and the frame rate.
        /// </summary>
        public static TimecodeAndFrameRateEventArgs DecodeTimecode(byte hoursAndRate, byte minutes, byte seconds, byte frames)
        {
            var hours = DecodeHoursAndFrameRate(hoursAndRate, out var frameRate);
            // Only the low five bits carry the frame count; higher bits are dropped.
            var maskedFrames = (byte)(frames & 0x1f);

            Timecode timecode = new(frameRate, hours, minutes, seconds, maskedFrames);
            return new TimecodeAndFrameRateEventArgs(frameRate, timecode, true);
        }

        private static byte DecodeHoursAndFrameRate(byte hoursAndRate, out CFrameRate frameRate)
        {
            // Example: 0x61 shifts to 3, masks to index 3 and selects 30 fps non-drop, while 0x61
            // & 0x1f gives hour 1.
            byte rateBits = (byte)(hoursAndRate >> 5);
            var rateIndex = (byte)(rateBits & 3);
            if (rateIndex <= MaxFrameRateIndex)
            {
                frameRate = FrameRates[rateIndex];
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Invalid frame rate.");
                frameRate = CFrameRate.DefaultFrameRate;
            }

            var hours = (byte)(hoursAndRate & 0x1f);
            return hours;
        }
    }
}
